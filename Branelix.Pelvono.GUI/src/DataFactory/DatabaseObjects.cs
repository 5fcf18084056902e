/*
 * Reads the current user's metrics and criteria into DataTables for the import and export code.
 * Each query keeps only rows whose AuthorID equals GlobalSettings.UserId. The SQL is sent, with
 * matching column name and type arrays, through the instance returned by
 * ZalsazoDbConnector.GetInstance(), which builds the table. Metric tables also get an extra Need
 * column.
 */
using System;
using System.Data;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.DataFactory
{
	public static class DatabaseObjects
	{
		/// <summary>
		/// Возвращает описание метрик, имеющихся в БД
		/// </summary>
		/// <returns>Описание метрик</returns>
		public static DataTable GetAllMetrics()
		{
			// The LEFT JOIN keeps metrics whose TableID has no matching FRC_InnerTables row, so
			// such metrics still appear, only without a UName value.
			string sql = string.Format("SELECT Metrics_ID, TableID, MetricName, cComment, EvType, Filter, Formula, Format, RESULTTYPE, Category, UName FROM FRC_METRICS LEFT JOIN FRC_InnerTables ON TableID = TABLE_ID WHERE AuthorID = {0}", GlobalSettings.UserId);
			// Names and types are paired by position, 11 of each, so a column added to the SELECT
			// needs an entry at the same index in both arrays.
			string[] cols = new string[] { "Metrics_ID", "TableID", "MetricName", "cComment", "EvType", "Filter", "Formula", "Format", "RESULTTYPE", "Category", "UName" };
			Type[] types = new Type[] { typeof(int), typeof(int), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string) };

			DataTable dt = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, cols, types).Table;
			// Need has no database column; it is filled with false in every row right after
			// loading, so readers get a bool rather than DBNull.
			dt.Columns.Add("Need", typeof(bool));
			foreach (DataRow row in dt.Rows)
				row["Need"] = false;
			return dt;
		}

		/// <summary>
		/// Возвращает описание критериев, имеющихся в БД
		/// </summary>
		/// <returns>Описание критериев</returns>
		public static DataTable GetAllCriteria()
		{
			string sql = string.Format("SELECT CRITERIA_ID, CRITNAME, EvType, cComment, Filter, Formula, MESSAGE, PRIORITY, MERGETIME, INITIATOR, Category, COMPARINGFIELDS, ReportParams, RepNotify, RepRequest, RepReport FROM FRC_CRITERIA WHERE AuthorID = {0}", GlobalSettings.UserId);
			// The same pairing rule holds here with 16 names and 16 types; MERGETIME and
			// COMPARINGFIELDS come back as int.
			string[] cols = new string[] { "CRITERIA_ID", "CRITNAME", "EvType", "cComment", "Filter", "Formula", "MESSAGE", "PRIORITY", "MERGETIME", "INITIATOR", "Category", "COMPARINGFIELDS", "ReportParams", "RepNotify", "RepRequest", "RepReport" };
			Type[] types = new Type[] { typeof(int), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(int), typeof(string), typeof(string), typeof(string), typeof(string) };

			return ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, cols, types).Table;
		}
	}
}
