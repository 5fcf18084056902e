using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.LogicalRepresentation;
using log4net;

namespace Branelix.Pelvono.GUI.Dialogs.MenuActionForms
{
    /// <summary>
    /// Task editor: a new task, or an existing one (TaskId above 0) or its copy (TaskId 0). Its
    /// pages follow the task's sub-rights: parameters, criteria, result tables, charts and mailing;
    /// an existing task is saved only if the user holds the right of every page that changed.
    /// Saving writes FRC_Tasks (XmlData is the serialized TaskData, its XmlIgnore members go to
    /// their own columns) and the task's links to criteria, metrics and charts.
    /// </summary>
    public class TaskDialog : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Actions[] Parts =
            {Actions.EditParametersTask, Actions.EditCriteriaTask, Actions.EditTableTask, Actions.EditGraphsTask, Actions.EditAddressTask};

        /// <summary>
        /// The task as it was opened, to tell which pages changed and which charts keep their id.
        /// </summary>
        private readonly TaskData _original = new TaskData();
        private readonly Dictionary<int, TableInfo> _tables = new Dictionary<int, TableInfo>();
        private List<ListItem> _metrics;
        private bool _filling;

        private TextBox nameTextBox;
        private DateTimePicker beginPicker;
        private DateTimePicker endPicker;
        private CheckBox historyCheckBox;
        private CheckBox changeDateCheckBox;
        private DateTimePicker changeDatePicker;
        private CheckBox officialPriorityCheckBox;
        private CheckedListBox criteriaList;
        private CheckedListBox tablesList;
        private CheckedListBox tableMetricsList;
        private ListBox graphsList;
        private TableLayoutPanel graphPanel;
        private TextBox graphNameTextBox;
        private ComboBox instrumentComboBox;
        private ComboBox evTypeComboBox;
        private CheckedListBox graphMetricsList;
        private CheckBox needSendCheckBox;
        private TextBox userSeqTextBox;
        private CheckBox needMailCheckBox;
        private TextBox emailTextBox;
        private CheckBox needAttachCheckBox;

        public TaskDialog() : this(new TaskData())
        {
        }

        public TaskDialog(TaskData task)
        {
            Task = task;
            _original.CopyFrom(task);
            if (task.TaskId == 0)
            {
                // A new task or a copy gets its own tree node and the current user as its author.
                task.NodeId = Guid.NewGuid();
                task.Authorid = GlobalSettings.UserId;
            }
            InitializeComponent();
            Text = task.TaskId > 0 ? "Задание \"" + task.Name + "\"" : "Новое задание";
            ShowTask();
        }

        public TaskData Task { get; private set; }

