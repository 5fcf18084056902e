/*
 * Shows a TableControl over a five-row quotes table in a real form and drives it as the user does:
 * the filter bar list picks values or opens the compound filter dialog, header clicks sort, and
 * the context menu opens the column set. ShownIds reads the IDs in display order after each step,
 * which is how filters and sort are checked. A description saved from one control is passed
 * through XML and applied to another to show that filters and sort survive. Every form made by
 * Show is kept in _forms and disposed when xUnit disposes the test instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Branelix.Tools.Components.TableControl;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Xunit;
using static Check4Trick.Tests.WinFormsInput;

namespace Check4Trick.Tests
{
    public class TableControlTests : IDisposable
    {
        /// <summary>
        /// Forms are kept open until the test ends, because the tables in them are inspected after
        /// each step.
        /// </summary>
        private readonly List<Form> _forms = new List<Form>();

        public void Dispose()
        {
            _forms.ForEach(f => f.Dispose());
        }

        /// <summary>
        /// Three GAZP rows (IDs 1, 3, 5 at 150, 149, 155) give the filters something to narrow; the
        /// other codes are one row each.
        /// </summary>
        private static DataTable Quotes()
        {
            var table = new DataTable("Quotes");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("SecCode", typeof(string));
            table.Columns.Add("Price", typeof(double));
            table.Rows.Add(1, "GAZP", 150.0);
            table.Rows.Add(2, "SBER", 250.0);
            table.Rows.Add(3, "GAZP", 149.0);
            table.Rows.Add(4, "LKOH", 7000.0);
            table.Rows.Add(5, "GAZP", 155.0);
            return table;
        }

        /// <summary>
        /// Each column maps a caption to a field of the quotes table and its type.
        /// </summary>
        private static TableXmlDescription Description()
        {
            return new TableXmlDescription
                {
                    DataColumns = new[]
                        {
                            new Column("Номер", "ID", "System.Int32"), new Column("Инструмент", "SecCode", "System.String"),
                            new Column("Цена", "Price", "System.Double")
                        }
                };
        }

        /// <summary>
        /// Data and description are in place before the form is shown; pumping messages afterwards
        /// lets the grid draw its rows before any click.
        /// </summary>
        private TableControl Show(TableXmlDescription description)
        {
            var table = new TableControl {Dock = DockStyle.Fill};
            var form = new Form {Size = new Size(500, 300)};
            form.Controls.Add(table);
            _forms.Add(form);
            table.DataSource = Quotes();
            table.ApplyDescription(description);
            form.Show();
            Application.DoEvents();
            return table;
        }

        /// <summary>
        /// Walks the display elements until the first null, skipping those that hold no record, so
        /// the result lists IDs in the order the grid shows them.
        /// </summary>
        private static int[] ShownIds(TableControl table)
        {
            var ids = new List<int>();
            Element element;
            for (int row = 0; (element = table.Table.DisplayElements[row]) != null; row++)
                if (element.GetRecord() != null)
                    ids.Add((int)element.GetRecord().GetValue("ID"));
            return ids.ToArray();
        }

        /// <summary>Opens the filter-bar list of a column (grid row 1) as a click on it does.</summary>
        private static ListBox OpenFilter(TableControl table, int col)
        {
            // Grid row 1 is the filter bar; clicking a cell there makes it the current cell.
            Click(table.TableControl, 1, col);
            // The filter cell is a combo cell, and its renderer exposes the drop-down list.
            return ((GridComboBoxCellRenderer)table.TableControl.CurrentCell.Renderer).ListBoxPart;
        }

        private static void PickFilterValue(TableControl table, int col, string value)
        {
            ListBox list = OpenFilter(table, col);
            // IndexOf gives -1 for a value not in the list.
            list.SelectedIndex = list.Items.IndexOf(value);
            // OnClick is protected, so it is invoked through the Call helper to act as a click on
            // the chosen item.
            Call(list, "OnClick", EventArgs.Empty);
        }

        /// <summary>Picks "(Выражение)" and fills the compound filter dialog with one condition.</summary>
        private static void ExpressionFilter(TableControl table, int col, string compare, string value)
        {
            ListBox list = OpenFilter(table, col);
            // The first two items are fixed: no filter, then the expression.
            Assert.Equal("(Без фильтра)", list.Items[0]);
            Assert.Equal("(Выражение)", list.Items[1]);
            list.SelectedIndex = 1;
            // The cursor is put over the middle of the list, where a real click would be.
            Cursor.Position = list.PointToScreen(new Point(list.Width / 2, list.Height / 2));
            // The count before the click lets the wait below end only once the dialog's condition
            // has been added as a new filter.
            int filters = table.TableDescriptor.RecordFilters.Count;
            Answering(() =>
                {
                    Call(list, "OnClick", EventArgs.Empty);
                    WaitFor(() => table.TableDescriptor.RecordFilters.Count > filters);
                }, work: dialog =>
                {
                    // Only the first condition row of the dialog is filled: its comparison and its
                    // value.
                    var compareBox = (ComboBox)dialog.Controls["_operatorComboBox1"];
                    compareBox.SelectedIndex = compareBox.FindStringExact(compare);
                    dialog.Controls["_valueComboBox1"].Text = value;
                    ((Button)dialog.Controls["_buttonOk"]).PerformClick();
                });
        }

        [Fact]
        public void FilterBarValueAndExpressionNarrowTheRows()
        {
            TableControl table = Show(Description());
            // Only the GAZP rows remain.
            PickFilterValue(table, 2, "GAZP");
            Assert.Equal(new[] {1, 3, 5}, ShownIds(table));

            // The two filters combine: of the GAZP rows only 155 is above 150.
            ExpressionFilter(table, 3, "Больше", "150");
            Assert.Equal(new[] {5}, ShownIds(table));

            // Removing the value filter keeps the expression: 250, 7000 and 155 are above 150.
            PickFilterValue(table, 2, "(Без фильтра)");
            Assert.Equal(new[] {2, 4, 5}, ShownIds(table));

            // A dot in the value is a dot, not any character: no code holds "S.E", so SBER stays.
            ExpressionFilter(table, 2, "Не cодержит", "S.E");
            Assert.Equal(new[] {2, 4, 5}, ShownIds(table));
            // BER occurs only in SBER, so row 2 goes.
            ExpressionFilter(table, 2, "Не cодержит", "BER");
            Assert.Equal(new[] {4, 5}, ShownIds(table));
        }

        [Fact]
        public void SavedDescriptionKeepsFiltersAndSortWhenAppliedToANewTable()
        {
            TableControl table = Show(Description());
            PickFilterValue(table, 2, "GAZP");
            // GAZP rows at or below 150 are 1 (150) and 3 (149).
            ExpressionFilter(table, 3, "Меньше или равно", "150");
            // A click on the header of the price column sorts by price ascending, putting 149
            // before 150.
            Click(table.TableControl, 0, 3);
            Assert.Equal(new[] {3, 1}, ShownIds(table));

            var serializer = new XmlSerializer(typeof(TableXmlDescription));
            var xml = new StringWriter();
            // Serializing to text and back keeps only what the description carries in XML.
            serializer.Serialize(xml, table.SaveDescription());
            var saved = (TableXmlDescription)serializer.Deserialize(new StringReader(xml.ToString()));

            TableControl reopened = Show(saved);
            // The new control shows the same rows in the same order as the first one.
            Assert.Equal(new[] {3, 1}, ShownIds(reopened));
            // Both the value filter and the expression filter come back.
            Assert.Equal(2, reopened.TableDescriptor.RecordFilters.Count);
        }

        [Fact]
        public void ColumnSetHidesAnUncheckedColumnAndSavesTheShownOnes()
        {
            TableControl table = Show(Description());
            // The first context menu item opens the column set dialog; unchecking item 2 hides the
            // price column.
            Answering(table.ContextMenu.MenuItems[0].PerformClick, work: dialog =>
                {
                    ((CheckedListBox)dialog.Controls["_columnListBox"]).SetItemChecked(2, false);
                    ((Button)dialog.Controls["_butSave"]).PerformClick();
                });

            // The saved order lists the fields of the columns still shown.
            Assert.Equal(new[] {"ID", "SecCode"}, table.TableDescription.VisibleColumnOrder);
            Assert.Equal(2, table.TableDescriptor.VisibleColumns.Count);
        }

        [Fact]
        public void ExportWritesTheShownRowsUnderTheirHeadersAndGivesBackTheClipboard()
        {
            TableControl table = Show(Description());
            PickFilterValue(table, 2, "GAZP");
            Click(table.TableControl, 0, 1);
            // Text is put on the clipboard first, so the check at the end shows the export gives
            // it back.
            Clipboard.SetDataObject("buffer", true);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                // the range the menu item "Экспортировать таблицу в файл..." exports
                table.WriteSelectionToFile(GridRangeInfo.Cols(1, table.TableDescriptor.VisibleColumns.Count), file);

                // Cells are split by the first character of the culture's list separator.
                string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator.Substring(0, 1);
                // The file is read as code page 1251: a header line, then only the filtered GAZP
                // rows, with 150.0 written as "150".
                Assert.Equal(new[]
                                 {
                                     string.Join(sep, "Номер", "Инструмент", "Цена"), string.Join(sep, "1", "GAZP", "150"),
                                     string.Join(sep, "3", "GAZP", "149"), string.Join(sep, "5", "GAZP", "155")
                                 },
                             File.ReadAllLines(file, Encoding.GetEncoding(1251)));
                Assert.Equal("buffer", Clipboard.GetDataObject().GetData(DataFormats.UnicodeText, true));
            }
            finally
            {
                // The file is removed whether or not the assertions pass.
                File.Delete(file);
            }
        }
    }
}
