// Stand-in for Syncfusion's grid cell styles and ranges (namespace Syncfusion.Windows.Forms.Grid), which no
// served package holds: only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using Syncfusion.Drawing;

namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridBorderStyle { None, Solid }
    public enum GridDropDownStyle { Exclusive, AutoComplete }
    public enum GridHorizontalAlignment { Left, Center, Right }
    public enum GridVerticalAlignment { Top, Middle, Bottom }
    public enum GridTextAlign { Default, Left, Right }
    public enum GridShowButtons { Hide, Show, ShowCurrentRow, ShowCurrentCell, ShowCurrentCellEditing }

    [Flags]
    public enum GridResizeCellsBehavior { None = 0, ResizeSingle = 1, ResizeAll = 2 }

    [Flags]
    public enum GridSetCurrentCellOptions { None = 0, KeepSelection = 1 }

    [Flags]
    public enum GridSelectionFlags
    {
        None = 0, Row = 1, Column = 2, Table = 4, Cell = 8, Multiple = 16, Shift = 32, Keyboard = 64,
        AlphaBlend = 128, Alt = 256, CurrentCell = 512,
        Any = Row | Column | Table | Cell | Multiple | Shift | Keyboard | AlphaBlend
    }

    public static class GridCellTypeName
    {
        public const string Static = "Static";
    }

    public class GridMarginsInfo
    {
        public int Left { get; set; }
    }

    public class GridFontInfo
    {
        public bool Bold { get; set; }
        public string Facename { get; set; }
    }

    /// <summary>A cell border of the designer's base styles; the grid draws its own lines.</summary>
    public class GridBorder
    {
        /// <summary>
        /// The style argument is ignored and nothing is kept in this stub, unlike Syncfusion, whose
        /// GridBorder keeps the style it is given.
        /// </summary>
        public GridBorder(GridBorderStyle style) { }
    }

    public class GridBordersInfo
    {
        public GridBorder Top { get; set; }
        public GridBorder Bottom { get; set; }
        public GridBorder Left { get; set; }
        public GridBorder Right { get; set; }
    }

    public class GridCheckBoxCellInfo
    {
        public GridCheckBoxCellInfo()
        {
            CheckedValue = "1";
            UncheckedValue = "0";
        }

        public string CheckedValue { get; set; }
        public string UncheckedValue { get; set; }
    }

    public class GridNumericUpDownCellInfo
    {
        public GridNumericUpDownCellInfo()
        {
            Maximum = 100;
            Step = 1;
        }

        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int StartValue { get; set; }
        public int Step { get; set; }
    }

    /// <summary>
    /// The look and value of a cell. Only the properties set on a style are its own; the rest come from
    /// its fallback (a column style, the table style), so a cell object stays live for the grid.
    /// </summary>
    public class GridStyleInfo
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal GridStyleInfo Fallback;
        internal Action Changed;

        internal bool TryGet<T>(string name, out T value)
        {
            for (GridStyleInfo s = this; s != null; s = s.Fallback)
            {
                object o;
                if (s.Values.TryGetValue(name, out o))
                {
                    value = (T)o;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        private T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            T value;
            return TryGet(name, out value) ? value : defaultValue;
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            Values[name] = value;
            if (Changed != null)
                Changed();
        }

        /// <summary>A part object of this style (margins, font...), created on first use.</summary>
        private T Own<T>([CallerMemberName] string name = null) where T : class, new()
        {
            object o;
            if (!Values.TryGetValue(name, out o))
                Values[name] = o = new T();
            return (T)o;
        }

        internal void MergeFrom(GridStyleInfo other)
        {
            if (other != null)
                foreach (KeyValuePair<string, object> pair in other.Values)
                    Values[pair.Key] = pair.Value;
        }

        public bool AutoSize { get { return Get(false); } set { Set(value); } }
        public Color BackColor { get { return Get(Color.Empty); } set { Set(value); } }
        public string BaseStyle { get { return Get(""); } set { Set(value); } }
        public GridBordersInfo Borders { get { return Own<GridBordersInfo>(); } }
        public string CellType { get { return Get("TextBox"); } set { Set(value); } }
        public Type CellValueType { get { return Get<Type>(null); } set { Set(value); } }
        public GridCheckBoxCellInfo CheckBoxOptions { get { return Get(new GridCheckBoxCellInfo()); } set { Set(value); } }
        public StringCollection ChoiceList { get { return Get<StringCollection>(null); } set { Set(value); } }
        public bool Clickable { get { return Get(true); } set { Set(value); } }
        public object DataSource { get { return Get<object>(null); } set { Set(value); } }
        public string Description { get { return Get(""); } set { Set(value); } }
        public string DisplayMember { get { return Get(""); } set { Set(value); } }
        public GridDropDownStyle DropDownStyle { get { return Get(GridDropDownStyle.Exclusive); } set { Set(value); } }
        public bool Enabled { get { return Get(true); } set { Set(value); } }
        public GridFontInfo Font { get { return Own<GridFontInfo>(); } }
        public GridHorizontalAlignment HorizontalAlignment { get { return Get(GridHorizontalAlignment.Left); } set { Set(value); } }
        public BrushInfo Interior { get { return Get<BrushInfo>(null); } set { Set(value); } }
        public bool ReadOnly { get { return Get(false); } set { Set(value); } }
        public GridShowButtons ShowButtons { get { return Get(GridShowButtons.Show); } set { Set(value); } }
        public GridTextAlign TextAlign { get { return Get(GridTextAlign.Default); } set { Set(value); } }
        public GridMarginsInfo TextMargins { get { return Own<GridMarginsInfo>(); } }
        public bool TriState { get { return Get(false); } set { Set(value); } }
        public string ValueMember { get { return Get(""); } set { Set(value); } }
        public GridVerticalAlignment VerticalAlignment { get { return Get(GridVerticalAlignment.Middle); } set { Set(value); } }

        public GridNumericUpDownCellInfo NumericUpDown
        {
            get { return Own<GridNumericUpDownCellInfo>(); }
            set { Set(value); }
        }

        /// <summary>The raw value; a numeric up-down cell not yet given one holds its start value.</summary>
        public object CellValue
        {
            get
            {
                object value;
                if (TryGet("CellValue", out value))
                    return value;
                GridNumericUpDownCellInfo upDown;
                return TryGet("NumericUpDown", out upDown) ? (object)upDown.StartValue : null;
            }
            set { Set(value); }
        }

        /// <summary>The value as text; setting it stores the text as the value.</summary>
        public string Text
        {
            get { return Convert.ToString(CellValue, CultureInfo.CurrentCulture) ?? ""; }
            set { CellValue = value; }
        }
    }

    /// <summary>A block of cells, whole rows, whole columns, or nothing.</summary>
    public class GridRangeInfo
    {
        private readonly bool _empty;
        private readonly int _top, _left, _bottom, _right; // -1 in top or left: all rows or all columns

        public GridRangeInfo()
        {
            _empty = true;
        }

        private GridRangeInfo(int top, int left, int bottom, int right)
        {
            _top = top;
            _left = left;
            _bottom = bottom;
            _right = right;
        }

        public int Top { get { return _top; } }
        public int Bottom { get { return _bottom; } }
        internal int Left { get { return _left; } }
        internal int Right { get { return _right; } }
        internal bool IsEmpty { get { return _empty; } }
        internal bool AllRows { get { return _top < 0; } }
        internal bool AllCols { get { return _left < 0; } }

        public static GridRangeInfo Cell(int row, int col) { return new GridRangeInfo(row, col, row, col); }
        public static GridRangeInfo Cells(int top, int left, int bottom, int right)
        {
            return new GridRangeInfo(Math.Min(top, bottom), Math.Min(left, right), Math.Max(top, bottom), Math.Max(left, right));
        }
        public static GridRangeInfo Row(int row) { return new GridRangeInfo(row, -1, row, -1); }
        internal static GridRangeInfo Rows(int top, int bottom) { return new GridRangeInfo(top, -1, bottom, -1); }
        public static GridRangeInfo Col(int col) { return Cols(col, col); }
        public static GridRangeInfo Cols(int left, int right) { return new GridRangeInfo(-1, left, -1, right); }
        public static GridRangeInfo EmptyRange() { return new GridRangeInfo(); }

        /// <summary>The smallest range that holds both.</summary>
        public GridRangeInfo UnionRange(GridRangeInfo other)
        {
            if (other == null || other._empty)
                return this;
            if (_empty)
                return other;
            bool allRows = AllRows || other.AllRows, allCols = AllCols || other.AllCols;
            return new GridRangeInfo(allRows ? -1 : Math.Min(_top, other._top), allCols ? -1 : Math.Min(_left, other._left),
                                     allRows ? -1 : Math.Max(_bottom, other._bottom), allCols ? -1 : Math.Max(_right, other._right));
        }

        public bool Contains(GridRangeInfo other)
        {
            if (_empty || other == null || other._empty)
                return false;
            return (AllRows || !other.AllRows && _top <= other._top && other._bottom <= _bottom)
                   && (AllCols || !other.AllCols && _left <= other._left && other._right <= _right);
        }

        internal bool Contains(int row, int col) { return Contains(Cell(row, col)); }

        public override bool Equals(object obj)
        {
            var other = obj as GridRangeInfo;
            return other != null && other._empty == _empty && other._top == _top && other._left == _left
                   && other._bottom == _bottom && other._right == _right;
        }

        public override int GetHashCode() { return _top ^ (_left << 8) ^ (_bottom << 16) ^ (_right << 24); }
    }

    public class GridRangeInfoList : CollectionBase
    {
        public GridRangeInfo this[int index] { get { return (GridRangeInfo)List[index]; } }
        public GridRangeInfo[] Info { get { return (GridRangeInfo[])InnerList.ToArray(typeof(GridRangeInfo)); } }
        public void Add(GridRangeInfo range) { List.Add(range); }
        internal int IndexOf(GridRangeInfo range) { return List.IndexOf(range); }
        internal void Remove(GridRangeInfo range) { List.Remove(range); }

        /// <summary>Appends these ranges to the given list from the given position on.</summary>
        public void CopyTo(GridRangeInfoList list, int index)
        {
            foreach (GridRangeInfo range in this)
                list.List.Insert(index++, range);
        }

        internal GridRangeInfo Union()
        {
            var union = new GridRangeInfo();
            foreach (GridRangeInfo range in this)
                union = union.UnionRange(range);
            return union;
        }
    }
}