        /// <summary>
        /// Takes the pages into the task and writes it; false when the name is empty or a right is
        /// missing.
        /// </summary>
        public bool Save()
        {
            Collect();
            if (Task.Name == "")
            {
                SystemMessage.Post("Укажите название задания.");
                return false;
            }
            if (Task.TaskId > 0)
                foreach (var part in Parts)
                    if (PartText(Task, part) != PartText(_original, part) && !GlobalSettings.Security.CheckAction(part, _original.Name))
                        return false;

            // The task computes the metrics of its tables and charts and those its criteria need.
            var metrics = new SortedSet<int>(Task.MetricIDs.Cast<int>());
            foreach (GraphInfo graph in Task.Graphs)
                metrics.UnionWith(graph.Metrics.Cast<int>());
            metrics.UnionWith(MetricsAnalyser.GetUsedMetrics(Task.Critereas, Task.UseOfficialPriority));

            bool isNew = Task.TaskId == 0;
            // The tree nodes of the task's tables and charts keep these guids from start to start,
            // so a workspace finds their views again; a copy's are its own.
            foreach (TableInfo table in Task.Tables)
                table.NodeId = isNew ? Guid.NewGuid() : GuidHelper.GiveOrNew1(table.NodeId);
            try
            {
                if (isNew)
                    Task.TaskId = NextId("FRC_TASKS_seq");
                // A chart keeps its id, and so its data, while it shows the same thing.
                foreach (GraphInfo graph in Task.Graphs)
                {
                    var old = isNew ? null : _original.Graphs.Cast<GraphInfo>().FirstOrDefault(g => g.Id == graph.Id);
                    if (old == null || graph.MustReCreate(old))
                        graph.Id = NextId("FRC_TASKS_CHARTINFO_seq");
                    graph.NodeId = isNew ? Guid.NewGuid() : GuidHelper.GiveOrNew1(graph.NodeId);
                }

                int id = Task.TaskId;
                var sql = new List<string>();
                if (isNew)
                    sql.Add(Sql("INSERT INTO FRC_Tasks (TaskID, UserID, AuthorID, LastUpdateTime, State) VALUES ({0}, {1}, {2}, 0, 0)", id, GlobalSettings.UserId, Task.Authorid));
                else
                    sql.AddRange(new[]
                    {
                        Sql("DELETE FROM FRC_TASKS_Criteria WHERE TaskID = {0}", id),
                        Sql("DELETE FROM FRC_Tasks_Metrics WHERE TaskID = {0}", id),
                        Sql("DELETE FROM FRC_TASKS_CHARTS WHERE ChartID IN (SELECT TASKS_CHARTINFO_ID FROM FRC_TASKS_CHARTINFO WHERE TaskID = {0})", id),
                        Sql("DELETE FROM FRC_TASKS_CHARTINFO WHERE TaskID = {0}", id)
                    });
                sql.Add(Sql("UPDATE FRC_Tasks SET TaskName = '{1}', XmlData = '{2}', StartTime = {3}, EndTime = {4}, TaskType = {5}, NeedSend = {6}, ChangeDate = {7}, " +
                            "MetricTypePriority = '{8}', NeedMail = {9}, Email = '{10}', NeedAttach = {11}, UserSeq = '{12}' WHERE TaskID = {0}",
                    id, ImportExportProvider.SqlText(Task.Name), ImportExportProvider.SqlText(StringSerializer.Serialize(Task)), Task.IntStartTime, Task.IntEndTime,
                    Task.History ? 3 : 1, Task.NeedSend, Task.ChangeDate, Task.MetricTypePriority, Task.NeedMail, ImportExportProvider.SqlText(Task.EMail),
                    Task.NeedAttach, ImportExportProvider.SqlText(Task.UserSeq)));
                foreach (int criterion in Task.Critereas)
                    sql.Add(Sql("INSERT INTO FRC_TASKS_Criteria (TaskID, CriteriaID) VALUES ({0}, {1})", id, criterion));
                foreach (int metric in metrics)
                    sql.Add(Sql("INSERT INTO FRC_Tasks_Metrics (TaskID, MetricID) VALUES ({0}, {1})", id, metric));
                foreach (GraphInfo graph in Task.Graphs)
                {
                    sql.Add(Sql("INSERT INTO FRC_TASKS_CHARTINFO (TASKS_CHARTINFO_ID, TaskID, SecCode) VALUES ({0}, {1}, '{2}')", graph.Id, id, ImportExportProvider.SqlText(graph.SecCode)));
                    foreach (int metric in graph.Metrics)
                        sql.Add(Sql("INSERT INTO FRC_TASKS_CHARTS (ChartID, MetricID) VALUES ({0}, {1})", graph.Id, metric));
                }
                ZalsazoDbConnector.GetInstance().ExecuteQueries(sql);
            }
            catch
            {
                if (isNew)
                    Task.TaskId = 0;
                throw;
            }
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Save())
                    return;
                GlobalSettings.StateTree.TasksOnChanges();
                (GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid).Data as UpdatableTableData)?.ForceUpdate();
                GlobalSettings.MUserInterface.SetNodesFonts();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                SystemMessage.ShowError("Не удалось сохранить задание.\n" + ex.Message);
            }
        }

        private void ShowTask()
        {
            _metrics = Items("SELECT Metrics_ID AS K, MetricName AS T, TableID AS G FROM FRC_METRICS WHERE AuthorID = {0} or is_official > 0 ORDER BY MetricName");
            nameTextBox.Text = Task.Name;
            beginPicker.Value = Task.BeginDate;
            endPicker.Value = Task.EndDate;
            historyCheckBox.Checked = Task.History;
            changeDateCheckBox.Checked = Task.IsIntermediate;
            changeDatePicker.Value = Task.DateChangeDate;
            officialPriorityCheckBox.Checked = Task.UseOfficialPriority;

            foreach (var criterion in Items("SELECT Criteria_ID AS K, CritName AS T, 0 AS G FROM FRC_CRITERIA WHERE AuthorID = {0} or is_official > 0 ORDER BY CritName"))
                criteriaList.Items.Add(criterion, Task.Critereas.Contains(criterion.Key));

            foreach (TableInfo table in Task.Tables)
                _tables[table.TableId] = table;
            foreach (var table in Items("SELECT Table_ID AS K, UName AS T, 0 AS G FROM FRC_INNERTABLES ORDER BY Table_ID"))
                tablesList.Items.Add(table, _tables.ContainsKey((int) table.Key));

            instrumentComboBox.Items.AddRange(Items("SELECT SecCode AS K, SecCode || ' ' || SecName AS T, 0 AS G FROM DD_SECURITY", typeof(string)).ToArray<object>());
            evTypeComboBox.Items.AddRange(Items("SELECT TransType AS K, TransName AS T, 0 AS G FROM FRC_TRANSACTIONTYPES ORDER BY TransType").ToArray<object>());
            graphMetricsList.Items.AddRange(_metrics.ToArray<object>());
            foreach (GraphInfo graph in Task.Graphs)
                graphsList.Items.Add(graph);

            needSendCheckBox.Checked = Task.NeedSend > 0;
            userSeqTextBox.Text = Task.UserSeq;
            needMailCheckBox.Checked = Task.NeedMail > 0;
            emailTextBox.Text = Task.EMail;
            needAttachCheckBox.Checked = Task.NeedAttach > 0;

            if (tablesList.Items.Count > 0)
                tablesList.SelectedIndex = 0;
            if (graphsList.Items.Count > 0)
                graphsList.SelectedIndex = 0;
            else
                ShowGraph();
        }

        /// <summary>
        /// Charts are edited in place in Task.Graphs; the other pages are taken here.
        /// </summary>
        private void Collect()
        {
            Task.Name = nameTextBox.Text.Trim();
            Task.BeginDate = beginPicker.Value.Date;
            Task.EndDate = endPicker.Value.Date;
            Task.History = historyCheckBox.Checked;
            Task.ChangeDate = changeDateCheckBox.Checked ? DateTimeFormat.DateToInt(changeDatePicker.Value) : 0;
            Task.MetricTypePriority = officialPriorityCheckBox.Checked ? 1 : 0;
            Task.Critereas.Clear();
            foreach (ListItem criterion in criteriaList.CheckedItems)
                Task.Critereas.Add(criterion.Key);
            Task.Tables.Clear();
            foreach (ListItem table in tablesList.CheckedItems)
                Task.Tables.Add(TableOf((int) table.Key));
            Task.RemoveUselessGraphs();
            Task.NeedSend = needSendCheckBox.Checked ? 1 : 0;
            Task.UserSeq = userSeqTextBox.Text;
            Task.NeedMail = needMailCheckBox.Checked ? 1 : 0;
            Task.EMail = emailTextBox.Text;
            Task.NeedAttach = needAttachCheckBox.Checked ? 1 : 0;
        }

        private static string PartText(TaskData task, Actions part)
        {
            switch (part)
            {
                case Actions.EditParametersTask:
                    return string.Join("|", task.Name, task.IntStartTime, task.IntEndTime, task.History, task.ChangeDate, task.MetricTypePriority);
                case Actions.EditCriteriaTask:
                    return Ids(task.Critereas);
                case Actions.EditTableTask:
                    return string.Join("|", task.Tables.Cast<TableInfo>().OrderBy(t => t.TableId).Select(t => t.TableId + ":" + Ids(t.Metrics)));
                case Actions.EditGraphsTask:
                    return string.Join("|", task.Graphs.Cast<GraphInfo>().Select(g => g.Name + ":" + g.SecCode + ":" + g.EvType + ":" + Ids(g.Metrics)));
                default:
                    return string.Join("|", task.NeedSend, task.UserSeq, task.NeedMail, task.EMail, task.NeedAttach);
            }
        }

        private static string Ids(IEnumerable ids)
        {
            return string.Join(",", ids.Cast<int>().OrderBy(i => i));
        }

        private static string Sql(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static int NextId(string sequence)
        {
            return (int) ZalsazoDbConnector.GetInstance().ExecuteSelectSql("SELECT " + sequence + ".NextVal AS ID FROM dual",
                new[] {"ID"}, new[] {typeof(int)}).Scalar;
        }

        /// <summary>
        /// The rows of a query with columns K (key), T (text) and G (group, an int); {0} is the user.
        /// </summary>
        private static List<ListItem> Items(string sql, Type keyType = null)
        {
            DataTable table = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(string.Format(sql, GlobalSettings.UserId),
                new[] {"K", "T", "G"}, new[] {keyType ?? typeof(int), typeof(string), typeof(int)}).Table;
            return table.Rows.Cast<DataRow>().Select(r => new ListItem {Key = r["K"], Text = r["T"] as string, Group = r["G"] as int? ?? 0}).ToList();
        }

        private TableInfo TableOf(int tableId)
        {
            TableInfo info;
            if (!_tables.TryGetValue(tableId, out info))
                _tables[tableId] = info = new TableInfo(tableId);
            return info;
        }

        private void tablesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            _filling = true;
            tableMetricsList.Items.Clear();
            var table = tablesList.SelectedItem as ListItem;
            if (table != null)
            {
                TableInfo info = TableOf((int) table.Key);
                foreach (var metric in _metrics.Where(m => m.Group == (int) table.Key))
                    tableMetricsList.Items.Add(metric, info.Metrics.Contains(metric.Key));
            }
            _filling = false;
        }

        private void tableMetricsList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_filling)
                return;
            TableInfo info = TableOf((int) ((ListItem) tablesList.SelectedItem).Key);
            Toggle(info.Metrics, ((ListItem) tableMetricsList.Items[e.Index]).Key, e.NewValue == CheckState.Checked);
            // A metric picked for a table takes the table into the task.
            if (e.NewValue == CheckState.Checked)
                tablesList.SetItemChecked(tablesList.SelectedIndex, true);
        }

        private static void Toggle(ArrayList ids, object id, bool on)
        {
            ids.Remove(id);
            if (on)
                ids.Add(id);
        }

        private GraphInfo Graph
        {
            get { return graphsList.SelectedItem as GraphInfo; }
        }

        private void ShowGraph()
        {
            _filling = true;
            GraphInfo graph = Graph;
            graphPanel.Enabled = graph != null;
            graphNameTextBox.Text = graph == null ? "" : graph.Name;
            instrumentComboBox.SelectedItem = instrumentComboBox.Items.Cast<ListItem>().FirstOrDefault(i => graph != null && Equals(i.Key, graph.SecCode));
            evTypeComboBox.SelectedItem = evTypeComboBox.Items.Cast<ListItem>().FirstOrDefault(i => graph != null && Equals(i.Key, graph.EvType));
            for (int i = 0; i < graphMetricsList.Items.Count; i++)
                graphMetricsList.SetItemChecked(i, graph != null && graph.Metrics.Contains(((ListItem) graphMetricsList.Items[i]).Key));
            _filling = false;
        }

        private void graphsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_filling)
                ShowGraph();
        }

        private void graphNameTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_filling || Graph == null)
                return;
            Graph.Name = graphNameTextBox.Text;
            _filling = true;
            graphsList.Items[graphsList.SelectedIndex] = Graph;
            _filling = false;
        }

        /// <summary>
        /// Instrument is the instrument's place in the list, from 1; 0 is a chart without one.
        /// </summary>
        private void instrumentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_filling || Graph == null)
                return;
            Graph.Instrument = instrumentComboBox.SelectedIndex + 1;
            Graph.SecCode = (string) ((ListItem) instrumentComboBox.SelectedItem).Key;
        }

        private void evTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_filling && Graph != null)
                Graph.EvType = (int) ((ListItem) evTypeComboBox.SelectedItem).Key;
        }

        private void graphMetricsList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!_filling && Graph != null)
                Toggle(Graph.Metrics, ((ListItem) graphMetricsList.Items[e.Index]).Key, e.NewValue == CheckState.Checked);
        }

        private void addGraphButton_Click(object sender, EventArgs e)
        {
            var graph = new GraphInfo("График " + (Task.Graphs.Count + 1)) {SecCode = ""};
            if (evTypeComboBox.Items.Count > 0)
                graph.EvType = (int) ((ListItem) evTypeComboBox.Items[0]).Key;
            Task.Graphs.Add(graph);
            graphsList.Items.Add(graph);
            graphsList.SelectedItem = graph;
        }

        private void removeGraphButton_Click(object sender, EventArgs e)
        {
            if (Graph == null)
                return;
            Task.Graphs.Remove(Graph);
            graphsList.Items.Remove(Graph);
            ShowGraph();
        }

        private void InitializeComponent()
        {
            var tabs = new TabControl {Dock = DockStyle.Fill};
            var buttons = new FlowLayoutPanel {Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft};
            var cancelButton = new Button {Text = "Отмена", DialogResult = DialogResult.Cancel};
            var okButton = new Button {Text = "OK"};
            okButton.Click += okButton_Click;
            buttons.Controls.AddRange(new Control[] {cancelButton, okButton});

            TableLayoutPanel parameters = Grid(Page(tabs, "Параметры"));
            nameTextBox = Row(parameters, "Название", new TextBox());
            beginPicker = Row(parameters, "Начало", new DateTimePicker {Format = DateTimePickerFormat.Short});
            endPicker = Row(parameters, "Окончание", new DateTimePicker {Format = DateTimePickerFormat.Short});
            historyCheckBox = Row(parameters, "", new CheckBox {Text = "Исторический анализ за период"});
            changeDateCheckBox = new CheckBox {Text = "Дата смены", AutoSize = true};
            parameters.Controls.Add(changeDateCheckBox);
            changeDatePicker = Row(parameters, null, new DateTimePicker {Format = DateTimePickerFormat.Short});
            officialPriorityCheckBox = Row(parameters, "", new CheckBox {Text = "Приоритет официальных метрик"});

            criteriaList = new CheckedListBox {Dock = DockStyle.Fill, CheckOnClick = true};
            Page(tabs, "Критерии").Controls.Add(criteriaList);

            tablesList = new CheckedListBox {Dock = DockStyle.Left, Width = 200, CheckOnClick = true};
            tablesList.SelectedIndexChanged += tablesList_SelectedIndexChanged;
            tableMetricsList = new CheckedListBox {Dock = DockStyle.Fill, CheckOnClick = true};
            tableMetricsList.ItemCheck += tableMetricsList_ItemCheck;
            Page(tabs, "Таблицы").Controls.AddRange(new Control[] {tableMetricsList, tablesList});

            var graphsPanel = new Panel {Dock = DockStyle.Left, Width = 200};
            graphsList = new ListBox {Dock = DockStyle.Fill, IntegralHeight = false};
            graphsList.SelectedIndexChanged += graphsList_SelectedIndexChanged;
            var graphButtons = new FlowLayoutPanel {Dock = DockStyle.Bottom, Height = 34};
            var addGraphButton = new Button {Text = "Добавить"};
            addGraphButton.Click += addGraphButton_Click;
            var removeGraphButton = new Button {Text = "Удалить"};
            removeGraphButton.Click += removeGraphButton_Click;
            graphButtons.Controls.AddRange(new Control[] {addGraphButton, removeGraphButton});
            graphsPanel.Controls.AddRange(new Control[] {graphsList, graphButtons});
            graphPanel = Grid(null);
            graphNameTextBox = Row(graphPanel, "Название", new TextBox());
            graphNameTextBox.TextChanged += graphNameTextBox_TextChanged;
            instrumentComboBox = Row(graphPanel, "Инструмент", new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList});
            instrumentComboBox.SelectedIndexChanged += instrumentComboBox_SelectedIndexChanged;
            evTypeComboBox = Row(graphPanel, "События", new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList});
            evTypeComboBox.SelectedIndexChanged += evTypeComboBox_SelectedIndexChanged;
            graphMetricsList = Row(graphPanel, "Метрики", new CheckedListBox {CheckOnClick = true, Height = 220});
            graphMetricsList.ItemCheck += graphMetricsList_ItemCheck;
            Page(tabs, "Графики").Controls.AddRange(new Control[] {graphPanel, graphsPanel});

            TableLayoutPanel address = Grid(Page(tabs, "Рассылка"));
            needSendCheckBox = Row(address, "", new CheckBox {Text = "Рассылать сигналы пользователям", AutoSize = true});
            userSeqTextBox = Row(address, "Пользователи", new TextBox());
            needMailCheckBox = Row(address, "", new CheckBox {Text = "Отправлять сигналы по почте", AutoSize = true});
            emailTextBox = Row(address, "Адреса", new TextBox());
            needAttachCheckBox = Row(address, "", new CheckBox {Text = "Прикладывать отчёты", AutoSize = true});

            ClientSize = new Size(620, 400);
            Controls.AddRange(new Control[] {tabs, buttons});
            AcceptButton = okButton;
            CancelButton = cancelButton;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        private static TabPage Page(TabControl tabs, string text)
        {
            var page = new TabPage(text) {Padding = new Padding(6)};
            tabs.TabPages.Add(page);
            return page;
        }

        /// <summary>
        /// Two columns, captions and fields, at the top of the page.
        /// </summary>
        private static TableLayoutPanel Grid(TabPage page)
        {
            var grid = new TableLayoutPanel {Dock = page == null ? DockStyle.Fill : DockStyle.Top, AutoSize = true, ColumnCount = 2};
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            page?.Controls.Add(grid);
            return grid;
        }

        /// <summary>
        /// Adds a field with its caption; a null caption puts the field beside a control added
        /// before.
        /// </summary>
        private static T Row<T>(TableLayoutPanel grid, string caption, T field) where T : Control
        {
            if (caption != null)
                grid.Controls.Add(new Label {Text = caption, AutoSize = true, Anchor = AnchorStyles.Left});
            field.Dock = DockStyle.Fill;
            grid.Controls.Add(field);
            return field;
        }

        private class ListItem
        {
            public object Key;
            public string Text;
            public int Group;

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
