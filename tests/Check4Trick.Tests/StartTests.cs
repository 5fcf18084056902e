/*
 * Tests for the program's start against a running gateway: login, action rights, dock-tab
 * switching and the saved state tree. Every test instance calls TestProgram.Start, which sets
 * paths and factories on the first call only. SignIn then drives a real LoginForm, lets
 * WinFormsInput.Answering close any message box, and puts the form's connector into
 * GlobalSettings.Sdbc for the queries that follow. Shared state lives in GlobalSettings statics,
 * so each test that needs a user signs in first. The tree test removes what it saved in a finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Tools.Security;
using Branelix.Pelvono.GUI.Tools.ViewManager;
using Branelix.Zalsazo.LogicalRepresentation;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// The program's start against the gateway of stubs/backend.sh: the login form, the rights and
    /// the state tree, with GlobalSettings set as EntryPoint sets them.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            // xUnit makes a new instance for each test, so this runs every time, but Start returns
            // at once after its first call.
            TestProgram.Start();
        }

        /// <summary>
        /// Fills the login form and presses "Авторизация"; a refusal is told in a box, whose
        /// "Повторить попытку?" is answered "Отмена", which closes the form.
        /// </summary>
        private static bool SignIn(string login, string password)
        {
            var form = new LoginForm();
            form.Show();
            // The program's config names the connector; the tests' config does not.
            GlobalSettings.DbConnector = "XML2SQL";
            // Controls are looked up by name, so a renamed field on the form gives null here and a
            // NullReferenceException.
            form.Controls["_uLogin"].Text = login;
            form.Controls["_uPass"].Text = password;
            // PerformClick runs the login while Answering's timer answers each modal box with
            // Cancel, which also answers the retry question and closes the form.
            var boxes = WinFormsInput.Answering(((Button)form.Controls["_butLogin"]).PerformClick);
            Assert.False(form.Visible);
            // Success shows no box and a refusal exactly one; a wrong password gives IsAuthorized
            // false, so one box is expected.
            Assert.Equal(form.IsAuthorized ? 0 : 1, boxes.Count);
            // The later queries and SecurityCheck go through GlobalSettings.Sdbc, so the form's
            // connector is placed there.
            GlobalSettings.Sdbc = form.Sdbc;
            return form.IsAuthorized;
        }

        [Fact]
        public void LoginFormTakesTheRegisteredUserWithHisPasswordOnly()
        {
            // A wrong password and an unknown login must both fail before the right pair is tried.
            Assert.False(SignIn("c4t_br", "wrong"));
            Assert.False(SignIn("nobody", "c4tbr-pass"));

            Assert.True(SignIn("c4t_br", "c4tbr-pass"));
            // In the sample data c4t_br has user id 3, and the sign-in sets the market schema.
            Assert.Equal(3, GlobalSettings.UserId);
            Assert.Equal("safraneq_cl", GlobalSettings.Market.Schema);
        }

        [Fact]
        public void SecurityGrantsTheUsersRowsOfTheActionListAndDeniesTheRest()
        {
            // Each user signs in anew, so UserId and Sdbc follow the user being checked.
            foreach (var user in new[] {new[] {"c4t_br", "c4tbr-pass"}, new[] {"c4t_guest", "c4tguest-pass"}})
            {
                Assert.True(SignIn(user[0], user[1]));
                // The whole action list is read once per user, and the expected grant for each
                // action is worked out from these rows.
                var rows = GlobalSettings.Sdbc.ExecuteSelectSql("SELECT User_ID, Action_ID FROM FRC_ACTION_CONTROL_LIST",
                    new[] {"User_ID", "Action_ID"}, new[] {typeof(int), typeof(int)}).Table;
                var security = new SecurityCheck();
                foreach (Actions action in Enum.GetValues(typeof(Actions)))
                {
                    // Granted when a row matches both ids; with UserId 3 and an action of value 2,
                    // the filter is "User_ID = 3 AND Action_ID = 2".
                    var granted = rows.Select("User_ID = " + GlobalSettings.UserId + " AND Action_ID = " + (int)action).Length > 0;
                    var allowed = false;
                    // A denial is told in a box, closed here as the user would.
                    var boxes = WinFormsInput.Answering(() => allowed = security.CheckAction(action, null));
                    Assert.Equal(granted, allowed);
                    Assert.Equal(granted ? 0 : 1, boxes.Count);
                }
            }
        }

        [Fact]
        public void ClosingTheActiveTabShowsTheViewOfTheTabTakingItsPlace()
        {
            using (var form = new Form())
            {
                var panel = new DockPanel {Dock = DockStyle.Fill};
                form.Controls.Add(panel);
                form.Show();
                // Three tabs, each holding one label; the middle tab is made active and then
                // closed.
                var views = new[] {new Label(), new Label(), new Label()};
                var contents = views.Select(view =>
                {
                    var content = new DockContent();
                    content.Controls.Add(view);
                    content.Show(panel);
                    return content;
                }).ToArray();
                contents[1].Activate();

                contents[1].DockHandler.Close();
                // Lets the queued window messages from the close run before the visibility check.
                Application.DoEvents();

                Assert.True(views[2].Visible);
            }
        }

        [Fact]
        public void TreeSavedAtCloseIsTheOneLoadedAtTheNextStart()
        {
            // The guest's tree, so the sample user's start stays as shipped.
            Assert.True(SignIn("c4t_guest", "c4tguest-pass"));
            // A new unique name from the clock's ticks keeps runs apart; the workspace goes under
            // the workspaces folder and is made the last one used.
            var tree = SystemState.Load();
            var workspace = new SystemStateNode("Сохранена " + DateTime.Now.Ticks) {EtalonParams = new WorkspaceParams()};
            tree.FindByGuid(GlobalSettings.WorkspacesGuid).AddNode(workspace);
            tree.LastWorkspaceGuid = workspace.Id;
            tree.CurrentSettings.CurrentSecurityId = "GAZP";
            try
            {
                tree.Save();

                // The second Load reads back what Save wrote, standing in for the next start.
                var next = SystemState.Load();

                Assert.Equal(workspace.Name, next.FindByGuid(workspace.Id).Name);
                Assert.Equal(workspace.Id, next.LastWorkspaceGuid);
                Assert.Equal("GAZP", next.CurrentSettings.CurrentSecurityId);
            }
            finally
            {
                // The sample holds no saved tree.
                GlobalSettings.Sdbc.ExecuteQueries(new[] {"DELETE FROM FRC_UserSettings WHERE UserID = " + GlobalSettings.UserId});
                // The user's settings row and the local data file are both removed, so the next
                // Load starts from the sample again.
                File.Delete(GlobalSettings.DataFileFull);
            }
        }

        [Fact]
        public void ATasksChartAndTablesAreTheSameNodesAtTheNextStart()
        {
            // A workspace finds its views by their nodes' guids in the next start's tree.
            Assert.True(SignIn("c4t_br", "c4tbr-pass"));
            var task = SystemState.Load().FindByGuid(GlobalSettings.TasksGuid).Nodes.Cast<SystemStateNode>().First(n => n.Name == "Контроль крупных сделок");
            // Collects the grandchildren of the task node, which are its chart and table nodes.
            var views = task.Nodes.Cast<SystemStateNode>().SelectMany(n => n.Nodes.Cast<SystemStateNode>()).ToList();

            var next = SystemState.Load();

            // The ?. operator gives null for a guid that is missing from the new tree, so a
            // changed id fails as a mismatch and not as an exception.
            Assert.Equal(new[] {"Стоимость сделок SBER", "События", "Инстр"}, views.Select(v => next.FindByGuid(v.Id)?.Name));
        }
    }
}
