/*
 * Tests for task saving and copying, starting and stopping tasks, and metric export and import,
 * run through the program's dialogs and providers. Each instance signs in as c4t_br through
 * TestProgram.SignIn. Results are read back with TestProgram.Column and Select, which return every
 * value as text. Modal forms are filled or closed by WinFormsInput.Answering's timer while the
 * called action waits on them. Each test deletes the rows it created.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Dialogs.MenuActionForms;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Tools;
using Xunit;
using static Check4Trick.Tests.WinFormsInput;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Tasks, and metrics export and import, run through the program's classes signed in to the
    /// gateway of stubs/backend.sh as c4t_br, the way EntryPoint and LoginForm set them up.
    /// </summary>
    public class TasksTests
    {
        public TasksTests()
        {
            // SignIn signs in again only when the connector is unauthorized or the login differs.
            // It still reloads the user id, the rights and the state tree every time.
            TestProgram.SignIn();
        }

        private static string Settings(TaskData t)
        {
            // Joins the schedule and mail fields with "|", so any field that differs shows up in
            // one compared string.
            return string.Join("|", t.IntStartTime, t.IntEndTime, t.History, t.ChangeDate, t.MetricTypePriority, t.NeedSend, t.NeedMail, t.EMail, t.NeedAttach, t.UserSeq);
        }

        [Fact]
        public void TaskSavedByTheDialogLoadsBackEqualAndItsCopyGetsNewIds()
        {
            // The name holds a quote, an ampersand and angle brackets, and it must come back
            // unchanged through save and load.
            var task = new TaskData {Name = "Проверка 'кавычек' & <разметки>", History = true, ChangeDate = 20240105, MetricTypePriority = 1,
                NeedSend = 1, UserSeq = "c4t_br", NeedMail = 1, EMail = "control@example.org", NeedAttach = 1, IntStartTime = 20240102, IntEndTime = 20240110};
            task.Critereas.Add(1);
            task.Tables.Add(new TableInfo(2) {Metrics = {4}});
            task.Graphs.Add(new GraphInfo("Стоимость сделок SBER") {Instrument = 1, SecCode = "SBER", EvType = 4, Metrics = {3}});

            // Save has to set task.TaskId, because the next lines load by it.
            Assert.True(new TaskDialog(task).Save());
            var loaded = new TaskData(task.TaskId);
            // The copy is loaded from the saved task and given TaskId 0. The asserts below expect
            // its Save to produce a new task with its own chart and node ids.
            var copy = new TaskData(task.TaskId) {TaskId = 0};
            Assert.True(new TaskDialog(copy).Save());

            Assert.Equal(StringSerializer.Serialize(task), StringSerializer.Serialize(loaded));
            Assert.Equal(Settings(task), Settings(loaded));
            // BigTrade needs TradeValue (1); the table and the chart add theirs.
            Assert.Equal(new[] {"1", "3", "4"}, TestProgram.Column("SELECT MetricID AS V FROM FRC_Tasks_Metrics WHERE TaskID = " + task.TaskId + " ORDER BY MetricID"));
            int chart = ((GraphInfo) task.Graphs[0]).Id, copyChart = ((GraphInfo) copy.Graphs[0]).Id;
            Assert.Equal(new[] {"3"}, TestProgram.Column("SELECT MetricID AS V FROM FRC_TASKS_CHARTS WHERE ChartID = " + chart));
            // Both chart records must exist, one for each task; the expected order needs the
            // copy's TaskID to sort after the original's.
            Assert.Equal(new[] {task.TaskId.ToString(), copy.TaskId.ToString()},
                TestProgram.Column("SELECT TaskID AS V FROM FRC_TASKS_CHARTINFO WHERE TASKS_CHARTINFO_ID IN (" + chart + ", " + copyChart + ") ORDER BY TaskID"));
            Assert.NotEqual(task.NodeId, copy.NodeId);
            // Both tasks are removed in one PL/SQL block.
            GlobalSettings.Sdbc.ExecuteQueries(new[] {"begin nvp_TaskUtils.DeleteTask(" + task.TaskId + "); nvp_TaskUtils.DeleteTask(" + copy.TaskId + "); end;"});
        }

        [Fact]
        public void StartingAndStoppingATaskSetsItsState()
        {
            // The tasks folder refreshes its table after each change, so its data must exist.
            var tasks = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid);
            tasks.Nodes.Clear();
            // The tasks folder is emptied and built again, so the refresh after each start or stop
            // has data to work on.
            tasks.Initialize();
            string state = "SELECT State AS V FROM FRC_Tasks WHERE TaskID = 2";

            // Each action shows exactly one box captioned "Информация", which Answering closes.
            // The state reads 1 after the start and 0 after the stop.
            Assert.Equal(new[] {"Информация"}, Answering(() => TaskDialogFactory.RunStartTask(2)));
            Assert.Equal(new[] {"1"}, TestProgram.Column(state));
            Assert.Equal(new[] {"Информация"}, Answering(() => TaskDialogFactory.RunStopTask(2)));
            Assert.Equal(new[] {"0"}, TestProgram.Column(state));
        }

        [Fact]
        public void ExportedMetricsImportBackOverChangedAndDeletedOnes()
        {
            // A GUID file name keeps runs from reusing a file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // The ordering by name and then author lets the two snapshots be compared row by row.
            const string all = "SELECT MetricName, AuthorID, TableID, cComment, EvType, Filter, Formula, Format, RESULTTYPE, Category FROM FRC_METRICS ORDER BY MetricName, AuthorID";
            string[] columns = {"MetricName", "AuthorID", "TableID", "cComment", "EvType", "Filter", "Formula", "Format", "RESULTTYPE", "Category"};
            // Two metrics of the user's own, after the sample's rows and before them by name.
            string insert = "INSERT INTO FRC_METRICS (Metrics_ID, AuthorID, UserID, MetricName, TableID, EvType, Filter, Formula, Format, cComment, ResultType, Category) VALUES (FRC_Metrics_seq.NextVal, " +
                GlobalSettings.UserId + ", " + GlobalSettings.UserId + ", ";
            // Replace changes both the AuthorID and UserID values. With UserId 3, "NextVal, 3, 3,
            // " becomes "NextVal, 1, 1, ".
            GlobalSettings.Sdbc.ExecuteQueries(new[]
            {
                insert + "'AskPrice', 1, '4', 'Цена > 0', 'Цена', '0.00', 'Цена & <лучшая>', 7, 'Цена')",
                insert + "'AskVolume', 1, '4', '', 'Количество*10', '0', 'Объём', 6, 'Объём')",
                // Another user's metric of the same name, which the import leaves as it is.
                insert.Replace(GlobalSettings.UserId + ", ", "1, ") + "'AskPrice', 1, '4', '', 'Цена*2', '0', 'Чужая', 7, 'Цена')"
            });
            try
            {
                // A snapshot of all metric rows, each row joined into one "|"-separated string.
                var before = TestProgram.Select(all, columns).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();
                string[] checkedNames = null;

                Answering(ImportExportProvider.ExportMetrics, work: form =>
                {
                    // Sorted by name, the list no longer follows the rows.
                    var list = form.Controls.OfType<ListView>().Single();
                    // Invokes the protected OnColumnClick through reflection, as a click on the
                    // first header would, so the list is sorted before items are checked.
                    Call(list, "OnColumnClick", new ColumnClickEventArgs(0));
                    foreach (ListViewItem item in list.Items)
                        item.Checked = item.Text.StartsWith("Ask");
                    // Read while the form is still open. The import's assertion expects AskPrice,
                    // then AskVolume.
                    checkedNames = ((ExportMetricsForm) form).GetCheckedNames;
                    form.Controls.OfType<TextBox>().Single().Text = file;
                    // Setting DialogResult closes the modal form, and ExportMetrics goes on to
                    // write the file.
                    form.DialogResult = DialogResult.OK;
                });
                // Changes the user's AskPrice and removes AskVolume, both of which the import must
                // then restore.
                GlobalSettings.Sdbc.ExecuteQueries(new[]
                {
                    "UPDATE FRC_METRICS SET Formula = 'Цена*100', cComment = '' WHERE MetricName = 'AskPrice' AND AuthorID = " + GlobalSettings.UserId,
                    "DELETE FROM FRC_METRICS WHERE MetricName = 'AskVolume'"
                });
                Answering(ImportExportProvider.ImportMetrics, work: form =>
                {
                    form.Controls.OfType<TextBox>().Single().Text = file;
                    ((Button) form.AcceptButton).PerformClick();
                });

                Assert.Equal(new[] {"AskPrice", "AskVolume"}, checkedNames);
                // Equality also shows that the other user's AskPrice keeps its formula and
                // comment.
                Assert.Equal(before, TestProgram.Select(all, columns).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList());
            }
            finally
            {
                // Removes every AskPrice and AskVolume row, including the other user's row.
                GlobalSettings.Sdbc.ExecuteQueries(new[] {"DELETE FROM FRC_METRICS WHERE MetricName IN ('AskPrice', 'AskVolume')"});
                File.Delete(file);
            }
        }
    }
}
