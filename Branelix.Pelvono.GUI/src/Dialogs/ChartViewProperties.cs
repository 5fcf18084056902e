/*
 * Provides a chart properties dialog with four tabs: panel visibility, outlier and auto-scale
 * settings, series appearance, and per-table record filters. Its grids and numeric boxes are
 * public fields that the caller fills before showing the dialog and reads afterwards. SetChartData
 * has to be called first. It stores the chart data, copies the filter lists and selects the first
 * table, which loads that table into the filter grid. Each later table switch, and the OK button,
 * writes the shown table's filters and hide flag back into MFilters and MFiltersTypes at that
 * table's index.
 */
#region Using direvtives

using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Tools.Components.TableControl;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;
using Syncfusion.Windows.Forms.Tools;

#endregion

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Summary description for ChartViewProperties.
    /// </summary>
    public class ChartViewProperties : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private readonly System.ComponentModel.Container _components = null;

        /// <summary>
        /// Grid on the Filters tab. Its name hides System.Data.DataTable inside this class, which
        /// is why the ADO.NET type is written out in full below.
        /// </summary>
        public TableControl DataTable;

        private CheckBox _hideFiltered;
        /// <summary>
        /// Index of the table whose filters are in the grid and not yet written back; -1 means none
        /// is loaded.
        /// </summary>
        private int _oldSelectedIndex;
        public GridControl PanelsTable;

        /// <summary>
        /// The three outlier and auto-scale boxes are never read or written by this class. Their
        /// ranges are set in InitializeComponent: factor 0 to 20, limit 0 to 1, points 0 to 100.
        /// </summary>
        public DoubleTextBox RobustFactor;

        public DoubleTextBox RobustLimit;

        public IntegerTextBox RobustPoints;
        public GridControl SeriesTable;
        private ComboBox _tableComboBox;
        private Button _button1;
        private Button _button2;
        private GroupBox _groupBox1;
        private GroupBox _groupRobust;
        private Label _label1;
        private Label _label2;
        private Label _label3;
        private ChartData _mData;
        /// <summary>
        /// One RecordFilterDescriptorCollection per table, in the order of the combo items.
        /// </summary>
        public ArrayList MFilters;
        /// <summary>
        /// One bool per table, mirroring the "hide filtered points" checkbox.
        /// </summary>
        public ArrayList MFiltersTypes;
        private Panel _panel1;
        private Panel _panel2;
        private TabPage _tabAutoScale;
        private TabControl _tabControl1;
        private TabPage _tabFilters;
        private TabPage _tabPanels;
        private TabPage _tabSeries;

        public ChartViewProperties()
        {
            
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Column 0 is the row header, so data columns start at 1: column 1 is the visibility
            // checkbox, stored as an int, and column 2 holds the name and is not editable.
            PanelsTable.ColStyles[1].CellType = "CheckBox";

            PanelsTable[0, 1].Text = "V";
            PanelsTable[0, 2].Text = "Название панели";
            PanelsTable.ColStyles[1].CellValueType = typeof (int);
            PanelsTable.ColStyles[2].CellType = "Static";

            // The series grid repeats the panel layout in columns 1 and 2. Columns 3 to 5 are
            // colours and 6 to 7 are widths, which matches ColCount 7.
            SeriesTable.ColStyles[1].CellType = "CheckBox";
            SeriesTable[0, 1].Text = "V";
            SeriesTable[0, 2].Text = "Название серии";
            SeriesTable[0, 3].Text = "Цвет точек";
            SeriesTable[0, 4].Text = "Цвет фильтрации";
            SeriesTable[0, 5].Text = "Цвет линий";
            SeriesTable[0, 6].Text = "Толщина точки";
            SeriesTable[0, 7].Text = "Толщина линий";
            SeriesTable.ColStyles[1].CellValueType = typeof (int);
            SeriesTable.ColStyles[2].CellType = "Static";

            // Point and line widths are edited as integers from 0 to 30.
            SeriesTable.ColStyles[6].CellType = "NumericUpDown";
            SeriesTable.ColStyles[6].CellValueType = typeof (int);
            SeriesTable.ColStyles[7].CellType = "NumericUpDown";
            SeriesTable.ColStyles[7].CellValueType = typeof (int);
            SeriesTable.ColStyles[6].NumericUpDown.Maximum = 30;
            SeriesTable.ColStyles[6].NumericUpDown.Minimum = 0;

            SeriesTable.ColStyles[7].NumericUpDown.Maximum = 30;
            SeriesTable.ColStyles[7].NumericUpDown.Minimum = 0;
        }

        /// <summary>
        /// Data.Data must be a DataTable array aligned with Data.Tables, because combo index i
        /// selects both the name Tables[i] and the rows in Data[i].
        /// </summary>
        public void SetChartData(ChartData Data, ArrayList filters, ArrayList filtersTypes)
        {
            _mData = Data;
            // Both lists are cloned so that the caller's lists stay unchanged if the dialog is
            // cancelled; the caller reads the edited copies back from MFilters and MFiltersTypes.
            MFilters = (ArrayList) filters.Clone();
            MFiltersTypes = (ArrayList) filtersTypes.Clone();
            _oldSelectedIndex = -1;

            var table = ((System.Data.DataTable[]) _mData.Data)[0];

            _tableComboBox.Items.Clear();
            for (int i = 0; i < _mData.Tables.Length; i++)
                _tableComboBox.Items.Add(_mData.Tables[i].TableName);

            // Selecting index 0 raises SelectedIndexChanged, which loads the first table and its
            // filters, so _oldSelectedIndex must already be -1 here; an empty Tables array makes
            // this throw.
            _tableComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_components != null)
                {
                    _components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public void SeriesTable_CellClick(object sender, GridCellClickEventArgs e)
        {
        }

        private void SeriesTable_CurrentCellActivated(object sender, EventArgs e)
        {
        }

        private void TableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Save the outgoing table's filters before switching; _oldSelectedIndex is -1 only for
            // the first selection after SetChartData, when there is nothing to save.
            if (_oldSelectedIndex >= 0)
            {
                // The grid's own collection is stored as a clone, so it can be replaced on the
                // next load without affecting the saved entry.
                MFilters[_oldSelectedIndex] = DataTable.TableDescriptor.RecordFilters.Clone();
                MFiltersTypes[_oldSelectedIndex] = _hideFiltered.Checked;
            }
            _oldSelectedIndex = _tableComboBox.SelectedIndex;
            // Example with three tables, switching from 0 to 2: entry 0 was saved above,
            // _oldSelectedIndex becomes 2, then dt[2] is bound and MFilters[2] is applied.
            var dt = (System.Data.DataTable[]) _mData.Data;
            // DataSource is cleared and the descriptor reset first so that columns and filters
            // from the previous table do not carry over to the new one.
            DataTable.DataSource = null;
            DataTable.ResetTableDescriptor();

            // ResetTableDescriptor replaces the descriptor, so the read-only flags set in
            // InitializeComponent have to be applied again.
            DataTable.TableDescriptor.AllowEdit = false;
            DataTable.TableDescriptor.AllowNew = false;
            DataTable.TableDescriptor.AllowRemove = false;

            // Binding must come before the loop, which relies on the descriptor's columns built
            // from this source.
            DataTable.DataSource = dt[_tableComboBox.SelectedIndex];

            // Columns are indexed by position, which assumes the descriptor builds one column per
            // DataTable column in the same order.
            for (int i = 0; i < dt[_tableComboBox.SelectedIndex].Columns.Count; i++)
            {
                // Turns on filtering for every column, so the filter bar set up in
                // InitializeComponent can be used on each one.
                DataTable.TableDescriptor.Columns[i].AllowFilter = true;
            }
            // A clone is assigned so that edits in the grid do not touch the stored entry until it
            // is saved back on the next switch or on OK.
            DataTable.TableDescriptor.RecordFilters = ((RecordFilterDescriptorCollection) MFilters[_tableComboBox.SelectedIndex]).Clone();
            // MFilters and MFiltersTypes must each hold one entry per table, in the same order as
            // _mData.Tables, or this cast and index fail.
            _hideFiltered.Checked = (bool) MFiltersTypes[_tableComboBox.SelectedIndex];
        }

        private void DataTable_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// _button1 has DialogResult OK, so the form closes after this handler runs. Cancel has no
        /// handler, so the current table is not saved. Tables left earlier in the session are
        /// already written into the cloned lists.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The table still on screen is saved only here, because
            // TableComboBox_SelectedIndexChanged saves a table only when the user leaves it.
            if (_oldSelectedIndex >= 0)
            {
                // Uses the same saving step as the table switch, so the last table shown is stored
                // the same way as the others.
                MFilters[_oldSelectedIndex] = DataTable.TableDescriptor.RecordFilters.Clone();
                MFiltersTypes[_oldSelectedIndex] = _hideFiltered.Checked;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var gridRangeStyle1 = new GridRangeStyle();
            var gridRangeStyle2 = new GridRangeStyle();
            var gridBaseStyle1 = new GridBaseStyle();
            var gridBaseStyle2 = new GridBaseStyle();
            var gridBaseStyle3 = new GridBaseStyle();
            var gridBaseStyle4 = new GridBaseStyle();
            var gridBaseStyle5 = new GridBaseStyle();
            var gridRangeStyle3 = new GridRangeStyle();
            var gridRangeStyle4 = new GridRangeStyle();
            var gridRangeStyle5 = new GridRangeStyle();
            var resources = new System.Resources.ResourceManager(typeof (ChartViewProperties));
            _tabControl1 = new TabControl();
            _tabPanels = new TabPage();
            PanelsTable = new GridControl();
            _tabAutoScale = new TabPage();
            _groupBox1 = new GroupBox();
            RobustFactor = new DoubleTextBox();
            _label3 = new Label();
            _groupRobust = new GroupBox();
            RobustLimit = new DoubleTextBox();
            RobustPoints = new IntegerTextBox();
            _label2 = new Label();
            _label1 = new Label();
            _tabSeries = new TabPage();
            SeriesTable = new GridControl();
            _tabFilters = new TabPage();
            DataTable = new TableControl();
            _panel2 = new Panel();
            _hideFiltered = new CheckBox();
            _tableComboBox = new ComboBox();
            _button1 = new Button();
            _button2 = new Button();
            _panel1 = new Panel();
            _tabControl1.SuspendLayout();
            _tabPanels.SuspendLayout();
            ((ISupportInitialize) (PanelsTable)).BeginInit();
            _tabAutoScale.SuspendLayout();
            _groupBox1.SuspendLayout();
            ((ISupportInitialize) (RobustFactor)).BeginInit();
            _groupRobust.SuspendLayout();
            ((ISupportInitialize) (RobustLimit)).BeginInit();
            ((ISupportInitialize) (RobustPoints)).BeginInit();
            _tabSeries.SuspendLayout();
            ((ISupportInitialize) (SeriesTable)).BeginInit();
            _tabFilters.SuspendLayout();
            ((ISupportInitialize) (DataTable)).BeginInit();
            _panel2.SuspendLayout();
            _panel1.SuspendLayout();
            SuspendLayout();
            // 
            // _tabControl1
            // 
            _tabControl1.Controls.Add(_tabPanels);
            _tabControl1.Controls.Add(_tabAutoScale);
            _tabControl1.Controls.Add(_tabSeries);
            _tabControl1.Controls.Add(_tabFilters);
            _tabControl1.Dock = DockStyle.Fill;
            _tabControl1.Location = new System.Drawing.Point(0, 0);
            _tabControl1.Name = "_tabControl1";
            _tabControl1.SelectedIndex = 0;
            _tabControl1.Size = new System.Drawing.Size(600, 501);
            _tabControl1.TabIndex = 0;
            // 
            // _tabPanels
            // 
            _tabPanels.Controls.Add(PanelsTable);
            _tabPanels.Location = new System.Drawing.Point(4, 22);
            _tabPanels.Name = "_tabPanels";
            _tabPanels.Size = new System.Drawing.Size(592, 475);
            _tabPanels.TabIndex = 3;
            _tabPanels.Text = "Панели";
            // 
            // PanelsTable
            // 
            PanelsTable.ColCount = 2;
            PanelsTable.ColWidthEntries.AddRange(new[]
                {
                    new GridColWidth(0, 20),
                    new GridColWidth(1, 20)
                });
            PanelsTable.DefaultColWidth = 300;
            PanelsTable.Dock = DockStyle.Fill;
            PanelsTable.Location = new System.Drawing.Point(0, 0);
            PanelsTable.Name = "PanelsTable";
            gridRangeStyle1.Range = GridRangeInfo.EmptyRange();
            gridRangeStyle1.StyleInfo.CellType = "CheckBox";
            gridRangeStyle2.Range = GridRangeInfo.EmptyRange();
            gridRangeStyle2.StyleInfo.CellType = "Static";
            PanelsTable.RangeStyles.AddRange(new[]
                {
                    gridRangeStyle1,
                    gridRangeStyle2
                });
            PanelsTable.Size = new System.Drawing.Size(592, 475);
            PanelsTable.SmartSizeBox = false;
            PanelsTable.TabIndex = 0;
            PanelsTable.Text = "gridControl1";
            // 
            // _tabAutoScale
            // 
            _tabAutoScale.Controls.Add(_groupBox1);
            _tabAutoScale.Controls.Add(_groupRobust);
            _tabAutoScale.Location = new System.Drawing.Point(4, 22);
            _tabAutoScale.Name = "_tabAutoScale";
            _tabAutoScale.Size = new System.Drawing.Size(592, 475);
            _tabAutoScale.TabIndex = 1;
            _tabAutoScale.Text = "Автомасштабирование";
            // 
            // _groupBox1
            // 
            _groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _groupBox1.Controls.Add(RobustFactor);
            _groupBox1.Controls.Add(_label3);
            _groupBox1.Location = new System.Drawing.Point(16, 152);
            _groupBox1.Name = "_groupBox1";
            _groupBox1.Size = new System.Drawing.Size(564, 100);
            _groupBox1.TabIndex = 1;
            _groupBox1.TabStop = false;
            _groupBox1.Text = "Настройки автомасштабирования по среденму отклонению";
            // 
            // RobustFactor
            // 
            RobustFactor.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            RobustFactor.DoubleValue = 1D;
            RobustFactor.Location = new System.Drawing.Point(492, 56);
            RobustFactor.MaxValue = 20D;
            RobustFactor.MinValue = 0D;
            RobustFactor.Name = "RobustFactor";
            RobustFactor.NegativeInputPendingOnSelectAll = false;
            RobustFactor.NullString = "0.0";
            RobustFactor.NumberDecimalSeparator = ".";
            RobustFactor.Size = new System.Drawing.Size(48, 20);
            RobustFactor.TabIndex = 1;
            RobustFactor.TextAlign = HorizontalAlignment.Right;
            // 
            // _label3
            // 
            _label3.Location = new System.Drawing.Point(24, 40);
            _label3.Name = "_label3";
            _label3.Size = new System.Drawing.Size(200, 48);
            _label3.TabIndex = 0;
            _label3.Text = "Отношения расстояния до откидываемых точек к среднеквадратичному отклонению";
            // 
            // _groupRobust
            // 
            _groupRobust.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _groupRobust.Controls.Add(RobustLimit);
            _groupRobust.Controls.Add(RobustPoints);
            _groupRobust.Controls.Add(_label2);
            _groupRobust.Controls.Add(_label1);
            _groupRobust.Location = new System.Drawing.Point(16, 16);
            _groupRobust.Name = "_groupRobust";
            _groupRobust.Size = new System.Drawing.Size(564, 120);
            _groupRobust.TabIndex = 0;
            _groupRobust.TabStop = false;
            _groupRobust.Text = "Настройки фильтрации выбросов";
            // 
            // RobustLimit
            // 
            RobustLimit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            RobustLimit.DoubleValue = 1D;
            RobustLimit.Location = new System.Drawing.Point(492, 72);
            RobustLimit.MaxValue = 1D;
            RobustLimit.MinValue = 0D;
            RobustLimit.Name = "RobustLimit";
            RobustLimit.NegativeInputPendingOnSelectAll = false;
            RobustLimit.NullString = "0.0";
            RobustLimit.NumberDecimalSeparator = ".";
            RobustLimit.Size = new System.Drawing.Size(48, 20);
            RobustLimit.TabIndex = 6;
            RobustLimit.TextAlign = HorizontalAlignment.Right;
            // 
            // RobustPoints
            // 
            RobustPoints.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            RobustPoints.IntegerValue = 0;
            RobustPoints.Location = new System.Drawing.Point(492, 32);
            RobustPoints.MaxValue = 100;
            RobustPoints.MinValue = 0;
            RobustPoints.Name = "RobustPoints";
            RobustPoints.NegativeInputPendingOnSelectAll = false;
            RobustPoints.NullString = "0";
            RobustPoints.Size = new System.Drawing.Size(48, 20);
            RobustPoints.TabIndex = 5;
            RobustPoints.TextAlign = HorizontalAlignment.Right;
            // 
            // _label2
            // 
            _label2.Location = new System.Drawing.Point(24, 72);
            _label2.Name = "_label2";
            _label2.Size = new System.Drawing.Size(152, 24);
            _label2.TabIndex = 4;
            _label2.Text = "Относительное расстояние до отбрасываемых точек";
            // 
            // _label1
            // 
            _label1.Location = new System.Drawing.Point(24, 32);
            _label1.Name = "_label1";
            _label1.Size = new System.Drawing.Size(152, 24);
            _label1.TabIndex = 2;
            _label1.Text = "Максимальное количество  отбрасываемых точек";
            // 
            // _tabSeries
            // 
            _tabSeries.Controls.Add(SeriesTable);
            _tabSeries.Location = new System.Drawing.Point(4, 22);
            _tabSeries.Name = "_tabSeries";
            _tabSeries.Size = new System.Drawing.Size(592, 475);
            _tabSeries.TabIndex = 0;
            _tabSeries.Text = "Серии";
            // 
            // SeriesTable
            // 
            gridBaseStyle1.Name = "Header";
            gridBaseStyle1.StyleInfo.Borders.Bottom = new GridBorder(GridBorderStyle.Solid);
            gridBaseStyle1.StyleInfo.Borders.Left = new GridBorder(GridBorderStyle.Solid);
            gridBaseStyle1.StyleInfo.Borders.Right = new GridBorder(GridBorderStyle.Solid);
            gridBaseStyle1.StyleInfo.Borders.Top = new GridBorder(GridBorderStyle.Solid);
            gridBaseStyle1.StyleInfo.CellType = "Header";
            gridBaseStyle1.StyleInfo.Font.Bold = true;
            gridBaseStyle1.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Vertical, Color.FromArgb(203, 199, 184), Color.FromArgb(238, 234, 216));
            gridBaseStyle1.StyleInfo.VerticalAlignment = GridVerticalAlignment.Middle;
            gridBaseStyle2.Name = "Column Header";
            gridBaseStyle2.StyleInfo.BaseStyle = "Header";
            gridBaseStyle2.StyleInfo.HorizontalAlignment = GridHorizontalAlignment.Center;
            gridBaseStyle3.Name = "Row Header";
            gridBaseStyle3.StyleInfo.BaseStyle = "Header";
            gridBaseStyle3.StyleInfo.HorizontalAlignment = GridHorizontalAlignment.Left;
            gridBaseStyle3.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(Syncfusion.Drawing.GradientStyle.Horizontal, Color.FromArgb(203, 199, 184), Color.FromArgb(238, 234, 216));
            gridBaseStyle4.Name = "Standard";
            gridBaseStyle4.StyleInfo.Font.Facename = "Tahoma";
            gridBaseStyle4.StyleInfo.Interior = new Syncfusion.Drawing.BrushInfo(SystemColors.Window);
            gridBaseStyle5.Name = "BaseStyle0";
            gridBaseStyle5.StyleInfo.CellType = "GridListControl";
            SeriesTable.BaseStylesMap.AddRange(new[]
                {
                    gridBaseStyle1,
                    gridBaseStyle2,
                    gridBaseStyle3,
                    gridBaseStyle4,
                    gridBaseStyle5
                });
            SeriesTable.ColCount = 7;
            SeriesTable.ColWidthEntries.AddRange(new[]
                {
                    new GridColWidth(0, 20),
                    new GridColWidth(1, 20),
                    new GridColWidth(2, 150)
                });
            SeriesTable.DefaultColWidth = 80;
            SeriesTable.DefaultRowHeight = 25;
            SeriesTable.Dock = DockStyle.Fill;
            SeriesTable.Location = new System.Drawing.Point(0, 0);
            SeriesTable.Name = "SeriesTable";
            gridRangeStyle3.Range = GridRangeInfo.EmptyRange();
            gridRangeStyle3.StyleInfo.CellType = "CheckBox";
            gridRangeStyle4.Range = GridRangeInfo.EmptyRange();
            gridRangeStyle4.StyleInfo.CellType = "ColorEdit";
            gridRangeStyle5.Range = GridRangeInfo.EmptyRange();
            gridRangeStyle5.StyleInfo.CellType = "Static";
            SeriesTable.RangeStyles.AddRange(new[]
                {
                    gridRangeStyle3,
                    gridRangeStyle4,
                    gridRangeStyle5
                });
            SeriesTable.RowCount = 5;
            SeriesTable.RowHeightEntries.AddRange(new[]
                {
                    new GridRowHeight(0, 40)
                });
            SeriesTable.Size = new System.Drawing.Size(592, 475);
            SeriesTable.SmartSizeBox = false;
            SeriesTable.TabIndex = 1;
            SeriesTable.Text = "gridControl1";
            SeriesTable.CellClick += SeriesTable_CellClick;
            SeriesTable.CurrentCellActivated += SeriesTable_CurrentCellActivated;
            // 
            // _tabFilters
            // 
            _tabFilters.Controls.Add(DataTable);
            _tabFilters.Controls.Add(_panel2);
            _tabFilters.Location = new System.Drawing.Point(4, 22);
            _tabFilters.Name = "_tabFilters";
            _tabFilters.Size = new System.Drawing.Size(592, 475);
            _tabFilters.TabIndex = 2;
            _tabFilters.Text = "Фильтры";
            // 
            // DataTable
            // 
            DataTable.ChildGroupOptions.ShowFilterBar = false;
            DataTable.Dock = DockStyle.Fill;
            DataTable.Location = new System.Drawing.Point(0, 64);
            DataTable.Name = "DataTable";
            DataTable.ShowGroupDropArea = true;
            DataTable.Size = new System.Drawing.Size(592, 411);
            DataTable.TabIndex = 0;
            DataTable.TableDescriptor.AllowEdit = false;
            DataTable.TableDescriptor.AllowNew = false;
            DataTable.TableDescriptor.AllowRemove = false;
            DataTable.TopLevelGroupOptions.ShowFilterBar = true;
            DataTable.VersionInfo = "3.201.1.0";
            DataTable.Click += DataTable_Click;
            // 
            // _panel2
            // 
            _panel2.Controls.Add(_hideFiltered);
            _panel2.Controls.Add(_tableComboBox);
            _panel2.Dock = DockStyle.Top;
            _panel2.Location = new System.Drawing.Point(0, 0);
            _panel2.Name = "_panel2";
            _panel2.Size = new System.Drawing.Size(592, 64);
            _panel2.TabIndex = 2;
            // 
            // _hideFiltered
            // 
            _hideFiltered.Location = new System.Drawing.Point(224, 16);
            _hideFiltered.Name = "_hideFiltered";
            _hideFiltered.Size = new System.Drawing.Size(208, 24);
            _hideFiltered.TabIndex = 2;
            _hideFiltered.Text = "Скрывать отфильтрованные точки";
            // 
            // _tableComboBox
            // 
            _tableComboBox.Location = new System.Drawing.Point(48, 16);
            _tableComboBox.Name = "_tableComboBox";
            _tableComboBox.Size = new System.Drawing.Size(121, 21);
            _tableComboBox.TabIndex = 1;
            _tableComboBox.Text = "comboBox1";
            _tableComboBox.SelectedIndexChanged += TableComboBox_SelectedIndexChanged;
            // 
            // _button1
            // 
            _button1.DialogResult = DialogResult.OK;
            _button1.Location = new System.Drawing.Point(48, 8);
            _button1.Name = "_button1";
            _button1.TabIndex = 1;
            _button1.Text = "ОК";
            _button1.Click += button1_Click;
            // 
            // _button2
            // 
            _button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _button2.DialogResult = DialogResult.Cancel;
            _button2.Location = new System.Drawing.Point(448, 8);
            _button2.Name = "_button2";
            _button2.TabIndex = 2;
            _button2.Text = "Отмена";
            // 
            // _panel1
            // 
            _panel1.AutoScroll = true;
            _panel1.AutoScrollMinSize = new System.Drawing.Size(256, 0);
            _panel1.BorderStyle = BorderStyle.FixedSingle;
            _panel1.Controls.Add(_button1);
            _panel1.Controls.Add(_button2);
            _panel1.Dock = DockStyle.Bottom;
            _panel1.Location = new System.Drawing.Point(0, 501);
            _panel1.Name = "_panel1";
            _panel1.Size = new System.Drawing.Size(600, 48);
            _panel1.TabIndex = 3;
            // 
            // ChartViewProperties
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(600, 549);
            Controls.Add(_tabControl1);
            Controls.Add(_panel1);
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            Name = "ChartViewProperties";
            ShowInTaskbar = false;
            Text = "Свойства слайда";
            _tabControl1.ResumeLayout(false);
            _tabPanels.ResumeLayout(false);
            ((ISupportInitialize) (PanelsTable)).EndInit();
            _tabAutoScale.ResumeLayout(false);
            _groupBox1.ResumeLayout(false);
            ((ISupportInitialize) (RobustFactor)).EndInit();
            _groupRobust.ResumeLayout(false);
            ((ISupportInitialize) (RobustLimit)).EndInit();
            ((ISupportInitialize) (RobustPoints)).EndInit();
            _tabSeries.ResumeLayout(false);
            ((ISupportInitialize) (SeriesTable)).EndInit();
            _tabFilters.ResumeLayout(false);
            ((ISupportInitialize) (DataTable)).EndInit();
            _panel2.ResumeLayout(false);
            _panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
