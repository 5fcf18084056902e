/*
 * Moves metrics and criteria between the database and XML files through modal forms. Each public
 * method first checks its action in GlobalSettings.Security and returns if refused, then loads the
 * current user's rows through DatabaseObjects. Export writes the rows chosen in the form to a .xml
 * file one element at a time; criteria export also writes the chosen metrics to a second file.
 * Import takes the rows the form loaded and selected and sends one UPDATE or INSERT per row, built
 * from SqlText, SqlNumber and the user id.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Auxiliary;
using Branelix.Zalsazo.LogicalRepresentation;

namespace Branelix.Pelvono.GUI.DataFactory
{
	public static class ImportExportProvider
	{
		// Текстовое значение для вставки в SQL-литерал в кавычках.
		internal static string SqlText(object value)
		{
			// Doubles every single quote so the value fits inside '...', for example it's becomes
			// it''s; the caller writes the surrounding quotes.
			return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''");
		}

		// Числовое значение для вставки в SQL; нечисловое заменяется на NULL.
		private static string SqlNumber(object value)
		{
			string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
			decimal number;
			// Returns the trimmed text unchanged if it parses as a decimal under invariant culture
			// with NumberStyles.Float: " 12.5 " gives 12.5, and 1e3 stays 1e3. A thousands
			// separator, as in 1,000, or any non-number gives the unquoted keyword NULL.
			return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? text : "NULL";
		}

		// Текстовое значение для простого (не CDATA) элемента XML.
		private static string XmlText(object value)
		{
			// SecurityElement.Escape replaces <, >, &, " and ' with entity references, so a<b
			// becomes a&lt;b and a name or comment cannot break its element.
			return SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public static void ExportMetrics()
		{
			// A refused check ends the method here, before any data is loaded.
			if (!GlobalSettings.Security.CheckAction(Actions.ExportMetrics, null)) return;

			DataTable dt = DatabaseObjects.GetAllMetrics(); // Выкачиваем список метрик из БД.
			ExportMetricsForm frm = new ExportMetricsForm(dt);

			if (frm.ShowDialog() == DialogResult.OK)
			{
				// Only an empty name or characters from Path.GetInvalidPathChars are caught here;
				// the user gets an error box and nothing is written.
				if (String.IsNullOrEmpty(frm.FileName) || frm.FileName.IndexOfAny(Path.GetInvalidPathChars()) > -1)
				{// Проверяем имя файла на корректность.
					MessageBox.Show("Недопустимое имя файла.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
					// The suffix check is case-sensitive: report becomes report.xml and data.xml
					// stays as it is, but data.XML becomes data.XML.xml. FileMode.Create below
					// replaces any existing file of that name.
					string fileName = frm.FileName.EndsWith(".xml") ? frm.FileName : frm.FileName + ".xml";

					// пишем выбранные метрики в файл.
					FileStream fs = new FileStream(fileName, FileMode.Create);
					StreamWriter sw = new StreamWriter(fs);

					sw.WriteLine("<Metrics>");
					// Only checked rows are written, in CheckedIndices order; with none checked,
					// the file holds just an empty Metrics element.
					for (int i = 0; i < frm.CheckedIndices.Count; i++)
					{
						// CheckedIndices are the rows of dt, whatever order the list is sorted in.
						int currIndex = frm.CheckedIndices[i];
						sw.WriteLine("\t<Metric>");
						// Plain elements are XML-escaped. The CDATA fields can hold markup as long
						// as they contain no "]]>".
						sw.WriteLine("\t\t<TableID>{0}</TableID>", dt.Rows[currIndex]["TableID"]);
						sw.WriteLine("\t\t<MetricName>{0}</MetricName>", XmlText(dt.Rows[currIndex]["MetricName"]));
						sw.WriteLine("\t\t<cComment>{0}</cComment>", XmlText(dt.Rows[currIndex]["cComment"]));
						// EvType and RESULTTYPE, like TableID, are written without escaping;
						// GetAllMetrics reads all three as int.
						sw.WriteLine("\t\t<EvType>{0}</EvType>", dt.Rows[currIndex]["EvType"]);
						sw.WriteLine("\t\t<Filter><![CDATA[{0}]]></Filter>", dt.Rows[currIndex]["Filter"]);
						sw.WriteLine("\t\t<Formula><![CDATA[{0}]]></Formula>", dt.Rows[currIndex]["Formula"]);
						sw.WriteLine("\t\t<Format><![CDATA[{0}]]></Format>", dt.Rows[currIndex]["Format"]);
						sw.WriteLine("\t\t<RESULTTYPE>{0}</RESULTTYPE>", dt.Rows[currIndex]["RESULTTYPE"]);
						sw.WriteLine("\t\t<Category>{0}</Category>", XmlText(dt.Rows[currIndex]["Category"]));
						sw.WriteLine("\t</Metric>");
					}
					sw.WriteLine("</Metrics>");
					sw.Close();
					fs.Close();
				}
			}
		}
		public static void ImportMetrics()
		{
			
			if (!GlobalSettings.Security.CheckAction(Actions.ImportMetrics, null)) return;

			DataTable dt = DatabaseObjects.GetAllMetrics(); // Выкачиваем список метрик из БД.
			string[] metricNames = new string[dt.Rows.Count]; // Список имён метрик.

			for (int i = 0; i < dt.Rows.Count; i++)
			{
				// Names are taken in table order; a MetricName that is not a string becomes null
				// through the as cast.
				metricNames[i] = dt.Rows[i]["MetricName"] as string;
			}

			ImportMetricsForm frm = new ImportMetricsForm(metricNames);
			if (frm.ShowDialog() == DialogResult.OK)
			{
				for (int i = 0; i < frm.MetricIndicesToImport.Count; i++)
				{
					// Each selected index points into the table the form loaded from the file. Its
					// columns are read by position: 0 TableID, 1 MetricName, 2 cComment, 3 EvType,
					// 4 Filter, 5 Formula, 6 Format, 7 RESULTTYPE, 8 Category, which is the order
					// ExportMetrics writes the elements in.
					DataRow currRow = frm.LoadedMetrics.Rows[frm.MetricIndicesToImport[i]];
					string sql;
					// An existing name is one of the current user's metrics (GetAllMetrics), so it is
					// updated by MetricName and AuthorID, and the current user becomes UserID too.
					if (frm.ExistingMetricsIdices.Contains(frm.MetricIndicesToImport[i]))
					{
						// Эта метрика уже существует в БД - updatим.
						sql = String.Format(
							"UPDATE FRC_METRICS " +
							"SET AuthorID={8}, UserID={8}, TableID={1}, EvType={2}, Filter='{3}', Formula='{4}', Format='{5}', cComment='{6}', ResultType={7}, Category='{9}'" +
							"WHERE MetricName='{0}' AND AuthorID={8}",
							SqlText(currRow[1]), SqlNumber(currRow[0]), SqlNumber(currRow[3]), SqlText(currRow[4]), SqlText(currRow[5]), SqlText(currRow[6]), SqlText(currRow[2]), SqlNumber(currRow[7]), GlobalSettings.UserId, SqlText(currRow[8]));
					}
					else
					{
						// этой метрики в БД нет - insertим.
						sql = String.Format(
							"INSERT INTO FRC_METRICS (" +
							" Metrics_ID," +
							" AuthorID, UserID, MetricName, TableID, EvType, Filter, Formula," +
							" Format, cComment, ResultType, Category)" +
							"VALUES (" +
							" FRC_Metrics_seq.NextVal," +
							" {8},{8},'{0}', {1}, {2}, '{3}', '{4}', " +
							"'{5}', '{6}', {7}, '{9}' )",
							SqlText(currRow[1]), SqlNumber(currRow[0]), SqlNumber(currRow[3]), SqlText(currRow[4]), SqlText(currRow[5]), SqlText(currRow[6]), SqlText(currRow[2]), SqlNumber(currRow[7]), GlobalSettings.UserId, SqlText(currRow[8]));
					}

					// Every row is sent as its own request, so rows sent before a failure stay
					// applied and the loop ends at the first exception.
					SqlBranch sqlBranch = new SqlBranch(sql);
					XmlRequest xmlRequest = new XmlRequest(new[] { sqlBranch }, GlobalSettings.UniversalFormId, "0");

					try
					{
						ZalsazoDbConnector.GetInstance().SendRequest(xmlRequest);
					}
					catch (DbXmlRequestError)
					{
						// DbXmlRequestError is rethrown as is; any other exception becomes a
						// CError with only its message.
						throw;
					}
					catch (Exception ex)
					{
						throw new CError(ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Выгружает метрики и даёт выбрать список сохраняемых критериев
		/// </summary>
		public static void ExportCriteria()
		{
			if (!GlobalSettings.Security.CheckAction(Actions.ExportCriteria, null)) return;

			DataTable dtCriteria = DatabaseObjects.GetAllCriteria(); // Выкачиваем список критериев из БД.
			// Metrics are loaded too because the same dialog also lets the user pick metrics for a
			// second file.
			DataTable dtMetrics = DatabaseObjects.GetAllMetrics();

			// Формируем форму со списком видимых критериев (с чекбоксами).
			ExportCriteriaForm frm = new ExportCriteriaForm(dtCriteria, dtMetrics);

			if (frm.ShowDialog() == DialogResult.OK)
			{
				if (String.IsNullOrEmpty(frm.FileName) || frm.FileName.IndexOfAny(Path.GetInvalidPathChars()) > -1)
				{
					// Проверяем имя файла на корректность.
					MessageBox.Show("Недопустимое имя файла.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{
                // The name rules are the same as in ExportMetrics; this name also sets the name of
                // the metrics file written below.
                string fileName = frm.FileName.EndsWith(".xml") ? frm.FileName : frm.FileName + ".xml";

                    // пишем выбранные критерии в файл.
					FileStream fs = new FileStream(fileName, FileMode.Create);
					StreamWriter sw = new StreamWriter(fs);
					
					sw.WriteLine("<Criteria>");
					for (int i = 0; i < frm.CheckedItemsCriteria.Count; i++)
					{
						// Each checked item carries its criterion's DataRow in Tag, read here with
						// an as cast.
						DataRow currRow = frm.CheckedItemsCriteria[i].Tag as DataRow;

						sw.WriteLine("\t<Criterion>");
						sw.WriteLine("\t\t<CRITNAME>{0}</CRITNAME>", XmlText(currRow["CRITNAME"]));
						sw.WriteLine("\t\t<EvType>{0}</EvType>", currRow["EvType"]);
						sw.WriteLine("\t\t<cComment>{0}</cComment>", XmlText(currRow["cComment"]));
						sw.WriteLine("\t\t<Filter><![CDATA[{0}]]></Filter>", currRow["Filter"]);
						sw.WriteLine("\t\t<Formula><![CDATA[{0}]]></Formula>", currRow["Formula"]);
						sw.WriteLine("\t\t<MESSAGE><![CDATA[{0}]]></MESSAGE>", currRow["MESSAGE"]);
						sw.WriteLine("\t\t<PRIORITY><![CDATA[{0}]]></PRIORITY>", currRow["PRIORITY"]);
						sw.WriteLine("\t\t<MERGETIME>{0}</MERGETIME>", currRow["MERGETIME"]);
						sw.WriteLine("\t\t<INITIATOR>{0}</INITIATOR>", XmlText(currRow["INITIATOR"]));
						sw.WriteLine("\t\t<Category>{0}</Category>", XmlText(currRow["Category"]));
						// COMPARINGFIELDS and MERGETIME are written without escaping;
						// GetAllCriteria types both as int.
						sw.WriteLine("\t\t<COMPARINGFIELDS>{0}</COMPARINGFIELDS>", currRow["COMPARINGFIELDS"]);
						sw.WriteLine("\t\t<ReportParams><![CDATA[{0}]]></ReportParams>", currRow["ReportParams"]);
						sw.WriteLine("\t\t<RepNotify><![CDATA[{0}]]></RepNotify>", currRow["RepNotify"]);
						sw.WriteLine("\t\t<RepRequest><![CDATA[{0}]]></RepRequest>", currRow["RepRequest"]);
						sw.WriteLine("\t\t<RepReport><![CDATA[{0}]]></RepReport>", currRow["RepReport"]);
						sw.WriteLine("\t</Criterion>");
					}
					sw.WriteLine("</Criteria>");
					sw.Close();
					fs.Close();

					FileInfo fi = new FileInfo(fileName);
					// Example: C:\out\crit.xml gives C:\out\crit_metrics.xml. The name ends in
					// .xml by this point, so LastIndexOf always finds a dot.
					fileName = Path.Combine(fi.DirectoryName, fi.Name.Substring(0, fi.Name.LastIndexOf(".")) + "_metrics" + fi.Extension);

					fs = new FileStream(fileName, FileMode.Create);
					sw = new StreamWriter(fs);

					sw.WriteLine("<Metrics>");
					// The element layout is the one ExportMetrics writes; with no metrics checked,
					// the file is still created and holds an empty Metrics element.
					for (int i = 0; i < frm.CheckedItemsMetrics.Count; i++)
					{
						DataRow currRow = frm.CheckedItemsMetrics[i].Tag as DataRow;
						sw.WriteLine("\t<Metric>");
						sw.WriteLine("\t\t<TableID>{0}</TableID>", currRow["TableID"]);
						sw.WriteLine("\t\t<MetricName>{0}</MetricName>", XmlText(currRow["MetricName"]));
						sw.WriteLine("\t\t<cComment>{0}</cComment>", XmlText(currRow["cComment"]));
						sw.WriteLine("\t\t<EvType>{0}</EvType>", currRow["EvType"]);
						sw.WriteLine("\t\t<Filter><![CDATA[{0}]]></Filter>", currRow["Filter"]);
						sw.WriteLine("\t\t<Formula><![CDATA[{0}]]></Formula>", currRow["Formula"]);
						sw.WriteLine("\t\t<Format><![CDATA[{0}]]></Format>", currRow["Format"]);
						sw.WriteLine("\t\t<RESULTTYPE>{0}</RESULTTYPE>", currRow["RESULTTYPE"]);
						sw.WriteLine("\t\t<Category>{0}</Category>", XmlText(currRow["Category"]));
						sw.WriteLine("\t</Metric>");
					}
					sw.WriteLine("</Metrics>");
					sw.Close();
					fs.Close();
				}
			}
		}

		/// <summary>
		/// Подгружает критерии из файла
		/// </summary>
		public static void ImportCriteria()
		{			
			if (!GlobalSettings.Security.CheckAction(Actions.ImportCriteria, null)) return;

			DataTable dt = DatabaseObjects.GetAllCriteria(); // Выкачиваем список критериев из БД.
			string[] critNames = new string[dt.Rows.Count]; // Список имён критериев.

			for (int i = 0; i < dt.Rows.Count; i++)
			{
				// DataTable looks up column names without regard to case, so CritName finds the
				// CRITNAME column.
				critNames[i] = dt.Rows[i]["CritName"] as string;
			}

			ImportCriteriaForm frm = new ImportCriteriaForm(critNames);
			if (frm.ShowDialog() == DialogResult.OK)
			{
				for (int i = 0; i < frm.CriteriaIndicesToImport.Count; i++)
				{
					// Columns are read by position: 0 CRITNAME, 1 EvType, 2 cComment, 3 Filter, 4
					// Formula, 5 MESSAGE, 6 PRIORITY, 7 MERGETIME, 8 INITIATOR, 9 Category, 10
					// COMPARINGFIELDS, 11 ReportParams, 12 RepNotify, 13 RepRequest, 14 RepReport,
					// which is the order ExportCriteria writes the elements in.
					DataRow currRow = frm.LoadedCriteria.Rows[frm.CriteriaIndicesToImport[i]];
					string sql;
					if (frm.ExistingCriteriaIdices.Contains(frm.CriteriaIndicesToImport[i]))
					{
						// Placeholder {11} is the user id, and {12} to {15} hold file columns 11
						// to 14, so a new field means changing the SQL text and the argument list
						// together. Only EvType and MERGETIME go through SqlNumber; every other
						// value is quoted text. The row is matched by CRITNAME and AuthorID, and
						// UserID is set to the current user.
						sql = String.Format(
							"UPDATE FRC_CRITERIA " +
							"SET AuthorID={11}, UserID={11}, EvType={1}, cComment='{2}', Filter='{3}', Formula='{4}', " +
							"MESSAGE='{5}', PRIORITY='{6}', MERGETIME={7}, INITIATOR='{8}', Category='{9}', COMPARINGFIELDS='{10}', " +
							"ReportParams='{12}',RepNotify='{13}',RepRequest='{14}',Repreport='{15}' " +
							"WHERE CRITNAME='{0}' AND AuthorID={11}",
							SqlText(currRow[0]), SqlNumber(currRow[1]), SqlText(currRow[2]), SqlText(currRow[3]), SqlText(currRow[4]), SqlText(currRow[5]), SqlText(currRow[6]), SqlNumber(currRow[7]), SqlText(currRow[8]), SqlText(currRow[9]), SqlText(currRow[10]), GlobalSettings.UserId
							, SqlText(currRow[11]), SqlText(currRow[12]), SqlText(currRow[13]), SqlText(currRow[14]) );
					}
					else
					{
						// The argument order is the same as in the UPDATE, so {11} again supplies
						// both AuthorID and UserID, while CRITERIA_ID comes from the sequence
						// named in the VALUES list.
						sql = String.Format(
							"INSERT INTO FRC_CRITERIA (" +
							" CRITERIA_ID, AuthorID, UserID, CRITNAME, EvType, cComment, Filter, Formula, MESSAGE, PRIORITY, MERGETIME, INITIATOR, Category, COMPARINGFIELDS, ReportParams, RepNotify, RepRequest, RepReport)" +
							"VALUES (" +
							" FRC_Metrics_seq.NextVal, {11}, {11}, " +
							"'{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}', {7}, '{8}', '{9}', '{10}'," +
							"'{12}','{13}','{14}','{15}')",
							SqlText(currRow[0]), SqlNumber(currRow[1]), SqlText(currRow[2]), SqlText(currRow[3]), SqlText(currRow[4]), SqlText(currRow[5]), SqlText(currRow[6]), SqlNumber(currRow[7]), SqlText(currRow[8]), SqlText(currRow[9]), SqlText(currRow[10]), GlobalSettings.UserId
							, SqlText(currRow[11]), SqlText(currRow[12]), SqlText(currRow[13]), SqlText(currRow[14]));
					}
					// As in ImportMetrics, each row is its own request, so rows sent before a
					// failure stay applied.
					SqlBranch sqlBranch = new SqlBranch(sql);
					XmlRequest xmlRequest = new XmlRequest(new[] { sqlBranch }, GlobalSettings.UniversalFormId, "0");

					try
					{
						ZalsazoDbConnector.GetInstance().SendRequest(xmlRequest);
					}
					catch (DbXmlRequestError)
					{
						throw;
					}
					catch (Exception ex)
					{
						throw new CError(ex.Message);
					}
				}
			}
		}
	}
}
