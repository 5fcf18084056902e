/*
 * Sends SQL requests to a web gateway over HTTP instead of opening a database connection.
 * Authorize signs in once by fetching PreLoginUrl and then posting the filled auth.xml template to
 * LoginSendUrl. SendRequest and SendSilentRequest post the request's XML to RequestSendUrl, and
 * SendRequest parses the reply into an XmlResponse. All three share _wb and the Authorized flag,
 * and they serialize on a Monitor held on the instance. Sign-in happens lazily, on the first
 * request after construction or after SetUserIdentity.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Xml;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;
using log4net;

namespace Branelix.Pelvono.GUI.DataFactory
{
    public class Xml2SqlConnector : GenericDbConnector
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null until Authorize creates it, so every request path calls Authorize first when
        /// Authorized is false.
        /// </summary>
        private WebBrowser _wb;

        /// <summary>
        /// The three URLs are copied from GlobalSettings when the object is built, so later changes
        /// to those settings do not reach an existing connector.
        /// </summary>
        protected string PreLoginUrl = "";
        protected string LoginSendUrl = "";
        protected string RequestSendUrl = "";

        /// <summary>
        /// Takes explicit credentials, while the parameterless constructor reads them from
        /// GlobalSettings; both raise InstanceCounter, and the finalizer lowers it again.
        /// </summary>
        public Xml2SqlConnector(string login, string password)
        {
            UserLogin = login;
            UserPasswd = password;
            PreLoginUrl = GlobalSettings.PreLoginUrl;
            LoginSendUrl = GlobalSettings.LoginSendUrl;
            RequestSendUrl = GlobalSettings.RequestSendUrl;
            Log.Debug("[object create] instanceCounter=" + ++InstanceCounter + "; Calltrace: \n" +
                new StackTrace(true) + "\n");
        }

        public Xml2SqlConnector()
        {
            UserLogin = GlobalSettings.UserLogin;
            UserPasswd = GlobalSettings.UserPasswd;
            PreLoginUrl = GlobalSettings.PreLoginUrl;
            LoginSendUrl = GlobalSettings.LoginSendUrl;
            RequestSendUrl = GlobalSettings.RequestSendUrl;
            Log.Debug("[object create] instanceCounter=" + ++InstanceCounter + "; Calltrace: \n" +
                new StackTrace(true) + "\n");
        }

        ~Xml2SqlConnector()
        {
            Log.Debug("[object terminate] instanceCounter=" + --InstanceCounter + "; Calltrace: \n" +
                new StackTrace(true) + "\n");
        }

        public override void Authorize()
        {
            // Monitor on this makes sign-in and requests exclusive per connector; Authorize is
            // re-entered from SendRequest while the lock is held, which Monitor allows.
            Monitor.Enter(this);
            try
            {
                // Sign-in runs once; later calls return at once while Authorized is true.
                if (Authorized) return;
                // A new instance replaces any earlier one on each real sign-in, such as after
                // SetUserIdentity; the reply from PreLoginUrl is not inspected.
                _wb = new WebBrowser(true);
                _wb.SendRequest(PreLoginUrl);
                Log.Debug("[fileload] читаем шаблон авторизации из файла: " + GlobalSettings.DataDir + "auth.xml");
                var xmlAuthTemplate = new XmlDocument();
                var xmlReader = new XmlTextReader(GlobalSettings.DataDir + "auth.xml");
                // With XmlResolver null, external entities and DTDs in the template are not
                // fetched.
                xmlReader.XmlResolver = null;
                xmlAuthTemplate.Load(xmlReader);
                string inputXml = xmlAuthTemplate.OuterXml;
                // Placeholders in auth.xml are replaced by plain text, so login, password and
                // schema go into the XML as given.
                inputXml = inputXml.Replace("[*login*]", UserLogin);
                inputXml = inputXml.Replace("[*passwd*]", UserPasswd);
                inputXml = inputXml.Replace("[*schm*]", GlobalSettings.Market.Schema);
                _wb.AddParam("inputxml", inputXml);
                // The filled template is sent under the same "inputxml" parameter name that
                // requests use.
                string s = _wb.SendRequest(LoginSendUrl);
                // The gateway signals success with an empty body; any text is treated as a sign-in
                // failure.
                if (s != "")
                {
                    Log.Error(string.Format("Получен ненулевой результат авторизации: \n{0}\n", s));
                    throw new DbXmlRequestError("Неудачная попытка авторизации!");
                }
                Authorized = true;
            }
            catch (CError e)
            {
                // CError exceptions pass through unchanged; any other exception is wrapped in
                // DbXmlRequestError, and only its message is kept.
                throw;
            }
            catch (Exception e)
            {
                throw new DbXmlRequestError(
                    string.Format("Неудачная попытка авторизации... Возникла ошибка: '{0}'", e.Message));
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public override bool IsAuthorized
        {
            get { return Authorized; }
        }

        /// <summary>
        /// Wraps a single statement in an XmlRequest for the given form and target ids.
        /// </summary>
        public DbResponse SendRequest(SqlBranch sql, string formId, string targetId)
        {
            return SendRequest(new XmlRequest(new[] { sql }, formId, targetId));
        }

        /// <summary>
        /// dataInst is ignored on this path, so MaxRecords, LoadBreaked and row progress are never
        /// applied.
        /// </summary>
        public override DbResponse SendRequest(XmlRequest req, BaseUpdatableData dataInst)
        {
          return SendRequest(req);
        }

        /// <summary>
        /// Any error comes back as an empty string, as with OraConnector.
        /// </summary>
        public override string ExecuteString(string sqlQuery)
        {
          // Declares one string column named "res" and returns the response's Scalar as text.
          try { return ExecuteSelectSql(sqlQuery, new[] { "res" }, new[] { typeof(string) }).Scalar.ToString(); }
          catch (Exception) { return ""; }
        }

        public override DbResponse SendRequest(XmlRequest req)
        {
            DateTime t1 = DateTime.Now;
            DbResponse dr = null;

            // The text built here is used only in the CError log; each step puts a newline in
            // front of the accumulated text, so statements A and B give "\n\nAB".
            string s = "";
            for (int i = 0; i < req.Sql.Length; i++)
                s = "\n" + s + req.Sql[i].Sql;

            LoggingRequest(req, Log, false);

            // Logging happens before the lock here, but inside it in SendSilentRequest.
            Monitor.Enter(this);
            try
            {
                Working = true;
                if (!Authorized)
                {
                    // Authorize takes the same Monitor again on this thread, then creates _wb
                    // before it is used below.
                    Authorize();
                }
                _wb.AddParam("inputxml", req.ToXml());
                string s2 = _wb.SendRequest(RequestSendUrl);
                Log.Debug("[SQL](i=" + InstanceCounter + ";r=" + RequestsCounter + ") got response XML, size: " +
                          s2.Length);
                var xmlDoc = new XmlDocument();
                // The response is parsed without resolving external entities.
                xmlDoc.XmlResolver = null;
                // An empty or malformed reply makes LoadXml throw, and that error reaches the
                // caller as DbXmlRequestError.
                xmlDoc.LoadXml(s2);
                dr = new XmlResponse(xmlDoc, req);
            }
            catch (CError ce)
            {
                Log.Error("ошибка при выполнении SQL: " + s, ce);
                // throw ce rethrows the same exception object but restarts its stack trace from
                // this point.
                throw ce;
            }
            catch (ThreadAbortException)
            {
                // ignore, no code execution
            }
            catch (Exception e)
            {
                throw new DbXmlRequestError(
                    string.Format("Неудачная попытка отправки запроса... Возникла ошибка: '{0}'", e.Message));
            }
            finally
            {
                // Working is cleared in finally so a failure never leaves it set.
                Working = false;
                Log.Debug("[SQL](i=" + InstanceCounter + ";r=" + RequestsCounter + ") total time: " +
                          DateTime.Now.Subtract(t1).TotalSeconds +
                          "; mem allocated (bytes): " + GC.GetTotalMemory(false));
                Monitor.Exit(this);
            }

            // Stays null if nothing assigned it, for example after the ThreadAbortException
            // branch.
            return dr;
        }

        public override void SendSilentRequest(XmlRequest req)
        {
            SendSilentRequest(req, false);
        }

        /// <summary>
        /// Same flow as SendRequest but the reply is discarded; errors are always raised,
        /// throwException is not consulted.
        /// </summary>
        public override void SendSilentRequest(XmlRequest req, bool throwException)
        {
            DateTime t1 = DateTime.Now;
            // Unlike SendRequest, the lock is taken before the request is logged.
            Monitor.Enter(this);
            LoggingRequest(req, Log, true);
            try
            {
                Working = true;
                if (!Authorized)
                {
                    Authorize();
                }
                _wb.AddParam("inputxml", req.ToXml());
                // The reply is discarded, so gateway error text in a successful HTTP response goes
                // unnoticed here.
                _wb.SendRequest(RequestSendUrl);
                Working = true;
            }
            catch (CError ce)
            {
                Log.Error("Неудачная попытка отправки запроса...", ce);
                throw ce;
            }
            catch (Exception e)
            {
                throw new DbXmlRequestError(
                    string.Format("Неудачная попытка отправки запроса... Возникла ошибка: '{0}'", e.Message));
            }
            finally
            {
                Working = false;
                Log.Debug("[SQL](i=" + InstanceCounter + ";r=" + RequestsCounter + ";silent) total time: " +
                          DateTime.Now.Subtract(t1).TotalSeconds +
                          "; mem allocated (bytes): " + GC.GetTotalMemory(false));
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// New credentials sign in again on the next request.
        /// </summary>
        public override void SetUserIdentity(string uL, string uP)
        {
          UserLogin = uL;
          UserPasswd = uP;
          // The old _wb is kept until the next request calls Authorize, which builds a new one
          // with these credentials.
          Authorized = false;
        }
    }
}
