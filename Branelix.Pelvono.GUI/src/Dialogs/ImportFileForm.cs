using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Picks the entries to import from a file that the export wrote (ImportExportProvider): a
    /// root element holding one element per entry, whose child elements are its columns. Loaded
    /// holds the file's entries as text, its columns in the order given; the indices point into
    /// its rows. An entry whose name is among the existing names is updated, the others are added.
    /// </summary>
    public class ImportFileForm : Form
    {
        private readonly string _entry;
        private readonly string[] _columns;
        private readonly int _nameColumn;
        private readonly string[] _existingNames;

        private TextBox fileNameTextBox;
        private ListView listView;
        private OpenFileDialog openFileDialog;

        /// <summary>
        /// nameColumn is an index into columns. The order of columns is also the column order of
        /// Loaded.
        /// </summary>
        protected ImportFileForm(string text, string entry, string[] columns, int nameColumn, string[] existingNames)
        {
            _entry = entry;
            _columns = columns;
            _nameColumn = nameColumn;
            _existingNames = existingNames;
            foreach (string column in columns)
                Loaded.Columns.Add(column);
            InitializeComponent();
            Text = text;
        }

        protected DataTable Loaded { get; } = new DataTable();
        protected List<int> IndicesToImport { get; } = new List<int>();
        protected List<int> ExistingIndices { get; } = new List<int>();

        private void LoadFile(string fileName)
        {
            // A new file replaces everything loaded before, so indices from an earlier file never
            // mix in.
            Loaded.Rows.Clear();
            ExistingIndices.Clear();
            listView.Items.Clear();
            var document = new XmlDocument();
            try
            {
                document.Load(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Не удалось прочитать файл.\n" + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // An unreadable file leaves the list empty.
                return;
            }
            // Only direct children of the root named entry count; other nodes are skipped.
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.Name == _entry))
            {
                // A missing column element becomes "", so every cell is a string.
                DataRow row = Loaded.Rows.Add(_columns.Select(c => (object) (element[c]?.InnerText ?? "")).ToArray());
                var name = (string) row[_nameColumn];
                // Exact, case-sensitive match on the name.
                bool exists = _existingNames.Contains(name);
                if (exists)
                    ExistingIndices.Add(Loaded.Rows.Count - 1);
                // Tag is the row index in Loaded. Every entry starts checked.
                listView.Items.Add(new ListViewItem(new[] {name, exists ? "Обновить" : "Добавить"}) {Checked = true, Tag = Loaded.Rows.Count - 1});
            }
        }

        private void fileNameTextBox_TextChanged(object sender, EventArgs e)
        {
            // This runs on every keystroke, so the file loads only once the typed path names an
            // existing file.
            if (File.Exists(fileNameTextBox.Text))
                LoadFile(fileNameTextBox.Text);
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                fileNameTextBox.Text = openFileDialog.FileName;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            IndicesToImport.Clear();
            // Checked rows in list order. The button's DialogResult closes the form after this.
            IndicesToImport.AddRange(listView.CheckedItems.Cast<ListViewItem>().Select(item => (int) item.Tag));
        }

        private void InitializeComponent()
        {
            openFileDialog = new OpenFileDialog {DefaultExt = "xml", Filter = "Файл XML|*.xml"};
            fileNameTextBox = new TextBox {Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Location = new Point(12, 12), Size = new Size(330, 20)};
            fileNameTextBox.TextChanged += fileNameTextBox_TextChanged;
            var browseButton = new Button {Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(348, 11), Size = new Size(24, 22), Text = "..."};
            browseButton.Click += browseButton_Click;
            listView = new ListView
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Location = new Point(12, 40), Size = new Size(360, 210), CheckBoxes = true, FullRowSelect = true, View = View.Details
            };
            listView.Columns.Add("Имя", 220);
            listView.Columns.Add("В базе", 110);
            var okButton = new Button {Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(216, 258), Size = new Size(75, 23), Text = "OK", DialogResult = DialogResult.OK};
            okButton.Click += okButton_Click;
            var cancelButton = new Button {Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(297, 258), Size = new Size(75, 23), Text = "Отмена", DialogResult = DialogResult.Cancel};
            ClientSize = new Size(384, 293);
            Controls.AddRange(new Control[] {fileNameTextBox, browseButton, listView, okButton, cancelButton});
            AcceptButton = okButton;
            CancelButton = cancelButton;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
