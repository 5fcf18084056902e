/*
 * Shows a modal dialog where the user picks criteria and metrics from two DataTables and an XML
 * target file. Callers read FileName and the two checked-item collections after it closes. Every
 * list item keeps its source DataRow in Tag. The dependent link clears all metric checks and
 * collects CRITERIA_ID from the checked criteria. It then asks MetricsAnalyser which metrics those
 * criteria use and checks the matching items, found through _metricsList by Metrics_ID. Column
 * clicks switch the sort order of either list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs
{
    public class ExportCriteriaForm : Form
    {
        /// <summary>
        /// One sort state per metrics column, indexed by the clicked column: 0 is the metric name,
        /// 1 is the UName sub-item.
        /// </summary>
        private readonly SortOrder[] _sortingOrderMetrics = new SortOrder[2];
        private SortOrder _sortingOrderCriteria = SortOrder.None;

        private DataTable _criteria;

        /// <summary>
        /// Maps each Metrics_ID to its list item, so the dependent selection can check items by ID
        /// without scanning the list.
        /// </summary>
        readonly SortedDictionary<int, ListViewItem> _metricsList;

        private IContainer components = null;
        private LinkLabel noneLinkLabel;
        private LinkLabel allLinkLabel;
        private Button browseButton;
        private TextBox fileNameTextBox;
        private Button cancelButton;
        private SaveFileDialog saveFileDialog;
        private ColumnHeader criteriaColumnHeader;
        private Button okButton;
        private ListView listViewCriteria;
        private LinkLabel dependentLinkLabel;
        private SplitContainer splitContainer1;
        private ListView listViewMetrics;
        private ColumnHeader metricsColumnHeader;
        private ColumnHeader tableNameColumnHeader;

        #region Constants
        public const string IdColumn = "Metrics_ID";
        public const string TableId = "TableID";
        public const string MetricName = "MetricName";
        public const string CritName = "CritName";
        public const string CritId = "CRITERIA_ID";
        public const string CommentColumn = "cComment";
        public const string MaskColumn = "EvType";
        public const string FilterColumn = "Filter";
        public const string ResultType = "RESULTTYPE";
        public const string FormulaColumn = "Formula";
        public const string FormatColumn = "Format";
        public const string NeedColumn = "Need";
        #endregion

        #region Initialization
        protected ExportCriteriaForm()
        {
            _metricsList = new SortedDictionary<int, ListViewItem>();
            InitializeComponent();
            // The minimum width keeps room beside the criteria list for the OK to Cancel button
            // span, which is 483 - 327 = 156 pixels at design sizes. A minimum height of 0 leaves
            // height unconstrained.
            MinimumSize = new Size(Width - listViewCriteria.Width + cancelButton.Right - okButton.Left, 0);
        }

        public ExportCriteriaForm(DataTable criteria, DataTable metrics)
            : this()
        {
            _criteria = criteria;
            for (int i = 0; i < criteria.Rows.Count; i++)
            {
                DataRow dr = criteria.Rows[i];
                // The "as string" cast gives null text when the cell is DBNull or not a string.
                var item = new ListViewItem(dr[CritName] as string) {Checked = false, Tag = dr};
                listViewCriteria.Items.Add(item);
            }

            _metricsList.Clear();
            for (int i = 0; i < metrics.Rows.Count; i++)
            {
                DataRow dr = metrics.Rows[i];
                var item = new ListViewItem(dr[MetricName] as string);
                item.SubItems.Add(dr["UName"] as string);
                item.Checked = false;
                item.Tag = dr;
                listViewMetrics.Items.Add(item);
                // The cell must hold a boxed Int32, or the cast throws. A repeated ID makes Add
                // throw ArgumentException.
                _metricsList.Add((int)dr[IdColumn], item);
            }
        }
        #endregion

        /// <summary>
        /// Returns the text exactly as typed or chosen in the save dialog; it is not checked here.
        /// </summary>
        public string FileName
        {
            get { return fileNameTextBox.Text; }
        }

        public ListView.CheckedListViewItemCollection CheckedItemsCriteria
        {
            get { return listViewCriteria.CheckedItems; }
        }

        public ListView.CheckedListViewItemCollection CheckedItemsMetrics
        {
            get { return listViewMetrics.CheckedItems; }
        }


        private void browseButton_Click(object sender, EventArgs e)
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                fileNameTextBox.Text = saveFileDialog.FileName;
            }
        }

        private void allLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in listViewCriteria.Items)
            {
                item.Checked = true;
            }
        }

        private void noneLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in listViewCriteria.Items)
            {
                item.Checked = false;
            }
        }

        private void dependentLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (ListViewItem item in listViewMetrics.Items)
                item.Checked = false;
            List<int> criteriaIds = new List<int>();;
            for (int i = 0; i < listViewCriteria.CheckedIndices.Count; i++)
            {
                ListViewItem item = listViewCriteria.CheckedItems[i];
                // The cast assumes CRITERIA_ID holds a boxed Int32 in each criterion's Tag row.
                criteriaIds.Add((int)(item.Tag as DataRow)[CritId]);
            }
            // IDs returned for metrics absent from the list have no entry in _metricsList and are
            // skipped.
            IEnumerable<int> usedMetrics = MetricsAnalyser.GetUsedMetrics(criteriaIds, false);
            foreach (int metric in usedMetrics)
            {
                ListViewItem item;
                if (_metricsList.TryGetValue(metric, out item))
                    item.Checked = true;
            }
        }

        private void listViewMetrics_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // SortOrder runs None=0, Ascending=1, Descending=2, and (x % 2) + 1 maps 0→1, 1→2,
            // 2→1. The first click sorts ascending, then clicks alternate and never return to
            // None. Assigning a new comparer makes the ListView re-sort at once.
            _sortingOrderMetrics[e.Column] = (SortOrder)((((int)_sortingOrderMetrics[e.Column]) % 2) + 1);
            listViewMetrics.ListViewItemSorter = new ListViewItemComparer(e.Column, _sortingOrderMetrics[e.Column]);
        }

        private void listViewCriteria_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            _sortingOrderCriteria = (SortOrder) ((((int) _sortingOrderCriteria)%2) + 1);
            // The criteria list has one column, so the built-in Sorting, which orders by item
            // text, is enough here.
            listViewCriteria.Sorting = _sortingOrderCriteria;
        }

        /// <summary>
        /// Disposes designer-owned components before the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. okButton and cancelButton close the dialog through their DialogResult
        /// values, with no click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            noneLinkLabel = new LinkLabel();
            allLinkLabel = new LinkLabel();
            browseButton = new Button();
            fileNameTextBox = new TextBox();
            cancelButton = new Button();
            saveFileDialog = new SaveFileDialog();
            criteriaColumnHeader = new ColumnHeader();
            okButton = new Button();
            listViewCriteria = new ListView();
            dependentLinkLabel = new LinkLabel();
            splitContainer1 = new SplitContainer();
            listViewMetrics = new ListView();
            metricsColumnHeader = new ColumnHeader();
            tableNameColumnHeader = new ColumnHeader();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // noneLinkLabel
            // 
            noneLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            noneLinkLabel.AutoSize = true;
            noneLinkLabel.Location = new Point(90, 243);
            noneLinkLabel.Name = "noneLinkLabel";
            noneLinkLabel.Size = new Size(58, 13);
            noneLinkLabel.TabIndex = 13;
            noneLinkLabel.TabStop = true;
            noneLinkLabel.Text = "Снять все";
            noneLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(noneLinkLabel_LinkClicked);
            // 
            // allLinkLabel
            // 
            allLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            allLinkLabel.AutoSize = true;
            allLinkLabel.Location = new Point(12, 243);
            allLinkLabel.Name = "allLinkLabel";
            allLinkLabel.Size = new Size(72, 13);
            allLinkLabel.TabIndex = 12;
            allLinkLabel.TabStop = true;
            allLinkLabel.Text = "Выбрать все";
            allLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(allLinkLabel_LinkClicked);
            // 
            // browseButton
            // 
            browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            browseButton.Location = new Point(459, 12);
            browseButton.Name = "browseButton";
            browseButton.Size = new Size(24, 20);
            browseButton.TabIndex = 11;
            browseButton.Text = "...";
            browseButton.UseVisualStyleBackColor = true;
            browseButton.Click += new EventHandler(browseButton_Click);
            // 
            // fileNameTextBox
            // 
            fileNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fileNameTextBox.Location = new Point(12, 12);
            fileNameTextBox.Name = "fileNameTextBox";
            fileNameTextBox.Size = new Size(441, 20);
            fileNameTextBox.TabIndex = 10;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(408, 246);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 9;
            cancelButton.Text = "Отмена";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // saveFileDialog
            // 
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "Файл XML|*.xml";
            // 
            // criteriaColumnHeader
            // 
            criteriaColumnHeader.Text = "Критерии";
            criteriaColumnHeader.Width = 136;
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(327, 246);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 8;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            // 
            // listViewCriteria
            // 
            listViewCriteria.CheckBoxes = true;
            listViewCriteria.Columns.AddRange(new ColumnHeader[] {criteriaColumnHeader});
            listViewCriteria.Dock = DockStyle.Fill;
            listViewCriteria.FullRowSelect = true;
            listViewCriteria.Location = new Point(0, 0);
            listViewCriteria.Name = "listViewCriteria";
            listViewCriteria.Size = new Size(163, 202);
            listViewCriteria.TabIndex = 7;
            listViewCriteria.UseCompatibleStateImageBehavior = false;
            listViewCriteria.View = View.Details;
            listViewCriteria.ColumnClick += new ColumnClickEventHandler(listViewCriteria_ColumnClick);
            // 
            // dependentLinkLabel
            // 
            dependentLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            dependentLinkLabel.AutoSize = true;
            dependentLinkLabel.Location = new Point(12, 259);
            dependentLinkLabel.Name = "dependentLinkLabel";
            dependentLinkLabel.Size = new Size(158, 13);
            dependentLinkLabel.TabIndex = 14;
            dependentLinkLabel.TabStop = true;
            dependentLinkLabel.Text = "Выбрать зависимые метрики";
            dependentLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(dependentLinkLabel_LinkClicked);
            // 
            // splitContainer1
            // 
            splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainer1.Location = new Point(12, 38);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(listViewCriteria);
            splitContainer1.Panel2.Controls.Add(listViewMetrics);
            splitContainer1.Size = new Size(471, 202);
            splitContainer1.SplitterDistance = 163;
            splitContainer1.TabIndex = 15;
            // 
            // listViewMetrics
            // 
            listViewMetrics.CheckBoxes = true;
            listViewMetrics.Columns.AddRange(new ColumnHeader[] {metricsColumnHeader, tableNameColumnHeader});
            listViewMetrics.Dock = DockStyle.Fill;
            listViewMetrics.FullRowSelect = true;
            listViewMetrics.Location = new Point(0, 0);
            listViewMetrics.Name = "listViewMetrics";
            listViewMetrics.Size = new Size(304, 202);
            listViewMetrics.TabIndex = 8;
            listViewMetrics.UseCompatibleStateImageBehavior = false;
            listViewMetrics.View = View.Details;
            listViewMetrics.ColumnClick += new ColumnClickEventHandler(listViewMetrics_ColumnClick);
            // 
            // metricsColumnHeader
            // 
            metricsColumnHeader.Text = "Метрики";
            metricsColumnHeader.Width = 136;
            // 
            // tableNameColumnHeader
            // 
            tableNameColumnHeader.Text = "Таблица";
            tableNameColumnHeader.Width = 140;
            // 
            // ExportCriteriaForm
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(495, 281);
            Controls.Add(splitContainer1);
            Controls.Add(dependentLinkLabel);
            Controls.Add(noneLinkLabel);
            Controls.Add(allLinkLabel);
            Controls.Add(browseButton);
            Controls.Add(fileNameTextBox);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExportCriteriaForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Экспорт критериев в файл";
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Orders metric items by the text of one sub-item column, in the direction fixed at
        /// construction.
        /// </summary>
        private class ListViewItemComparer : System.Collections.IComparer
        {
            private readonly int _col;
            private readonly SortOrder _sortOrder;
            public ListViewItemComparer(int column, SortOrder sortOrder)
            {
                _col = column;
                _sortOrder = sortOrder;
            }

            public int Compare(object x, object y)
            {
                // String.Compare here is culture-sensitive and treats null as less than any
                // string.
                int returnVal = String.Compare(((ListViewItem)x).SubItems[_col].Text,
                                        ((ListViewItem)y).SubItems[_col].Text);
                switch (_sortOrder)
                {
                    case SortOrder.None:
                        returnVal = 0;
                        break;
                    case SortOrder.Ascending:
                        break;
                    case SortOrder.Descending:
                        // Negating the ascending result reverses the order, e.g. 1 for "a" vs "b"
                        // instead of -1.
                        returnVal = -returnVal;
                        break;
                }
                return returnVal;
            }
        }
    }
}
