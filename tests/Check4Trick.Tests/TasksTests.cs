using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs.MenuActionForms;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Tools.Security;
using Branelix.Zalsazo.LogicalRepresentation;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Tasks, and metrics export and import, run through the program's classes signed in to the
    /// gateway of stubs/backend.sh as c4t_br, the way EntryPoint and LoginForm set them up.
    /// </summary>
    [Collection("WinForms")]
    public class TasksTests
    {
        static TasksTests()
        {
            string dir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory) + Path.DirectorySeparatorChar;
            string url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("C4T_PORT") ?? "18080") + "/safranadmin/";
            GlobalSettings.StartupPath = dir;
            GlobalSettings.DataDir = dir + "Data" + Path.DirectorySeparatorChar;
            GlobalSettings.DefaultConfigFile = GlobalSettings.DataDir + "DefaultConfig.xml";
            GlobalSettings.DbConnector = "XML2SQL";
            GlobalSettings.PreLoginUrl = url + "Login2AdminDB.do";
            GlobalSettings.LoginSendUrl = url + "connect2db.noform.do";
            GlobalSettings.RequestSendUrl = url + "ShowForm.do";
            GlobalSettings.UserLogin = "c4t_br";
            GlobalSettings.UserPasswd = "c4tbr-pass";
            GlobalSettings.Market = new Market("safraneq_cl", "Фондовый рынок", "EQ");
            GlobalSettings.LoadMethod = Branelix.Pelvono.GUI.Dialogs.LoginSettings.LoadMethodEnum.LocalFile;
            GlobalSettings.Sdbc = new Xml2SqlConnector();
            GlobalSettings.UserId = (int) GlobalSettings.Sdbc.ExecuteSelectSql("SELECT User_ID FROM PELVONO.UG_USERS WHERE USER_CODE = 'c4t_br'",
                new[] {"User_ID"}, new[] {typeof(int)}).Scalar;
            GlobalSettings.Security = new SecurityCheck();
            if (DataManager.DataFactory == null)
                DataManager.DataFactory = new DataFactory();
            BaseMetricsDictionary.SetDirPath(dir);
            BaseMetricsDictionary.LoadTables();
        }

        private static DataTable Select(string sql, params string[] columns)
        {
            return GlobalSettings.Sdbc.ExecuteSelectSql(sql, columns, columns.Select(c => typeof(string)).ToArray()).Table;
        }

        private static string[] Column(string sql)
        {
            return Select(sql, "V").Rows.Cast<DataRow>().Select(r => (string) r["V"]).ToArray();
        }

        /// <summary>
        /// Runs the action while a timer answers each form it shows, as the user would; the
        /// captions of the message boxes are returned.
        /// </summary>
        internal static List<string> Answering(Action action, Action<Form> answer)
        {
            var shown = new List<string>();
            var timer = new Timer {Interval = 50};
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                {
                    if (form.GetType().Name != "MessageBoxForm")
                        answer(form);
                    else
                    {
                        shown.Add(form.Text);
                        form.DialogResult = DialogResult.Cancel;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return shown;
        }

        private static string Settings(TaskData t)
        {
            return string.Join("|", t.IntStartTime, t.IntEndTime, t.History, t.ChangeDate, t.MetricTypePriority, t.NeedSend, t.NeedMail, t.EMail, t.NeedAttach, t.UserSeq);
        }

        [Fact]
        public void TaskSavedByTheDialogLoadsBackEqualAndItsCopyGetsNewIds()
        {
            var task = new TaskData {Name = "Проверка 'кавычек' & <разметки>", History = true, ChangeDate = 20240105, MetricTypePriority = 1,
                NeedSend = 1, UserSeq = "c4t_br", NeedMail = 1, EMail = "control@example.org", NeedAttach = 1, IntStartTime = 20240102, IntEndTime = 20240110};
            task.Critereas.Add(1);
            task.Tables.Add(new TableInfo(2) {Metrics = {4}});
            task.Graphs.Add(new GraphInfo("Стоимость сделок SBER") {Instrument = 1, SecCode = "SBER", EvType = 4, Metrics = {3}});

            Assert.True(new TaskDialog(task).Save());
            var loaded = new TaskData(task.TaskId);
            var copy = new TaskData(task.TaskId) {TaskId = 0};
            Assert.True(new TaskDialog(copy).Save());

            Assert.Equal(StringSerializer.Serialize(task), StringSerializer.Serialize(loaded));
            Assert.Equal(Settings(task), Settings(loaded));
            // BigTrade needs TradeValue (1); the table and the chart add theirs.
            Assert.Equal(new[] {"1", "3", "4"}, Column("SELECT MetricID AS V FROM FRC_Tasks_Metrics WHERE TaskID = " + task.TaskId + " ORDER BY MetricID"));
            int chart = ((GraphInfo) task.Graphs[0]).Id, copyChart = ((GraphInfo) copy.Graphs[0]).Id;
            Assert.Equal(new[] {"3"}, Column("SELECT MetricID AS V FROM FRC_TASKS_CHARTS WHERE ChartID = " + chart));
            Assert.Equal(new[] {task.TaskId.ToString(), copy.TaskId.ToString()},
                Column("SELECT TaskID AS V FROM FRC_TASKS_CHARTINFO WHERE TASKS_CHARTINFO_ID IN (" + chart + ", " + copyChart + ") ORDER BY TaskID"));
            Assert.NotEqual(task.NodeId, copy.NodeId);
            GlobalSettings.Sdbc.ExecuteQueries(new[] {"begin nvp_TaskUtils.DeleteTask(" + task.TaskId + "); nvp_TaskUtils.DeleteTask(" + copy.TaskId + "); end;"});
        }

        [Fact]
        public void StartingAndStoppingATaskSetsItsState()
        {
            // The tasks folder refreshes its table after each change, so its data must exist.
            GlobalSettings.StateTree = SystemState.Load();
            var tasks = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid);
            tasks.Nodes.Clear();
            tasks.Initialize();
            string state = "SELECT State AS V FROM FRC_Tasks WHERE TaskID = 2";

            Assert.Equal(new[] {"Информация"}, Answering(() => TaskDialogFactory.RunStartTask(2), null));
            Assert.Equal(new[] {"1"}, Column(state));
            Assert.Equal(new[] {"Информация"}, Answering(() => TaskDialogFactory.RunStopTask(2), null));
            Assert.Equal(new[] {"0"}, Column(state));
        }

        [Fact]
        public void ExportedMetricsImportBackOverChangedAndDeletedOnes()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            const string all = "SELECT MetricName, TableID, cComment, EvType, Filter, Formula, Format, RESULTTYPE, Category FROM FRC_METRICS ORDER BY MetricName";
            string[] columns = {"MetricName", "TableID", "cComment", "EvType", "Filter", "Formula", "Format", "RESULTTYPE", "Category"};
            GlobalSettings.Sdbc.ExecuteQueries(new[] {"UPDATE FRC_METRICS SET cComment = 'Количество & <десятки>' WHERE MetricName = 'BigQuantity'"});
            var before = Select(all, columns).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();

            Answering(ImportExportProvider.ExportMetrics, form =>
            {
                // Sorted by name, the list no longer follows the rows.
                var list = form.Controls.OfType<ListView>().Single();
                WinFormsInput.Call(list, "OnColumnClick", new ColumnClickEventArgs(0));
                foreach (ListViewItem item in list.Items)
                    item.Checked = item.Text == "BigQuantity" || item.Text == "PriceGap";
                form.Controls.OfType<TextBox>().Single().Text = file;
                form.DialogResult = DialogResult.OK;
            });
            GlobalSettings.Sdbc.ExecuteQueries(new[]
            {
                "UPDATE FRC_METRICS SET Formula = 'Количество*100', cComment = '' WHERE MetricName = 'BigQuantity'",
                "DELETE FROM FRC_METRICS WHERE MetricName = 'PriceGap'"
            });
            Answering(ImportExportProvider.ImportMetrics, form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = file;
                ((Button) form.AcceptButton).PerformClick();
            });

            Assert.Equal(before, Select(all, columns).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList());
            GlobalSettings.Sdbc.ExecuteQueries(new[] {"UPDATE FRC_METRICS SET cComment = 'Количество в десятках' WHERE MetricName = 'BigQuantity'"});
            File.Delete(file);
        }
    }
}
