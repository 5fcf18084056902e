/*
 * Form behind IBrowseFileView. A text box holds the path, and the Browse button fills it from an
 * OpenFileDialog. The path can also be typed in directly.
 */
using System;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public partial class FileSelectDialog : Form, Branelix.Zalsazo.ClientLogic.IBrowseFileView
    {
        public FileSelectDialog()
        {
            InitializeComponent();
        }

        #region IView members
        public object GetObject()
        {
            return this;
        }
        #endregion

        #region IDialogView Members

        public bool ShowModal()
        {
            // The owner is the active form, or the main view when no form is active.
            DialogResult result = ShowDialog(ViewFactory.DialogOwner);
            // Any result other than Cancel counts as confirmation. The path may then still be
            // empty text.
            return result != DialogResult.Cancel;
        }
        #endregion

        public string FilePath
        {
            get { return txtFileName.Text; }
            set { txtFileName.Text = value; }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // A file name that does not exist yet is accepted, as an export target needs.
            dlg.CheckFileExists = false;
            dlg.Filter = "XML Files|*.xml|All files (*.*)|*.*";

            if (dlg.ShowDialog(this) == DialogResult.OK)
                txtFileName.Text = dlg.FileName;
        }
    }
}
