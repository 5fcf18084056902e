using System;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs.MenuActionForms
{
    /// <summary>
    /// Card of one signal, named by its id and type: what the signal is (SignalData), the trades
    /// of its firm by instrument and of its instrument by firm up to the signal, and the query,
    /// reply, notification and report dates and numbers, which the user may change and save.
    /// </summary>
    public class SignalDialog : Form
    {
        private readonly SignalData _signal;
        /// <summary>
        /// Index 0 is the query, 1 the reply, 2 the notification and 3 the report, in both AddStep
        /// and SaveButton_Click.
        /// </summary>
        private readonly DateTimePicker[] _dates = new DateTimePicker[4];
        private readonly TextBox[] _numbers = new TextBox[4];

        public SignalDialog(int signalId, char signalType)
        {
            SignalId = signalId;
            SignalType = signalType;
            Text = "Информация о сигнале " + signalId;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(640, 600);
            _signal = new SignalData(signalId, signalType);

            // Two columns: the caption and one value.
            var info = NewGrid(2);
            AddRow(info, "Критерий", ReadOnly(_signal.CritName));
            AddRow(info, "Сообщение", ReadOnly(_signal.Message));
            AddRow(info, "Инструмент", ReadOnly(_signal.SecCode + "  " + _signal.SecName));
            AddRow(info, "Режим торгов", ReadOnly(_signal.SecBoard));
            AddRow(info, "Событие", ReadOnly(_signal.TransName + " № " + _signal.TsNo + " (порядковый номер " + _signal.EvNo + ")"));
            AddRow(info, "Дата и время", ReadOnly(_signal.EvDate + " " + _signal.EvTime));
            AddRow(info, "Фирма", ReadOnly(_signal.FirmCode + "  " + _signal.FirmShortName));
            AddRow(info, "Клиент", ReadOnly(_signal.ClientCode));

            // Three columns: the caption, the date and the number.
            var steps = NewGrid(3);
            AddStep(steps, 0, "Запрос", _signal.QueryDateEmpty, _signal.QueryDate, _signal.QueryNum);
            AddStep(steps, 1, "Ответ", _signal.ReplyDateEmpty, _signal.ReplyDate, _signal.ReplyNum);
            AddStep(steps, 2, "Уведомление", _signal.NotifyDateEmpty, _signal.NotifyDate, _signal.NotifyNum);
            AddStep(steps, 3, "Сводный отчет", _signal.ReportDateEmpty, _signal.ReportDate, _signal.ReportNum);
            var stepsBox = new GroupBox { Text = "Обработка сигнала (дата, номер)", Dock = DockStyle.Top, Height = 150 };
            stepsBox.Controls.Add(steps);

            var tabs = new TabControl { Dock = DockStyle.Fill };
            AddTable(tabs, "Сделки фирмы по инструментам", SignalTableType.TabInstrs);
            AddTable(tabs, "Сделки по инструменту по фирмам", SignalTableType.TabFirms);

            // Saving is offered only when the signal loaded.
            var saveButton = new Button { Text = "Сохранить", Width = 100, Enabled = _signal.Loaded };
            saveButton.Click += SaveButton_Click;
            var closeButton = new Button { Text = "Закрыть", Width = 100, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // RightToLeft flow puts Close at the right edge with Save to its left.
            buttons.Controls.Add(closeButton);
            buttons.Controls.Add(saveButton);
            CancelButton = closeButton;

            // Docking starts from the control added last. So the buttons take the bottom, info the
            // top, the step box goes below info, and the tabs fill what is left.
            Controls.Add(tabs);
            Controls.Add(stepsBox);
            Controls.Add(info);
            Controls.Add(buttons);
        }

        public int SignalId { get; private set; }
        public char SignalType { get; private set; }

        private static TableLayoutPanel NewGrid(int columns)
        {
            var grid = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = columns };
            // The first column is 120 px and the rest share the width evenly. Three columns give
            // two of 50 %, two columns give one of 100 %.
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            for (int i = 1; i < columns; i++)
                grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / (columns - 1)));
            return grid;
        }

        private static TextBox ReadOnly(string text)
        {
            return new TextBox { Text = text, ReadOnly = true };
        }

        private static void AddRow(TableLayoutPanel grid, string caption, params Control[] values)
        {
            grid.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            foreach (Control value in values)
            {
                value.Dock = DockStyle.Fill;
                grid.Controls.Add(value);
            }
        }

        private void AddStep(TableLayoutPanel grid, int index, string caption, bool empty, DateTime date, string number)
        {
            // An unchecked date is an empty one.
            _dates[index] = new DateTimePicker { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Value = date, Checked = !empty };
            _numbers[index] = new TextBox { Text = number };
            AddRow(grid, caption, _dates[index], _numbers[index]);
        }

        private void AddTable(TabControl tabs, string caption, SignalTableType tableType)
        {
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            try
            {
                // If the query fails, the error is shown and the tab is still added with an empty
                // grid.
                grid.DataSource = _signal.GetTableData(tableType);
            }
            catch (Exception ex)
            {
                SystemMessage.ShowError("Ошибка при запросе к базе данных.\n" + ex.Message);
            }
            var page = new TabPage(caption);
            page.Controls.Add(grid);
            tabs.TabPages.Add(page);
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // The four steps are copied in the same index order as the pickers.
            SetDate(0, d => _signal.QueryDate = d, () => _signal.QueryDateEmpty = true);
            _signal.QueryNum = _numbers[0].Text;
            SetDate(1, d => _signal.ReplyDate = d, () => _signal.ReplyDateEmpty = true);
            _signal.ReplyNum = _numbers[1].Text;
            SetDate(2, d => _signal.NotifyDate = d, () => _signal.NotifyDateEmpty = true);
            _signal.NotifyNum = _numbers[2].Text;
            SetDate(3, d => _signal.ReportDate = d, () => _signal.ReportDateEmpty = true);
            _signal.ReportNum = _numbers[3].Text;
            // If saving fails, the dialog stays open. The values are already copied into the
            // signal, and a second Save copies them again.
            if (!_signal.Save())
                return;
            // OK is returned only after a successful save; Close returns Cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void SetDate(int index, Action<DateTime> set, Action clear)
        {
            if (_dates[index].Checked)
                set(_dates[index].Value.Date);
            else
                clear();
        }
    }
}
