using System;
using System.Data;
using System.IO;
using System.Linq;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Tools.Security;
using Branelix.Zalsazo.LogicalRepresentation;

namespace Check4Trick.Tests
{
    /// <summary>
    /// The program set up as EntryPoint sets it, against the gateway that stubs/backend.sh started
    /// (C4T_PORT), and signed in as LoginForm signs in.
    /// </summary>
    internal static class TestProgram
    {
        public static readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("C4T_PORT") ?? "18080") + "/safranadmin/";

        private static bool _started;

        /// <summary>Paths, factories and the metric dictionaries, once.</summary>
        public static void Start()
        {
            if (_started) return;
            _started = true;
            GlobalSettings.StartupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // The login form rewrites the connection settings, so it gets a copy that names this gateway.
            GlobalSettings.DataDir = Path.Combine(Path.GetTempPath(), "c4t-tests-" + new Uri(Url).Port) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(GlobalSettings.DataDir);
            foreach (var file in Directory.GetFiles(Path.Combine(GlobalSettings.StartupPath, "Data")))
                File.WriteAllText(GlobalSettings.DataDir + Path.GetFileName(file), File.ReadAllText(file).Replace("127.0.0.1:18080", new Uri(Url).Authority));
            GlobalSettings.DefaultConfigFile = GlobalSettings.DataDir + "DefaultConfig.xml";
            ViewManager.ViewFactory = new ViewFactory();
            DataManager.DataFactory = new DataFactory();
            BaseMetricsDictionary.SetDirPath(GlobalSettings.StartupPath + Path.DirectorySeparatorChar);
            BaseMetricsDictionary.LoadTables();
        }

        /// <summary>
        /// Signs in through the connector that the program's classes share (ZalsazoDbConnector), then
        /// takes the user id, the rights and the user's tree as LoginForm and EntryPoint do.
        /// </summary>
        public static void SignIn(string login = "c4t_br", string password = "c4tbr-pass")
        {
            Start();
            GlobalSettings.DbConnector = "XML2SQL";
            GlobalSettings.PreLoginUrl = Url + "Login2AdminDB.do";
            GlobalSettings.LoginSendUrl = Url + "connect2db.noform.do";
            GlobalSettings.RequestSendUrl = Url + "ShowForm.do";
            GlobalSettings.Market = new Market("safraneq_cl", "Фондовый рынок", "EQ");
            GlobalSettings.LoadMethod = LoginSettings.LoadMethodEnum.BD;
            var connector = (IDbConnector) typeof(IDbConnector).Assembly.GetType(typeof(IDbConnector).Namespace + ".ZalsazoDbConnector")
                .GetMethod("GetInstance").Invoke(null, null);
            // Each sign-in holds a database connection at the gateway until it stops, so the
            // connector signs in again only for another user.
            if (!connector.IsAuthorized || GlobalSettings.UserLogin != login)
            {
                GlobalSettings.UserLogin = login;
                GlobalSettings.UserPasswd = password;
                connector.SetUserIdentity(login, password);
                connector.Authorize();
            }
            GlobalSettings.Sdbc = connector;
            GlobalSettings.UserId = (int) connector.ExecuteSelectSql("SELECT User_ID FROM PELVONO.UG_USERS WHERE USER_CODE = '" + login + "'",
                new[] {"User_ID"}, new[] {typeof(int)}).Scalar;
            GlobalSettings.Security = new SecurityCheck();
            GlobalSettings.StateTree = SystemState.Load();
        }

        /// <summary>The rows of a query through the signed-in connector, each column read as text.</summary>
        public static DataTable Select(string sql, params string[] columns)
        {
            return GlobalSettings.Sdbc.ExecuteSelectSql(sql, columns, columns.Select(c => typeof(string)).ToArray()).Table;
        }

        /// <summary>The one column V of a query.</summary>
        public static string[] Column(string sql)
        {
            return Select(sql, "V").Rows.Cast<DataRow>().Select(r => (string) r["V"]).ToArray();
        }
    }
}
