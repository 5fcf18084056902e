/*
 * Base class for database connectors. Subclasses supply sending, authorization and string
 * execution, while this class turns SQL text into an XmlRequest and hands it to their SendRequest.
 * ExecuteSelectSql sends one typed branch and ExecuteQueries sends one untyped branch per query,
 * both addressed with GlobalSettings.UniversalFormId and "0". LoggingRequest gives subclasses one
 * debug line per request, numbered by counters that every instance shares.
 */
using System;
using System.Collections.Generic;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;
using log4net;

namespace Branelix.Pelvono.GUI.DataFactory
{
	public abstract class GenericDbConnector : IDbConnector
	{
		/// <summary>
		/// These are static, so every connector instance reads and raises the same counts; in this
		/// class only RequestsCounter is advanced.
		/// </summary>
		protected static uint InstanceCounter = 0;
		protected static uint RequestsCounter = 0;
		protected bool Authorized;
		protected bool Working;
		protected string UserLogin;
		protected string UserPasswd;

		public abstract void SendSilentRequest(XmlRequest req, bool throwException);
		public abstract void SetUserIdentity(string uL, string uP);
		public abstract void Authorize();

		public abstract bool IsAuthorized { get; }
		public abstract DbResponse SendRequest(XmlRequest req);
		public abstract DbResponse SendRequest(XmlRequest req, Pelvono.GUI.SystemStateTree.Data.BaseUpdatableData dataInst);
		public abstract string ExecuteString(string sqlQuery);
		public abstract void SendSilentRequest(XmlRequest req);

		// log string header
		protected string LogSqlHeader(bool isSilent)
		{
			// Example: with InstanceCounter 1 and RequestsCounter 5, a silent request gives
			// "[SQL](i=1;r=5;silent)".
			return "[SQL](i=" + InstanceCounter + ";r=" + RequestsCounter + (isSilent ? ";silent" : "") + ")";
		}

		// log request contents
		protected void LoggingRequest(XmlRequest req, ILog ilog, bool isSilent)
		{
			string xmlreq;
			// More than one branch is logged as a header plus one numbered line per SQL text;
			// three branches give "COMPOSITE QUERY: 3 requests total" and then lines [0] to [2]. A
			// single branch logs its SQL alone.
			if (req.Sql.Length > 1)
			{
				xmlreq = ("COMPOSITE QUERY: " + req.Sql.Length + " requests total");
				for (int i = 0; i < req.Sql.Length; i++)
					xmlreq += "\n[" + i + "] " + req.Sql[i].Sql;
			}
			else
			{
				xmlreq = req.Sql[0].Sql;
			}
			// The counter is raised before the header is built, so with a fresh counter the first
			// logged request shows r=1.
			RequestsCounter++;
			ilog.Debug(LogSqlHeader(isSilent) + " " + xmlreq);
		}

		/// <summary>
		/// Выполняет SQL-запрос на получение данных
		/// </summary>
		/// <param name="sqlQuery">Текст SELECT-а</param>
		/// <param name="cols">Колонки, возвращаемые в DataTable</param>
		/// <param name="types">Типы колонок, возвращаемых в DataTable</param>
		/// <returns>DataTable с полученными данными</returns>
		public DbResponse ExecuteSelectSql(string sqlQuery, string[] cols, Type[] types)
		{
			var sqlBranch = new SqlBranch(sqlQuery, cols, types);
			var xmlRequest = new XmlRequest(new[] { sqlBranch }, GlobalSettings.UniversalFormId, "0");

			try
			{
				return SendRequest(xmlRequest);
			}
			catch (DbXmlRequestError)
			{
				// DbXmlRequestError passes through unchanged, so callers can still catch it by
				// type; any other exception becomes a CError carrying only its message.
				throw;
			}
			catch (Exception ex)
			{
				throw new CError(ex.Message);
			}
		}

		/// <summary>
		/// Выполняет запросы SELECT
		/// </summary>
		/// <param name="sqlQuery">Тексты запросов</param>
		/// <returns>Список DataTable'ов</returns>
		public DbResponse ExecuteQueries(IEnumerable<string> sqlQuery)
		{
			var sqlBranches = new List<SqlBranch>();
			foreach (string sql in sqlQuery)
				sqlBranches.Add(new SqlBranch(sql));
			var xmlRequest = new XmlRequest(sqlBranches.ToArray(), GlobalSettings.UniversalFormId, "0");

			try
			{
				return SendRequest(xmlRequest);
			}
			catch (Exception ex)
			{
				// Unlike ExecuteSelectSql, this method turns every failure into CError,
				// DbXmlRequestError included.
				throw new CError(ex.Message);
			}
		}
	}
}
