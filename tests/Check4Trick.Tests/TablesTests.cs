/*
 * Opens tables on a real main view as the user does: the constructor signs in and runs the
 * client's customizer over the default tree, and each test runs its steps through OnMainView,
 * which builds the view and takes it down again. Helpers find nodes by Guid, wait until a node's
 * data has been updated at least once, open a node's table in the main container and click a
 * record by its key. Tests check the rows of tables made by the create dialogs, the reaction of
 * the tasks table, the metric editor, adding to an instrument group, accepting signals and the
 * current values dialog.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Dialogs.Editors;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid.Grouping;
using Xunit;
using static Check4Trick.Tests.WinFormsInput;

namespace Check4Trick.Tests
{
    /// <summary>
    /// Tables, opened as the user opens them: on the main view over the default tree as StartApp
    /// customizes it and EntryPoint shows it, signed in as c4t_br.
    /// </summary>
    public class TablesTests
    {
        /// <summary>
        /// Set by OnMainView for the length of one job; Open adds its views here.
        /// </summary>
        private MainContainer _main;

        public TablesTests()
        {
            TestProgram.SignIn();
            // The customizer is a private static method of the client program, loaded from the
            // startup folder and called with no arguments.
            Assembly.LoadFrom(Path.Combine(GlobalSettings.StartupPath, "Check4TrickClient.exe")).GetType("Check4TrickClient.StartApp")
                    .GetMethod("CheckForTrickCustomizer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// Runs the job on the main view; the view goes afterwards without closing it (which would
        /// save the tree), and the signals tables no longer feed the new signals dialog.
        /// </summary>
        private void OnMainView(Action job)
        {
            // The tree panel is a bare control with its handle made, so code that uses it finds a
            // created control.
            GlobalSettings.PanelTree = new Control();
            GlobalSettings.PanelTree.CreateControl();
            var view = new UserInterfaceMainView();
            view.Show();
            // The view becomes the current interface before the job runs and is cleared from it
            // again when the job ends.
            GlobalSettings.MUserInterface = view;
            _main = view.MainContainer;
            try
            {
                job();
            }
            finally
            {
                // The container is cleared before the view is disposed.
                _main.Clear();
                GlobalSettings.MUserInterface = null;
                // Forms owned by the view, such as dialogs the job opened, go before the view
                // itself.
                foreach (Form form in view.OwnedForms)
                    form.Dispose();
                view.Dispose();
                SignalTableData.StopAll();
            }
        }

        private static SystemStateNode Node(Guid id)
        {
            return GlobalSettings.StateTree.FindByGuid(id);
        }

        private static DataTable Loaded(SystemStateNode node)
        {
            // The node's data must be a BaseTableData whose Data is a DataTable.
            var data = (BaseTableData) node.Data;
            // The wait ends after at least one update, so the returned table holds loaded rows.
            WaitFor(() => data.UpdatesNumber > 0);
            return (DataTable) data.Data;
        }

        /// <summary>The rows of the table the dialog has just added under the folder.</summary>
        private static DataTable Created(Guid folder)
        {
            // The table the dialog creates is taken to be the last node of its folder.
            var nodes = Node(folder).Nodes;
            return Loaded((SystemStateNode) nodes[nodes.Count - 1]);
        }

        private TableControl Open(SystemStateNode node)
        {
            // The view is added for the node, and its control is the last one docked.
            _main.AddView(typeof(TableView), node.Name, node);
            // Single requires that control to hold exactly one TableControl.
            var grid = ((Control) _main.DockedControls[_main.DockedControls.Count - 1]).Controls.OfType<TableControl>().Single();
            Loaded(node);
            // Waits until the grid has at least three display elements before returning.
            WaitFor(() => grid.Table.DisplayElements[2] != null);
            return grid;
        }

        /// <summary>Makes the record of the key current with a click (two: a double-click) on it, as the user does.</summary>
        private static void ClickRecord(GridGroupingControl grid, string column, object key, int clicks = 1)
        {
            // Walks the display elements until the first null and clicks the first record whose
            // column equals the key. Equals compares boxed values, so the key's type must match
            // the column's (int 2, string codes); if no record matches, nothing is clicked.
            Element element;
            for (int row = 0; (element = grid.Table.DisplayElements[row]) != null; row++)
                if (element.GetRecord() != null && key.Equals(element.GetRecord().GetValue(column)))
                {
                    // Column 1 of the record's display row, with the given number of clicks.
                    Click(grid.TableControl, row, 1, clicks);
                    return;
                }
        }

        [Fact]
        public void TradesTableOfTheCurrentInstrumentGroupHoldsTheTradesOfItsInstruments()
        {
            OnMainView(() =>
            {
                // Group 1 is chosen as the current instrument, not all instruments.
                new CurrentSettings {CurrentSecurityAll = false, CurrentSecurityIsGroup = true, CurrentSecurityId = "1"}.CopyTo(GlobalSettings.CurrentSettings);
                // Answering runs the dialog, and its work presses Create in the dialog that is
                // shown.
                using (var dialog = new CreateDialog())
                    Answering(dialog.CreateTradesTable, work: shown => ((CreateDialog) shown).CreateButton.PerformClick());

                var trades = Created(GlobalSettings.TradesTablesGuid).Rows.Cast<DataRow>();
                Assert.Equal(8, trades.Count());
                // The eight trades belong to GAZP and SBER only.
                Assert.Equal(new[] {"GAZP", "SBER"}, trades.Select(r => (string) r["SECCODE"]).Distinct().OrderBy(s => s));
            });
        }

        [Fact]
        public void OrdersTableHoldsTheOrdersOfTheChosenDayAndFirm()
        {
            OnMainView(() =>
            {
                // Firm MC0002 is chosen as the current participant.
                new CurrentSettings {CurrentParticipantAll = false, CurrentParticipantId = "MC0002"}.CopyTo(GlobalSettings.CurrentSettings);
                using (var dialog = new CreateDialog())
                    Answering(dialog.CreateOrdersTable, work: shown => ((CreateDialog) shown).CreateButton.PerformClick());

                var orders = Created(GlobalSettings.OrdersTablesGuid).Rows.Cast<DataRow>();
                // The IDs are long, and only these six orders belong to MC0002.
                Assert.Equal(new long[] {2, 5, 9, 16, 21, 28}, orders.Select(r => (long) r["ID"]).OrderBy(id => id));
                // EVDATE is compared as text in yyyyMMdd form with today's date.
                Assert.All(orders, r => Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), r["EVDATE"].ToString()));
            });
        }

        [Fact]
        public void FinalRestsTableHoldsTheRowsOfTheChosenClientGroup()
        {
            OnMainView(() =>
            {
                // Final-day rests of client group UG3 are chosen.
                new CurrentSettings {IsRestsFinal = true, CurrentParticipantsGroups = new[] {"UG3"}}.CopyTo(GlobalSettings.CurrentSettings);
                using (var dialog = new CreateRestsReportDialog())
                    Answering(() => dialog.CreateRestsTable(RestsType.FinalDay), work: shown => ((CreateRestsReportDialog) shown).CreateButton.PerformClick());

                var rests = Created(GlobalSettings.RestsDayTablesGuid).Rows.Cast<DataRow>();
                // One row per instrument of the group, read as group, code and quantity.
                Assert.Equal(new[] {"UG3 GAZP -400", "UG3 LKOH -3", "UG3 SBER 180"},
                    rests.Select(r => r["CLGROUPID"] + " " + r["SECCODE"] + " " + r["QUANTITY"]).OrderBy(s => s));
                // Every row lists the same two clients of the group.
                Assert.All(rests, r => Assert.Equal("CL004,CL005", r["USERIDS"]));
            });
        }

        [Fact]
        public void TasksTableRecoloursTheTasksAndSelectsTheTaskOfTheClickedRow()
        {
            OnMainView(() =>
            {
                var folder = Node(GlobalSettings.TasksGuid);
                var grid = Open(folder);
                // Finds the task node by its task Id; Single fails while the node is missing or
                // doubled.
                Func<int, SystemStateNode> task = id => folder.Nodes.Cast<SystemStateNode>().Single(t => t.GetTaskId() == id);
                // The first update may come before the task nodes are there.
                ((BaseUpdatableData) folder.Data).ForceUpdate();
                // Waits until task 3 shows the not-running image.
                WaitFor(() => task(3).ImageIndex == (int) TasksTableData.TaskStates.TaskNotRunning);
                // The update that the tasks table refreshes with may clear the clicked row: the click is then made again.
                Func<bool> selected = () => task(2).VisualNode.TreeView.SelectedNode == task(2).VisualNode;
                // Each pass clicks record 2 again and checks whether its task node is selected, so
                // a refresh that clears the row only delays the wait.
                WaitFor(() =>
                {
                    ClickRecord(grid, "ID", 2);
                    return selected();
                });

                // Task 3 must keep its image after the clicks.
                Assert.Equal((int) TasksTableData.TaskStates.TaskNotRunning, task(3).ImageIndex);
                Assert.True(selected());
            });
        }

        [Fact]
        public void DoubleClickOnAnOwnMetricOpensItsEditor()
        {
            OnMainView(() =>
            {
                var grid = Open(Node(GlobalSettings.MetricsGuid));
                // A double-click on the AvgPrice row opens its editor.
                ClickRecord(grid, "MetricName", "AvgPrice", 2);

                // Exactly one metric editor must be open; using disposes it at the end.
                using (var editor = Application.OpenForms.OfType<MetricsModify>().Single())
                {
                    Assert.Equal("Редактирование метрики - AvgPrice", editor.Text);

                    // Operators and functions from the menus go one after another at the caret.
                    var formula = (TextBox) editor.Controls.Find("_textBoxFormula", true).Single();
                    // The formula box has focus and the caret at its end before the menu items are
                    // clicked.
                    editor.ActiveControl = formula;
                    formula.Text = "КолвоСделок";
                    formula.SelectionStart = formula.Text.Length;
                    // Finds a top-level menu by its text, then the item inside it by its text.
                    Func<string, string, MenuItem> item = (menu, text) => editor.Menu.MenuItems.Cast<MenuItem>()
                        .Single(m => m.Text == menu).MenuItems.Cast<MenuItem>().Single(m => m.Text == text);
                    item("Операции", "*").PerformClick();
                    item("Функции", "КОРЕНЬ").PerformClick();
                    item("Операции", "--").PerformClick();
                    // Each insertion lands where the previous one left the caret, so the three
                    // items follow the typed name in click order.
                    Assert.Equal("КолвоСделок* КОРЕНЬ() -", formula.Text);
                }
            });
        }

        [Fact]
        public void InstrumentAddedToAGroupTwiceIsRefusedTheSecondTime()
        {
            OnMainView(() =>
            {
                // The group's node, as its editor saves it.
                new SecurityGroups(1).Save(false);
                // The instruments table opens with LKOH among its rows.
                var grid = Open(Node(GlobalSettings.InsrumentsGuid));
                ClickRecord(grid, "SecCode", "LKOH");
                // OnPopup is protected; invoking it builds the menu items as opening the menu
                // does.
                typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid.ContextMenu, new object[] {EventArgs.Empty});
                // The first entry of "Добавить в группу" is the group saved above.
                var group = grid.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Добавить в группу").MenuItems[0];

                Assert.Equal("Голубые фишки", group.Text);
                // The first add shows no message.
                Assert.Empty(Answering(group.PerformClick));
                // The second add of the same instrument shows one information message.
                Assert.Equal(new[] {"Информация"}, Answering(group.PerformClick));
                // Members are read before LKOH is deleted, so the assertion after the cleanup
                // still sees them.
                var members = TestProgram.Column("SELECT SecCode AS V FROM FRC_SEC_SECGROUP WHERE SECGROUPID = 1 ORDER BY SecCode");
                GlobalSettings.Sdbc.ExecuteQueries(new[] {"DELETE FROM FRC_SEC_SECGROUP WHERE SECGROUPID = 1 AND SecCode = 'LKOH'"});
                // LKOH is listed once alongside GAZP and SBER.
                Assert.Equal(new[] {"GAZP", "LKOH", "SBER"}, members);
            });
        }

        [Fact]
        public void AcceptingTheNewOfficialSignalsSetsTheirStatus()
        {
            OnMainView(() =>
            {
                // The "Сигналы" node under task 1.
                var official = Node(GlobalSettings.TasksGuid).Nodes.Cast<SystemStateNode>().Single(t => t.GetTaskId() == 1)
                                                              .Nodes.Cast<SystemStateNode>().Single(n => n.Name == "Сигналы");
                ((BaseUpdatableData) official.Data).ForceUpdate();
                Form popup = null;
                // The update brings up the visible signals dialog; popup keeps the form found.
                WaitFor(() => (popup = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "SignalsDialog" && f.Visible)) != null);
                // The panel is the dialog's only child that holds a check box.
                var panel = popup.Controls.Cast<Control>().Single(c => c.Controls.OfType<CheckBox>().Any());
                // The check box is cleared and the panel's single button is pressed.
                panel.Controls.OfType<CheckBox>().Single().Checked = false;
                panel.Controls.OfType<Button>().Single().PerformClick();

                // Status and accept date are read first, then the rows after 101 are reset to
                // empty so the database is left as it was before the test.
                var status = TestProgram.Column("SELECT Status AS V FROM FRC_OFFICIALMONITORSIGNALS ORDER BY USERMONITORSIGNALS_ID");
                var accepted = TestProgram.Column("SELECT DISTINCT AceptDate AS V FROM FRC_OFFICIALMONITORSIGNALS WHERE USERMONITORSIGNALS_ID > 101");
                GlobalSettings.Sdbc.ExecuteQueries(new[] {"UPDATE FRC_OFFICIALMONITORSIGNALS SET Status = NULL, AceptDate = NULL, AceptTime = NULL WHERE USERMONITORSIGNALS_ID > 101"});

                // The first signal was accepted before, by user 1.
                Assert.Equal(new[] {"1"}.Concat(Enumerable.Repeat(GlobalSettings.UserId.ToString(), 4)), status);
                // All signals accepted here share today's date in yyyyMMdd form.
                Assert.Equal(new[] {DateTime.Today.ToString("yyyyMMdd")}, accepted);
            });
        }

        [Fact]
        public void SignalsOfATaskNodeGoneWithTheTasksReloadLeaveTheNewSignalsDialog()
        {
            OnMainView(() =>
            {
                var official = (BaseUpdatableData) Node(GlobalSettings.TasksGuid).Nodes.Cast<SystemStateNode>().Single(t => t.GetTaskId() == 1)
                                                                                 .Nodes.Cast<SystemStateNode>().Single(n => n.Name == "Сигналы").Data;
                // Tables is a private field of SeveralTablesData, read by reflection from the
                // combined signals data.
                var sources = (System.Collections.ArrayList) typeof(SeveralTablesData).GetField("Tables", BindingFlags.Instance | BindingFlags.NonPublic)
                                                                                      .GetValue(SignalTableData.Signals);
                official.ForceUpdate();
                // The update adds the task's signal data to the combined sources.
                WaitFor(() => sources.Contains(official));
                // Read before the reload, because the reload takes the data out again.
                bool shown = sources.Contains(official);
                // A task saved in its dialog reloads the tasks, with new nodes.
                GlobalSettings.StateTree.TasksOnChanges();
                // The reload replaces the task nodes, and the old node's data must leave the
                // sources.
                WaitFor(() => !sources.Contains(official));

                Assert.True(shown);
                Assert.DoesNotContain(official, sources.Cast<object>());
            });
        }

        [Fact]
        public void TradingAccountChosenAsCurrentParticipantTakesTheAccountType()
        {
            var settings = new CurrentSettings();
            // The participant dialog writes into settings, which are checked after it is closed.
            using (var dialog = new CurrentValuesDialog(ChooseCurrentDialogMode.Participant, settings))
            {
                dialog.Show();
                var tabs = dialog.Controls.OfType<TabControl>().Single();
                // Tab 1 holds the trading accounts.
                tabs.SelectedIndex = 1;
                var grid = tabs.TabPages[1].Controls.OfType<GridGroupingControl>().Single();
                // Waits until all three accounts are loaded and shown.
                WaitFor(() => (grid.DataSource as DataTable)?.Rows.Count == 3 && grid.Table.DisplayElements[2] != null);
                // A double-click on the account chooses it.
                ClickRecord(grid, "PartCode", "L01-00000F02", 2);
            }

            Assert.Equal("L01-00000F02", settings.CurrentParticipantId);
            // The chosen participant is recorded with the trading account type.
            Assert.Equal((int) ParticipantType.TrAccount, settings.CurrentParticipantType);
        }

        [Fact]
        public void CurrentInstrumentDialogOpensOnTheInstruments()
        {
            using (var dialog = new CurrentValuesDialog(ChooseCurrentDialogMode.Security, new CurrentSettings()))
            {
                dialog.Show();
                // Tab 0 holds the instruments grid.
                var grid = dialog.Controls.OfType<TabControl>().Single().TabPages[0].Controls.OfType<GridGroupingControl>().Single();
                // The dialog opens with the three instruments loaded.
                WaitFor(() => (grid.DataSource as DataTable)?.Rows.Count == 3);

                Assert.Equal(3, ((DataTable) grid.DataSource).Rows.Count);
            }
        }
    }
}
