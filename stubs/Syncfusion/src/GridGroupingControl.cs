// Stand-in for Syncfusion's grouping grid (namespace Syncfusion.Windows.Forms.Grid.Grouping), which no
// served package holds: GridGroupingControl shows a DataTable's records (filtered and sorted by the
// engine in Grouping.cs) in a GridTableControl, with a filter bar, header sorting, conditional formats
// and the TableControl* events. Grouping by dragged headers is not done: no caller reads it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    /// <summary>
    /// Binds a DataTable to a painted grid: GridGroupingControl owns the GridTable, its
    /// GridTableDescriptor and one GridTableControl, and relays the control's clicks, edits,
    /// drop-downs and style queries to its public TableControl* events through its Raise helpers.
    /// Row changes, deletes, clears and column changes of the bound table mark the table dirty, and
    /// the Dirtied handler invalidates the control, through BeginInvoke when called off its thread
    /// and not at all while BeginUpdate calls are still open. Before painting, the control brings
    /// the table up to date and moves the current cell to its record. Each cell's style then merges
    /// the table, column and conditional-format appearances before QueryCellStyleInfo sees it.
    /// </summary>
    public delegate void GridTableControlEventHandler(object sender, GridTableControlEventArgs e);
    public delegate void GridTableControlCancelEventHandler(object sender, GridTableControlCancelEventArgs e);
    public delegate void GridTableControlCellClickEventHandler(object sender, GridTableControlCellClickEventArgs e);
    public delegate void GridTableControlCellMouseEventHandler(object sender, GridTableControlCellMouseEventArgs e);
    public delegate void GridTableControlMouseEventHandler(object sender, GridTableControlMouseEventArgs e);
    public delegate void GridTableControlCurrentCellShowingDropDownEventHandler(object sender, GridTableControlCurrentCellShowingDropDownEventArgs e);
    public delegate void GridTableControlPopupClosedEventHandler(object sender, GridTableControlPopupClosedEventArgs e);
    public delegate void GridQueryAllowSortColumnEventHandler(object sender, GridQueryAllowSortColumnEventArgs e);
    public delegate void GridTableCellStyleInfoEventHandler(object sender, GridTableCellStyleInfoEventArgs e);

    public enum GridListBoxSelectionColorOptions { None, ApplySelectionColor }
    public enum GridListBoxSelectionCurrentCellOptions { None, HideCurrentCell }

    #region event arguments

    public class GridTableControlEventArgs : EventArgs
    {
        internal GridTableControlEventArgs(GridTableControl tableControl) { TableControl = tableControl; }
        public GridTableControl TableControl { get; private set; }
    }

    public class GridTableControlCancelEventArgs : GridTableControlEventArgs
    {
        internal GridTableControlCancelEventArgs(GridTableControl tableControl) : base(tableControl) { Inner = new CancelEventArgs(); }
        public CancelEventArgs Inner { get; private set; }
    }

    public class GridTableControlCellClickEventArgs : GridTableControlEventArgs
    {
        internal GridTableControlCellClickEventArgs(GridTableControl tableControl, GridCellClickEventArgs inner) : base(tableControl) { Inner = inner; }
        public GridCellClickEventArgs Inner { get; private set; }
    }

    public class GridTableControlCellMouseEventArgs : GridTableControlEventArgs
    {
        /// <summary>
        /// Carries only the table control here; Syncfusion's version also has an Inner argument
        /// with the cell's row, column and mouse data.
        /// </summary>
        internal GridTableControlCellMouseEventArgs(GridTableControl tableControl) : base(tableControl) { }
    }

    public class GridTableControlMouseEventArgs : GridTableControlEventArgs
    {
        internal GridTableControlMouseEventArgs(GridTableControl tableControl, MouseEventArgs inner) : base(tableControl) { Inner = inner; }
        public MouseEventArgs Inner { get; private set; }
    }

    public class GridTableControlCurrentCellShowingDropDownEventArgs : GridTableControlEventArgs
    {
        /// <summary>
        /// Has no Inner here, so handlers can neither resize nor cancel the drop-down, which
        /// Syncfusion's Inner arguments allow.
        /// </summary>
        internal GridTableControlCurrentCellShowingDropDownEventArgs(GridTableControl tableControl) : base(tableControl) { }
    }

    public class GridTableControlPopupClosedEventArgs : GridTableControlEventArgs
    {
        /// <summary>
        /// Has no Inner here, so handlers cannot tell how the popup was closed; Syncfusion's Inner
        /// carries the close type.
        /// </summary>
        internal GridTableControlPopupClosedEventArgs(GridTableControl tableControl) : base(tableControl) { }
    }

    public class GridQueryAllowSortColumnEventArgs : EventArgs
    {
        internal GridQueryAllowSortColumnEventArgs(GridColumnDescriptor column, GridTableControl tableControl)
        {
            Column = column;
            TableControl = tableControl;
            AllowSort = true;
        }

        public GridColumnDescriptor Column { get; private set; }
        public GridTableControl TableControl { get; private set; }
        public bool AllowSort { get; set; }
    }

    public class GridTableCellStyleInfoEventArgs : EventArgs
    {
        internal GridTableCellStyleInfoEventArgs(GridTableCellStyleInfo style) { Style = style; }
        public GridTableCellStyleInfo Style { get; private set; }
        public GridTableCellStyleInfoIdentity TableCellIdentity { get { return Style.TableCellIdentity; } }
    }

    #endregion

    #region styles and options

    /// <summary>
    /// Holds only the display element and the column; Syncfusion's identity also gives the cell's
    /// row and column indexes and its table cell type.
    /// </summary>
    public class GridTableCellStyleInfoIdentity
    {
        internal GridTableCellStyleInfoIdentity(Element element, GridColumnDescriptor column)
        {
            DisplayElement = element;
            Column = column;
        }

        public Element DisplayElement { get; private set; }
        public GridColumnDescriptor Column { get; private set; }
    }

    public class GridTableCellStyleInfo : GridStyleInfo
    {
        public GridTableCellStyleInfoIdentity TableCellIdentity { get; internal set; }
    }

    /// <summary>Styles for all cells and for record cells, of the table, of a column or of a conditional format.</summary>
    public class GridAppearance
    {
        internal GridAppearance()
        {
            AnyCell = new GridTableCellStyleInfo();
            AnyRecordFieldCell = new GridTableCellStyleInfo();
        }

        public GridTableCellStyleInfo AnyCell { get; private set; }
        public GridTableCellStyleInfo AnyRecordFieldCell { get; private set; }
    }

    /// <summary>
    /// Only stored: with no grouping in this control there are no child groups for these values to
    /// act on, unlike Syncfusion, where they set how nested groups start and whether they show a
    /// filter bar.
    /// </summary>
    public class GridChildGroupOptionsStyleInfo
    {
        public bool IsExpandedInitialValue { get; set; }
        public bool ShowFilterBar { get; set; }
    }

    public class GridTopLevelGroupOptionsStyleInfo
    {
        private readonly Table _table;
        internal GridTopLevelGroupOptionsStyleInfo(Table table) { _table = table; }

        /// <summary>
        /// These three are only stored; nothing in this control acts on them, whereas Syncfusion
        /// shows an add-new row, a caption bar and summary rows when they are set.
        /// </summary>
        public bool ShowAddNewRecordBeforeDetails { get; set; }
        public bool ShowCaption { get; set; }
        public bool ShowSummaries { get; set; }

        public bool ShowFilterBar
        {
            get { return _table.FilterBar; }
            set
            {
                _table.FilterBar = value;
                _table.MarkDirty();
            }
        }
    }

    public class GridTableOptionsStyleInfo
    {
        internal GridTableOptionsStyleInfo()
        {
            AllowSortColumns = true;
            AllowSelection = GridSelectionFlags.Any;
        }

        /// <summary>
        /// AllowDragColumns and the three ListBoxSelection options are only stored here; in
        /// Syncfusion they enable dragging columns and list-box style record selection.
        /// </summary>
        public bool AllowDragColumns { get; set; }
        public GridSelectionFlags AllowSelection { get; set; }
        public bool AllowSortColumns { get; set; }
        public GridListBoxSelectionColorOptions ListBoxSelectionColorOptions { get; set; }
        public GridListBoxSelectionCurrentCellOptions ListBoxSelectionCurrentCellOptions { get; set; }
        public SelectionMode ListBoxSelectionMode { get; set; }
    }

    public class GridModelOptions
    {
        internal GridModelOptions() { SelectCellsMouseButtonsMask = MouseButtons.Left | MouseButtons.Right; }
        public bool NumberedRowHeaders { get; set; }
        public MouseButtons SelectCellsMouseButtonsMask { get; set; }
    }

    public class GridModelCutPaste
    {
        private readonly GridControlBase _grid;
        internal GridModelCutPaste(GridControlBase grid) { _grid = grid; }

        /// <summary>Puts the selected cells (or the current cell) on the clipboard as tab-separated text.</summary>
        public void Copy()
        {
            GridRangeInfo range = _grid.Selections.Ranges.Count > 0
                                      ? _grid.Selections.Ranges.Union()
                                      : _grid.CurrentCell.RowIndex >= 0
                                            ? GridRangeInfo.Cell(_grid.CurrentCell.RowIndex, _grid.CurrentCell.ColIndex)
                                            : new GridRangeInfo();
            string text = _grid.CopyText(range, "\t");
            if (text != null)
                Clipboard.SetDataObject(text, true);
        }
    }

    public class GridModelTextDataExchange
    {
        private readonly GridControlBase _grid;

        internal GridModelTextDataExchange(GridControlBase grid)
        {
            _grid = grid;
            ExportTabDelim = "\t";
        }

        public string ExportTabDelim { get; set; }

        /// <summary>The whole table as text, columns split by ExportTabDelim; the ranges are not looked at.</summary>
        public bool CopyTextToBuffer(out string buffer, GridRangeInfoList ranges, out int rows, out int cols)
        {
            buffer = _grid.CopyText(GridRangeInfo.Cols(1, _grid.ColTotal - 1), ExportTabDelim) ?? "";
            rows = _grid.RowTotal;
            cols = _grid.ColTotal - 1;
            return true;
        }
    }

    public class GridTableModel : GridModel
    {
        internal GridTableModel(GridControlBase grid) : base(grid)
        {
            Options = new GridModelOptions();
            CutPaste = new GridModelCutPaste(grid);
            TextDataExchange = new GridModelTextDataExchange(grid);
        }

        public GridModelOptions Options { get; private set; }
        public GridModelCutPaste CutPaste { get; private set; }
        public GridModelTextDataExchange TextDataExchange { get; private set; }

        /// <summary>Column 0 holds the row headers, so visible column k is grid column k + 1.</summary>
        public int FieldToColIndex(int field) { return field + 1; }
        public int ColIndexToField(int colIndex) { return colIndex - 1; }
    }

    #endregion

    #region descriptors

    public class GridColumnDescriptor
    {
        private readonly Action _changed;
        private string _headerText;
        private int _width = 100;
        private bool _allowFilter;
        private bool? _readOnly;

        internal GridColumnDescriptor(string name, Action changed)
        {
            Name = name;
            _changed = changed;
            Appearance = new GridAppearance();
        }

        public string Name { get; private set; }
        public GridAppearance Appearance { get; private set; }
        public string HeaderText { get { return _headerText; } set { _headerText = value; _changed(); } }
        public int Width { get { return _width; } set { _width = value; _changed(); } }
        public bool AllowFilter { get { return _allowFilter; } set { _allowFilter = value; _changed(); } }
        public bool ReadOnly { get { return _readOnly ?? false; } set { _readOnly = value; _changed(); } }
        internal bool? ReadOnlySet { get { return _readOnly; } }
    }

    public class GridColumnDescriptorCollection
    {
        private readonly List<GridColumnDescriptor> _columns = new List<GridColumnDescriptor>();
        private readonly Action _changed;
        internal GridColumnDescriptorCollection(Action changed) { _changed = changed; }

        public int Count { get { return _columns.Count; } }
        public GridColumnDescriptor this[int index] { get { return _columns[index]; } }
        public GridColumnDescriptor this[string name] { get { return _columns.Find(c => c.Name == name); } }

        /// <summary>Adds a column for the field, or gives the index of the one it has.</summary>
        public int Add(string name)
        {
            int index = _columns.FindIndex(c => c.Name == name);
            if (index >= 0)
                return index;
            _columns.Add(new GridColumnDescriptor(name, _changed));
            _changed();
            return _columns.Count - 1;
        }
    }

    public class GridVisibleColumnDescriptor
    {
        internal GridVisibleColumnDescriptor(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>The shown columns in order; until first changed, all the columns.</summary>
    public class GridVisibleColumnDescriptorCollection
    {
        private readonly GridTableDescriptor _owner;
        private List<string> _names;
        internal GridVisibleColumnDescriptorCollection(GridTableDescriptor owner) { _owner = owner; }

        private List<string> Names
        {
            get
            {
                if (_names != null)
                    return _names;
                var all = new List<string>();
                for (int i = 0; i < _owner.Columns.Count; i++)
                    all.Add(_owner.Columns[i].Name);
                return all;
            }
        }

        private List<string> Own() { return _names ?? (_names = Names); }

        public int Count { get { return Names.Count; } }
        public GridVisibleColumnDescriptor this[int index] { get { return new GridVisibleColumnDescriptor(Names[index]); } }
        public bool Contains(string name) { return Names.Contains(name); }
        public int IndexOf(string name) { return Names.IndexOf(name); }

        public int Add(string name)
        {
            int index = Own().IndexOf(name);
            if (index >= 0)
                return index;
            _names.Add(name);
            _owner.OnChanged();
            return _names.Count - 1;
        }

        public void Remove(string name)
        {
            Own().Remove(name);
            _owner.OnChanged();
        }

        public void Clear()
        {
            Own().Clear();
            _owner.OnChanged();
        }

        public void Move(int from, int to)
        {
            string name = Own()[from];
            _names.RemoveAt(from);
            _names.Insert(to, name);
            _owner.OnChanged();
        }
    }

    /// <summary>Colours the records that match Expression; the expression is read whenever the grid paints.</summary>
    public class GridConditionalFormatDescriptor
    {
        public GridConditionalFormatDescriptor()
        {
            Appearance = new GridAppearance();
            Expression = "";
        }

        public string Expression { get; set; }
        public GridAppearance Appearance { get; private set; }
    }

    public class GridConditionalFormatDescriptorCollection
    {
        internal readonly List<GridConditionalFormatDescriptor> Items = new List<GridConditionalFormatDescriptor>();
        private readonly Action _changed;
        internal GridConditionalFormatDescriptorCollection(Action changed) { _changed = changed; }

        public int Add(GridConditionalFormatDescriptor format)
        {
            Items.Add(format);
            _changed();
            return Items.Count - 1;
        }
    }

    public class GridTableDescriptor : TableDescriptor
    {
        internal GridTableDescriptor()
        {
            Columns = new GridColumnDescriptorCollection(OnChanged);
            VisibleColumns = new GridVisibleColumnDescriptorCollection(this);
            ConditionalFormats = new GridConditionalFormatDescriptorCollection(OnChanged);
        }

        public bool AllowEdit { get; set; }
        /// <summary>
        /// AllowNew and AllowRemove are only stored; this control offers no add-new row and no
        /// record deletion, unlike Syncfusion, which acts on both.
        /// </summary>
        public bool AllowNew { get; set; }
        public bool AllowRemove { get; set; }
        public GridColumnDescriptorCollection Columns { get; private set; }
        public GridVisibleColumnDescriptorCollection VisibleColumns { get; private set; }
        public GridConditionalFormatDescriptorCollection ConditionalFormats { get; private set; }

        /// <summary>Gives each field of the table a column, in the table's order; the columns it has stay as they are.</summary>
        internal void Bind(DataTable table)
        {
            if (table != null)
                foreach (DataColumn column in table.Columns)
                    Columns.Add(column.ColumnName);
        }

        internal GridColumnDescriptor ColumnOf(string name)
        {
            return Columns[name] ?? new GridColumnDescriptor(name, OnChanged);
        }
    }

    public class GridEngine : Engine
    {
        internal GridEngine(Table table) : base(table) { }
    }

    public class GridTable : Table
    {
        internal GridTable() { }
    }

    public class GridGroupDropArea : Control
    {
        private string _text = "";

        internal GridGroupDropArea()
        {
            Height = 30;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public string DragColumnHeaderText { get { return _text; } set { _text = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.ControlDark);
            TextRenderer.DrawText(e.Graphics, _text, Font, ClientRectangle, SystemColors.ControlLightLight,
                                  TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }
    }

    #endregion

    /// <summary>The grid of the grouping control: row 0 the column headers, then the filter bar when shown, then the records.</summary>
    public class GridTableControl : GridControlBase
    {
        private readonly GridGroupingControl _owner;
        private readonly GridTableModel _model;
        private int _version = -1;
        private string _filterColumn;

        internal GridTableControl(GridGroupingControl owner)
        {
            _owner = owner;
            _model = new GridTableModel(this);
            owner.Table.SelectRecord = SelectRecord;
            ComboRenderer.Picked += FilterPicked;
        }

        public GridGroupingControl GroupingControl { get { return _owner; } }
        public GridTable Table { get { return _owner.Table; } }
        public GridTableDescriptor TableDescriptor { get { return _owner.TableDescriptor; } }
        internal GridTableModel TableModel { get { return _model; } }

        private GridColumnDescriptor Column(int col) { return TableDescriptor.ColumnOf(TableDescriptor.VisibleColumns[col - 1].Name); }

        internal override GridModel ModelCore { get { return _model; } }
        internal override int RowTotal { get { return Table.Shown.Count; } }
        internal override int ColTotal { get { return TableDescriptor.VisibleColumns.Count + 1; } }
        internal override int FrozenRows { get { return Table.FilterBar ? 2 : 1; } }
        /// <summary>
        /// Every row here is 21 pixels high, headers and filter bar included, while Syncfusion
        /// takes row heights from its model, where they can differ from row to row.
        /// </summary>
        internal override int RowHeightAt(int row) { return 21; }
        internal override void ResizeCol(int col, int width) { if (col > 0) Column(col).Width = width; }
        internal override MouseButtons SelectButtons { get { return _model.Options.SelectCellsMouseButtonsMask; } }
        internal override bool AllowMouseSelection { get { return _owner.TableOptions.AllowSelection != GridSelectionFlags.None; } }
        internal override bool CopyRow(int row) { return Table.Shown[row].Kind != DisplayElementKind.FilterBar; }
        internal override bool CanEdit(int row, int col, GridStyleInfo style) { return TableDescriptor.AllowEdit && !style.ReadOnly; }

        internal override int ColWidthAt(int col)
        {
            if (col > 0)
                return Column(col).Width;
            return _model.Options.NumberedRowHeaders ? 12 + 7 * (RowTotal - FrozenRows).ToString(CultureInfo.InvariantCulture).Length : 18;
        }

        /// <summary>After the records were rebuilt the current cell follows its record, or stays on its row.</summary>
        internal override void BeforePaint()
        {
            Table.Ensure();
            if (Table.Version == _version)
                return;
            _version = Table.Version;
            int row = CurrentCell.RowIndex;
            if (row < 0)
                return;
            int index = Table.CurrentRecord != null ? Table.Shown.IndexOf(Table.CurrentRecord) : -1;
            if (index >= 0)
                CurrentCell.RowIndex = index;
            else if (row >= FrozenRows && Math.Min(row, RowTotal - 1) >= FrozenRows)
            {
                CurrentCell.RowIndex = Math.Min(row, RowTotal - 1);
                Table.CurrentRecord = Table.Shown[CurrentCell.RowIndex].GetRecord();
            }
            else if (row >= FrozenRows)
                CurrentCell.Deactivate(true);
            if (CurrentCell.ColIndex >= ColTotal)
                CurrentCell.Deactivate(true);
        }

        internal override GridStyleInfo StyleAt(int row, int col)
        {
            Element element = Table.DisplayElements[row];
            GridColumnDescriptor column = col > 0 && col < ColTotal ? Column(col) : null;
            var style = new GridTableCellStyleInfo {TableCellIdentity = new GridTableCellStyleInfoIdentity(element, column)};
            DisplayElementKind kind = element == null ? DisplayElementKind.None : element.Kind;
            if (column == null || kind == DisplayElementKind.ColumnHeader)
            {
                style.CellType = "Header";
                style.Text = column != null ? HeaderOf(column)
                             : kind == DisplayElementKind.Record && _model.Options.NumberedRowHeaders ? (row - FrozenRows + 1).ToString(CultureInfo.CurrentCulture) : "";
            }
            else if (kind == DisplayElementKind.FilterBar)
            {
                style.CellType = column.AllowFilter ? "ComboBox" : "Static";
                style.Text = column.AllowFilter ? FilterText(column.Name) : "";
            }
            else
            {
                style.MergeFrom(_owner.Appearance.AnyCell);
                style.MergeFrom(_owner.Appearance.AnyRecordFieldCell);
                style.MergeFrom(column.Appearance.AnyCell);
                style.MergeFrom(column.Appearance.AnyRecordFieldCell);
                if (column.ReadOnlySet.HasValue)
                    style.ReadOnly = column.ReadOnly;
                Record record = element.GetRecord();
                foreach (GridConditionalFormatDescriptor format in TableDescriptor.ConditionalFormats.Items)
                    if (RecordExpression.Matches(format.Expression, record))
                        style.MergeFrom(format.Appearance.AnyCell);
                style.CellValue = record.GetValue(column.Name);
            }
            _owner.RaiseQueryCellStyleInfo(new GridTableCellStyleInfoEventArgs(style));
            return style;
        }

        private string HeaderOf(GridColumnDescriptor column)
        {
            DataTable source = Table.Source;
            if (column.HeaderText != null)
                return column.HeaderText;
            return source != null && source.Columns.Contains(column.Name) ? source.Columns[column.Name].Caption : column.Name;
        }

        private string FilterText(string name)
        {
            foreach (RecordFilterDescriptor filter in TableDescriptor.RecordFilters)
                if (filter.Name == name)
                    return filter.Conditions.Count == 1 && filter.Conditions[0].CompareOperator == FilterCompareOperator.Equals
                               ? filter.Conditions[0].CompareText
                               : "(Custom)";
            return "";
        }

        internal override void PaintExtra(Graphics g, int row, int col, Rectangle bounds)
        {
            if (row != 0 || col == 0)
                return;
            foreach (SortColumnDescriptor sort in TableDescriptor.SortedColumns)
                if (sort.Name == Column(col).Name)
                {
                    int x = bounds.Right - 12, y = bounds.Top + bounds.Height / 2;
                    Point[] arrow = sort.SortDirection == ListSortDirection.Ascending
                                        ? new[] {new Point(x, y + 3), new Point(x + 8, y + 3), new Point(x + 4, y - 3)}
                                        : new[] {new Point(x, y - 3), new Point(x + 8, y - 3), new Point(x + 4, y + 3)};
                    g.FillPolygon(SystemBrushes.ControlDark, arrow);
                }
        }

        /// <summary>A header click sorts by the column, ascending and then descending, unless a handler forbids it.</summary>
        internal override void HeaderClicked(int col)
        {
            if (!_owner.TableOptions.AllowSortColumns)
                return;
            GridColumnDescriptor column = Column(col);
            var e = new GridQueryAllowSortColumnEventArgs(column, this);
            _owner.RaiseQueryAllowSortColumn(e);
            if (!e.AllowSort)
                return;
            SortColumnDescriptorCollection sorted = TableDescriptor.SortedColumns;
            ListSortDirection direction = sorted.Count == 1 && sorted[0].Name == column.Name
                                          && sorted[0].SortDirection == ListSortDirection.Ascending
                                              ? ListSortDirection.Descending
                                              : ListSortDirection.Ascending;
            sorted.Clear();
            sorted.Add(column.Name, direction);
        }

        internal override void CurrentCellMoved()
        {
            Element element = Table.DisplayElements[CurrentCell.RowIndex];
            if (element != null && element.GetRecord() != null)
                Table.CurrentRecord = element.GetRecord();
        }

        private void SelectRecord(Record record, bool select)
        {
            int row = Table.Shown.IndexOf(record);
            if (row >= 0)
                Selections.SelectRange(GridRangeInfo.Row(row), select);
        }

        /// <summary>A click on a check box cell writes the new state into the DataRow, between CurrentCellChanging and CurrentCellChanged.</summary>
        internal override void ToggleCheck(int row, int col, GridStyleInfo style)
        {
            Record record = Table.DisplayElements[row].GetRecord();
            if (record == null || !CanEdit(row, col, style) || _owner.RaiseCancel(_owner.StartEditing, this)
                || _owner.RaiseCancel(_owner.CurrentCellChanging, this))
                return;
            string name = Column(col).Name;
            bool check = !IsChecked(style);
            DataColumn column = record.Row.Table.Columns[name];
            if (column == null)
                return;
            GridCheckBoxCellInfo options = style.CheckBoxOptions;
            record.Row[name] = column.DataType == typeof(bool) ? (object)check
                               : Convert.ChangeType(check ? options.CheckedValue : options.UncheckedValue, column.DataType, CultureInfo.CurrentCulture);
            _owner.Raise(_owner.CurrentCellChanged, this);
        }

        /// <summary>
        /// A click in the filter bar drops down the column's values after "(All)", "(Custom)" and "(Empty)";
        /// ShowingDropDown lets handlers change the list first.
        /// </summary>
        internal override bool OpenDropDown(int row, int col)
        {
            Element element = Table.DisplayElements[row];
            if (element == null || element.Kind != DisplayElementKind.FilterBar || col < 1 || !Column(col).AllowFilter)
                return false;
            _filterColumn = Column(col).Name;
            var values = new SortedDictionary<string, object>();
            foreach (Record record in Table.ByRow.Values)
            {
                object value = record.GetValue(_filterColumn);
                string text = Convert.ToString(value, CultureInfo.CurrentCulture);
                if (!string.IsNullOrEmpty(text))
                    values[text] = value;
            }
            var ordered = new List<KeyValuePair<string, object>>(values);
            ordered.Sort((a, b) => Syncfusion.Grouping.Table.CompareValues(a.Value, b.Value));
            GridComboBoxCellRenderer renderer = ComboRenderer;
            renderer.Initialize(row, col);
            ListBox list = renderer.ListBoxPart;
            list.Font = Font;
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(new object[] {"(All)", "(Custom)", "(Empty)"});
            foreach (KeyValuePair<string, object> pair in ordered)
                list.Items.Add(pair.Key);
            list.EndUpdate();
            list.SelectedIndex = -1;
            _owner.RaiseShowingDropDown(new GridTableControlCurrentCellShowingDropDownEventArgs(this));
            int height = Math.Min(list.Items.Count, 15) * list.ItemHeight + 4;
            renderer.ShowPopup(list, new Size(Math.Max(CellBounds(row, col).Width, 160), height), (s, e) => PopupClosed());
            return true;
        }

        private void FilterPicked(object sender, EventArgs e)
        {
            var list = (ListBox)sender;
            int index = list.SelectedIndex;
            // Picking "(Custom)" (index 1) only closes the popup here; Syncfusion opens a dialog
            // for entering a custom filter condition.
            if (index >= 0 && index != 1)
            {
                RecordFilterDescriptorCollection filters = TableDescriptor.RecordFilters;
                filters.Remove(_filterColumn);
                if (index >= 2)
                    filters.Add(new RecordFilterDescriptor(_filterColumn, new FilterCondition(FilterCompareOperator.Equals,
                                                                                              index == 2 ? null : list.Items[index])));
            }
            ComboRenderer.ClosePopup();
        }

        private void PopupClosed()
        {
            MethodInvoker raise = () => _owner.RaiseCloseDropDown(new GridTableControlPopupClosedEventArgs(this));
            if (IsHandleCreated)
                BeginInvoke(raise);
            else
                raise();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _owner.RaiseMouseDown(new GridTableControlMouseEventArgs(this, e));
            base.OnMouseDown(e);
        }

        internal override void RaiseCellClick(GridCellClickEventArgs e)
        {
            base.RaiseCellClick(e);
            _owner.RaiseCellClick(new GridTableControlCellClickEventArgs(this, e), false);
        }

        internal override void RaiseCellDoubleClick(GridCellClickEventArgs e)
        {
            _owner.RaiseCellClick(new GridTableControlCellClickEventArgs(this, e), true);
        }

        internal override void RaiseCellMouseDown(int row, int col, MouseEventArgs e)
        {
            _owner.RaiseCellMouseDown(new GridTableControlCellMouseEventArgs(this));
        }

        internal override void RaiseCurrentCellActivated()
        {
            base.RaiseCurrentCellActivated();
            _owner.Raise(_owner.CurrentCellActivated, this);
        }

        internal override bool CancelStartEditing() { return _owner.RaiseCancel(_owner.StartEditing, this); }
    }

    /// <summary>
    /// Shows a DataTable (DataSource) through its table descriptor: columns, filters, sorts, conditional
    /// formats. The descriptor outlives a new DataSource; ResetTableDescriptor starts a fresh one.
    /// </summary>
    public class GridGroupingControl : UserControl, ISupportInitialize
    {
        private readonly GridTable _table = new GridTable();
        private readonly GridEngine _engine;
        private readonly GridTableControl _tableControl;
        private readonly GridGroupDropArea _dropArea = new GridGroupDropArea();
        private GridTableDescriptor _descriptor;
        private object _dataSource;
        private DataTable _bound;
        private int _updating;
        private bool _showGroupDropArea;

        internal GridTableControlEventHandler CurrentCellActivated, CurrentCellChanged;
        internal GridTableControlCancelEventHandler StartEditing, CurrentCellChanging;

        public GridGroupingControl()
        {
            _engine = new GridEngine(_table);
            Appearance = new GridAppearance();
            ChildGroupOptions = new GridChildGroupOptionsStyleInfo();
            TopLevelGroupOptions = new GridTopLevelGroupOptionsStyleInfo(_table);
            TableOptions = new GridTableOptionsStyleInfo();
            UseDescriptor(new GridTableDescriptor());
            _tableControl = new GridTableControl(this) {Dock = DockStyle.Fill};
            _dropArea.Dock = DockStyle.Top;
            _dropArea.Visible = false;
            Controls.Add(_tableControl);
            Controls.Add(_dropArea);
            _table.Dirtied += (s, e) => Repaint();
            ContextMenuChanged += (s, e) => _tableControl.ContextMenu = ContextMenu;
        }

        #region events

        public event GridTableControlCellClickEventHandler TableControlCellClick;
        public event GridTableControlCellClickEventHandler TableControlCellDoubleClick;
        public event GridTableControlMouseEventHandler TableControlMouseDown;
        public event GridTableControlCurrentCellShowingDropDownEventHandler TableControlCurrentCellShowingDropDown;
        public event GridTableControlPopupClosedEventHandler TableControlCurrentCellCloseDropDown;
        public event GridQueryAllowSortColumnEventHandler TableControlQueryAllowSortColumn;
        public event GridTableCellStyleInfoEventHandler QueryCellStyleInfo;
        public event GridTableControlEventHandler TableControlCurrentCellActivated { add { CurrentCellActivated += value; } remove { CurrentCellActivated -= value; } }
        public event GridTableControlEventHandler TableControlCurrentCellChanged { add { CurrentCellChanged += value; } remove { CurrentCellChanged -= value; } }
        public event GridTableControlCancelEventHandler TableControlCurrentCellChanging { add { CurrentCellChanging += value; } remove { CurrentCellChanging -= value; } }
        public event GridTableControlCancelEventHandler TableControlCurrentCellStartEditing { add { StartEditing += value; } remove { StartEditing -= value; } }

        public event GridTableControlCellMouseEventHandler TableControlCellMouseDown;

        internal void Raise(GridTableControlEventHandler handler, GridTableControl tableControl)
        {
            if (handler != null)
                handler(this, new GridTableControlEventArgs(tableControl));
        }

        internal bool RaiseCancel(GridTableControlCancelEventHandler handler, GridTableControl tableControl)
        {
            var e = new GridTableControlCancelEventArgs(tableControl);
            if (handler != null)
                handler(this, e);
            return e.Inner.Cancel;
        }

        internal void RaiseCellClick(GridTableControlCellClickEventArgs e, bool twice)
        {
            GridTableControlCellClickEventHandler handler = twice ? TableControlCellDoubleClick : TableControlCellClick;
            if (handler != null)
                handler(this, e);
        }

        internal void RaiseCellMouseDown(GridTableControlCellMouseEventArgs e) { if (TableControlCellMouseDown != null) TableControlCellMouseDown(this, e); }
        internal void RaiseMouseDown(GridTableControlMouseEventArgs e) { if (TableControlMouseDown != null) TableControlMouseDown(this, e); }
        internal void RaiseShowingDropDown(GridTableControlCurrentCellShowingDropDownEventArgs e) { if (TableControlCurrentCellShowingDropDown != null) TableControlCurrentCellShowingDropDown(this, e); }
        internal void RaiseCloseDropDown(GridTableControlPopupClosedEventArgs e) { if (TableControlCurrentCellCloseDropDown != null) TableControlCurrentCellCloseDropDown(this, e); }
        internal void RaiseQueryAllowSortColumn(GridQueryAllowSortColumnEventArgs e) { if (TableControlQueryAllowSortColumn != null) TableControlQueryAllowSortColumn(this, e); }
        internal void RaiseQueryCellStyleInfo(GridTableCellStyleInfoEventArgs e) { if (QueryCellStyleInfo != null) QueryCellStyleInfo(this, e); }

        #endregion

        public GridAppearance Appearance { get; private set; }
        public GridChildGroupOptionsStyleInfo ChildGroupOptions { get; private set; }
        public GridTopLevelGroupOptionsStyleInfo TopLevelGroupOptions { get; private set; }
        public GridTableOptionsStyleInfo TableOptions { get; private set; }
        public GridTableDescriptor TableDescriptor { get { return _descriptor; } }
        public GridTable Table { get { return _table; } }
        public GridEngine Engine { get { return _engine; } }
        public GridTableControl TableControl { get { return _tableControl; } }
        public GridTableModel TableModel { get { return _tableControl.TableModel; } }
        public GridGroupDropArea GridGroupDropArea { get { return _dropArea; } }
        public string VersionInfo { get; set; }

        public bool ShowGroupDropArea
        {
            get { return _showGroupDropArea; }
            set { _dropArea.Visible = _showGroupDropArea = value; }
        }

        /// <summary>The bound DataTable; it may be set from any thread, the grid repaints on its own.</summary>
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_bound != null)
                    Listen(_bound, false);
                _dataSource = value;
                // Only a DataTable is bound. Any other value is kept for the getter while the
                // table gets no source, whereas Syncfusion also binds a DataView, a DataSet or a
                // list.
                _bound = value as DataTable;
                if (_bound != null)
                    Listen(_bound, true);
                _descriptor.Bind(_bound);
                _table.Source = _bound;
                _table.MarkDirty();
            }
        }

        public void ResetTableDescriptor()
        {
            UseDescriptor(new GridTableDescriptor());
            _descriptor.Bind(_bound);
        }

        public void BeginUpdate() { _updating++; }

        /// <summary>
        /// The argument is ignored: once the outermost call ends, the table is marked dirty either
        /// way, whereas Syncfusion's EndUpdate(bool) invalidates the grid only when the argument is
        /// true.
        /// </summary>
        public void EndUpdate(bool invalidate)
        {
            _updating = Math.Max(0, _updating - 1);
            if (_updating == 0)
                _table.MarkDirty();
        }

        public void CancelEdit()
        {
            if (_tableControl.IsHandleCreated && _tableControl.InvokeRequired)
                _tableControl.BeginInvoke((MethodInvoker)(() => _tableControl.EndEdit(false)));
            else
                _tableControl.EndEdit(false);
        }

        public void BeginInit() { }
        public void EndInit() { }

        private void UseDescriptor(GridTableDescriptor descriptor)
        {
            _descriptor = descriptor;
            _table.Descriptor = descriptor;
        }

        private void Listen(DataTable table, bool on)
        {
            if (on)
            {
                table.RowChanged += DataChanged;
                table.RowDeleted += DataChanged;
                table.TableCleared += DataChanged;
                table.Columns.CollectionChanged += ColumnsChanged;
            }
            else
            {
                table.RowChanged -= DataChanged;
                table.RowDeleted -= DataChanged;
                table.TableCleared -= DataChanged;
                table.Columns.CollectionChanged -= ColumnsChanged;
            }
        }

        private void DataChanged(object sender, EventArgs e) { _table.MarkDirty(); }

        private void ColumnsChanged(object sender, CollectionChangeEventArgs e)
        {
            _descriptor.Bind(_bound);
            _table.MarkDirty();
        }

        private void Repaint()
        {
            if (_tableControl == null || _updating > 0)
                return;
            if (_tableControl.IsHandleCreated && _tableControl.InvokeRequired)
                _tableControl.BeginInvoke((MethodInvoker)_tableControl.Invalidate);
            else
                _tableControl.Invalidate();
        }
    }
}
