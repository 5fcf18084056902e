// Stand-in for Syncfusion's grouping engine (namespace Syncfusion.Grouping), which no served package
// holds: the records of a bound DataTable, filtered and sorted by the table descriptor, in the shape the
// project calls. Written from the project's calls only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Syncfusion.Grouping
{
    public enum DisplayElementKind { None, ColumnHeader, FilterBar, Record }

    public enum FilterCompareOperator
    {
        Equals, NotEquals, LessThan, LessThanOrEqualTo, GreaterThan, GreaterThanOrEqualTo, Like, Match, Custom
    }

    public enum FilterLogicalOperator { And, Or }

    /// <summary>A row of the table as shown: the column header, the filter bar or a record.</summary>
    public abstract class Element
    {
        public abstract DisplayElementKind Kind { get; }
        public virtual Record GetRecord() { return null; }
        public virtual Record ParentRecord { get { return null; } }
    }

    internal sealed class RowElement : Element
    {
        private readonly DisplayElementKind _kind;
        internal RowElement(DisplayElementKind kind) { _kind = kind; }
        public override DisplayElementKind Kind { get { return _kind; } }
    }

    /// <summary>One row of the bound DataTable.</summary>
    public class Record : Element
    {
        private readonly Table _table;
        internal readonly DataRow Row;
        internal int SourceIndex;

        internal Record(Table table, DataRow row)
        {
            _table = table;
            Row = row;
        }

        public override DisplayElementKind Kind { get { return DisplayElementKind.Record; } }
        public override Record GetRecord() { return this; }
        public override Record ParentRecord { get { return this; } }
        public bool IsCurrent { get { return _table.CurrentRecord == this; } }

        public object GetValue(string name)
        {
            return Row.Table.Columns.Contains(name) ? Row[name] : null;
        }

        /// <summary>Index of the row in the bound DataTable.</summary>
        public int GetSourceIndex() { return SourceIndex; }

        public void SetSelected(bool selected)
        {
            if (_table.SelectRecord != null)
                _table.SelectRecord(this, selected);
        }
    }

    /// <summary>A condition on one value; the value is kept as text so that saved views serialize it.</summary>
    public class FilterCondition
    {
        internal const string NullText = "(null)";

        public FilterCondition()
        {
            CompareText = "";
        }

        public FilterCondition(FilterCompareOperator compareOperator, object compareValue)
        {
            CompareOperator = compareOperator;
            CompareText = compareValue == null || compareValue is DBNull
                              ? NullText
                              : Convert.ToString(compareValue, CultureInfo.CurrentCulture);
        }

        public FilterCompareOperator CompareOperator { get; set; }
        public string CompareText { get; set; }

        internal bool Matches(object value)
        {
            bool isNull = value == null || value is DBNull;
            string text = isNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
            try
            {
                switch (CompareOperator)
                {
                    case FilterCompareOperator.Custom:
                        return true;
                    case FilterCompareOperator.Like:
                        string pattern = Regex.Escape(CompareText).Replace(@"\*", ".*").Replace(@"\?", ".");
                        return Regex.IsMatch(text, "^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    case FilterCompareOperator.Match:
                        return Regex.IsMatch(text, CompareText, RegexOptions.IgnoreCase);
                    case FilterCompareOperator.Equals:
                        return Compare(value, isNull, text) == 0;
                    case FilterCompareOperator.NotEquals:
                        return Compare(value, isNull, text) != 0;
                }
            }
            catch (ArgumentException)
            {
                return false; // a pattern that is no regular expression matches nothing
            }
            if (isNull || CompareText == NullText)
                return false;
            int order = Compare(value, false, text);
            switch (CompareOperator)
            {
                case FilterCompareOperator.LessThan: return order < 0;
                case FilterCompareOperator.LessThanOrEqualTo: return order <= 0;
                case FilterCompareOperator.GreaterThan: return order > 0;
                default: return order >= 0;
            }
        }

        /// <summary>Numbers, dates and the like compare as values, everything else as text.</summary>
        private int Compare(object value, bool isNull, string text)
        {
            if (CompareText == NullText)
                return isNull || text.Length == 0 ? 0 : 1;
            if (isNull)
                return -1;
            if (text == CompareText)
                return 0;
            if (!(value is string))
                foreach (CultureInfo culture in new[] {CultureInfo.CurrentCulture, CultureInfo.InvariantCulture})
                {
                    try
                    {
                        return Comparer.Default.Compare(value, Convert.ChangeType(CompareText, value.GetType(), culture));
                    }
                    catch (Exception)
                    {
                    }
                }
            return string.Compare(text, CompareText, StringComparison.CurrentCulture);
        }
    }

    public class FilterConditionCollection : CollectionBase
    {
        public FilterCondition this[int index] { get { return (FilterCondition)List[index]; } }
        public int Add(FilterCondition condition) { return List.Add(condition); }
    }

    /// <summary>The filter of one column: its conditions joined by And or Or.</summary>
    public class RecordFilterDescriptor
    {
        private readonly FilterConditionCollection _conditions = new FilterConditionCollection();

        public RecordFilterDescriptor()
        {
        }

        public RecordFilterDescriptor(string name, FilterCondition condition)
            : this(name, FilterLogicalOperator.And, new[] {condition})
        {
        }

        public RecordFilterDescriptor(string name, FilterLogicalOperator logicalOperator, FilterCondition[] conditions)
        {
            Name = name;
            LogicalOperator = logicalOperator;
            foreach (FilterCondition condition in conditions)
                _conditions.Add(condition);
        }

        public string Name { get; set; }
        public FilterLogicalOperator LogicalOperator { get; set; }
        public FilterConditionCollection Conditions { get { return _conditions; } }

        public RecordFilterDescriptor Clone()
        {
            var copy = new RecordFilterDescriptor {Name = Name, LogicalOperator = LogicalOperator};
            foreach (FilterCondition c in _conditions)
                copy.Conditions.Add(new FilterCondition {CompareOperator = c.CompareOperator, CompareText = c.CompareText});
            return copy;
        }

        internal bool Matches(Record record)
        {
            if (_conditions.Count == 0)
                return true;
            object value = record.GetValue(Name);
            bool all = LogicalOperator == FilterLogicalOperator.And;
            foreach (FilterCondition c in _conditions)
                if (c.Matches(value) != all)
                    return !all;
            return all;
        }
    }

    /// <summary>A list whose changes are reported to the table that shows it.</summary>
    public abstract class NotifyingCollection : CollectionBase
    {
        internal event EventHandler Changed;

        private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
        protected override void OnInsertComplete(int index, object value) { OnChanged(); }
        protected override void OnRemoveComplete(int index, object value) { OnChanged(); }
        protected override void OnSetComplete(int index, object oldValue, object newValue) { OnChanged(); }
        protected override void OnClearComplete() { OnChanged(); }
    }

    public class RecordFilterDescriptorCollection : NotifyingCollection
    {
        public RecordFilterDescriptor this[int index] { get { return (RecordFilterDescriptor)List[index]; } }
        public int Add(RecordFilterDescriptor descriptor) { return List.Add(descriptor); }

        /// <summary>Removes the filters of the named column.</summary>
        public bool Remove(string name)
        {
            bool found = false;
            for (int i = Count - 1; i >= 0; i--)
                if (this[i].Name == name)
                {
                    RemoveAt(i);
                    found = true;
                }
            return found;
        }

        public RecordFilterDescriptorCollection Clone()
        {
            var copy = new RecordFilterDescriptorCollection();
            foreach (RecordFilterDescriptor d in List)
                copy.Add(d.Clone());
            return copy;
        }
    }

    public class SortColumnDescriptor
    {
        internal SortColumnDescriptor(string name, ListSortDirection direction)
        {
            Name = name;
            SortDirection = direction;
        }

        public string Name { get; private set; }
        public ListSortDirection SortDirection { get; private set; }
    }

    public class SortColumnDescriptorCollection : NotifyingCollection
    {
        internal SortColumnDescriptor this[int index] { get { return (SortColumnDescriptor)List[index]; } }
        public int Add(string name) { return Add(name, ListSortDirection.Ascending); }
        public int Add(string name, ListSortDirection direction) { return List.Add(new SortColumnDescriptor(name, direction)); }

        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Name == name)
                    return i;
            return -1;
        }
    }

    /// <summary>What the table shows: its filters and sort order.</summary>
    public class TableDescriptor
    {
        private RecordFilterDescriptorCollection _recordFilters;
        internal event EventHandler Changed;

        public TableDescriptor()
        {
            SortedColumns = new SortColumnDescriptorCollection();
            SortedColumns.Changed += (s, e) => OnChanged();
            RecordFilters = new RecordFilterDescriptorCollection();
        }

        public SortColumnDescriptorCollection SortedColumns { get; private set; }

        public RecordFilterDescriptorCollection RecordFilters
        {
            get { return _recordFilters; }
            set
            {
                if (_recordFilters != null)
                    _recordFilters.Changed -= FiltersChanged;
                _recordFilters = value ?? new RecordFilterDescriptorCollection();
                _recordFilters.Changed += FiltersChanged;
                OnChanged();
            }
        }

        private void FiltersChanged(object sender, EventArgs e) { OnChanged(); }

        internal void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    public class Engine
    {
        private readonly Table _table;
        internal Engine(Table table) { _table = table; }
        public TableDescriptor TableDescriptor { get { return _table.Descriptor; } }
    }

    /// <summary>
    /// Only a column header, an optional filter bar and the records are ever shown here, with no
    /// grouping, caption or summary rows, unlike Syncfusion's engine, which can show those too.
    /// Grid row 0 is the header, row 1 is the filter bar when FilterBar is set, and the records
    /// follow.
    /// </summary>
    public class DisplayElementCollection
    {
        private readonly Table _table;
        internal DisplayElementCollection(Table table) { _table = table; }

        /// <summary>The element at a row of the grid, or null outside the table.</summary>
        public Element this[int index]
        {
            get
            {
                List<Element> shown = _table.Shown;
                return index >= 0 && index < shown.Count ? shown[index] : null;
            }
        }

        internal int Count { get { return _table.Shown.Count; } }
    }

    public class RecordsInTableCollection
    {
        private readonly Table _table;
        internal RecordsInTableCollection(Table table) { _table = table; }
        public Record this[int index] { get { return _table.Filtered[index]; } }
        internal int Count { get { return _table.Filtered.Count; } }
    }

    public class UnsortedRecordsCollection
    {
        private readonly Table _table;
        internal UnsortedRecordsCollection(Table table) { _table = table; }

        /// <summary>Index of the record's row in the bound DataTable, or -1.</summary>
        public int IndexOf(Record record)
        {
            Record known;
            return record != null && _table.ByRow.TryGetValue(record.Row, out known) && known == record
                       ? record.SourceIndex
                       : -1;
        }
    }

    /// <summary>The records of the bound DataTable that pass the filters, in sort order, rebuilt when marked dirty.</summary>
    public class Table
    {
        private TableDescriptor _descriptor;
        private bool _dirty = true;
        private List<Element> _shown = new List<Element>();
        private List<Record> _filtered = new List<Record>();
        private Dictionary<DataRow, Record> _byRow = new Dictionary<DataRow, Record>();
        private Record _current;

        internal DataTable Source;
        internal bool FilterBar;
        internal int Version;
        internal event EventHandler Dirtied;
        internal Action<Record, bool> SelectRecord;

        internal Table()
        {
        }

        internal TableDescriptor Descriptor
        {
            get { return _descriptor; }
            set
            {
                if (_descriptor != null)
                    _descriptor.Changed -= DescriptorChanged;
                _descriptor = value;
                _descriptor.Changed += DescriptorChanged;
                MarkDirty();
            }
        }

        public DisplayElementCollection DisplayElements { get { return new DisplayElementCollection(this); } }
        public RecordsInTableCollection Records { get { return new RecordsInTableCollection(this); } }
        public UnsortedRecordsCollection UnsortedRecords { get { return new UnsortedRecordsCollection(this); } }
        /// <summary>
        /// This is only a flag in this stub, and setting it recomputes nothing, unlike Syncfusion,
        /// where marking summaries dirty makes them recalculate.
        /// </summary>
        public bool SummariesDirty { get; set; }

        public bool TableDirty
        {
            get { return _dirty; }
            set { if (value) MarkDirty(); }
        }

        public Record CurrentRecord
        {
            get
            {
                Ensure();
                return _current;
            }
            internal set { _current = value; }
        }

        internal List<Element> Shown { get { Ensure(); return _shown; } }
        internal List<Record> Filtered { get { Ensure(); return _filtered; } }
        internal Dictionary<DataRow, Record> ByRow { get { Ensure(); return _byRow; } }

        private void DescriptorChanged(object sender, EventArgs e) { MarkDirty(); }

        internal void MarkDirty()
        {
            _dirty = true;
            if (Dirtied != null)
                Dirtied(this, EventArgs.Empty);
        }

        internal void Ensure()
        {
            if (!_dirty)
                return;
            _dirty = false;
            DataTable source = Source;
            var byRow = new Dictionary<DataRow, Record>();
            var filtered = new List<Record>();
            if (source != null)
                for (int i = 0; i < source.Rows.Count; i++)
                {
                    DataRow row = source.Rows[i];
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                        continue;
                    Record record;
                    if (!_byRow.TryGetValue(row, out record))
                        record = new Record(this, row);
                    record.SourceIndex = i;
                    byRow[row] = record;
                    if (Passes(record))
                        filtered.Add(record);
                }
            if (_descriptor.SortedColumns.Count > 0)
                filtered.Sort(CompareRecords);

            var shown = new List<Element> {new RowElement(DisplayElementKind.ColumnHeader)};
            if (FilterBar)
                shown.Add(new RowElement(DisplayElementKind.FilterBar));
            shown.AddRange(filtered.ConvertAll(r => (Element)r));
            _byRow = byRow;
            _filtered = filtered;
            _shown = shown;
            if (_current != null && !byRow.ContainsKey(_current.Row))
                _current = null;
            Version++;
        }

        private bool Passes(Record record)
        {
            foreach (RecordFilterDescriptor filter in _descriptor.RecordFilters)
                if (!filter.Matches(record))
                    return false;
            return true;
        }

        private int CompareRecords(Record a, Record b)
        {
            foreach (SortColumnDescriptor sort in _descriptor.SortedColumns)
            {
                int order = CompareValues(a.GetValue(sort.Name), b.GetValue(sort.Name));
                if (order != 0)
                    return sort.SortDirection == ListSortDirection.Descending ? -order : order;
            }
            return a.SourceIndex - b.SourceIndex;
        }

        internal static int CompareValues(object a, object b)
        {
            bool aNull = a == null || a is DBNull, bNull = b == null || b is DBNull;
            if (aNull || bNull)
                return aNull == bNull ? 0 : aNull ? -1 : 1;
            if (a.GetType() == b.GetType() && a is IComparable)
                return ((IComparable)a).CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }
    }

    /// <summary>
    /// Conditional-format expressions: comparisons of [Column] with a 'text' or number literal
    /// (=, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=, like, match), joined by and / or / not and parentheses.
    /// An empty or malformed expression matches nothing.
    /// </summary>
    internal static class RecordExpression
    {
        private static readonly Regex Token = new Regex(@"\s*(\[[^\]]*\]|'(?:[^']|'')*'|<=|>=|<>|!=|=|<|>|\(|\)|[^\s()=<>!\[']+)");
        private static readonly Dictionary<string, Func<Record, bool>> Cache = new Dictionary<string, Func<Record, bool>>();

        internal static bool Matches(string expression, Record record)
        {
            if (string.IsNullOrEmpty(expression) || record == null)
                return false;
            Func<Record, bool> test;
            lock (Cache)
                if (!Cache.TryGetValue(expression, out test))
                {
                    try
                    {
                        var tokens = new List<string>();
                        foreach (Match m in Token.Matches(expression))
                            tokens.Add(m.Groups[1].Value);
                        int pos = 0;
                        test = Or(tokens, ref pos);
                        if (pos != tokens.Count)
                            test = r => false;
                    }
                    catch (Exception)
                    {
                        test = r => false;
                    }
                    Cache[expression] = test;
                }
            return test(record);
        }

        private static string Next(List<string> tokens, ref int pos)
        {
            if (pos >= tokens.Count)
                throw new FormatException();
            return tokens[pos++];
        }

        private static bool Is(List<string> tokens, int pos, string word)
        {
            return pos < tokens.Count && string.Equals(tokens[pos], word, StringComparison.OrdinalIgnoreCase);
        }

        private static Func<Record, bool> Or(List<string> tokens, ref int pos)
        {
            Func<Record, bool> left = And(tokens, ref pos);
            while (Is(tokens, pos, "or"))
            {
                pos++;
                Func<Record, bool> a = left, b = And(tokens, ref pos);
                left = r => a(r) || b(r);
            }
            return left;
        }

        private static Func<Record, bool> And(List<string> tokens, ref int pos)
        {
            Func<Record, bool> left = Unary(tokens, ref pos);
            while (Is(tokens, pos, "and"))
            {
                pos++;
                Func<Record, bool> a = left, b = Unary(tokens, ref pos);
                left = r => a(r) && b(r);
            }
            return left;
        }

        private static Func<Record, bool> Unary(List<string> tokens, ref int pos)
        {
            if (Is(tokens, pos, "not"))
            {
                pos++;
                Func<Record, bool> inner = Unary(tokens, ref pos);
                return r => !inner(r);
            }
            if (Is(tokens, pos, "("))
            {
                pos++;
                Func<Record, bool> inner = Or(tokens, ref pos);
                if (Next(tokens, ref pos) != ")")
                    throw new FormatException();
                return inner;
            }
            string column = Next(tokens, ref pos);
            string op = Next(tokens, ref pos).ToLowerInvariant();
            string literal = Next(tokens, ref pos);
            if (!column.StartsWith("["))
                throw new FormatException();
            column = column.Substring(1, column.Length - 2);
            if (literal.StartsWith("'"))
                literal = literal.Substring(1, literal.Length - 2).Replace("''", "'");
            FilterCompareOperator compare;
            switch (op)
            {
                case "=": compare = FilterCompareOperator.Equals; break;
                case "<>": case "!=": compare = FilterCompareOperator.NotEquals; break;
                case "<": compare = FilterCompareOperator.LessThan; break;
                case "<=": compare = FilterCompareOperator.LessThanOrEqualTo; break;
                case ">": compare = FilterCompareOperator.GreaterThan; break;
                case ">=": compare = FilterCompareOperator.GreaterThanOrEqualTo; break;
                case "like": compare = FilterCompareOperator.Like; break;
                case "match": compare = FilterCompareOperator.Match; break;
                default: throw new FormatException();
            }
            var condition = new FilterCondition {CompareOperator = compare, CompareText = literal};
            return r => condition.Matches(r.GetValue(column));
        }
    }
}
