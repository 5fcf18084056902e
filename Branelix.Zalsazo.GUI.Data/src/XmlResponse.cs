/*
 * Turns an XML reply into DataTables inside the inherited DataSet, one table per query branch of
 * the request. The constructor walks the request's branches in order and skips update branches.
 * For each query branch, GetTable finds the reply element named after the branch's TableName and
 * ParseTable turns its child rows into typed rows through CastString2Type. A branch whose table
 * fails to build is logged and left out, so the remaining tables are still added.
 */
using System;
using System.Data;
using System.Xml;
using log4net;
using System.Reflection;

namespace Branelix.Zalsazo.GUI.Data
{
    public interface IXmlResponse
    {
        object[] Array { get; }
        System.Collections.Hashtable HashTable { get; }
        object Scalar { get; }
        DataTable Table { get; }
    }

    public class XmlResponse : DbResponse, IXmlResponse
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
       
        /// <summary>
        /// Builds a table from the reply element; each child element is a row whose children are
        /// the cells in column order.
        /// </summary>
        private DataTable ParseTable(XmlNode data, SqlBranch sql)
        {
            var table = new DataTable(sql.TableName);
            
            foreach (var columnInfo in sql.SqlColumns)
            {
                var column = new DataColumn(columnInfo.ColName, columnInfo.T) { AllowDBNull = true };
                try
                {
                    table.Columns.Add(column);
                }
                catch (DuplicateNameException e)
                {
                    Log.Error(e);
                }
            }

            foreach (XmlNode row in data.ChildNodes)
            {                
                // Every row must have exactly one child per declared column, otherwise the whole
                // table is rejected.
                if (row.ChildNodes.Count != sql.SqlColumns.Length)
                    throw new ArgumentException("Вернулась таблица с неверным числом столбцов.");                

                var newRow = table.NewRow();
                
                for (var i = 0; i < row.ChildNodes.Count; i++)
                {
                    var value = row.ChildNodes[i].InnerText;
                    try
                    {
                        newRow[i] = CastString2Type(value, sql.SqlColumns[i].T.FullName);
                    }
                    catch (ArgumentException)
                    {
                        newRow[i] = DBNull.Value;
                    }
                }
                table.Rows.Add(newRow);
            }

            return table;
        }

        private DataTable GetTable(XmlDocument doc, SqlBranch sql)
        {
            // Matches by element name, so only the first element named like TableName is used.
            var nodesData = doc.GetElementsByTagName(sql.TableName);

            // A missing element gives null rather than an empty table, so the branch adds nothing
            // to the DataSet.
            if (nodesData.Count > 0)
                return ParseTable(nodesData[0], sql);
            return null;
        }

        public XmlResponse(XmlDocument doc, XmlRequest req)
        {
            Ds.DataSetName = "DATA";

            // Without branches the DataSet stays empty, and the Table accessor then throws.
            if (req.Sql == null) return;
            
            for(var i = 0; i < req.Sql.Length; i++)
            {
                if (req.Sql[i].IsUpdate)
                    continue;

                DataTable table = null;
                
                try
                {
                    table = GetTable(doc, req.Sql[i]);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("Неудачная попытка создания таблицы по запросу '{0}'", req.Sql[i].Sql));
                    Log.Error(ex);
                }

                if (table != null)
                {
                    // Tables keep request order, but each skipped update or failed branch shifts
                    // later tables down by one index in GetTable(int).
                    Ds.Tables.Add(table);
                }
            }   
        }
    }
}
