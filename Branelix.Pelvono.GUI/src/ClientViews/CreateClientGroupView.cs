/*
 * Shows a modal WinForms dialog for a client group's ID, name and description. Each property reads
 * or writes its text box directly, so a caller sets the values, calls ShowModal and reads them
 * back afterwards. The ID box is disabled, so only code can fill it. Apply and Cancel carry the OK
 * and Cancel dialog results and are also the form's Enter and Escape buttons.
 */
using System.Windows.Forms;
using Branelix.Pelvono.GUI.ClientPresenters;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public class CreateClientGroupView : System.Windows.Forms.Form, Branelix.Zalsazo.ClientLogic.ICreateClientGroupView
    {
        private Label lblName;
        private Label lblDescription;
        private TextBox txtName;
        private TextBox txtDescription;
        private Button btnApply;
        private Button btnCancel;
        private TextBox txtID;
        private Label lblID;
        private System.ComponentModel.IContainer components = null;

        public CreateClientGroupView()
        {
            InitializeComponent();
        }

        #region "IView Members"

        public object GetObject()
        {
            return this;
        }

        #endregion "IView Members"

        #region "ICreateClientGroupView Members"

        public string Id
        {
            get
            {
                return txtID.Text;
            }
            set
            {
                txtID.Text = value;
            }
        }

        public string GroupName
        {
            get
            {
                return txtName.Text;
            }
            set
            {
                txtName.Text = value;
            }
        }

        public string GroupDescription
        {
            get
            {
                return txtDescription.Text;
            }
            set
            {
                txtDescription.Text = value;
            }
        }

        /// <summary>
        /// Any result other than Cancel counts as accepted. Closing the window with its close box
        /// also yields Cancel, so it returns false like the Cancel button does.
        /// </summary>
        public bool ShowModal()
        {
            return ShowDialog(ViewFactory.DialogOwner) != DialogResult.Cancel;
        }

        public void SetPresenter(IPresenter presenter)
        {
            
        }

        #endregion "ICreateClientGroupView Members"

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateClientGroupView));
            lblName = new System.Windows.Forms.Label();
            lblDescription = new System.Windows.Forms.Label();
            txtName = new System.Windows.Forms.TextBox();
            txtDescription = new System.Windows.Forms.TextBox();
            btnApply = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            txtID = new System.Windows.Forms.TextBox();
            lblID = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // lblName
            // 
            lblName.AutoSize = true;
            lblName.Location = new System.Drawing.Point(24, 46);
            lblName.Name = "lblName";
            lblName.Size = new System.Drawing.Size(60, 13);
            lblName.TabIndex = 0;
            lblName.Text = "Название:";
            // 
            // lblDescription
            // 
            lblDescription.AutoSize = true;
            lblDescription.Location = new System.Drawing.Point(24, 72);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new System.Drawing.Size(60, 13);
            lblDescription.TabIndex = 1;
            lblDescription.Text = "Описание:";
            // 
            // txtName
            // 
            txtName.Location = new System.Drawing.Point(90, 43);
            txtName.Name = "txtName";
            txtName.Size = new System.Drawing.Size(237, 20);
            txtName.TabIndex = 2;
            // 
            // txtDescription
            // 
            txtDescription.Location = new System.Drawing.Point(90, 69);
            txtDescription.Name = "txtDescription";
            txtDescription.Size = new System.Drawing.Size(237, 20);
            txtDescription.TabIndex = 3;
            // 
            // btnApply
            // 
            btnApply.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnApply.Location = new System.Drawing.Point(90, 95);
            btnApply.Name = "btnApply";
            btnApply.Size = new System.Drawing.Size(108, 23);
            btnApply.TabIndex = 4;
            btnApply.Text = "Создать";
            btnApply.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(219, 95);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(108, 23);
            btnCancel.TabIndex = 5;
            btnCancel.Text = "Отмена";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtID
            // 
            txtID.Enabled = false;
            txtID.Location = new System.Drawing.Point(90, 17);
            txtID.Name = "txtID";
            txtID.Size = new System.Drawing.Size(237, 20);
            txtID.TabIndex = 7;
            // 
            // lblID
            // 
            lblID.AutoSize = true;
            lblID.Location = new System.Drawing.Point(24, 20);
            lblID.Name = "lblID";
            lblID.Size = new System.Drawing.Size(60, 13);
            lblID.TabIndex = 6;
            lblID.Text = "ID группы:";
            // 
            // CreateClientGroupView
            // 
            AcceptButton = btnApply;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(354, 134);
            Controls.Add(txtID);
            Controls.Add(lblID);
            Controls.Add(btnCancel);
            Controls.Add(btnApply);
            Controls.Add(txtDescription);
            Controls.Add(txtName);
            Controls.Add(lblDescription);
            Controls.Add(lblName);
            Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
            Name = "CreateClientGroupView";
            Text = "Создать группу клиентов";
            ResumeLayout(false);
            PerformLayout();            

        }
        #endregion
    }
}
