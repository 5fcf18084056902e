/*
 * Drives a PropertyTable as the user does, with a text row and a combo row whose list comes from a
 * key/value table: the value cells are clicked to open their editors, a new text and a new item
 * are committed with Enter, and the rows are read back after the control is gone. The combo row
 * must give the key of the chosen item, not its shown text.
 */
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Tools.Components.ModifyControl.RowFormats;
using Xunit;
using static Check4Trick.Tests.WinFormsInput;

namespace Check4Trick.Tests
{
    public class PropertyTableTests
    {
        [Fact]
        public void EditedTextAndChosenComboItemAreReadBackAsValueAndKey()
        {
            // The combo list shows Value and stores Key.
            var tables = new DataTable();
            tables.Columns.Add("Key", typeof(int));
            tables.Columns.Add("Value", typeof(string));
            tables.Rows.Add(1, "Заявки");
            tables.Rows.Add(2, "Сделки");
            var name = new SimpleInputRow("Наименование", "Старое");
            // Starting at key "1", the combo first shows "Заявки".
            var table = new DataComboBoxRow("Таблица", "1", false, false);
            table.SetDataSource(tables);

            using (var form = new Form {Size = new Size(400, 300)})
            {
                var propertyTable = new PropertyTable {Dock = DockStyle.Fill};
                form.Controls.Add(propertyTable);
                // The rows are attached in this order, so the name is grid row 1 and the table is
                // grid row 2.
                new PropertyTableData(new ARowFormat[] {name, table}) {NameColumnWidth = 100}.AttachToPropertyTable(propertyTable);
                form.Show();
                Application.DoEvents();

                // Clicking the value column of row 1 opens the text editor holding the old value.
                Click(propertyTable.UserEdit, 1, 2);
                TextBox text = propertyTable.UserEdit.Controls.OfType<TextBox>().Single();
                Assert.Equal("Старое", text.Text);
                text.Text = "Новое";
                PressKey(text, Keys.Enter);

                Click(propertyTable.UserEdit, 2, 2);
                ComboBox combo = propertyTable.UserEdit.Controls.OfType<ComboBox>().Single();
                Assert.Equal("Заявки", combo.Text);
                // Choosing "Сделки" should store its key, 2.
                combo.SelectedIndex = combo.FindStringExact("Сделки");
                PressKey(combo, Keys.Enter);

                // The values are read only after the table is disposed, so the asserts check what
                // the rows keep once the control is gone.
                propertyTable.Dispose();
            }
            Assert.Equal("Новое", name.Value);
            // The row holds the key of "Сделки" as a string.
            Assert.Equal("2", table.Value);
        }
    }
}
