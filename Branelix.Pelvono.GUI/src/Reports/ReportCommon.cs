using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using Branelix.Auxiliary;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Reports
{
    /// <summary>
    /// Process-wide single instance; the report template and output paths are fixed when it is
    /// first created.
    /// </summary>
    public sealed class ReportCommon
    {
        private static ReportCommon _instance;

        private static readonly object Padlock = new object();

        public static ReportCommon Instance
        {
            get
            {
                // Creation happens under the lock, so two threads asking at the same time still
                // get one instance.
                lock (Padlock)
                {
                    return _instance ?? (_instance = new ReportCommon());
                }
            }
        }


        /// <summary>
        /// Separator between a metric name and its value in ReportParamsEx entries, e.g.
        /// "M(5,2)=17".
        /// </summary>
        private string Between
        {
            get { return "=";}
        }

        private readonly string _hftXlsTemplate = GlobalSettings.StartupPath + @"\Templates\HFTReportTEMPL.xlsx";
        private readonly string _mainWordTemplate = GlobalSettings.StartupPath + @"\Templates\MetricReport.dot";
        private readonly string _hftWordTemplate = GlobalSettings.StartupPath + @"\Templates\HFT_Report.dot";
        private readonly string _reportPath = GlobalSettings.StartupPath + @"\Reports\";

        /// <summary>
        /// Doubles single quotes for use inside an SQL string literal, e.g. O'Neil becomes O''Neil.
        /// Null stays null.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Every listed column must exist in the row and hold a string. A DBNull value makes the
        /// cast throw.
        /// </summary>
        private IDictionary<string, string> ParseMetricReportParameters(DataRow signal)
        {
            IDictionary<string, string> tokens = new Dictionary<string, string>();
            List<string> keys = new List<string>()
                                    {
                                        "Message", "FirmCode", "ClientCode","EvDate", "EvTime", "Microseconds", "CritName",
                                         "ReportParamsEx", "SpecialCode", "SecCode", "SecBoard" 
                                    };
            foreach (string key in keys)
                tokens[key] = (string)signal[key];
            return tokens;
        }

        /// <summary>
        /// Returns an empty table when no ids are given, so callers that read Rows[0] fail on an
        /// empty array.
        /// </summary>
        private DataTable LoadSignalData(SignalId[] signals)
        {
            if (signals.Length == 0)
                return new DataTable();

            IList<string> signalFields = new List<string>();
            IList<Type> signalTypes = new List<Type>();
            Type strType = typeof(string);
            Type intType = typeof(long);
            signalFields.Add("CUSTOMSIGNALS_ID");
            signalTypes.Add(intType);

            signalFields.Add("Message");
            signalTypes.Add(strType);
            signalFields.Add("ReportParams");
            signalTypes.Add(strType);

            signalFields.Add("FirmCode");
            signalTypes.Add(strType);
            signalFields.Add("SecCode");
            signalTypes.Add(strType);
            signalFields.Add("SecBoard");
            signalTypes.Add(strType);
            signalFields.Add("ClientCode");
            signalTypes.Add(strType);
            signalFields.Add("SpecialCode");
            signalTypes.Add(strType);

            signalFields.Add("EvDate");
            signalTypes.Add(strType);
            signalFields.Add("EvTime");
            signalTypes.Add(strType);
            signalFields.Add("Microseconds");
            signalTypes.Add(strType);
            signalFields.Add("CritName");
            signalTypes.Add(strType);
            signalFields.Add("ReportParamsEx");
            signalTypes.Add(strType);
            
            // The field and type arrays are index-aligned. A new column needs both a name and a
            // type at the same position.
            string[] _signalFields = new string[signalFields.Count];
            signalFields.CopyTo(_signalFields, 0);
            Type[] _signalTypes = new Type[signalTypes.Count];
            signalTypes.CopyTo(_signalTypes, 0);

            //перечисление полей через запятую
            string listOfNamesSelect = "";
            for (int i = 0; i < _signalFields.Length; i++)
            {
                if (i > 0)
                    listOfNamesSelect += ", ";
                listOfNamesSelect += _signalFields[i];
            }

            //формирование выборки для различного типа сигналов
            Dictionary<char, string> signalIds = new Dictionary<char, string>(3);
            // Ids are grouped by signal type into comma lists, e.g. two 'O' signals 5 and 7 give
            // "5, 7".
            foreach (SignalId signal in signals)
            {
                string current;
                if (signalIds.TryGetValue(signal.Type, out current))
                    current += ", ";
                current += signal.Id.ToString(CultureInfo.InvariantCulture);
                signalIds[signal.Type] = current;
            }
            string sql = "";
            // The per-type SELECTs are concatenated with no separator, so this only forms valid
            // SQL when all signals share one type. Every caller here passes a single signal.
            foreach (char typeChar in signalIds.Keys)
                sql += String.Format("SELECT {0} FROM FRC_CUSTOMSIGNALS WHERE CUSTOMSIGNALS_ID in ({1})",
                    listOfNamesSelect, signalIds[typeChar]);

            return ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, _signalFields, _signalTypes).Table;
        }

        public void GenerateMetricWordReport(SignalId signal)
        {
            try
            {
                DataTable signalData = LoadSignalData(new []{signal});
                // Rows[0] is the single requested signal. If it is not found, IndexOutOfRange ends
                // up wrapped in CError.
                IDictionary<string, string> tokens = ParseMetricReportParameters(signalData.Rows[0]);
                
                string evDate = tokens["EvDate"];
                string clientCode = tokens["FirmCode"] + "_" + tokens["ClientCode"];
                string critName = tokens["CritName"];
                string ousMessage = tokens["Message"];
                string metricList = "";
                string reportParamsEx = tokens["ReportParamsEx"];
                // ReportParamsEx holds ";"-separated "name=value" pairs. Only the first "="
                // splits, so values may contain "=". An entry without "=" makes prmMetric[1]
                // throw.
                foreach (var strRaport in reportParamsEx.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] prmMetric = strRaport.Split(new[] { Between }, 2, StringSplitOptions.None);
                    metricList += "Метрика: " + prmMetric[0] + " Фактическое значение: " + prmMetric[1] + "\r\n";
                }                
                string[] marks = { "$ReportDate$", "$ClientCode$", "$CriteriaName$", "$MetricValues$", "$CriteriaMessage$" };

                string[] values = { evDate, clientCode, critName, metricList, ousMessage };

                RunWord.CreateDoc(_mainWordTemplate, marks, values);
            }
            catch (Exception ex)
            {
                // Only the message survives the rewrap; the original stack trace is dropped.
                throw new CError(ex.Message);
            }
        }

        public void GenerateHftWordReport(SignalId signal)
        {            
            try
            {
                DataTable signalData = LoadSignalData(new[] { signal });
                IDictionary<string, string> tokens = ParseMetricReportParameters(signalData.Rows[0]);

                string evDate = DateConverter.ZalsazoDateTimeToString(tokens["EvDate"]);
                string groupCode = ClientViews.DataManager.DataFactory.GetClientGroup(tokens["FirmCode"], tokens["SpecialCode"]);
                var clients = ClientViews.DataManager.DataFactory.GetGroupClients(groupCode);
                // The group list is written as "({firm,client}{firm,client})".
                string groupClients = "(";
                foreach (var client in clients)
                {
                    groupClients += "{" + client.FirmId + "," + client.ClientCode + "}";
                }
                // A length of 1 means only "(" was written, so the group had no members. The
                // signal's own firm and client then stand in for it.
                if (groupClients.Length == 1)
                {
                    groupClients += "{" + tokens["FirmCode"] + "," + tokens["ClientCode"] + "}";
                }
                groupClients += ")";

                string critName = tokens["CritName"];
                string reportParamsEx = "";
                foreach (var metric in ParseMetricValues(tokens["ReportParamsEx"]))
                    reportParamsEx += "Метрика: " + metric.Key + " Фактическое значение: " + metric.Value + "\r\t";                

                string[] marks = { "$ReportDate$", "$GroupClients$", "$CriteriaName$", "$MetricValues$" };

                string[] values = { evDate, groupClients, critName, reportParamsEx };

                RunWord.CreateDoc(_hftWordTemplate, marks, values);
            }
            catch (Exception ex)
            {
                throw new CError(ex.Message);
            }
        }

        /// <summary>
        /// Parses "a=1;b=2" into {a:1, b:2}. A duplicate name throws from Add, and so does an entry
        /// without "=".
        /// </summary>
        private IDictionary<string, string> ParseMetricValues(string metricValue)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            string[] metrics = metricValue.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var metric in metrics)
            {
                string[] keypair = metric.Split(new[] { Between }, 2, StringSplitOptions.None);
                res.Add(keypair[0], keypair[1]);
            }
            return res;
        }

        /// <summary>
        /// Returns milliseconds in an int. Day granularity overflows past roughly 24 days, e.g. 25
        /// days gives 2,160,000,000, which is above int.MaxValue.
        /// </summary>
        private int ConvertToMiliseconds(int value, int gran)
        {
            switch (gran)
            {
                case (int)GranularityType.Msec:
                    return value;
                case (int)GranularityType.Sec:
                    return value * 1000;
                case (int)GranularityType.Min:
                    return value * 1000 * 60;
                case (int)GranularityType.Hour:
                    return value * 1000 * 60 * 60;
                case (int)GranularityType.Day:
                    return value * 1000 * 60 * 60 * 24;
                default:
                    throw new InvalidEnumArgumentException("Invalid enum: " + gran);
            }
        }

        /// <summary>
        /// Finds the longest window among HFT metrics named like "Name(...,value,granularity)". The
        /// last two arguments are the length and its unit. With no such metric the result is 0.
        /// </summary>
        private int GetMaxInterval(string metricValue)
        {
            int result = 0;
            var hftMetrics = BaseMetricsDictionary.GetMetricsByDefaultTable("");
            foreach (string metric in ParseMetricValues(metricValue).Keys)
            {
                int start = metric.IndexOf("(", StringComparison.Ordinal);
                // start > 0 requires a name before "(", so a key that opens with "(" is skipped.
                if (start > 0 && hftMetrics.Contains(metric.Substring(0, start)))
                {
                    int end = metric.LastIndexOf(")", StringComparison.Ordinal);
                    string args = metric.Substring(start + 1, end - start - 1);
                    string[] argsArr = args.Split(new[] { "," }, StringSplitOptions.None);
                    if (argsArr.Length > 1)
                    {
                        int n = argsArr.Length;
                        int duration = ConvertToMiliseconds(int.Parse(argsArr[n - 2]), int.Parse(argsArr[n - 1]));
                        if (duration > result)
                            result = duration;
                    }
                }
            }
            return result;
        }
        public void GenerateHftExcelReport(SignalId signal)
        {
            DataTable signalData = LoadSignalData(new[] { signal });
            IDictionary<string, string> tokens = ParseMetricReportParameters(signalData.Rows[0]);
            string evDate = tokens["EvDate"];
            string evTime = tokens["EvTime"];
            string micro = tokens["Microseconds"];
            // Left-pads microseconds to 6 digits, so "4520" becomes "004520" and its first three
            // digits "004" are the milliseconds. A value longer than 6 digits makes the count
            // negative and throws.
            micro = new string('0', 6 - micro.Length) + micro;
            string msec = micro.Substring(0, 3);

            int duration = GetMaxInterval(tokens["ReportParamsEx"]);
            // The window start is the event time minus the longest metric interval.
            var minDateTime = DateConverter.AddMiliSeconds(evDate, evTime, msec, -duration);            
            // Packs the dates as yyyymmdd and hhmmss integers, e.g. 2015-03-07 09:05:02 gives
            // 20150307 and 90502.
            int minDate = minDateTime.Year * 10000 + minDateTime.Month * 100 + minDateTime.Day;
            int minTime = minDateTime.Hour * 10000 + minDateTime.Minute * 100 + minDateTime.Second;
            int minMiliseconds = minDateTime.Millisecond;

            string groupCode = ClientViews.DataManager.DataFactory.GetClientGroup(tokens["FirmCode"], tokens["SpecialCode"]);

            // Trades are compared on one number: date*1e6 + time + microseconds*1e-6. For example,
            // 20150307*1e6 + 90502 + 0.004 is 20150307090502.004. The upper bound adds 3 to the
            // packed date, which only moves the date forward three days when that stays inside the
            // month. The bounds are written with a dot and all their digits, whatever the
            // culture.
            string requestQuery = String.Format(CultureInfo.InvariantCulture,
                    " SELECT TRADENO, EVDATE, TRADETIME, MICROSECONDS, SECCODE, PRICE, QUANTITY, BUYSELL, DETAILS, "+
                    " USERCODE, CPUSERCODE "+
                    " FROM FRC_TRADESVIEW_DETAILS ft JOIN FRC_CLIENTGROUPS_DETAILS cl  on ft.FIRMCODE = cl.FIRMCODE and ft.SPECIALCODE = cl.SPECIALCODE "+
                    " where ft.SECCODE = '{0}' and ft.SECBOARD = '{1}' and cl.GroupId = '{2}'"
                    + "  AND EVDATE * 1e+6 + TRADETIME + 1e-6*coalesce(MICROSECONDS,0) BETWEEN {3:R} AND {4:R}",
                    Quote(tokens["SecCode"]), Quote(tokens["SecBoard"]), Quote(groupCode),
                    minDate * 1e6 + minTime + 1e-3 * minMiliseconds, (int.Parse(evDate) + 3) * 1e6 + int.Parse(evTime) + 1e-3 * int.Parse(msec)
                    );

            // Column names and types are index-aligned with the SELECT list above.
            string[] names = new[] { "TRADENO", "EVDATE", "TRADETIME", "MICROSECONDS", "SECCODE", "PRICE", "QUANTITY", "BUYSELL",
                "DETAILS", "USERCODE", "CPUSERCODE"};

            Type[] types = {typeof (long), typeof (int), typeof (int), typeof (int), typeof (string), typeof (double),
                typeof (long), typeof (string), typeof (string), typeof (string), typeof (string)};
            DataTable data = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(requestQuery, names, types).Table;
            var table = new List<string[]>();
            int i = 1;
            foreach (DataRow row in data.Rows)
            {
                // Column order must match the layout of the Excel template.
                string[] line = {
                                    i.ToString(CultureInfo.InvariantCulture), row["TRADENO"].ToString(), 
                                    DateConverter.ZalsazoDateTimeToString(row["EVDATE"].ToString()) + " " + 
                                        DateConverter.ZalsazoDateTimeToString(row["TRADETIME"].ToString()) + "." + 
                                        new string('0', 6 - row["MICROSECONDS"].ToString().Length) + row["MICROSECONDS"],
                                    row["BUYSELL"].ToString(), row["PRICE"].ToString(), row["QUANTITY"].ToString(), 
                                    row["CPUSERCODE"].ToString(),  row["USERCODE"].ToString(), 
                                    row["DETAILS"].ToString(), row["SECCODE"].ToString()
                                };
                table.Add(line);
                i++;
            }
            // A trailing row with one empty cell is appended after the data rows.
            table.Add(new[] { "" });
            // The file name carries the group, window start and event time, so repeated reports
            // for the same event share a name.
            RunExcel.FillReportFile(_hftXlsTemplate, _reportPath + "HFTReport" + groupCode + "_" + minDate + "_" + minTime + "_" + evDate + "_" + evTime + ".xlsx", 3,
                table);
        }
    }
}
