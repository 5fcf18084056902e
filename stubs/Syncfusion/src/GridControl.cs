// Stand-in for Syncfusion's GridControl, its cell models and renderers (namespace
// Syncfusion.Windows.Forms.Grid), which no served package holds: a grid of cells with live styles,
// built on the painted core in GridControlBase.cs. Only the members the project calls are public.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// Imitates the library's grid on plain Windows Forms. GridControl keeps cell styles, column
    /// styles, sizes and counts in dictionaries and hands them to the painted core through its
    /// internal overrides. The drop-down renderers open their content in a ToolStripDropDown under
    /// the cell. Several designer-facing members here only store what they are given.
    /// </summary>
    public class GridModel
    {
        internal readonly GridControlBase Grid;
        internal GridModel(GridControlBase grid) { Grid = grid; }
    }

    public abstract class GridCellModelBase
    {
        protected GridCellModelBase(GridModel grid)
        {
        }

        protected GridCellModelBase(SerializationInfo info, StreamingContext context)
        {
        }

        public abstract GridCellRendererBase CreateRenderer(GridControlBase control);
    }

    public class GridDropDownCellModel : GridCellModelBase
    {
        protected GridDropDownCellModel(GridModel grid) : base(grid) { }
        protected GridDropDownCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridDropDownCellRenderer(control, this); }
    }

    public class GridDropDownGridCellModel : GridDropDownCellModel
    {
        protected GridDropDownGridCellModel(GridModel grid) : base(grid) { }
        protected GridDropDownGridCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridDropDownGridCellRenderer(control, this); }
    }

    /// <summary>Works a cell type on one grid; CurrentStyle is the style of the cell it was last set up for.</summary>
    public class GridCellRendererBase
    {
        internal readonly GridControlBase Grid;
        internal int RowIndex = -1, ColIndex = -1;

        public GridCellRendererBase(GridControlBase grid, GridCellModelBase cellModel)
        {
            Grid = grid;
            Model = cellModel;
        }

        public GridCellModelBase Model { get; private set; }
        public GridStyleInfo CurrentStyle { get; private set; }

        internal void Initialize(int rowIndex, int colIndex) { OnInitialize(rowIndex, colIndex); }

        protected virtual void OnInitialize(int rowIndex, int colIndex)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
            CurrentStyle = Grid.StyleAt(rowIndex, colIndex);
        }
    }

    public class GridCellButton
    {
        /// <summary>
        /// The owner is ignored and this button draws nothing. The painted core draws a combo
        /// button for every drop-down cell by itself, so setting DropDownButton has no effect in
        /// this stub.
        /// </summary>
        internal GridCellButton(GridCellRendererBase owner) { }
    }

    public class GridCellComboBoxButton : GridCellButton
    {
        public GridCellComboBoxButton(GridCellRendererBase owner) : base(owner) { }
    }

    /// <summary>A cell with a button that drops down a popup under the cell.</summary>
    public class GridDropDownCellRenderer : GridCellRendererBase
    {
        private PopupControlContainer _container;
        private ToolStripDropDown _popup;

        public GridDropDownCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

        public bool DisableTextBox { get; set; }
        public GridCellButton DropDownButton { get; set; }
        public PopupControlContainer DropDownContainer { get { return _container; } }

        protected virtual void InitializeDropDownContainer()
        {
            _container = new PopupControlContainer();
        }

        internal virtual void ShowDropDown(int row, int col)
        {
            if (_container == null)
                InitializeDropDownContainer();
            Initialize(row, col);
            ShowPopup(_container, new Size(Math.Max(Grid.CellBounds(row, col).Width, 180), 200), null);
        }

        internal void ShowPopup(Control content, Size size, EventHandler closed)
        {
            Rectangle cell = Grid.CellBounds(RowIndex, ColIndex);
            var popup = new ToolStripDropDown {Padding = Padding.Empty};
            var host = new ToolStripControlHost(content) {Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = size};
            popup.Items.Add(host);
            popup.Closed += (s, e) =>
                {
                    popup.Items.Remove(host);
                    content.Parent = null;
                    if (_popup == popup)
                        _popup = null;
                    Grid.Invalidate();
                    if (closed != null)
                        closed(this, EventArgs.Empty);
                };
            _popup = popup;
            popup.Show(Grid, new Point(cell.Left, cell.Bottom));
            content.Location = Point.Empty; // Mono's host offsets the control inside the popup
        }

        internal void ClosePopup()
        {
            if (_popup != null)
                _popup.Close();
        }
    }

    /// <summary>A combo box cell; ListBoxPart is the list its drop-down shows.</summary>
    public class GridComboBoxCellRenderer : GridDropDownCellRenderer
    {
        private readonly PickList _list = new PickList {BorderStyle = BorderStyle.FixedSingle, IntegralHeight = false};

        public GridComboBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

        public ListBox ListBoxPart { get { return _list; } }

        internal event EventHandler Picked
        {
            add { _list.Picked += value; }
            remove { _list.Picked -= value; }
        }

        /// <summary>Raises Click for the handlers first, then reports the pick.</summary>
        private sealed class PickList : ListBox
        {
            internal event EventHandler Picked;

            protected override void OnClick(EventArgs e)
            {
                base.OnClick(e);
                if (Picked != null)
                    Picked(this, e);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                base.OnKeyDown(e);
                if (e.KeyCode == Keys.Enter)
                    OnClick(e);
            }
        }
    }

    /// <summary>A drop-down cell whose popup holds the grid that CreateInnerControl gives; a click in that grid closes it.</summary>
    public class GridDropDownGridCellRenderer : GridDropDownCellRenderer
    {
        private readonly List<GridControlBase> _hooked = new List<GridControlBase>();

        public GridDropDownGridCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

        protected override void OnInitialize(int rowIndex, int colIndex)
        {
            base.OnInitialize(rowIndex, colIndex);
            GridControlBase inner;
            Control control = CreateInnerControl(out inner);
            if (control.Parent != DropDownContainer)
            {
                DropDownContainer.Controls.Clear();
                DropDownContainer.Controls.Add(control);
            }
            if (inner != null && !_hooked.Contains(inner))
            {
                _hooked.Add(inner);
                inner.CellClick += (s, e) => ClosePopup();
            }
        }

        protected virtual Control CreateInnerControl(out GridControlBase grid)
        {
            grid = new GridControl {Dock = DockStyle.Fill};
            return grid;
        }
    }

    #region GridControl helpers

    public class GridProperties
    {
        private readonly GridControl _grid;
        private bool _colHeaders = true, _rowHeaders = true;
        internal GridProperties(GridControl grid) { _grid = grid; }
        public bool ColHeaders { get { return _colHeaders; } set { _colHeaders = value; _grid.Relayout(); } }
        public bool RowHeaders { get { return _rowHeaders; } set { _rowHeaders = value; _grid.Relayout(); } }
    }

    public class GridRowColSizeIndexer
    {
        private readonly Dictionary<int, int> _sizes;
        private readonly Func<int> _default;
        private readonly Action _changed;

        internal GridRowColSizeIndexer(Dictionary<int, int> sizes, Func<int> defaultSize, Action changed)
        {
            _sizes = sizes;
            _default = defaultSize;
            _changed = changed;
        }

        public int this[int index]
        {
            get
            {
                int size;
                return _sizes.TryGetValue(index, out size) ? size : _default();
            }
            set
            {
                _sizes[index] = value;
                _changed();
            }
        }
    }

    public class GridStyleInfoColIndexer
    {
        private readonly GridControl _grid;
        internal GridStyleInfoColIndexer(GridControl grid) { _grid = grid; }
        public GridStyleInfo this[int col] { get { return _grid.ColStyle(col); } }
    }

    public class GridColWidth
    {
        internal readonly int Index, Width;
        public GridColWidth(int index, int width) { Index = index; Width = width; }
    }

    public class GridRowHeight
    {
        internal readonly int Index, Height;
        public GridRowHeight(int index, int height) { Index = index; Height = height; }
    }

    public class GridColWidthCollection
    {
        private readonly GridControl _grid;
        internal GridColWidthCollection(GridControl grid) { _grid = grid; }
        public void AddRange(GridColWidth[] widths) { foreach (GridColWidth w in widths) _grid.ColWidths[w.Index] = w.Width; }
    }

    public class GridRowHeightCollection
    {
        private readonly GridControl _grid;
        internal GridRowHeightCollection(GridControl grid) { _grid = grid; }
        public void AddRange(GridRowHeight[] heights) { foreach (GridRowHeight h in heights) _grid.RowHeights[h.Index] = h.Height; }
    }

    public class GridRangeStyle
    {
        public GridRangeStyle() { StyleInfo = new GridStyleInfo(); }
        public GridRangeInfo Range { get; set; }
        public GridStyleInfo StyleInfo { get; private set; }
    }

    public class GridRangeStyleCollection
    {
        private readonly GridControl _grid;
        internal GridRangeStyleCollection(GridControl grid) { _grid = grid; }

        /// <summary>Gives the cells of each range the range's style.</summary>
        public void AddRange(GridRangeStyle[] styles)
        {
            foreach (GridRangeStyle style in styles)
                for (int r = 0; r <= _grid.RowCount && style.Range != null && !style.Range.IsEmpty; r++)
                    for (int c = 0; c <= _grid.ColCount; c++)
                        if (style.Range.Contains(r, c))
                            _grid[r, c].MergeFrom(style.StyleInfo);
        }
    }

    /// <summary>Named styles of the designer ("Header", "Standard"...); the grid draws its own header look.</summary>
    public class GridBaseStyle
    {
        public GridBaseStyle() { StyleInfo = new GridStyleInfo(); }
        public string Name { get; set; }
        public GridStyleInfo StyleInfo { get; private set; }
    }

    public class GridBaseStylesMap
    {
        private readonly List<GridBaseStyle> _styles = new List<GridBaseStyle>();
        internal GridBaseStylesMap() { }
        /// <summary>
        /// The styles are only kept and no cell reads them, so a "Standard" or "Header" style
        /// changes nothing here. In the library, cells inherit from the base styles of this map.
        /// </summary>
        public void AddRange(GridBaseStyle[] styles) { _styles.AddRange(styles); }
    }

    #endregion

    /// <summary>
    /// A grid of RowCount x ColCount cells plus the header row 0 and header column 0. grid[r, c] is the
    /// cell's own style object, made on first use; what it does not set comes from ColStyles[c], then TableStyle.
    /// </summary>
    public class GridControl : GridControlBase, ISupportInitialize
    {
        private readonly Dictionary<long, GridStyleInfo> _cells = new Dictionary<long, GridStyleInfo>();
        private readonly Dictionary<int, GridStyleInfo> _colStyles = new Dictionary<int, GridStyleInfo>();
        private readonly Dictionary<int, int> _colWidths = new Dictionary<int, int>(), _rowHeights = new Dictionary<int, int>();
        private readonly GridStyleInfo _header = new GridStyleInfo {CellType = "Header"};
        private readonly GridModel _model;
        private int _rowCount, _colCount, _defaultColWidth = 64, _defaultRowHeight = 20;

        public GridControl()
        {
            _model = new GridModel(this);
            TableStyle = new GridStyleInfo {Changed = Relayout};
            Properties = new GridProperties(this);
            ColStyles = new GridStyleInfoColIndexer(this);
            ColWidths = new GridRowColSizeIndexer(_colWidths, () => _defaultColWidth, Relayout);
            RowHeights = new GridRowColSizeIndexer(_rowHeights, () => _defaultRowHeight, Relayout);
            ColWidthEntries = new GridColWidthCollection(this);
            RowHeightEntries = new GridRowHeightCollection(this);
            RangeStyles = new GridRangeStyleCollection(this);
            BaseStylesMap = new GridBaseStylesMap();
        }

        public GridStyleInfo this[int rowIndex, int colIndex]
        {
            get
            {
                long key = ((long)rowIndex << 32) | (uint)colIndex;
                GridStyleInfo style;
                if (!_cells.TryGetValue(key, out style))
                    _cells[key] = style = new GridStyleInfo {Fallback = FallbackOf(rowIndex, colIndex), Changed = Relayout};
                return style;
            }
        }

        public int RowCount
        {
            get { return _rowCount; }
            set
            {
                _rowCount = Math.Max(0, value);
                foreach (long key in new List<long>(_cells.Keys))
                    if (key >> 32 > _rowCount)
                        _cells.Remove(key);
                if (CurrentCell.RowIndex > _rowCount)
                    CurrentCell.Deactivate(true);
                Relayout();
            }
        }

        public int ColCount
        {
            get { return _colCount; }
            set
            {
                _colCount = Math.Max(0, value);
                Relayout();
            }
        }

        public int DefaultColWidth { get { return _defaultColWidth; } set { _defaultColWidth = value; Relayout(); } }
        public int DefaultRowHeight { get { return _defaultRowHeight; } set { _defaultRowHeight = value; Relayout(); } }
        public GridStyleInfo TableStyle { get; private set; }
        public GridStyleInfoColIndexer ColStyles { get; private set; }
        public GridRowColSizeIndexer ColWidths { get; private set; }
        public GridRowColSizeIndexer RowHeights { get; private set; }
        public GridColWidthCollection ColWidthEntries { get; private set; }
        public GridRowHeightCollection RowHeightEntries { get; private set; }
        public GridRangeStyleCollection RangeStyles { get; private set; }
        public GridBaseStylesMap BaseStylesMap { get; private set; }
        public GridProperties Properties { get; private set; }

        /// <summary>Blocks edits by the user; code may still write cells.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// AllowSelection is stored and read nowhere in this stub. Mouse selection follows the
        /// core's AllowMouseSelection, which GridControl leaves true, so even
        /// GridSelectionFlags.None lets the user select, unlike the library.
        /// </summary>
        public GridSelectionFlags AllowSelection { get; set; }
        /// <summary>
        /// These five are only stored. Columns stay resizable by dragging the header border,
        /// horizontal scrolling is always by pixel and no theme is drawn, whatever is set.
        /// </summary>
        public SelectionMode ListBoxSelectionMode { get; set; }
        public GridResizeCellsBehavior ResizeColsBehavior { get; set; }
        public bool HScrollPixel { get; set; }
        public bool SmartSizeBox { get; set; }
        public bool ThemesEnabled { get; set; }

        /// <summary>
        /// Both do nothing, so each property set during initialization lays out and repaints at
        /// once.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        internal GridStyleInfo ColStyle(int col)
        {
            GridStyleInfo style;
            if (!_colStyles.TryGetValue(col, out style))
                _colStyles[col] = style = new GridStyleInfo {Fallback = TableStyle, Changed = Relayout};
            return style;
        }

        private GridStyleInfo FallbackOf(int row, int col) { return row == 0 || col == 0 ? _header : ColStyle(col); }

        internal void Relayout()
        {
            PerformLayout();
            Invalidate();
        }

        internal override GridModel ModelCore { get { return _model; } }
        internal override int RowTotal { get { return _rowCount + 1; } }
        internal override int ColTotal { get { return _colCount + 1; } }
        internal override int ColWidthAt(int col) { return col == 0 && !Properties.RowHeaders ? 0 : ColWidths[col]; }
        internal override void ResizeCol(int col, int width) { ColWidths[col] = width; }
        internal override int RowHeightAt(int row) { return row == 0 && !Properties.ColHeaders ? 0 : RowHeights[row]; }
        internal override bool CanEdit(int row, int col, GridStyleInfo style) { return !ReadOnly && !style.ReadOnly && style.CellType != "Static"; }

        internal override GridStyleInfo StyleAt(int row, int col)
        {
            GridStyleInfo style;
            return _cells.TryGetValue(((long)row << 32) | (uint)col, out style) ? style : FallbackOf(row, col);
        }

        /// <summary>A user's edit: stored as the cell's value type when it has one, else as given.</summary>
        internal override void Store(int row, int col, object value)
        {
            GridStyleInfo cell = this[row, col];
            Type type = cell.CellValueType;
            if (type != null && value != null && value.GetType() != type)
                try
                {
                    value = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                }
            cell.CellValue = value;
        }
    }

    public class GridControlBaseImp : GridControl
    {
    }
}
