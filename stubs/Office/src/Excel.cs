// Stand-in for Microsoft Excel's automation server (ProgID "Excel.Application"), a host program that
// can't be had here: the members that RunExcel (005 Tools) calls late-bound, on a workbook of one
// sheet kept as a map of cells. Workbooks.Add reads a template in the format SaveAs writes, a minimal
// .xlsx (a zip of five XML parts, strings inline); a visible application shows its workbook in a
// window. Under Mono, Microsoft.VisualBasic.Interaction.CreateObject finds it in the program's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Excel
{
    [ProgId("Excel.Application")]
    public class Application
    {
        private readonly Workbooks _workbooks = new Workbooks();
        private Form _window;
        private object _visible = false;

        /// <summary>
        /// Only stored; no member reads them, while in Excel DisplayAlerts false suppresses prompts
        /// and the other two change input and event handling.
        /// </summary>
        public object EnableEvents { get; set; }
        public object Interactive { get; set; }
        public object DisplayAlerts { get; set; }
        public Workbooks Workbooks { get { return _workbooks; } }

        public object Visible
        {
            get { return _visible; }
            // Unlike Excel, where Visible shows or hides the whole application, this only opens a
            // window with the text of the last workbook's cells, once, on the first true; setting
            // false leaves an open window as it is.
            set
            {
                _visible = value;
                var book = _workbooks.Books.LastOrDefault();
                if (true.Equals(value) && book != null && _window == null)
                    _window = Office.Window.Show("Microsoft Excel - " + book.Name, book.Sheet.ToText());
            }
        }

        public void Quit()
        {
            // Closes only the window; the workbooks stay and the object keeps working, whereas
            // Excel's Quit ends the application.
            if (_window != null)
                _window.Close();
            _window = null;
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Books = new List<Workbook>();

        /// <summary>A new workbook, a copy of the template file when one is named.</summary>
        public Workbook Add(object Template = null)
        {
            var book = new Workbook();
            // Only a file path counts as a template; Excel also takes an XlWBATemplate constant
            // such as a blank worksheet, which here gives an empty workbook as no argument does.
            var path = Template as string;
            if (path != null)
            {
                book.Sheet.Load(path);
                book.Name = Path.GetFileName(path.Replace('\\', '/'));
            }
            Books.Add(book);
            return book;
        }
    }

    public class Workbook
    {
        internal readonly Worksheet Sheet = new Worksheet();
        internal string Name = "Книга1";

        public Worksheet ActiveSheet { get { return Sheet; } }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, object AccessMode = null, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            // Every argument but Filename is ignored, so the file is always this minimal .xlsx
            // whatever FileFormat asks, unlike Excel.
            Sheet.Save((string) Filename);
            Name = Path.GetFileName(((string) Filename).Replace('\\', '/'));
        }
    }

    public class Worksheet
    {
        private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";
        private const string Types = "http://schemas.openxmlformats.org/package/2006/content-types";
        private const string OfficeRelationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>Cell values by row and column (1-based).</summary>
        internal SortedDictionary<Tuple<int, int>, object> Values = new SortedDictionary<Tuple<int, int>, object>();

        public Range Cells { get { return new Range(this, 0, 0); } }

        /// <summary>Moves the rows from the given one down by one, leaving that row empty.</summary>
        internal void InsertRow(int row)
        {
            Values = new SortedDictionary<Tuple<int, int>, object>(Values.ToDictionary(
                c => c.Key.Item1 >= row ? Tuple.Create(c.Key.Item1 + 1, c.Key.Item2) : c.Key, c => c.Value));
        }

        internal string ToText()
        {
            var text = new StringBuilder();
            foreach (var row in Values.GroupBy(c => c.Key.Item1))
            {
                var line = new string[row.Max(c => c.Key.Item2)];
                foreach (var cell in row)
                    line[cell.Key.Item2 - 1] = Convert.ToString(cell.Value, CultureInfo.InvariantCulture);
                text.AppendLine(row.Key + ":\t" + string.Join("\t", line));
            }
            return text.ToString();
        }

        private static string Column(int col)
        {
            return col > 26 ? Column((col - 1) / 26) + (char) ('A' + (col - 1) % 26) : ((char) ('A' + col - 1)).ToString();
        }

        internal void Load(string path)
        {
            using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            using (var part = zip.GetEntry("xl/worksheets/sheet1.xml").Open())
                foreach (var cell in XDocument.Load(part).Descendants(XName.Get("c", Main)))
                {
                    string r = (string) cell.Attribute("r");
                    int digits = r.IndexOfAny("0123456789".ToCharArray());
                    int col = r.Substring(0, digits).Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
                    var number = cell.Element(XName.Get("v", Main));
                    Values[Tuple.Create(int.Parse(r.Substring(digits)), col)] = number != null
                        ? (object) double.Parse(number.Value, CultureInfo.InvariantCulture)
                        : string.Concat(cell.Descendants(XName.Get("t", Main)).Select(t => t.Value));
                }
        }

        internal void Save(string path)
        {
            XNamespace m = Main, rel = Relationships;
            var sheet = new XElement(m + "sheetData", Values.GroupBy(c => c.Key.Item1).Select(row =>
                new XElement(m + "row", new XAttribute("r", row.Key), row.Select(c =>
                {
                    var cell = new XElement(m + "c", new XAttribute("r", Column(c.Key.Item2) + c.Key.Item1));
                    if (c.Value is string)
                        cell.Add(new XAttribute("t", "inlineStr"), new XElement(m + "is", new XElement(m + "t", c.Value)));
                    else
                        cell.Add(new XElement(m + "v", Convert.ToString(c.Value, CultureInfo.InvariantCulture)));
                    return cell;
                }))));
            var parts = new Dictionary<string, XElement>
            {
                {"[Content_Types].xml", new XElement(XName.Get("Types", Types),
                    new XElement(XName.Get("Default", Types), new XAttribute("Extension", "rels"),
                        new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                    new XElement(XName.Get("Default", Types), new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                    new XElement(XName.Get("Override", Types), new XAttribute("PartName", "/xl/workbook.xml"),
                        new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml")),
                    new XElement(XName.Get("Override", Types), new XAttribute("PartName", "/xl/worksheets/sheet1.xml"),
                        new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml")))},
                {"_rels/.rels", new XElement(rel + "Relationships", new XElement(rel + "Relationship", new XAttribute("Id", "rId1"),
                    new XAttribute("Type", OfficeRelationships + "/officeDocument"), new XAttribute("Target", "xl/workbook.xml")))},
                {"xl/workbook.xml", new XElement(m + "workbook", new XAttribute(XNamespace.Xmlns + "r", OfficeRelationships),
                    new XElement(m + "sheets", new XElement(m + "sheet", new XAttribute("name", "Лист1"), new XAttribute("sheetId", 1),
                        new XAttribute(XName.Get("id", OfficeRelationships), "rId1"))))},
                {"xl/_rels/workbook.xml.rels", new XElement(rel + "Relationships", new XElement(rel + "Relationship", new XAttribute("Id", "rId1"),
                    new XAttribute("Type", OfficeRelationships + "/worksheet"), new XAttribute("Target", "worksheets/sheet1.xml")))},
                {"xl/worksheets/sheet1.xml", new XElement(m + "worksheet", sheet)}
            };
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                foreach (var part in parts)
                    using (var stream = zip.CreateEntry(part.Key).Open())
                        new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), part.Value).Save(stream, SaveOptions.DisableFormatting);
        }
    }

    /// <summary>The rows of a sheet by number; a base class, since a class has one name for its indexers.</summary>
    public class RowsOfSheet
    {
        internal readonly Worksheet Sheet;

        internal RowsOfSheet(Worksheet sheet) { Sheet = sheet; }

        [IndexerName("Rows")]
        public Range this[object row] { get { return new Range(Sheet, Convert.ToInt32(row), 0); } }
    }

    /// <summary>A cell (row, column), a whole row (row, 0) or the whole sheet (0, 0).</summary>
    public class Range : RowsOfSheet
    {
        private readonly int _row;
        private readonly int _col;

        internal Range(Worksheet sheet, int row, int col) : base(sheet)
        {
            _row = row;
            _col = col;
        }

        [IndexerName("Item")]
        public Range this[object row, object col] { get { return new Range(Sheet, Convert.ToInt32(row), Convert.ToInt32(col)); } }

        public object Value2
        {
            // For a whole row or the whole sheet Excel gives an array of values, but here only a
            // value stored under that exact (row, 0) or (0, 0) key, else null.
            get
            {
                object value;
                return Sheet.Values.TryGetValue(Tuple.Create(_row, _col), out value) ? value : null;
            }
            set { Sheet.Values[Tuple.Create(_row, _col)] = value; }
        }

        /// <summary>Inserts an empty row here; the rows below move down (xlDown, the only shift of a whole row).</summary>
        public void Insert(object Shift)
        {
            Sheet.InsertRow(_row);
        }
    }
}
