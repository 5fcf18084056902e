using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using log4net;

namespace Branelix.Pelvono.GUI.Reports
{
    /// <summary>
    /// Identifies a signal by numeric id plus a one-letter type that chooses its source view.
    /// </summary>
    public struct SignalId
    {
        public int Id;
        public char Type;

        public SignalId(int newId, char newType)
        {
            Id = newId;
            Type = newType;
        }
    }

    internal static class SignalDdData
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static IList<string> SignalDbFields()
        {
            IList<string> signalFields = new List<string>();
            signalFields.Add("CritName");
            signalFields.Add("SecCode");
            signalFields.Add("SecBoard");
            signalFields.Add("SecName");
            signalFields.Add("RegNumber");
            signalFields.Add("TsNo");
            signalFields.Add("EvType");
            signalFields.Add("TransName");
            signalFields.Add("EvTime");
            signalFields.Add("EvNo");
            signalFields.Add("EvDate");
            signalFields.Add("Price");
            signalFields.Add("Quantity");
            signalFields.Add("FirmCode");
            signalFields.Add("SpecialCode");
            signalFields.Add("FirmID");
            signalFields.Add("CPFirmID");
            signalFields.Add("FirmName");
            signalFields.Add("FirmShortName");
            signalFields.Add("QryNo");
            signalFields.Add("QryDate");
            signalFields.Add("ReplyNo");
            signalFields.Add("ReplyDate");
            signalFields.Add("NotifyNo");
            signalFields.Add("NotifyDate");
            signalFields.Add("ReportNo");
            signalFields.Add("ReportDate");
            return signalFields;
        }

        /// <summary>
        /// 'C', 'O' and 'H' select the current, online and historical report views. Other letters
        /// are only logged.
        /// </summary>
        private static IDictionary<char, string> GetReportDataViewNames()
        {
            IDictionary<char, string> data = new Dictionary<char, string>(3);
            data['C'] = "FRC_SignalReport";
            data['O'] = "FRC_SignalReport_online";
            data['H'] = "FRC_SignalReport_hist";
            return data;
        }

        private static DataTable LoadSignalData(SignalId[] signals)
        {
            if (signals.Length == 0)
                return new DataTable();

            IList<string> signalFields = SignalDbFields();
            Type strType = typeof (string);
            Type intType = typeof (long);
            // Every base field is read as a string. The extra fields below add their own types at
            // matching positions.
            IList<Type> signalTypes = signalFields.Select(unused => strType).ToList();

            signalFields.Add("Signal_ID");
            signalTypes.Add(intType);

            signalFields.Add("Message");
            signalTypes.Add(strType);
            signalFields.Add("RepNotify");
            signalTypes.Add(strType);
            signalFields.Add("RepRequest");
            signalTypes.Add(strType);
            signalFields.Add("RepReport");
            signalTypes.Add(strType);
            signalFields.Add("ReportParams");
            signalTypes.Add(strType);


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
            foreach (SignalId signal in signals)
            {
                string current;
                if (signalIds.TryGetValue(signal.Type, out current))
                    current += ", ";
                current += signal.Id.ToString(CultureInfo.InvariantCulture);
                signalIds[signal.Type] = current;
            }
            string sql = "";
            IDictionary<char, string> dataViewNames = GetReportDataViewNames();
            // Each type's SELECT is joined with UNION ALL, which works because all views return
            // the same column list.
            foreach (char typeChar in signalIds.Keys)
            {
                string viewName;
                if (dataViewNames.TryGetValue(typeChar, out viewName))
                {
                    if ("" != sql)
                        sql += "\nUNION ALL\n";
                    sql += String.Format("SELECT {0} FROM {1} WHERE Signal_ID in ({2})",
                                         listOfNamesSelect, viewName, signalIds[typeChar]);
                }
                else
                    Log.Error(new CError(String.Format("Неизвестный тип ({0}) у сигналов ({1})",
                                                       typeChar, signalIds[typeChar])));
            }

            return ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, _signalFields, _signalTypes).Table;
        }

        /// <summary>
        /// The field names available to reports: the stored columns plus the columns GetSignalData
        /// computes.
        /// </summary>
        public static IEnumerable<string> SignalFields
        {
            get
            {
                IList<string> signalFields = SignalDbFields();
                //Добавление вычисляемых полей
                signalFields.Add("Year");
                signalFields.Add("TradeDate");
                signalFields.Add("TradeTime");
                signalFields.Add("TradeNo");
                signalFields.Add("GRegNumSec");
                return signalFields;
            }
        }

        public static DataTable GetSignalData(SignalId[] signals)
        {
            // Computed columns are appended in place. EvDate and EvTime are expected as digit
            // strings (yyyymmdd, hhmmss).
            DataTable table = LoadSignalData(signals);
            int evDateIndex = table.Columns.IndexOf("EvDate");
            int evTimeIndex = table.Columns.IndexOf("EvTime");
            int evTypeIndex = table.Columns.IndexOf("EvType");
            int tsNoIndex = table.Columns.IndexOf("TsNo");
            int regNumberIndex = table.Columns.IndexOf("RegNumber");

            // Prefixes the event type with the number sign, e.g. "5" becomes "№5".
            foreach (DataRow row in table.Rows)
                row[evTypeIndex] = "№" + row[evTypeIndex];
            DataColumn newColumn = table.Columns.Add("Year", typeof (string));
            foreach (DataRow row in table.Rows)
                row[newColumn] = row[evDateIndex].ToString().Substring(0, 4);
            newColumn = table.Columns.Add("TradeDate", typeof (string));
            foreach (DataRow row in table.Rows)
            {
                int evDateInt = Convert.ToInt32(row[evDateIndex]);
                // Turns yyyymmdd into dd.mm.yyyy, e.g. 20150307 becomes 07.03.2015.
                row[newColumn] = (evDateInt%100).ToString("00") + "." + (evDateInt/100%100).ToString("00") + "." +
                                 (evDateInt/10000).ToString("0000");
            }
            newColumn = table.Columns.Add("TradeTime", typeof (string));
            foreach (DataRow row in table.Rows)
            {
                int evTimeInt = Convert.ToInt32(row[evTimeIndex]);
                // Turns hhmmss into hh:mm:ss, e.g. 90502 becomes 09:05:02.
                row[newColumn] = (evTimeInt/10000).ToString("00") + ":" + (evTimeInt%10000/100).ToString("00") + ":" +
                                 (evTimeInt%100).ToString("00");
            }
            newColumn = table.Columns.Add("GRegNumSec", typeof (string));
            // A DBNull RegNumber makes this cast throw.
            foreach (DataRow row in table.Rows)
                row[newColumn] = ((string) row[regNumberIndex]).Trim();
            newColumn = table.Columns.Add("TradeNo", typeof (string));
            foreach (DataRow row in table.Rows)
                row[newColumn] = row[tsNoIndex];
            return table;
        }
    }
}
