/*
 * Works out which stored metrics a set of criteria depends on. GetUsedMetrics loads the current
 * user's metrics and the official ones and adds each to a MetricsParamBuilder with need 0. It then
 * adds four entries with need 1 for each criterion and passes the builder and its flag array to
 * BaseMetricsDictionary.InnerCheckMetrics. It returns the ids of metric rows whose flag comes back
 * nonzero, in the row order of the metrics query. Both loaders read through the ZalsazoDbConnector
 * instance and rely on column name and type arrays that match the select list position by
 * position.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.Client.Logic;

namespace Branelix.Pelvono.GUI
{
    /// <summary>
    /// Вводит информацию по таблице критериев в готовые структуры
    /// </summary>
    internal sealed class MetricsAnalyser
    {
        /// <summary>
        /// Column names shared by the SQL text, the column name arrays and the row lookups, so
        /// renaming one means changing the matching query column as well.
        /// </summary>
        private const string IdColumn = "Metrics_ID";
        private const string TableId = "TableID";
        private const string MetricName = "MetricName";
        private const string CommentColumn = "cComment";
        private const string MaskColumn = "EvType";
        private const string FilterColumn = "Filter";
        private const string ResultType = "RESULTTYPE";
        private const string FormulaColumn = "Formula";
        private const string FormatColumn = "Format";
        private const string UserColumn = "UserID";
        private const string NeedColumn = "Need";

        private static IEnumerable<int> ObjectToInt(IEnumerable list)
        {
            // Each element is unboxed as int only when the criteria loop in GetUsedMetrics reaches
            // it, so a non-int element such as a boxed long throws InvalidCastException there
            // rather than at the call.
            foreach (int t in list)
            {
                yield return t;
            }
        }

        /// <summary>
        /// вычисляет какие мерики нам нужны
        /// </summary>
        /// <param name="critList"></param>
        /// <param name="officialPriority"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetUsedMetrics(IEnumerable critList, bool officialPriority)
        {
            return GetUsedMetrics(ObjectToInt(critList), officialPriority);
        }

        /// <summary>
        /// Вычисляет какие метрики нам нужны
        /// </summary>
        /// <param name="critList"></param>
        /// <param name="officialPriority"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetUsedMetrics(IEnumerable<int> critList, bool officialPriority)
        {
            DataTable table = LoadAllMetrics(officialPriority); //Таблица критериев
            var paramBuilder = new MetricsParamBuilder(); //Создаем параметры
            var metricIds = new List<int>();
            // Each metric row becomes exactly one builder entry with need 0, so builder index i
            // and metricIds[i] refer to the same metric.
            foreach (DataRow row in table.Rows)
            {
                // Добавляем критерии в параметры
                paramBuilder.Add((string)row[MetricName], (int)row[ResultType],
                    (string)row[FormulaColumn], (string)row[FilterColumn], (int)row[MaskColumn],
                    (int)row[TableId], 0);
                metricIds.Add((int)row[IdColumn]);
            }
            foreach (int id in critList)
            {
                // Добавляем критерии, которые будут использоваться стратегиями
                DataTable critTable = LoadCriteriaData(id);
                // Rows[0] throws if the id has no criteria row.
                DataRow row = critTable.Rows[0];
                string s = (string)row["ReportParams"];
                // An empty ReportParams value is replaced by two double quote characters before it
                // is added.
                if (@"" == s) s = @"""""";
                // Each criterion adds four entries with table 1 and need 1: its formula as a
                // signal, then its message, priority and report params under the name plus a
                // suffix, the last three with an empty filter.
                paramBuilder.Add((string)row["CritName"], (int)MetrType.Signal, (string)row[FormulaColumn], (string)row[FilterColumn],
                    (int)row[MaskColumn], 1, 1);
                paramBuilder.Add((string)row["CritName"] + "MSGMSG", (int)MetrType.String, (string)row["Message"], "", (int)row[MaskColumn],
                    1, 1);
                paramBuilder.Add((string)row["CritName"] + "PRIORPRIOR", (int)MetrType.Number, (string)row["Priority"], "",
                    (int)row[MaskColumn], 1, 1);
                paramBuilder.Add((string)row["CritName"] + "REPREP", (int)MetrType.String, s, "", (int)row[MaskColumn], 1, 1);
            }
            bool state = false;
            int[] result = paramBuilder.Need; // - список, где все нули и только необходимые критерии имеют 1
            var nameList = "";
            var formulaList = "";
            // Both strings start with 10000 characters and are passed by reference; when the check
            // leaves state false, the text then in nameList becomes the exception message.
            for (int i = 0; i < 10000; i++)
            {
                nameList += "a";
                formulaList += "a";
            }
            BaseMetricsDictionary.InnerCheckMetrics(paramBuilder, result, ref formulaList,
                ref nameList, ref state);
            if (!state) // Если какой-то критерий не корректен - ругаемся и сообщаем тексом ошибки.
                throw new Exception(nameList);
            var aList = new List<int>(); // Список индексов - нужных критериев
            // Only the first metricIds.Count flags are read, so the criteria entries after them
            // are ignored; for example, 3 metric rows and 1 criterion give 7 flags, and ids come
            // only from flags 0 to 2.
            for (int i = 0; i < metricIds.Count; i++)
                if (result[i] != 0) // Если нужен, добавляем в ответ
                    aList.Add(metricIds[i]);
            return aList;
        }

        private static DataTable LoadAllMetrics(bool officialPriority)
        {
            // With officialPriority set, official metrics sort first. This row order fixes both
            // the index order in metricIds and the order of the returned ids.
            string priority = officialPriority ? "DESC" : "";
            // Placeholder {8} inserts the user id and the select list skips it, so the columns
            // come out in columnNames order; with officialPriority off the ORDER BY has no
            // direction and sorts ascending.
            string sql = string.Format(@"SELECT {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {9}, {10} FROM FRC_METRICS WHERE AuthorID = {8} or is_official>0 ORDER BY is_official {11}",
                IdColumn, TableId, MetricName, CommentColumn, MaskColumn, FilterColumn, FormulaColumn, FormatColumn, GlobalSettings.UserId, ResultType, UserColumn, priority);
            // Names and types must match the select list position by position.
            string[] columnNames = new[] {IdColumn, TableId, MetricName, CommentColumn, MaskColumn, FilterColumn, FormulaColumn, FormatColumn, ResultType, UserColumn};
            Type[] types = new[] { typeof(int), typeof(int), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(int), typeof(int) };
            return ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, columnNames, types).Table;

        }

        private static DataTable LoadCriteriaData(int id)
        {
            // The criterion id is formatted into the WHERE clause; the columnNames and types
            // arrays below follow this select list's order.
            string sql = string.Format("SELECT  AUTHORID, Criteria_ID, UserID, CritName, " +
                                       "Filter, Formula, EvType, Priority, Message, " +
                                       "Category, COMPARINGFIELDS, ReportParams, RepNotify, " +
                                       "RepRequest, RepReport " +
                                       "FROM FRC_CRITERIA WHERE Criteria_ID = {0}", id);
            string[] columnNames = new[] { "AUTHORID", "Criteria_ID", UserColumn, "CritName", FilterColumn, FormulaColumn, MaskColumn, "Priority", "Message", "Category", "COMPARINGFIELDS", "ReportParams", "RepNotify", "RepRequest", "RepReport" };
            Type[] types = new[] { typeof(int), typeof(int), typeof(int), typeof(string), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string) };
            return ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, columnNames, types).Table;
        }
    }
}
