/*
 * Runs SQL against an Oracle database through one OracleConnection kept for the object's lifetime,
 * on behalf of the application's data requests. SetUserIdentity stores credentials and sets the
 * connection string, and Authorize reopens the connection and switches the session's default
 * schema; later requests reuse that open connection. For each request with statements, LogRequest
 * first writes every statement to an audit table. Updates then run as non-queries, and each query
 * becomes a DataTable collected into a DataSet that is wrapped in an OraResponse. Query rows are
 * copied cell by cell into the types the request declares, with progress pushed to the caller's
 * data object as rows load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;
using log4net;

namespace Branelix.Pelvono.GUI.DataFactory
{
    internal class OraConnector : GenericDbConnector
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Single connection shared by every command this object issues; SetUserIdentity and
        /// Authorize close it, only Authorize reopens it, and it is never replaced.
        /// </summary>
        private readonly OracleConnection _conn;

        /// <summary>
        /// Credentials come from global settings, but the connection string is not set here; until
        /// SetUserIdentity assigns it, the Open call in Authorize fails and Authorized stays false.
        /// </summary>
        public OraConnector()
        {
            UserLogin = GlobalSettings.UserLogin;
            UserPasswd = GlobalSettings.UserPasswd;
            _conn = new OracleConnection();
        }

        /// <summary>
        /// The connection is closed before its string is changed, because an open connection does
        /// not accept a new connection string. The new credentials are stored, but the string
        /// itself always comes from global settings.
        /// </summary>
        public override void SetUserIdentity(string uL, string uP)
        {
            UserLogin = uL;
            UserPasswd = uP;
            _conn.Close();
            _conn.ConnectionString = GlobalSettings.ConString;
        }

        /// <summary>
        /// Close followed by Open forces a fresh session even if one was already open. Authorized
        /// becomes true only when the connection opens and the market schema is set as the session
        /// default; any exception is logged and leaves it false.
        /// </summary>
        public override void Authorize()
        {
            try
            {
                _conn.Close();
                _conn.Open();
                OraGuard.Start(_conn);
                Log.Info("подключение к Oracle БД: " + UserLogin + "@" + GlobalSettings.OraSid);
                Authorized = SetDefaultSchema(GlobalSettings.Market.Schema);
            }
            catch (Exception e)
            {
                Log.Error("ошибка подключения к Oracle БД: " + e.Message);
                Authorized = false;
            }
        }

        public override bool IsAuthorized
        {
            get { return Authorized; }
        }

        /// <summary>
        /// Failures in individual statements are logged and do not reach the caller.
        /// </summary>
        public override void SendSilentRequest(XmlRequest req)
        {
            SendSilentRequest(req, false);
        }

        /// <summary>
        /// Statements run in array order as non-queries on the shared connection. With
        /// throwException false, a failing statement is logged and the remaining ones still run;
        /// with true, the first failure is logged and propagates, and the timing line is not
        /// written.
        /// </summary>
        public override void SendSilentRequest(XmlRequest req, bool throwException)
        {
            DateTime t1 = DateTime.Now;
            LogRequest(req, Log, true);
            for (int i = 0; i < req.Sql.Length; i++)
            {
                var oraCmd = new OracleCommand(req.Sql[i].Sql, _conn);
                try
                {
                    oraCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Ошибка выполнения запроса:{0}", oraCmd.CommandText), ex);
                    if (throwException)
                        throw;
                }
            }
            Log.Debug(LogSqlHeader(false) +
                      "; total time: " + DateTime.Now.Subtract(t1).TotalSeconds +
                      "; mem allocated (bytes): " + GC.GetTotalMemory(false));
        }

        /// <summary>
        /// Passes no data object, so neither progress reporting nor a row limit applies.
        /// </summary>
        public override DbResponse SendRequest(XmlRequest req)
        {
            return SendRequest(req, null);
        }

        /// <summary>
        /// Streams rows lazily: nothing runs until enumeration starts, and the command and reader
        /// are disposed when enumeration ends or is abandoned. Opens the shared connection if
        /// needed. The selector sees the live record, so it must copy what it needs before the next
        /// row is read.
        /// </summary>
        public IEnumerable<S> Read3<S>(string query, Func<IDataRecord, S> selector)
        {
            using (OracleCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = query;
                if (cmd.Connection.State != ConnectionState.Open)
                    cmd.Connection.Open();
                using (OracleDataReader rd = cmd.ExecuteReader())
                    while (rd.Read())
                        yield return selector(rd);
            }
        }

        /// <summary>
        /// Wraps the query in a one-column request whose single string column is named res, and
        /// returns the response's scalar as text. Any exception, including the DbXmlRequestError
        /// raised for a failed query, yields an empty string.
        /// </summary>
        public override string ExecuteString(string sqlQuery)
        {
            var strArr = new[] { "res" };
            var typeArr = new[] { typeof(string) };
            var sb = new SqlBranch(sqlQuery, strArr, typeArr);
            var req = new XmlRequest(new[] { sb }, GlobalSettings.UniversalFormId, "0");
            try
            {
                var resp = SendRequest(req);

                return resp.Scalar.ToString();
            }
            catch (DbXmlRequestError dbErr)
            {
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Statements are handled in order. Update errors are logged and not raised, while a
        /// failing query throws DbXmlRequestError out of this method. Each query's table is named
        /// data_N after its 1-based position, and the name is also written back to the request;
        /// e.g. a query at index 2 gives data_3. The logged time counts from the start of the
        /// method, so it accumulates across queries.
        /// </summary>
        public override DbResponse SendRequest(XmlRequest req, BaseUpdatableData dataInst)
        {
            DateTime t1 = DateTime.Now;

            var dataSet = new DataSet {DataSetName = "DATA"};
            // A request without statements returns null rather than an empty response, and nothing
            // is logged.
            if (req.Sql == null)
                return null;
            LogRequest(req, Log, false);

            for (int i = 0; i < req.Sql.Length; ++i)
                if (req.Sql[i].IsUpdate)
                {
                    var oraCmd = new OracleCommand(req.Sql[i].Sql, _conn);
                    try
                    {
                        oraCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("ошибка выполнения запроса: ", ex);
                    }
                }
                else
                {
                    string sql = req.Sql[i].Sql;
                    DataTable table = null;
                    table = GetDataTableViaReader(sql, req.Sql[i], dataInst);
                    string mess;
                    if (table != null)
                    {
                        req.Sql[i].TableName = "data_" + (i + 1);
                        table.TableName = req.Sql[i].TableName;
                        dataSet.Tables.Add(table);
                        mess = " rows returned: " + table.Rows.Count;
                    }
                    else
                    {
                        mess = " rows returned: <none>";
                    }

                    Log.Debug(LogSqlHeader(false) +
                              mess +
                              "; total time: " + DateTime.Now.Subtract(t1).TotalSeconds +
                              "; mem allocated (bytes): " + GC.GetTotalMemory(false));
                }

            return new OraResponse(dataSet);
        }

        /// <summary>
        /// When the object is finalized, decrements InstanceCounter and logs the new value with a
        /// stack trace.
        /// </summary>
        ~OraConnector()
        {
            Log.Debug("[object terminate] instanceCounter=" + --InstanceCounter + "; Calltrace: \n" +
                      new StackTrace(true) + "\n");
        }

        /// <summary>
        /// Sets the default schema for unqualified names in this session only. Returns false
        /// instead of throwing when the statement fails, and Authorize uses that result as its
        /// authorization state.
        /// </summary>
        public bool SetDefaultSchema(string schema)
        {
            string sql = "alter session set current_schema = " + schema;
            var oraCmd = new OracleCommand(sql, _conn);
            try
            {
                oraCmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("ошибка выполнения запроса: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Besides the shared request logging, inserts one audit row per statement over the same
        /// connection, with Oracle supplying the session id and client IP. A failed insert is only
        /// logged, so auditing never stops the request itself.
        /// </summary>
        private void LogRequest(XmlRequest req, ILog ilog, bool isSilent)
        {
            LoggingRequest(req, ilog, isSilent);
            for (int i = 0; i < req.Sql.Length; i++)
            {
                string sql = req.Sql[i].Sql;
                string s = "INSERT INTO FRC_ST_CLIENTDBLOG (RECID, " +
                           "USID, CUSR, SQLREQ, IP)VALUES(FRC_ST_CLIENTDBLOG_SEQ.Nextval, " +
                           "DBMS_SESSION.UNIQUE_SESSION_ID, :cusr, :sqlreq, " +
                           "SYS_CONTEXT('USERENV','IP_ADDRESS'))";
                var oraCmd = new OracleCommand(s, _conn);
                // A null login is stored as a database NULL.
                oraCmd.Parameters.AddWithValue("cusr", (object)GlobalSettings.UserLogin ?? DBNull.Value);
                // Statement text is cut to at most 3999 characters; e.g. a 5000-character
                // statement keeps its first 3999.
                oraCmd.Parameters.AddWithValue("sqlreq", sql.Substring(0, sql.Length > 3999 ? 3999 : sql.Length));
                try
                {
                    oraCmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.Error("ошибка выполнения запроса: ", ex);
                }
            }
        }

        /// <summary>
        /// Fills a DataSet through an adapter, returns its first table and hands the whole DataSet
        /// back through ds.
        /// </summary>
        private DataTable GetDataTableViaReader(string sql, SqlBranch sb, BaseUpdatableData dataInst, out DataSet ds)
        {
            using (var da = new OracleDataAdapter())
                using (da.SelectCommand = _conn.CreateCommand())
                {
                    da.SelectCommand.CommandText = sql;
                    ds = new DataSet();
                    da.Fill(ds);
                    return ds.Tables[0];
                }
        }

        /// <summary>
        /// Shapes the table by the SqlBranch's declared columns, not by the reader's fields. Each
        /// declared column is matched to a field by name and converted to its declared type.
        /// Reading stops early at the data object's MaxRecords. Any failure outside the per-cell
        /// conversion is logged and rethrown as DbXmlRequestError.
        /// </summary>
        private DataTable GetDataTableViaReader(string sql, SqlBranch sb, BaseUpdatableData dataInst)
        {
            var dataTable = new DataTable(sb.TableName);
            OracleCommand oraCmd = null;
            OracleDataReader odr = null;
            try
            {
                oraCmd = new OracleCommand(sql, _conn);
                odr = oraCmd.ExecuteReader();
                // sbIndex maps each declared column to a reader ordinal, with -1 meaning no field
                // matched. Matching ignores case and spaces; e.g. a declared "Client Name" matches
                // a field CLIENTNAME.
                var sbIndex = new int[sb.SqlColumns.Length];
                for (int i = 0; i < sbIndex.Length; i++)
                    sbIndex[i] = -1;
                for (int i = 0; i < sb.SqlColumns.Length; i++)
                {
                    var dc = new DataColumn(sb.SqlColumns[i].ColName, sb.SqlColumns[i].T) {AllowDBNull = true};
                    try
                    {
                        dataTable.Columns.Add(dc);
                    }
                    catch (DuplicateNameException de)
                    {
                        Log.Error(de);
                    }
                    for (int j = 0; j < odr.FieldCount; j++)
                        if (sb.SqlColumns[i].ColName.ToUpper().Replace(" ", "") == odr.GetName(j).ToUpper().Replace(" ", ""))
                        {
                            sbIndex[i] = j;
                            break;
                        }
                }

                // True where the reader's field type already equals the declared type, so the
                // value is copied without conversion. Columns with no matching field are false
                // here and are filled with null below.
                var equalityCheck = new bool[sb.SqlColumns.Length];
                for (int i = 0; i < sb.SqlColumns.Length; ++i)
                {
                    if (sbIndex[i] == -1)
                        equalityCheck[i] = false;
                    else
                      equalityCheck[i] = (odr.GetFieldType(sbIndex[i]) == sb.SqlColumns[i].T);
                }
                long rowCount = 0L;
                // Reports zero rows loaded before the first read.
                ShowLoadind(rowCount, dataInst);
                try
                {
                    while (odr.Read())
                    {
                        DataRow dr = dataTable.NewRow();
                        for (int i = 0; i < sb.SqlColumns.Length; ++i)
                            try
                            {
                                // A column with no matching field is null. A database NULL becomes
                                // an empty string for string columns and null for every other
                                // type.
                                if (sbIndex[i] == -1)
                                    dr[i] = DBNull.Value;
                                else if (odr.IsDBNull(sbIndex[i]))
                                {
                                  if (sb.SqlColumns[i].T.FullName == "System.String")
                                    dr[i] = "";
                                  else
                                    dr[i] = DBNull.Value;
                                }
                                else if (equalityCheck[i])
                                    dr[i] = odr.GetValue(sbIndex[i]);
                                else
                                    switch (sb.SqlColumns[i].T.FullName)
                                    {
                                        // Oracle numbers arrive as decimal. Whole values are
                                        // written without a fraction, and others go through double
                                        // in the invariant culture; e.g. 12.00 gives "12" and 12.5
                                        // gives "12.5".
                                        case "System.String":
                                            if (odr.GetValue(sbIndex[i]).GetType().FullName == "System.Decimal")
                                            {
                                                decimal d = odr.GetDecimal(sbIndex[i]);
                                                if (!d.Equals(decimal.Floor(d)))
                                                {
                                                    string s = decimal.ToDouble(d).ToString(CultureInfo.InvariantCulture);
                                                    dr[i] = s;
                                                }
                                                else
                                                {
                                                    string s = decimal.ToInt64(d).ToString(CultureInfo.InvariantCulture);
                                                    dr[i] = s;
                                                }
                                            }
                                            else
                                                dr[i] = odr.GetString(sbIndex[i]);
                                            break;
                                        case "System.Int32":
                                            dr[i] = odr.GetInt32(sbIndex[i]);
                                            break;
                                        case "System.Double":
                                            dr[i] = odr.GetDouble(sbIndex[i]);
                                            break;
                                        case "System.Int64":
                                            dr[i] = odr.GetInt64(sbIndex[i]);
                                            break;
                                        // Keeps only the first character, and uses an underscore
                                        // for an empty value or a leading space; e.g. " A" gives
                                        // '_' and "AB" gives 'A'.
                                        case "System.Char":
                                            if (odr.GetString(sbIndex[i]).Length == 0)
                                                dr[i] = '_';
                                            else
                                            {
                                                char[] c = odr.GetString(sbIndex[i]).ToCharArray();
                                                dr[i] = c[0] == ' ' ? '_' : c[0];
                                            }
                                            break;
                                        // Declared types outside these cases become null whenever
                                        // the reader type differs.
                                        default:
                                            dr[i] = DBNull.Value;
                                            break;
                                    }
                            }
                            catch (Exception ex)
                            {
                                // A conversion failure nulls only that cell, and the row is still
                                // added.
                                dr[i] = DBNull.Value;
                                Log.Error("cast exception: ", ex);
                            }

                        dataTable.Rows.Add(dr);
                        rowCount++;
                        // The loaded count is stored on every row, but the interface is refreshed
                        // only at multiples of 1000 rows.
                        if (dataInst != null) dataInst.RecLoaded = rowCount;
                        if (rowCount % 1000 == 0)
                            ShowLoadind(rowCount, dataInst);
                        // A positive MaxRecords caps the load: the row that reaches the cap is
                        // kept, then LoadBreaked is set and reading stops. Zero or less means no
                        // limit.
                        if (dataInst != null && dataInst.MaxRecords > 0 && rowCount >= dataInst.MaxRecords)
                        {
                          dataInst.LoadBreaked = true;
                          break;
                        }
                    }
                }
                catch (OutOfMemoryException oex)
                {
                    // Running out of memory keeps the rows already read and returns them after a
                    // warning dialog, instead of failing the request.
                    Log.Error("После чтения " + rowCount + " записей произошло\nOutOfMemoryException: ", oex);
                    MessageBox.Show("Для считывания из БД данных не хватило памяти." + "\\n" + 
                                    "Из БД считано только " + rowCount + " записей.",
                                    "Предупреждение!",                            
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // A failed query is raised as the gateway connector raises it, not returned as
                // an empty result.
                Log.Error("Ошибка при создании DataTable по запросу '" + sb.Sql + "':", ex);
                throw new DbXmlRequestError(ex.Message);
            }
            finally
            {
                // Reader and command are released on every path. The progress value -2 is always
                // sent last, whether loading finished, hit the limit or failed.
                if (odr != null) odr.Close();
                if (oraCmd != null) oraCmd.Dispose();
                ShowLoadind(-2L, dataInst);
            }
            return dataTable;
        }

        /// <summary>
        /// Returns the first table filled by an adapter, which keeps the reader's own column names
        /// and types instead of a declared layout.
        /// </summary>
        private DataTable GetDataTableViaReader2(string sql, SqlBranch sb, BaseUpdatableData dataInst)
        {
            DataTable dataTable = null;

            using (var da = new OracleDataAdapter())
            using (da.SelectCommand = _conn.CreateCommand())
            {
                da.SelectCommand.CommandText = sql;
                var ds = new DataSet();
                da.Fill(ds);
                dataTable = ds.Tables[0];
                ds.Dispose();
                da.Dispose();
            }

            return dataTable;
        }

        /// <summary>
        /// Progress is reported only for a data object attached to a view. The count is stored on
        /// that object, and the main interface, if one is set, is asked to refresh that view's
        /// loading state.
        /// </summary>
        private void ShowLoadind(long rowCount, BaseUpdatableData dataInst)
        {
            if (dataInst != null && dataInst.View != null)
            {
                dataInst.RecLoaded = rowCount;
                if (GlobalSettings.MUserInterface != null)
                  GlobalSettings.MUserInterface.SetDataLoading(dataInst.View);
            }
        }
    }
}
