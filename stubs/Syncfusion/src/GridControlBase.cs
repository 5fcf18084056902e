// Stand-in for Syncfusion's grid core (namespace Syncfusion.Windows.Forms.Grid), which no served package
// holds: a painted cell grid on plain Windows Forms shared by GridControl and the grouping grid's table.
// Row 0 holds the column headers, column 0 the row headers; only the members the project calls are public.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// Imitates the library's grid core. GridControlBase paints the cells that a derived grid
    /// serves through its internal virtual members, with row 0 and column 0 as headers and the
    /// first FrozenRows rows kept on top. It also handles scrolling, column resizing, the current
    /// cell, range selection and in-place editing with stock Windows Forms controls. Mouse and key
    /// events lead to MoveCurrent, to the selection ranges and to ClickCell, which opens a
    /// drop-down, toggles a check box or starts an editor. EndEdit writes the edited value back
    /// through Store.
    /// </summary>
    public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);
    public delegate void GridCellCursorEventHandler(object sender, GridCellCursorEventArgs e);

    public class GridCellClickEventArgs : EventArgs
    {
        internal GridCellClickEventArgs(int rowIndex, int colIndex, MouseEventArgs mouseEventArgs)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
            MouseEventArgs = mouseEventArgs;
        }

        public int RowIndex { get; private set; }
        public int ColIndex { get; private set; }
        public MouseEventArgs MouseEventArgs { get; private set; }
        public bool Cancel { get; set; }
    }

    public class GridCellCursorEventArgs : EventArgs
    {
        public Cursor Cursor { get; set; }
        public bool Cancel { get; set; }
    }

    public class GridCurrentCell
    {
        private readonly GridControlBase _grid;

        internal GridCurrentCell(GridControlBase grid)
        {
            _grid = grid;
            RowIndex = ColIndex = -1;
        }

        public int RowIndex { get; internal set; }
        public int ColIndex { get; internal set; }
        public GridCellRendererBase Renderer { get { return _grid.RendererAt(RowIndex, ColIndex); } }

        /// <summary>
        /// The options are ignored: a successful move always ends editing, scrolls the row into
        /// view and raises CurrentCellActivated. It fails on row 0, column 0, cells past the end
        /// and disabled cells.
        /// </summary>
        public bool MoveTo(int rowIndex, int colIndex, GridSetCurrentCellOptions options)
        {
            return _grid.MoveCurrent(rowIndex, colIndex);
        }

        /// <summary>Ends editing and leaves the grid without a current cell.</summary>
        public bool Deactivate(bool discardChanges)
        {
            // Always returns true in this stub. discardChanges true drops the editor's value,
            // false stores it through Store.
            _grid.EndEdit(!discardChanges);
            RowIndex = ColIndex = -1;
            _grid.Invalidate();
            return true;
        }
    }

    public class GridModelSelections
    {
        private readonly GridControlBase _grid;
        private readonly GridRangeInfoList _ranges = new GridRangeInfoList();

        internal GridModelSelections(GridControlBase grid) { _grid = grid; }

        public GridRangeInfoList Ranges { get { return _ranges; } }

        public void Add(GridRangeInfo range)
        {
            _ranges.Add(range);
            _grid.Invalidate();
        }

        public void Clear()
        {
            _ranges.Clear();
            _grid.Invalidate();
        }

        public void SelectRange(GridRangeInfo range, bool select)
        {
            if (select && _ranges.IndexOf(range) < 0)
                _ranges.Add(range);
            while (!select && _ranges.IndexOf(range) >= 0)
                _ranges.Remove(range);
            _grid.Invalidate();
        }

        /// <summary>The selected rows as row ranges; the current row when nothing is selected.</summary>
        public GridRangeInfoList GetSelectedRows(bool considerRangeList, bool considerCurrentCell)
        {
            // Both flags are ignored in this stub. Selected ranges are always taken, and the
            // current row is added only when no range is selected, whatever considerCurrentCell
            // says. An all-rows range becomes rows FrozenRows to the last row, so frozen header
            // rows never appear.
            var rows = new GridRangeInfoList();
            foreach (GridRangeInfo range in _ranges)
                rows.Add(range.AllRows ? GridRangeInfo.Rows(_grid.FrozenRows, _grid.RowTotal - 1) : GridRangeInfo.Rows(range.Top, range.Bottom));
            if (rows.Count == 0 && _grid.CurrentCell.RowIndex >= 0)
                rows.Add(GridRangeInfo.Row(_grid.CurrentCell.RowIndex));
            return rows;
        }
    }

    public class GridCellModelCollection
    {
        private readonly Dictionary<string, GridCellModelBase> _models = new Dictionary<string, GridCellModelBase>();
        public void Add(string name, GridCellModelBase model) { _models[name] = model; }
        internal GridCellModelBase Find(string name)
        {
            GridCellModelBase model;
            return name != null && _models.TryGetValue(name, out model) ? model : null;
        }
    }

    /// <summary>
    /// The painted cell grid. Derived grids give it their cells through the internal members below;
    /// it draws them, scrolls, resizes columns, keeps the current cell and the selection, and edits
    /// cells in place with plain Windows Forms controls.
    /// </summary>
    public class GridControlBase : Control
    {
        private readonly VScrollBar _vScroll = new VScrollBar();
        private readonly HScrollBar _hScroll = new HScrollBar();
        private readonly Dictionary<string, GridCellRendererBase> _renderers = new Dictionary<string, GridCellRendererBase>();
        private GridCellRendererBase _plainRenderer;
        private GridComboBoxCellRenderer _comboRenderer;
        private int _topRow, _leftPixel;
        private Control _editor;
        private int _editRow, _editCol;
        private int _resizeCol = -1;
        private int _downRow = -1, _downCol = -1;
        private GridRangeInfo _anchor, _dragRange;
        private bool _dragSelect;
        private Font _boldFont;

        public GridControlBase()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            CurrentCell = new GridCurrentCell(this);
            Selections = new GridModelSelections(this);
            CellModels = new GridCellModelCollection();
            _vScroll.Visible = _hScroll.Visible = false;
            _vScroll.Scroll += (s, e) => ScrollTo(e.NewValue, _leftPixel);
            _hScroll.Scroll += (s, e) => ScrollTo(_topRow, e.NewValue);
            Controls.Add(_vScroll);
            Controls.Add(_hScroll);
        }

        public event GridCellClickEventHandler CellClick;
        public event GridCellCursorEventHandler CellCursor;
        public event EventHandler CurrentCellActivated;

        public GridCurrentCell CurrentCell { get; private set; }
        public GridModelSelections Selections { get; private set; }
        public GridCellModelCollection CellModels { get; private set; }
        public GridModel Model { get { return ModelCore; } }

        #region what a derived grid supplies

        internal virtual GridModel ModelCore { get { return null; } }
        internal virtual int RowTotal { get { return 1; } }
        internal virtual int ColTotal { get { return 1; } }
        internal virtual int FrozenRows { get { return 1; } }
        internal virtual int ColWidthAt(int col) { return 64; }
        internal virtual void ResizeCol(int col, int width) { }
        internal virtual int RowHeightAt(int row) { return 20; }
        internal virtual GridStyleInfo StyleAt(int row, int col) { return new GridStyleInfo(); }
        internal virtual void Store(int row, int col, object value) { }
        internal virtual bool CanEdit(int row, int col, GridStyleInfo style) { return !style.ReadOnly; }
        internal virtual void HeaderClicked(int col) { }
        internal virtual bool OpenDropDown(int row, int col) { return false; }
        internal virtual void BeforePaint() { }
        internal virtual void CurrentCellMoved() { }
        internal virtual void PaintExtra(Graphics g, int row, int col, Rectangle bounds) { }
        internal virtual MouseButtons SelectButtons { get { return MouseButtons.Left | MouseButtons.Right; } }
        internal virtual bool AllowMouseSelection { get { return true; } }
        internal virtual bool CopyRow(int row) { return true; }

        internal virtual void RaiseCellClick(GridCellClickEventArgs e) { if (CellClick != null) CellClick(this, e); }
        internal virtual void RaiseCellDoubleClick(GridCellClickEventArgs e) { }
        internal virtual void RaiseCellMouseDown(int row, int col, MouseEventArgs e) { }
        internal virtual void RaiseCurrentCellActivated() { if (CurrentCellActivated != null) CurrentCellActivated(this, EventArgs.Empty); }
        internal virtual bool CancelStartEditing() { return false; }

        #endregion

        #region geometry

        private Rectangle View
        {
            get
            {
                return new Rectangle(0, 0, ClientSize.Width - (_vScroll.Visible ? _vScroll.Width : 0),
                                     ClientSize.Height - (_hScroll.Visible ? _hScroll.Height : 0));
            }
        }

        private int FrozenHeight
        {
            get
            {
                int h = 0;
                for (int r = 0; r < Math.Min(FrozenRows, RowTotal); r++)
                    h += RowHeightAt(r);
                return h;
            }
        }

        /// <summary>The rows on screen with their top and height: the frozen rows, then from the scroll position on.</summary>
        private IEnumerable<int[]> VisibleRows()
        {
            int y = 0, bottom = View.Height, total = RowTotal, frozen = Math.Min(FrozenRows, total);
            for (int r = 0; r < frozen; r++)
            {
                yield return new[] {r, y, RowHeightAt(r)};
                y += RowHeightAt(r);
            }
            for (int r = frozen + _topRow; r < total && y < bottom; r++)
            {
                yield return new[] {r, y, RowHeightAt(r)};
                y += RowHeightAt(r);
            }
        }

        private int ColLeft(int col)
        {
            if (col == 0)
                return 0;
            int x = ColWidthAt(0) - _leftPixel;
            for (int c = 1; c < col; c++)
                x += ColWidthAt(c);
            return x;
        }

        internal Rectangle CellBounds(int row, int col)
        {
            foreach (int[] r in VisibleRows())
                if (r[0] == row)
                    return new Rectangle(ColLeft(col), r[1], ColWidthAt(col), r[2]);
            return Rectangle.Empty;
        }

        public bool PointToRowCol(Point point, out int rowIndex, out int colIndex)
        {
            rowIndex = colIndex = -1;
            if (!View.Contains(point))
                return false;
            foreach (int[] r in VisibleRows())
                if (point.Y >= r[1] && point.Y < r[1] + r[2])
                    rowIndex = r[0];
            if (point.X < ColWidthAt(0))
                colIndex = 0;
            else
                for (int c = 1, x = ColLeft(1); c < ColTotal && colIndex < 0; x += ColWidthAt(c), c++)
                    if (point.X >= x && point.X < x + ColWidthAt(c))
                        colIndex = c;
            if (rowIndex < 0 || colIndex < 0)
                rowIndex = colIndex = -1;
            return rowIndex >= 0;
        }

        /// <summary>The column whose right border in the header row is under the point, or -1.</summary>
        private int BorderAt(Point point)
        {
            if (RowTotal == 0 || point.Y >= RowHeightAt(0))
                return -1;
            for (int c = 1; c < ColTotal; c++)
            {
                int right = ColLeft(c) + ColWidthAt(c);
                if (Math.Abs(point.X - right) <= 3 && right > ColWidthAt(0))
                    return c;
            }
            return -1;
        }

        private void UpdateScrollBars()
        {
            int frozenHeight = FrozenHeight, rowsHeight = frozenHeight, width = 0;
            for (int r = Math.Min(FrozenRows, RowTotal); r < RowTotal; r++)
                rowsHeight += RowHeightAt(r);
            for (int c = 0; c < ColTotal; c++)
                width += ColWidthAt(c);
            Size client = ClientSize;
            bool needV = rowsHeight > client.Height;
            bool needH = width > client.Width - (needV ? _vScroll.Width : 0);
            needV = needV || needH && rowsHeight > client.Height - _hScroll.Height;
            int viewWidth = client.Width - (needV ? _vScroll.Width : 0);
            int viewHeight = client.Height - (needH ? _hScroll.Height : 0);

            int scrollRows = Math.Max(0, RowTotal - FrozenRows), fit = 0;
            for (int r = RowTotal - 1, h = frozenHeight; r >= FrozenRows && (h += RowHeightAt(r)) <= viewHeight; r--)
                fit++;
            SetBar(_vScroll, needV, new Rectangle(viewWidth, 0, _vScroll.Width, viewHeight), scrollRows, Math.Max(1, fit));
            SetBar(_hScroll, needH, new Rectangle(0, viewHeight, viewWidth, _hScroll.Height), width - ColWidthAt(0),
                   Math.Max(1, viewWidth - ColWidthAt(0)));
            int top = Math.Max(0, Math.Min(_topRow, scrollRows - fit));
            int left = Math.Max(0, Math.Min(_leftPixel, width - viewWidth));
            if (top != _topRow || left != _leftPixel)
                ScrollTo(top, left);
        }

        private static void SetBar(ScrollBar bar, bool visible, Rectangle bounds, int count, int page)
        {
            if (bar.Visible != visible)
                bar.Visible = visible;
            if (!visible)
                return;
            if (bar.Bounds != bounds)
                bar.Bounds = bounds;
            if (bar.Maximum != Math.Max(0, count - 1))
                bar.Maximum = Math.Max(0, count - 1);
            if (bar.LargeChange != page)
                bar.LargeChange = page;
        }

        private void ScrollTo(int topRow, int leftPixel)
        {
            EndEdit(true);
            _topRow = Math.Max(0, topRow);
            _leftPixel = Math.Max(0, leftPixel);
            if (_vScroll.Visible && _vScroll.Value != Math.Min(_topRow, _vScroll.Maximum))
                _vScroll.Value = Math.Min(_topRow, _vScroll.Maximum);
            if (_hScroll.Visible && _hScroll.Value != Math.Min(_leftPixel, _hScroll.Maximum))
                _hScroll.Value = Math.Min(_leftPixel, _hScroll.Maximum);
            Invalidate();
        }

        private void ScrollIntoView(int row)
        {
            if (row < FrozenRows)
                return;
            if (row - FrozenRows < _topRow)
                ScrollTo(row - FrozenRows, _leftPixel);
            else if (CellBounds(row, 0).IsEmpty || CellBounds(row, 0).Bottom > View.Height)
                ScrollTo(_topRow + 1, _leftPixel);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (IsHandleCreated)
                UpdateScrollBars();
        }

        #endregion

        #region painting

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>Paints through its own buffer: Mono's double-buffer style can crash in its finalizer.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            BeforePaint();
            UpdateScrollBars();
            using (BufferedGraphics buffer = BufferedGraphicsManager.Current.Allocate(e.Graphics, ClientRectangle))
            {
                PaintCells(buffer.Graphics);
                buffer.Render(e.Graphics);
            }
            base.OnPaint(e);
        }

        private void PaintCells(Graphics g)
        {
            Rectangle view = View;
            g.FillRectangle(SystemBrushes.Window, view);
            int firstWidth = ColWidthAt(0);
            foreach (int[] r in VisibleRows())
            {
                g.SetClip(Rectangle.FromLTRB(firstWidth, 0, view.Right, view.Bottom));
                for (int c = 1, x = ColLeft(1); c < ColTotal && x < view.Right; x += ColWidthAt(c), c++)
                    if (x + ColWidthAt(c) > firstWidth)
                        PaintCell(g, r[0], c, new Rectangle(x, r[1], ColWidthAt(c), r[2]));
                g.SetClip(view);
                if (firstWidth > 0)
                    PaintCell(g, r[0], 0, new Rectangle(0, r[1], firstWidth, r[2]));
            }
            Rectangle current = CellBounds(CurrentCell.RowIndex, CurrentCell.ColIndex);
            if (!current.IsEmpty && CurrentCell.ColIndex > 0)
                using (var pen = new Pen(SystemColors.ControlText))
                    g.DrawRectangle(pen, current.X, current.Y, current.Width - 2, current.Height - 2);
            g.ResetClip();
        }

        private void PaintCell(Graphics g, int row, int col, Rectangle bounds)
        {
            GridStyleInfo style = StyleAt(row, col);
            string type = style.CellType;
            bool header = type == "Header";
            Color back = header ? SystemColors.Control : style.BackColor.IsEmpty ? SystemColors.Window : style.BackColor;
            using (var brush = new SolidBrush(back))
                g.FillRectangle(brush, bounds);
            if (!header && row >= FrozenRows && IsSelected(row, col))
                using (var brush = new SolidBrush(Color.FromArgb(80, SystemColors.Highlight)))
                    g.FillRectangle(brush, bounds);

            Rectangle inner = Rectangle.FromLTRB(bounds.Left + 2, bounds.Top + 1, bounds.Right - 2, bounds.Bottom - 1);
            var dropDown = CustomRenderer(type) as GridDropDownCellRenderer;
            // ShowCurrentCellEditing is handled like ShowCurrentCell, so the button shows on the
            // current cell even when it is not being edited. The library shows it only while the
            // cell is being edited.
            bool button = dropDown != null || type == "ComboBox" && ShowsButton(style, row, col);
            if (button)
            {
                ControlPaint.DrawComboButton(g, inner.Right - 16, inner.Top, 16, inner.Height, ButtonState.Flat);
                inner.Width -= 17;
            }
            if (type == "CheckBox")
            {
                int x = style.HorizontalAlignment == GridHorizontalAlignment.Center ? inner.Left + (inner.Width - 13) / 2 : inner.Left + 1;
                ControlPaint.DrawCheckBox(g, x, inner.Top + (inner.Height - 13) / 2, 13, 13,
                                          ButtonState.Flat | (IsChecked(style) ? ButtonState.Checked : ButtonState.Normal));
                inner = Rectangle.FromLTRB(x + 17, inner.Top, inner.Right, inner.Bottom);
            }
            string text = type == "CheckBox" ? style.Description : dropDown != null && dropDown.DisableTextBox ? "" : DisplayText(style);
            if (text.Length > 0)
            {
                GridFontInfo font;
                bool bold = header || style.TryGet("Font", out font) && font.Bold;
                if (bold && _boldFont == null)
                    _boldFont = new Font(Font, FontStyle.Bold);
                GridMarginsInfo margins;
                if (style.TryGet("TextMargins", out margins))
                    inner = Rectangle.FromLTRB(inner.Left + margins.Left, inner.Top, inner.Right, inner.Bottom);
                TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix
                                        | TextFormatFlags.VerticalCenter;
                GridHorizontalAlignment align = header && col > 0 && row < FrozenRows ? GridHorizontalAlignment.Center : style.HorizontalAlignment;
                flags |= align == GridHorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
                         : align == GridHorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
                TextRenderer.DrawText(g, text, bold ? _boldFont : Font, inner, SystemColors.ControlText, flags);
            }
            PaintExtra(g, row, col, bounds);
            using (var pen = new Pen(header ? SystemColors.ControlDark : SystemColors.ControlLight))
            {
                g.DrawLine(pen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
                g.DrawLine(pen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
            }
        }

        private bool ShowsButton(GridStyleInfo style, int row, int col)
        {
            switch (style.ShowButtons)
            {
                case GridShowButtons.Show: return true;
                case GridShowButtons.ShowCurrentRow: return row == CurrentCell.RowIndex;
                case GridShowButtons.ShowCurrentCell:
                case GridShowButtons.ShowCurrentCellEditing: return row == CurrentCell.RowIndex && col == CurrentCell.ColIndex;
                default: return false;
            }
        }

        private bool IsSelected(int row, int col)
        {
            foreach (GridRangeInfo range in Selections.Ranges)
                if (range.Contains(row, col))
                    return true;
            return false;
        }

        internal static bool IsChecked(GridStyleInfo style)
        {
            string value = Convert.ToString(style.CellValue, CultureInfo.InvariantCulture);
            GridCheckBoxCellInfo options = style.CheckBoxOptions;
            return string.Equals(value, options.CheckedValue, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(value, "True", StringComparison.OrdinalIgnoreCase)
                   && !string.Equals(value, options.UncheckedValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>What a cell shows: the text, or for a combo box bound to a table the display member of its key.</summary>
        internal static string DisplayText(GridStyleInfo style)
        {
            var table = style.DataSource as DataTable;
            if (style.CellType == "ComboBox" && table != null && table.Columns.Contains(style.ValueMember)
                && table.Columns.Contains(style.DisplayMember))
                foreach (DataRow row in table.Rows)
                    if (Convert.ToString(row[style.ValueMember], CultureInfo.CurrentCulture) == style.Text)
                        return Convert.ToString(row[style.DisplayMember], CultureInfo.CurrentCulture);
            return style.Text;
        }

        #endregion

        #region current cell, renderers, editing

        internal bool MoveCurrent(int row, int col)
        {
            if (row < 1 || row >= RowTotal || col < 1 || col >= ColTotal || !StyleAt(row, col).Enabled)
                return false;
            if (row == CurrentCell.RowIndex && col == CurrentCell.ColIndex)
                return true;
            EndEdit(true);
            CurrentCell.RowIndex = row;
            CurrentCell.ColIndex = col;
            ScrollIntoView(row);
            Invalidate();
            CurrentCellMoved();
            RaiseCurrentCellActivated();
            return true;
        }

        internal GridCellRendererBase CustomRenderer(string cellType)
        {
            GridCellModelBase model = CellModels.Find(cellType);
            if (model == null)
                return null;
            GridCellRendererBase renderer;
            if (!_renderers.TryGetValue(cellType, out renderer))
                _renderers[cellType] = renderer = model.CreateRenderer(this);
            return renderer;
        }

        internal GridComboBoxCellRenderer ComboRenderer
        {
            get { return _comboRenderer ?? (_comboRenderer = new GridComboBoxCellRenderer(this, null)); }
        }

        internal GridCellRendererBase RendererAt(int row, int col)
        {
            GridStyleInfo style = StyleAt(row, col);
            GridCellRendererBase renderer = CustomRenderer(style.CellType)
                                            ?? (style.CellType == "ComboBox" ? ComboRenderer
                                                : _plainRenderer ?? (_plainRenderer = new GridCellRendererBase(this, null)));
            renderer.Initialize(row, col);
            return renderer;
        }

        private void ClickCell(int row, int col)
        {
            GridStyleInfo style = StyleAt(row, col);
            if (!style.Clickable || row < FrozenRows)
                return;
            var dropDown = CustomRenderer(style.CellType) as GridDropDownCellRenderer;
            if (dropDown != null)
                dropDown.ShowDropDown(row, col);
            else if (style.CellType == "CheckBox")
                ToggleCheck(row, col, style);
            else
                StartEdit(row, col);
        }

        internal virtual void ToggleCheck(int row, int col, GridStyleInfo style)
        {
            if (!CanEdit(row, col, style) || CancelStartEditing())
                return;
            GridCheckBoxCellInfo options = style.CheckBoxOptions;
            object value = IsChecked(style) ? options.UncheckedValue : options.CheckedValue;
            Store(row, col, value);
        }

        private void StartEdit(int row, int col)
        {
            EndEdit(true);
            GridStyleInfo style = StyleAt(row, col);
            string type = style.CellType;
            // Only TextBox, ComboBox and NumericUpDown cells edit in place in this stub. Other
            // editable cell types of the library, such as currency or masked cells, stay read-only
            // here, and a click on them opens nothing.
            if (type != "TextBox" && type != "ComboBox" && type != "NumericUpDown" || !CanEdit(row, col, style) || CancelStartEditing())
                return;
            Control editor;
            if (type == "ComboBox")
            {
                ComboBox combo = ComboEditor(style);
                combo.SelectionChangeCommitted += (s, e) => Store(row, col, EditedValue(combo));
                editor = combo;
            }
            else if (type == "NumericUpDown")
            {
                GridNumericUpDownCellInfo info;
                if (!style.TryGet("NumericUpDown", out info))
                    info = new GridNumericUpDownCellInfo();
                var upDown = new NumericUpDown {Minimum = info.Minimum, Maximum = info.Maximum, Increment = info.Step};
                int value;
                int.TryParse(style.Text, out value);
                upDown.Value = Math.Max(info.Minimum, Math.Min(info.Maximum, value));
                editor = upDown;
            }
            else
                editor = new TextBox {Text = style.Text, BorderStyle = BorderStyle.None};
            Rectangle bounds = CellBounds(row, col);
            editor.Bounds = new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
            editor.Font = Font;
            editor.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
                    {
                        EndEdit(e.KeyCode == Keys.Enter);
                        Focus();
                    }
                };
            editor.LostFocus += (s, e) => { if (editor == _editor) EndEdit(true); };
            _editor = editor;
            _editRow = row;
            _editCol = col;
            Controls.Add(editor);
            editor.Focus();
        }

        private sealed class Choice
        {
            internal string Key, Text;
            public override string ToString() { return Text; }
        }

        private static ComboBox ComboEditor(GridStyleInfo style)
        {
            var combo = new ComboBox
                {
                    DropDownStyle = style.DropDownStyle == GridDropDownStyle.Exclusive ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown
                };
            var table = style.DataSource as DataTable;
            if (table != null && table.Columns.Contains(style.ValueMember) && table.Columns.Contains(style.DisplayMember))
                foreach (DataRow row in table.Rows)
                    combo.Items.Add(new Choice
                        {
                            Key = Convert.ToString(row[style.ValueMember], CultureInfo.CurrentCulture),
                            Text = Convert.ToString(row[style.DisplayMember], CultureInfo.CurrentCulture)
                        });
            else if (style.ChoiceList != null)
                foreach (string choice in style.ChoiceList)
                    combo.Items.Add(new Choice {Key = choice, Text = choice});
            if (style.DropDownStyle == GridDropDownStyle.AutoComplete)
            {
                combo.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                combo.AutoCompleteSource = AutoCompleteSource.ListItems;
            }
            foreach (Choice choice in combo.Items)
                if (choice.Key == style.Text)
                    combo.SelectedItem = choice;
            if (combo.SelectedIndex < 0 && combo.DropDownStyle == ComboBoxStyle.DropDown)
                combo.Text = style.Text;
            return combo;
        }

        /// <summary>Ends in-place editing; a committed value goes into the cell.</summary>
        internal void EndEdit(bool commit)
        {
            Control editor = _editor;
            if (editor == null)
                return;
            _editor = null;
            if (commit)
                Store(_editRow, _editCol, EditedValue(editor));
            Controls.Remove(editor);
            Invalidate();
        }

        /// <summary>The editor's value: a combo box gives the key of the chosen (or typed) item.</summary>
        private static object EditedValue(Control editor)
        {
            var combo = editor as ComboBox;
            var upDown = editor as NumericUpDown;
            if (upDown != null)
                return (int)upDown.Value;
            if (combo == null)
                return editor.Text;
            var choice = combo.SelectedItem as Choice;
            foreach (Choice c in combo.Items)
                if (choice == null && string.Equals(c.Text, combo.Text, StringComparison.CurrentCultureIgnoreCase))
                    choice = c;
            return choice != null ? choice.Key : combo.Text;
        }

        #endregion

        #region mouse and keyboard

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!Focused)
                Focus();
            int row, col;
            // Only column widths can be dragged, from within 3 pixels of a column's right border
            // in the header row. Row heights cannot be resized with the mouse in this stub.
            _resizeCol = e.Button == MouseButtons.Left ? BorderAt(e.Location) : -1;
            if (_resizeCol > 0 || !PointToRowCol(e.Location, out row, out col))
                return;
            _downRow = row;
            _downCol = col;
            RaiseCellMouseDown(row, col, e);
            if (row == 0)
            {
                if (e.Button == MouseButtons.Left && col > 0)
                    HeaderClicked(col);
                return;
            }
            if ((SelectButtons & e.Button) == 0)
                return;
            if (col == 0)
                MoveCurrent(row, Math.Min(1, ColTotal - 1));
            else
                MoveCurrent(row, col);
            if (e.Button == MouseButtons.Left && OpenDropDown(row, col))
                return;
            if (!AllowMouseSelection || row < FrozenRows)
                return;
            GridRangeInfo cell = col == 0 ? GridRangeInfo.Row(row) : GridRangeInfo.Cell(row, col);
            _dragSelect = e.Button == MouseButtons.Left;
            if ((ModifierKeys & Keys.Shift) == 0 || _anchor == null)
            {
                if ((ModifierKeys & Keys.Control) == 0)
                    Selections.Clear();
                _anchor = cell;
                _dragRange = null;
            }
            DragTo(cell);
        }

        /// <summary>Selects from the anchor to the given cell, in place of what the same drag selected before.</summary>
        private void DragTo(GridRangeInfo cell)
        {
            GridRangeInfo range = _anchor.UnionRange(_anchor.AllCols ? GridRangeInfo.Row(cell.Top) : cell);
            if (range.Equals(_dragRange))
                return;
            if (_dragRange != null)
                Selections.Ranges.Remove(_dragRange);
            Selections.Add(_dragRange = range);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int row, col;
            if (_resizeCol > 0)
            {
                ResizeCol(_resizeCol, Math.Max(8, e.X - ColLeft(_resizeCol)));
                Invalidate();
                return;
            }
            if (BorderAt(e.Location) > 0)
            {
                Cursor = Cursors.VSplit;
                return;
            }
            bool inCell = PointToRowCol(e.Location, out row, out col);
            var args = new GridCellCursorEventArgs {Cursor = Cursors.Default};
            if (inCell && CellCursor != null)
                CellCursor(this, args);
            Cursor = args.Cursor ?? Cursors.Default;
            if (_dragSelect && inCell && row >= FrozenRows && e.Button == MouseButtons.Left)
                DragTo(GridRangeInfo.Cell(row, Math.Max(1, col)));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragSelect = false;
            if (_resizeCol > 0)
            {
                _resizeCol = -1;
                return;
            }
            int row, col;
            if (!PointToRowCol(e.Location, out row, out col) || row != _downRow || col != _downCol)
                return;
            var args = new GridCellClickEventArgs(row, col, e);
            RaiseCellClick(args);
            if (!args.Cancel && e.Button == MouseButtons.Left && col > 0)
                ClickCell(row, col);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            int row, col;
            if (PointToRowCol(e.Location, out row, out col))
                RaiseCellDoubleClick(new GridCellClickEventArgs(row, col, e));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollTo(_topRow - e.Delta / 40, _leftPixel);
        }

        /// <summary>
        /// Arrows, Enter, F2 and Space are the only extra keys the grid takes. Unlike the library,
        /// Tab, Page Up, Page Down, Home and End do not move the current cell, and typing a
        /// character does not start an edit.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Enter: case Keys.F2: case Keys.Space:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int row = CurrentCell.RowIndex, col = CurrentCell.ColIndex;
            if (_editor != null || row < 0)
                return;
            switch (e.KeyCode)
            {
                case Keys.Up: MoveCurrent(row - 1, col); break;
                case Keys.Down: MoveCurrent(row + 1, col); break;
                case Keys.Left: MoveCurrent(row, col - 1); break;
                case Keys.Right: MoveCurrent(row, col + 1); break;
                case Keys.Enter: case Keys.F2: case Keys.Space: ClickCell(row, col); break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _boldFont != null)
                _boldFont.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>The cells of a range as text, columns split by the separator, each row ended by CRLF.</summary>
        internal string CopyText(GridRangeInfo range, string separator)
        {
            if (range == null || range.IsEmpty)
                return null;
            BeforePaint();
            int top = range.AllRows ? 0 : range.Top, bottom = range.AllRows ? RowTotal - 1 : Math.Min(range.Bottom, RowTotal - 1);
            int left = range.AllCols ? 1 : Math.Max(1, range.Left), right = range.AllCols ? ColTotal - 1 : Math.Min(range.Right, ColTotal - 1);
            var text = new StringBuilder();
            for (int r = top; r <= bottom; r++)
            {
                if (!CopyRow(r))
                    continue;
                for (int c = left; c <= right; c++)
                    text.Append(c > left ? separator : "").Append(DisplayText(StyleAt(r, c)));
                text.Append("\r\n");
            }
            return text.ToString();
        }
    }
}
