using System;
using System.IO;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Tools.Security;
using Branelix.Zalsazo.LogicalRepresentation;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// The program's start against the gateway of stubs/backend.sh: the login form, the rights and
    /// the state tree, with GlobalSettings set as EntryPoint sets them.
    /// </summary>
    [Collection("WinForms")]
    public class StartTests
    {
        static StartTests()
        {
            GlobalSettings.StartupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // The login form rewrites the connection settings, so it gets a copy that names this gateway.
            var port = Environment.GetEnvironmentVariable("C4T_PORT") ?? "18080";
            GlobalSettings.DataDir = Path.Combine(Path.GetTempPath(), "c4t-start-tests-" + port) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(GlobalSettings.DataDir);
            foreach (var file in Directory.GetFiles(Path.Combine(GlobalSettings.StartupPath, "Data")))
                File.WriteAllText(GlobalSettings.DataDir + Path.GetFileName(file), File.ReadAllText(file).Replace("127.0.0.1:18080", "127.0.0.1:" + port));
            GlobalSettings.DefaultConfigFile = GlobalSettings.DataDir + "DefaultConfig.xml";
            if (DataManager.DataFactory == null) DataManager.DataFactory = new DataFactory();
        }

        /// <summary>Fills the login form and presses "Авторизация".</summary>
        private static bool SignIn(string login, string password)
        {
            var form = new LoginForm();
            form.Show();
            // The program's config names the connector; the tests' config does not.
            GlobalSettings.DbConnector = "XML2SQL";
            form.Controls["_uLogin"].Text = login;
            form.Controls["_uPass"].Text = password;
            ((Button)form.Controls["_butLogin"]).PerformClick();
            Assert.False(form.Visible);
            GlobalSettings.Sdbc = form.Sdbc;
            return form.IsAuthorized;
        }

        /// <summary>The refusal's "Повторить попытку?" is answered "Отмена", which closes the form.</summary>
        private static bool SignInRefused(string login, string password)
        {
            WinFormsInput.WhenShown("", box => box.DialogResult = DialogResult.Cancel);
            return !SignIn(login, password);
        }

        [Fact]
        public void LoginFormTakesTheRegisteredUserWithHisPasswordOnly()
        {
            Assert.True(SignInRefused("c4t_br", "wrong"));
            Assert.True(SignInRefused("nobody", "c4tbr-pass"));

            Assert.True(SignIn("c4t_br", "c4tbr-pass"));
            Assert.Equal(1, GlobalSettings.UserId);
            Assert.Equal("safraneq_cl", GlobalSettings.Market.Schema);
        }

        [Fact]
        public void SecurityGrantsTheUsersRowsOfTheActionListAndDeniesTheRest()
        {
            // A denial is told in a box, closed here as the user would.
            var denials = 0;
            var closer = new Timer {Interval = 20};
            closer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms)
                    if (box.Name == "" && box.Visible)
                    {
                        denials++;
                        box.Close();
                        return;
                    }
            };
            closer.Start();
            try
            {
                foreach (var user in new[] {new[] {"c4t_br", "c4tbr-pass"}, new[] {"c4t_guest", "c4tguest-pass"}})
                {
                    Assert.True(SignIn(user[0], user[1]));
                    var rows = GlobalSettings.Sdbc.ExecuteSelectSql("SELECT User_ID, Action_ID FROM FRC_ACTION_CONTROL_LIST",
                        new[] {"User_ID", "Action_ID"}, new[] {typeof(int), typeof(int)}).Table;
                    var security = new SecurityCheck();
                    foreach (Actions action in Enum.GetValues(typeof(Actions)))
                    {
                        var granted = rows.Select("User_ID = " + GlobalSettings.UserId + " AND Action_ID = " + (int)action).Length > 0;
                        var before = denials;
                        Assert.Equal(granted, security.CheckAction(action, null));
                        Assert.Equal(granted ? before : before + 1, denials);
                    }
                }
            }
            finally
            {
                closer.Dispose();
            }
        }

        [Fact]
        public void TreeSavedAtCloseIsTheOneLoadedAtTheNextStart()
        {
            // The guest's tree, so the sample user's start stays as shipped.
            Assert.True(SignIn("c4t_guest", "c4tguest-pass"));
            var tree = SystemState.Load();
            var workspace = new SystemStateNode("Сохранена " + DateTime.Now.Ticks) {EtalonParams = new WorkspaceParams()};
            tree.FindByGuid(GlobalSettings.WorkspacesGuid).AddNode(workspace);
            tree.LastWorkspaceGuid = workspace.Id;
            tree.CurrentSettings.CurrentSecurityId = "GAZP";
            tree.Save();

            var next = SystemState.Load();

            Assert.Equal(workspace.Name, next.FindByGuid(workspace.Id).Name);
            Assert.Equal(workspace.Id, next.LastWorkspaceGuid);
            Assert.Equal("GAZP", next.CurrentSettings.CurrentSecurityId);
        }
    }
}
