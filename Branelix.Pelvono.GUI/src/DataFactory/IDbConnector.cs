/*
 * Database connector contract. It covers authorization, raw SQL calls, XML requests that return a
 * DbResponse, and silent requests with an optional throwException flag.
 */
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Data;

namespace Branelix.Pelvono.GUI.DataFactory
{
    public interface IDbConnector
    {
        void Authorize();
        bool IsAuthorized { get; }
        string ExecuteString(string sqlQuery);

        DbResponse SendRequest(XmlRequest req);
        /// <summary>
        /// This overload also passes a data instance along with the request.
        /// </summary>
        DbResponse SendRequest(XmlRequest req, BaseUpdatableData dataInst);
        DbResponse ExecuteSelectSql(string sql, string[] cols, System.Type[] types);
        DbResponse ExecuteQueries(System.Collections.Generic.IEnumerable<string> sql);
        void       SendSilentRequest(XmlRequest req);
        void       SendSilentRequest(XmlRequest req, bool throwException);

        void SetUserIdentity(string uL, string uP);
    }
}
