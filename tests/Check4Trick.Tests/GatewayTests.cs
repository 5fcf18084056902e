using System;
using System.IO;
using System.Xml;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Xunit;

namespace Check4Trick.Tests
{
    /// <summary>
    /// The XML2SQL exchange against the gateway stand-in that stubs/backend.sh started (C4T_PORT),
    /// the way Xml2SqlConnector drives it.
    /// </summary>
    public class GatewayTests
    {
        private static readonly string Url = TestProgram.Url;

        private static string SignIn(WebBrowser browser, string login, string password)
        {
            browser.SendRequest(Url + "Login2AdminDB.do");
            var template = new XmlDocument();
            template.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "006_Check4TrickClient", "Data", "auth.xml"));
            browser.AddParam("inputxml", template.OuterXml.Replace("[*login*]", login).Replace("[*passwd*]", password).Replace("[*schm*]", "safraneq_cl"));
            return browser.SendRequest(Url + "connect2db.noform.do");
        }

        private static WebBrowser SignedIn()
        {
            var browser = new WebBrowser(true);
            Assert.Equal("", SignIn(browser, "c4t_br", "c4tbr-pass"));
            return browser;
        }

        private static DbResponse Send(WebBrowser browser, params SqlBranch[] branches)
        {
            var request = new XmlRequest(branches, "aaa_new");
            browser.AddParam("inputxml", request.ToXml());
            var reply = new XmlDocument();
            reply.LoadXml(browser.SendRequest(Url + "ShowForm.do"));
            return new XmlResponse(reply, request);
        }

        private static SqlBranch Query(string sql, string column, Type type)
        {
            return new SqlBranch(sql, new[] {column}, new[] {type});
        }

        [Fact]
        public void SignInTakesTheRightPasswordOnly()
        {
            Assert.Equal("", SignIn(new WebBrowser(true), "c4t_br", "c4tbr-pass"));
            Assert.NotEqual("", SignIn(new WebBrowser(true), "c4t_br", "wrong"));

            var refused = new WebBrowser(true);
            SignIn(refused, "c4t_guest", "wrong");
            Assert.Throws<CError>(() => Send(refused, Query("SELECT 1 AS one FROM dual", "one", typeof(int))));
        }

        [Fact]
        public void InsertWithNextValAndSelectCurrValReturnTheNewId()
        {
            var browser = SignedIn();

            var id = (int) Send(browser,
                new SqlBranch("INSERT INTO FRC_PartGroups ( PartGroups_ID, UserID, Name, cComment, PartType) VALUES ( FRC_PARTGROUPS_SEQ.NextVal, 1, 'Группа «A&B» <1>', '', 0)"),
                Query("SELECT FRC_PARTGROUPS_SEQ.CurrVal as ID FROM dual", "ID", typeof(int))).Scalar;

            Assert.True(id >= 100);
            Assert.Equal("Группа «A&B» <1>", Send(browser, Query("SELECT Name FROM FRC_PartGroups WHERE PartGroups_ID = " + id, "Name", typeof(string))).Scalar);
            var deleted = Send(browser, new SqlBranch("DELETE FRC_PARTGROUPS WHERE PARTGROUPS_ID = " + id),
                Query("SELECT count(*) as count1 FROM FRC_PartGroups WHERE PartGroups_ID = " + id, "count1", typeof(int)));
            Assert.Equal(0, deleted.Scalar);
        }

        [Fact]
        public void ColumnsAreFilledByNameAndUnnamedExpressionsByPosition()
        {
            var browser = SignedIn();

            var rights = Send(browser, Query("SELECT User_ID, Action_ID FROM safraneq_cl.FRC_ACTION_CONTROL_LIST WHERE User_ID = 3 ORDER BY Action_ID", "Action_ID", typeof(int))).Table;
            Assert.Equal(38, rights.Rows.Count);
            Assert.Equal(37, rights.Rows[37]["Action_ID"]);

            var criterion = Send(browser, new SqlBranch("SELECT CritName, Priority, Criteria_ID FROM FRC_CRITERIA WHERE Criteria_ID = 1",
                new[] {"Criteria_ID", "CritName", "Priority"}, new[] {typeof(int), typeof(string), typeof(int)})).Array;
            Assert.Equal(new object[] {1, "BigTrade", 1}, criterion);

            var trade = Send(browser, new SqlBranch("select ID, TRADETIME+1E-6*coalesce(MICROSECONDS,0), PRICE from FRC_TRADESView where ID = 24",
                new[] {"PRICE", "TRADETIME+1E-6*coalesce(MICROSECONDS,0)", "ID"}, new[] {typeof(double), typeof(string), typeof(long)})).Array;
            Assert.Equal(new object[] {250.9, "120011.25", 24L}, trade);
        }

        [Fact]
        public void FailedStatementsAreSkippedAndTheRestRuns()
        {
            var browser = SignedIn();
            var badQuery = Query("SELECT no_such_column FROM FRC_Tasks", "no_such_column", typeof(string));
            var signal = Query("SELECT QryNo FROM FRC_SignalReport_hist WHERE Signal_ID = 1007", "QryNo", typeof(string));
            var logged = Query("SELECT count(*) AS cnt FROM FRC_ACTION_CLIENT_LOG WHERE REC_NOTE = 'проверка шлюза' AND UPDATEDT <= LOCALTIMESTAMP", "cnt", typeof(int));

            var response = Send(browser,
                new SqlBranch("UPDATE FRC_NO_SUCH_TABLE SET X = 1"),
                new SqlBranch("INSERT INTO FRC_ACTION_CLIENT_LOG (ID,UPDATEDT,USER_NAME,REC_TYPE,REC_NOTE) VALUES (FRC_ACTION_CLIENT_LOG_ID_SEQ.NextVal,SYSDATE,'c4t_br',1,'проверка шлюза')"),
                badQuery,
                new SqlBranch("INSERT INTO FRC_CustomSignals (CustomSignals_ID, TaskID) VALUES (1007, 3)"),
                new SqlBranch("begin nvp_TaskUtils.UpdateSignal(1007,'H','01.02.2026','З-1;2','','','','','',''); end;"),
                signal, logged,
                new SqlBranch("DELETE FROM FRC_CustomSignals WHERE CustomSignals_ID = 1007"));

            Assert.Equal(0, response.GetTable(badQuery.TableName).Rows.Count);
            Assert.Equal("З-1;2", response.GetTable(signal.TableName).Rows[0]["QryNo"]);
            Assert.True((int) response.GetTable(logged.TableName).Rows[0]["cnt"] >= 1);
        }
    }
}
