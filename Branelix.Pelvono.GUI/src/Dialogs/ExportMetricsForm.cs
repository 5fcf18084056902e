/*
 * Shows the rows of a metrics DataTable as a checkable, sortable two-column list and lets the user
 * pick an XML file path, then exposes the ticked rows by table index and by name once the dialog
 * closes. Each list item carries its DataRow in Tag, which is how row indices are recovered after
 * sorting reorders the display. The dependent-metrics link packs every row into parallel strings
 * and arrays, hands them with the current ticks to BaseMetricsDictionary.InnerCheckMetrics, and
 * writes the returned flags back onto the items. Column clicks flip a per-column sort order and
 * install a new comparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Single-list version of the export dialog for metrics only. The dependent-metrics link here
    /// relies on BaseMetricsDictionary instead of MetricsAnalyser.
    /// </summary>
    public class ExportMetricsForm : Form
    {
        /// <summary>
        /// One sort order per column of listView. The size 2 must match its two columns.
        /// </summary>
        private readonly SortOrder[] _sortingOrder = new SortOrder[2];

        /// <summary>
        /// Set only by the public constructor; every item-to-row lookup goes through this table's
        /// Rows collection.
        /// </summary>
        private DataTable _metrics;

        private IContainer components = null;
        private SaveFileDialog saveFileDialog;
        private ListView listView;
        private ColumnHeader nameColumnHeader;
        private Button okButton;
        private Button cancelButton;
        private TextBox fileNameTextBox;
        private Button browseButton;
        private LinkLabel allLinkLabel;
        private LinkLabel noneLinkLabel;
        private LinkLabel dependentLinkLabel;
        private ColumnHeader tableNameColumnHeader;

        #region Constants
        /// <summary>
        /// Column names read from the metrics rows; the constructor reads MetricName, and the
        /// dependent-metrics handler reads MetricName, ResultType, FormulaColumn, FilterColumn,
        /// MaskColumn and TableId.
        /// </summary>
        public const string IdColumn = "Metrics_ID";
        public const string TableId = "TableID";
        public const string MetricName = "MetricName";
        public const string CommentColumn = "cComment";
        public const string MaskColumn = "EvType";
        public const string FilterColumn = "Filter";
        public const string ResultType = "RESULTTYPE";
        public const string FormulaColumn = "Formula";
        public const string FormatColumn = "Format";
        public const string NeedColumn = "Need";
        #endregion

        #region Initialization
        protected ExportMetricsForm()
        {
            InitializeComponent();
            // Same minimum-width rule as the criteria dialog: 257 + 75 - 176 = 156 px for the
            // buttons at design size.
            MinimumSize = new System.Drawing.Size(Width - listView.Width + cancelButton.Right - okButton.Left, 0);
        }

        /// <summary>
        /// Chaining to this() builds the controls first, so listView exists before items are added;
        /// items are added in table row order.
        /// </summary>
        public ExportMetricsForm(DataTable metrics) :this()
        {
            _metrics = metrics;

            // Each item keeps its row in Tag, so it is found again after the list is sorted.
            foreach (DataRow dr in metrics.Rows)
            {
                // The "as string" casts give null instead of throwing when a cell holds DBNull or
                // a non-string value.
                var item = new ListViewItem(dr[MetricName] as string);
                item.SubItems.Add(dr["UName"] as string);
                item.Checked = false;
                item.Tag = dr;
                listView.Items.Add(item);
            }
        }
        #endregion

        /// <summary>
        /// Returns whatever is in the text box, typed by hand or filled by the browse button, with
        /// no check that it is a valid path.
        /// </summary>
        public string FileName
        {
            get { return fileNameTextBox.Text; }
        }

        /// <summary>
        /// The indices in the metrics table of the checked rows.
        /// </summary>
        public List<int> CheckedIndices
        {
            // Indices follow the table, not the display: with rows A, B, C sorted descending as C,
            // B, A, ticking C and A returns [2, 0], in display order.
            get { return listView.CheckedItems.Cast<ListViewItem>().Select(item => _metrics.Rows.IndexOf((DataRow) item.Tag)).ToList(); }
        }

        /// <summary>
        /// Built from CheckedIndices, so the array length always equals the number of checked
        /// items, and it is empty when none are checked.
        /// </summary>
        public string[] GetCheckedNames
        {
            get
            {
                // Uses the list view's own CheckedIndices, which index the current display, so the
                // names come back in the sorted order shown on screen.
                var nameCollection = new string[listView.CheckedIndices.Count];
                for (int i = 0; i < listView.CheckedIndices.Count; i++)
                    nameCollection[i] = listView.Items[listView.CheckedIndices[i]].Text;
                return nameCollection;
            }
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            // Only OK changes the text; cancelling keeps the earlier path. DefaultExt "xml" is
            // added when the user types a name without an extension.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                fileNameTextBox.Text = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Ticks every item, whatever its current state.
        /// </summary>
        private void allLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in listView.Items)
            {
                item.Checked = true;
            }
        }

        /// <summary>
        /// Clears every tick.
        /// </summary>
        private void noneLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in listView.Items)
            {
                item.Checked = false;
            }
        }

        private void DependentLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // With nothing checked, the handler returns and the selection stays as it is.
            if (listView.CheckedIndices.Count == 0)
                return;
            string names = "";
            var types = new int[_metrics.Rows.Count];
            string formules = "";
            string filters = "";
            var eventsrcmask = new int[_metrics.Rows.Count];
            var tableids = new int[_metrics.Rows.Count];
            var checks = new int[_metrics.Rows.Count];
            // Builds parallel inputs, one slot per row. Names, formulas and filters are joined
            // into single strings, each entry ended by "\r". Numeric columns go into arrays, so
            // row i lines up with position i in every array.
            for (int i = 0; i < _metrics.Rows.Count; i++)
            {
                names = names + (string)_metrics.Rows[i][MetricName] + "\r";
                // Unboxing with (int) needs the cell to hold an Int32; a DBNull or another numeric
                // type throws InvalidCastException, as the (string) casts do for DBNull.
                types[i] = (int)_metrics.Rows[i][ResultType];
                formules = formules + (string)_metrics.Rows[i][FormulaColumn] + "\r";
                filters = filters + (string)_metrics.Rows[i][FilterColumn] + "\r";
                // An empty EvType value becomes 0. Any other value must parse as an Int32, or
                // Convert throws.
                eventsrcmask[i] = _metrics.Rows[i][MaskColumn].ToString() == "" ? 0 : Convert.ToInt32(_metrics.Rows[i][MaskColumn].ToString());
                // Same Int32 unboxing rule as ResultType.
                tableids[i] = (int)_metrics.Rows[i][TableId];
            }
            // checks[i] is 1 when the item of row i is ticked and 0 otherwise. It is both the
            // input and the output of the call below.
            foreach (ListViewItem item in listView.Items)
                checks[_metrics.Rows.IndexOf((DataRow) item.Tag)] = item.Checked ? 1 : 0;
            var isOk = true;
            var temps1 = new System.Text.StringBuilder();
            var temps2 = new System.Text.StringBuilder();
            // Two strings of 10000 characters each are passed by ref to InnerCheckMetrics.
            for (var i = 0; i < 10000; i++)
                temps1.Append("a");
            for (var i = 0; i < 10000; i++)
                temps2.Append("a");
            var errString = temps1.ToString();
            var bimNames = temps2.ToString();
            // For rows "A" and "B", names is "A\rB\r" and every array has length 2. The arrays are
            // passed as references, so whatever the call writes into checks is visible when it
            // returns.
            BaseMetricsDictionary.InnerCheckMetrics(_metrics.Rows.Count, names, types, formules, filters, eventsrcmask, tableids, checks, ref bimNames, ref errString, ref isOk);
            // Copies the returned check flags back onto the items of their rows, replacing the
            // previous selection.
            foreach (ListViewItem item in listView.Items)
                item.Checked = checks[_metrics.Rows.IndexOf((DataRow) item.Tag)] == 1;
        }

        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Cycles None/Ascending to Ascending, then Descending, then back to Ascending. The
            // formula is (order % 2) + 1.
            _sortingOrder[e.Column] = (SortOrder)((((int)_sortingOrder[e.Column]) % 2) + 1);
            // Assigning ListViewItemSorter re-sorts the list at once. Worked cycle for one column:
            // None (0) gives 0 % 2 + 1 = 1, Ascending; then 1 % 2 + 1 = 2, Descending; then 2 % 2
            // + 1 = 1 again. Each column keeps its own order in _sortingOrder.
            listView.ListViewItemSorter = new ListViewItemComparer(e.Column, _sortingOrder[e.Column]);
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer code adds to it; the null check avoids a
            // NullReferenceException.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The two columns added here fix the size of _sortingOrder, and the OK
        /// and Cancel buttons close a modal dialog with their DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            saveFileDialog = new SaveFileDialog();
            listView = new ListView();
            nameColumnHeader = new ColumnHeader();
            tableNameColumnHeader = new ColumnHeader();
            okButton = new Button();
            cancelButton = new Button();
            fileNameTextBox = new TextBox();
            browseButton = new Button();
            allLinkLabel = new LinkLabel();
            noneLinkLabel = new LinkLabel();
            dependentLinkLabel = new LinkLabel();
            SuspendLayout();
            // 
            // saveFileDialog
            // 
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "Файл XML|*.xml";
            // 
            // listView
            // 
            listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView.CheckBoxes = true;
            listView.Columns.AddRange(new ColumnHeader[] {nameColumnHeader, tableNameColumnHeader});
            listView.FullRowSelect = true;
            listView.Location = new Point(12, 38);
            listView.Name = "listView";
            listView.Size = new Size(320, 202);
            listView.TabIndex = 0;
            listView.UseCompatibleStateImageBehavior = false;
            listView.View = View.Details;
            listView.ColumnClick += new ColumnClickEventHandler(listView_ColumnClick);
            // 
            // nameColumnHeader
            // 
            nameColumnHeader.Text = "Метрики";
            nameColumnHeader.Width = 160;
            // 
            // tableNameColumnHeader
            // 
            tableNameColumnHeader.Text = "Таблица";
            tableNameColumnHeader.Width = 130;
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(176, 246);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(257, 246);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Отмена";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // fileNameTextBox
            // 
            fileNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fileNameTextBox.Location = new Point(12, 12);
            fileNameTextBox.Name = "fileNameTextBox";
            fileNameTextBox.Size = new Size(290, 20);
            fileNameTextBox.TabIndex = 3;
            // 
            // browseButton
            // 
            browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            browseButton.Location = new Point(308, 12);
            browseButton.Name = "browseButton";
            browseButton.Size = new Size(24, 20);
            browseButton.TabIndex = 4;
            browseButton.Text = "...";
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += new EventHandler(browseButton_Click);
            // 
            // allLinkLabel
            // 
            allLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            allLinkLabel.AutoSize = true;
            allLinkLabel.Location = new Point(12, 243);
            allLinkLabel.Name = "allLinkLabel";
            allLinkLabel.Size = new Size(72, 13);
            allLinkLabel.TabIndex = 5;
            allLinkLabel.TabStop = true;
            allLinkLabel.Text = "Выбрать все";
            allLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(allLinkLabel_LinkClicked);
            // 
            // noneLinkLabel
            // 
            noneLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            noneLinkLabel.AutoSize = true;
            noneLinkLabel.Location = new Point(90, 243);
            noneLinkLabel.Name = "noneLinkLabel";
            noneLinkLabel.Size = new Size(58, 13);
            noneLinkLabel.TabIndex = 6;
            noneLinkLabel.TabStop = true;
            noneLinkLabel.Text = "Снять все";
            noneLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(noneLinkLabel_LinkClicked);
            // 
            // dependentLinkLabel
            // 
            dependentLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            dependentLinkLabel.AutoSize = true;
            dependentLinkLabel.Location = new Point(12, 259);
            dependentLinkLabel.Name = "dependentLinkLabel";
            dependentLinkLabel.Size = new Size(158, 13);
            dependentLinkLabel.TabIndex = 7;
            dependentLinkLabel.TabStop = true;
            dependentLinkLabel.Text = "Выбрать зависимые метрики";
            dependentLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(DependentLinkLabelLinkClicked);
            // 
            // ExportMetricsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(344, 281);
            Controls.Add(dependentLinkLabel);
            Controls.Add(noneLinkLabel);
            Controls.Add(allLinkLabel);
            Controls.Add(browseButton);
            Controls.Add(fileNameTextBox);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(listView);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExportMetricsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Экспорт метрик в файл";
            ResumeLayout(false);
            PerformLayout();
        }


        /// <summary>
        /// Same comparer as in the criteria dialog. The Ascending initializer is always overwritten
        /// by the constructor.
        /// </summary>
        private class ListViewItemComparer : System.Collections.IComparer
        {
            private readonly int _col;
            private readonly SortOrder _sortOrder = SortOrder.Ascending;
            public ListViewItemComparer(int column, SortOrder sortOrder)
            {
                _col = column;
                _sortOrder = sortOrder;
            }

            /// <summary>
            /// SubItems[0] is the item's own text, so column 0 sorts by metric name and column 1 by
            /// the "UName" text. String.Compare here is culture-sensitive and treats null as less
            /// than any string.
            /// </summary>
            public int Compare(object x, object y)
            {                
                int returnVal = String.Compare(((ListViewItem)x).SubItems[_col].Text,
                                        ((ListViewItem)y).SubItems[_col].Text);
                // Descending negates the result, and None makes every pair equal, leaving the
                // order to the list view.
                switch (_sortOrder)
                {
                    case SortOrder.None:
                        returnVal = 0;
                        break;
                    case SortOrder.Ascending:
                        break;
                    case SortOrder.Descending:
                        returnVal = -returnVal;
                        break;                    
                }
                return returnVal;
            }
        }
    }
}
