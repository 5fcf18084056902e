using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;
using log4net;


namespace Branelix.Pelvono.GUI.Reports
{
    /// <summary>
    /// Формирование отчётов о нестандартных сделках в MS Excel (в рамках ФСФР).
    /// </summary>
    public sealed class ReportSignalsExcel
    {
        private string _templatePath;
        private string _reportPath;

        private static ReportSignalsExcel _instance;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Object Padlock = new Object();

        /// <summary>
        /// Each entry holds, in order: the CriteriaGroup key, the template file, the report base
        /// name, the row builder, the first data line and the row width. The width must be at least
        /// the highest index the builder writes plus one. For example, CalcParams_1 writes up to
        /// index 26, so its width is 27. Criteria "3_1" and "3_2" share a template and a builder
        /// but write separate files, and the same holds for СР1 and СР2. The array is static, so
        /// its Drlist lists are shared by every caller.
        /// </summary>
        private static ReportData[] _repdatalist =
            {
                new ReportData("1", "Crit_1.xls", "ReportCrit_1", new PrepareData(CalcParams_1), 3, 27),
                new ReportData("2", "Crit_2.xls", "ReportCrit_2", new PrepareData(CalcParams_2), 3, 28),
                new ReportData("3_1", "Crit_3.xls", "ReportCrit_3_1", new PrepareData(CalcParams_3), 3, 25),
                new ReportData("3_2", "Crit_3.xls", "ReportCrit_3_2", new PrepareData(CalcParams_3), 3, 25),
                new ReportData("4", "Crit_4.xls", "ReportCrit_4", new PrepareData(CalcParams_4), 3, 27),
                new ReportData("5", "Crit_5.xls", "ReportCrit_5", new PrepareData(CalcParams_5), 3, 17),
                new ReportData("6", "Crit_6.xls", "ReportCrit_6", new PrepareData(CalcParams_6), 3, 34),
                new ReportData("7", "Crit_7.xls", "ReportCrit_7", new PrepareData(CalcParams_7), 3, 30),
                new ReportData("8", "Crit_8.xls", "ReportCrit_8", new PrepareData(CalcParams_8), 3, 35),
                new ReportData("9", "Crit_9.xls", "ReportCrit_9", new PrepareData(CalcParams_9), 3, 32),
                new ReportData("10", "Crit_10.xls", "ReportCrit_10", new PrepareData(CalcParams_10), 3, 28),
                new ReportData("СР1", "CritFO_1.xls", "ReportCrit_1", new PrepareData(CalcParamsFO_1), 3, 18),
                new ReportData("СР2", "CritFO_1.xls", "ReportCrit_2", new PrepareData(CalcParamsFO_1), 3, 18),
                new ReportData("СР3", "CritFO_3.xls", "ReportCrit_3", new PrepareData(CalcParamsFO_3), 3, 22),
                new ReportData("СР4_1", "CritFO_4_1.xls", "ReportCrit_4_1", new PrepareData(CalcParamsFO_4), 3, 17),
                new ReportData("СР4_2", "CritFO_4_2.xls", "ReportCrit_4_2", new PrepareData(CalcParamsFO_4), 3, 17),
                new ReportData("СР5", "CritFO_5.xls", "ReportCrit_5", new PrepareData(CalcParamsFO_5), 3, 19)
            };

        /// <summary>
        /// Формирование отчётов о нестандартных сделках в MS Excel (в рамках ФСФР).
        /// </summary>
        public ReportSignalsExcel()
        {
            _templatePath = GlobalSettings.StartupPath + "\\Templates\\FSFR\\";
            _reportPath = GlobalSettings.StartupPath + "\\Reports\\";
            // The futures market ("FO") keeps its templates and reports in a separate subfolder.
            if (GlobalSettings.Market.DirName.Equals("FO"))          // Срочный
            {
                _templatePath += "FO\\";
                _reportPath += "FO\\";
            }
        }

        /// <summary>
        /// Предоставляет экземпляр класса ReportSignalsExcel.
        /// </summary>
        public static ReportSignalsExcel Instance
        {
            get
            {
                // The lock makes sure that concurrent first calls create only one instance.
                lock (Padlock)
                {
                    if (_instance == null) _instance = new ReportSignalsExcel();
                    return _instance;
                }
            }
        }


        /// <summary>
        /// Формирует отчёты для всех сигналов из списка, у которых есть параметры отчётов и которые сгруппированы по отчётам,
        /// должен быть у отображения сигнала
        /// </summary>
        /// <param name="signalList">список объектов типа Signal для формирования отчётов для всех из них</param>
        public void MakeReports(IList<SignalId> signalList)
        {
            // The IN list in LoadSignalData needs at least one id, and this check guarantees that.
            if (signalList == null || signalList.Count < 1)
            {
                const string errorMessage = "Список сигналов пуст.";
                Log.Error("GenerateFSFRReport(): " + errorMessage);
                MessageBox.Show(errorMessage, "Ошибка при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // LoadSignalData returns null on a database error and an empty table when no rows were
            // found. The two cases lead to different messages.
            var dr = LoadSignalData(signalList);
            if (dr == null || dr.Rows.Count < 1)
            {
                var errorMessage = dr == null
                                       ? "Ошибка при получении данных из БД о выбранных сигналах."
                                       : "Нет данных о выбранных сигналах в БД.";
                Log.Error("GenerateFSFRReport(): " + errorMessage);
                MessageBox.Show(errorMessage, "Ошибка при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            foreach (var rd in _repdatalist)
            {
                // The Drlist lists live in the static table. They are cleared before each run so
                // that rows from an earlier call are not reported again.
                rd.Drlist.Clear();
            }
            string errorNoData = "";
            string errorNoTempl = "";
            foreach (DataRow row in dr.Rows)
            {
                // Нет параметров отчёта у сигнала
                if (row["REPORTPARAMSEX"] == null || row["REPORTPARAMSEX"].ToString().Length < 1)
                {
                    errorNoData += GetSignalInfoForErrorMessage(row);
                    continue;
                }
                IDictionary<String, String> extparam = GetValuesForExtFields(row["REPORTPARAMSEX"].ToString());
                string crit;
                // A signal without CriteriaGroup is dropped silently and appears in neither
                // warning list.
                if (!extparam.TryGetValue("CriteriaGroup", out crit)) continue;
                foreach (var rd in _repdatalist)
                {
                    // CritNumber values are distinct, so a row goes to at most one entry. An
                    // unknown criterion is dropped without a message.
                    if (!crit.Equals(rd.CritNumber)) continue;
                    // Загружать в список сигналов для формирования отчёта по данному критерию?
                    if (File.Exists(_templatePath + rd.TmplFilename))
                    {     // Нет ошибки - файл-шаблон существует?
                        rd.Drlist.Add(row);
                    }
                    else
                    {        // Есть ошибка - файл-шаблон отсутствует
                        errorNoTempl += GetSignalInfoForErrorMessage(row);
                    }
                }
            }

            var emptydatalist = true;
            foreach (var rd in _repdatalist)
            {
                if (rd.Drlist.Count > 0)
                {
                    emptydatalist = false;
                    break;
                }
            }

            // The template warning comes before the empty check so that the next message can say
            // "остальных" when some signals were already rejected for that reason.
            if (errorNoTempl.Length > 0)
            {        // Ошибка - файл-шаблон для критерия отсутствует
                var errorMessage = "Недоступны шаблоны отчётов для следующих сигналов:" + errorNoTempl;
                MessageBox.Show(errorMessage, "Уведомление при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The run ends here only when no criterion received any row. Warnings already shown
            // stay valid.
            if (emptydatalist)
            {            // Ошибка - нет данных ни для одного сигнала
                var errorMessage = "У всех" + (errorNoTempl.Length > 0 ? " остальных " : " ")
                                   + "выбранных сигналов нет дополнительных данных для отчётов.";
                MessageBox.Show(errorMessage, "Ошибка при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (errorNoData.Length > 0)
            {             // Есть ошибка - нет данных для сигнала
                var errorMessage = "Нет дополнительных данных для отчётов у следующих сигналов:" + errorNoData;
                MessageBox.Show(errorMessage, "Уведомление при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // This collects the paths of the files written, one per line. An empty result means no
            // report was produced.
            var reportFiles = "";
            foreach (var rd in _repdatalist)                        // Обработка данных + формирование отчётов + очистка списка
            {
                // A template is opened only for criteria that have rows.
                if (rd.Drlist.Count > 0)
                {
                    reportFiles += GenerateReport(rd);
                }
            }

            if (reportFiles.Length > 0)
            {                // Выдать сообщение об успехе
                var message = "Сформированные отчёты содержатся в следующих файлах:" + reportFiles;
                MessageBox.Show(message, "Уведомление при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                var errorMessage = "Не удалось сформировать ни одного отчёта.";
                MessageBox.Show(errorMessage, "Ошибка при формировании отчёта о нестандартных сделках (в MS Excel)",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Загрузка данных для формирования отчётов по сигналам, отображённым на мониторе.
        /// </summary>
        /// <param name="signalList">список объектов типа Signal</param>
        /// <returns>набор данных для формирования отчётов</returns>
        private static DataTable LoadSignalData(IList<SignalId> signalList)
        {
            // The ids are joined by commas, and the trailing comma is cut off in the query below.
            var sgnarr = new SignalId[signalList.Count];
            signalList.CopyTo(sgnarr, 0);
            string sgnlist = "";
            foreach (var sgn in sgnarr)
            {
                sgnlist += (sgn.Id + ",");
            }

            string[] srcnames = { "SIGNAL_ID", "EVDATE", "EVTIME", "EVNO", "CRITNAME", "EVTYPE", "TRANSNAME", "TSNO",
                                  "SECCODE", "SECBOARD", "MESSAGE", "SECNAME", "REGNUMBER", "PRICE", "QUANTITY",
                                  "FIRMID", "CPFIRMID", "FIRMCODE", "CLIENTCODE", "SPECIALCODE",
                                  "FIRMSHORTNAME", "FIRMNAME", "REPORTPARAMSEX" };
            Type[] srctypes = { typeof(Int64), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String),
                                typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String),
                                typeof(String), typeof(String), typeof(String),
                                typeof(String), typeof(String), typeof(String), typeof(String), typeof(String),
                                typeof(String), typeof(String), typeof(String) };
            string fieldslist = "";
            foreach (var fld in srcnames)
            {
                fieldslist += (fld + ",");
            }
            // The ids are inserted as they are into the IN list. Columns are requested in the same
            // order as srcnames and srctypes, which must stay aligned.
            string txt = String.Format("SELECT {0} FROM FRC_SIGNALREPORTEX WHERE SIGNAL_ID IN ({1}) ORDER BY SIGNAL_ID",
                                       fieldslist.Substring(0, fieldslist.Length - 1),
                                       sgnlist.Substring(0, sgnlist.Length - 1));
            DbResponse dbResponse;
            try
            {
                dbResponse = GlobalSettings.Sdbc.SendRequest(new XmlRequest(
                    new[] { new SqlBranch(txt, srcnames, srctypes) }, GlobalSettings.UniversalFormId, false));
                Log.Info("Получены данные для отчёта о нестандартных сделках (в MS Excel). Считано записей: "
                         + dbResponse.Table.Rows.Count);
            }
            catch (Exception ex)
            {
                // Returning null tells the caller about a database error, as opposed to an empty
                // result.
                return null;
            }
            return dbResponse.Table;
        }


        /// <summary>
        /// Генерация отчётов
        /// </summary>
        /// <param name="rdata">структура с описанием данных для формирования одного отчёта</param>
        /// <returns></returns>
        private string GenerateReport(ReportData rdata)
        {     // Обработка данных + формирование отчётов + очистка списка
            // Each row builder fills a fresh array of the entry's width. Indices it does not set
            // stay null, and those cells are left blank.
            var genrep = rdata.GenRep;
            var data = new List<String[]>();
            foreach (DataRow dr in rdata.Drlist)
            {
                data.Add(genrep(dr, new String[rdata.Width]));
            }
            // The name is the report base name plus "-<yyyymmdd>-<hhmmss>.xlsx". Two runs of the
            // same criterion within one second produce the same path.
            var reportFile = _reportPath + rdata.RepFilename + GetDtForFileName();
            // Rows are written starting at StartLine of the template copy, in the order of Drlist,
            // which follows the SIGNAL_ID order of the query.
            return RunExcel.FillReportFile(_templatePath + rdata.TmplFilename, reportFile, rdata.StartLine, data) ? "\n" + reportFile : "";
        }


        /// <summary>
        /// Разбор данных для формирования отчётов.
        /// </summary>
        /// <param name="paramdata">строка со значениями всех параметров, в которой считали критерий</param>
        /// <returns>возвращает IDictionary заполненный ключами и значениями дополнительных полей (кроме совпадающих в IDictionary)</returns>
        static IDictionary<string, string> GetValuesForExtFields(string paramdata)
        {
            IDictionary<string, string> extfields = new Dictionary<string, string>();
            // Each non-empty line must have the form "key=value". Only the first "=" splits the
            // line, so the value may contain "=". A repeated key keeps its last value.
            foreach (String line in paramdata.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var strarr = line.Split(new[] { "=" }, 2, StringSplitOptions.None);
                // A line without "=" gives a one-element array, so every line has to carry the
                // separator.
                extfields[strarr[0].Trim()] = strarr[1].Trim();
            }
            return extfields;
        }


        /// <summary>
        /// Формирует строку даты-времени из заданной системой.
        /// </summary>
        /// <returns>строка вида "-ггггммдд-ччммсс.xlsx"</returns>
        private string GetDtForFileName()
        {
            DateTime dt = DateTime.Now;
            int date = 10000 * dt.Year + 100 * dt.Month + dt.Day;
            int time = 10000 * dt.Hour + 100 * dt.Minute + dt.Second;
            // This pads hours below 10 to six digits. For example, 9:05:07 gives 90507, which
            // becomes "090507", so file names sort by time.
            string zero = (time < 100000) ? "0" : "";
            return "-" + date + "-" + zero + time + ".xlsx";
        }


        /// <summary>
        /// Информация о сигнале, необходимая для вывода в сообщение об ошибке. 
        /// </summary>
        /// <param name="dr">сигнал (одна строка) из которой надо поучить информацию</param>
        /// <returns>строка с информацией о сигнале: номер, дата и время</returns>
        private string GetSignalInfoForErrorMessage(DataRow dr)
        {
            string evdate = dr["EVDATE"].ToString().Trim();
            string evtime = dr["EVTIME"].ToString().Trim();
            // EVDATE is yyyymmdd and becomes dd.mm.yyyy. EVTIME may be five digits for hours
            // before 10. For example, 93015 becomes 09:30:15.
            return "\nНомер сигнала: " + dr["EVNO"].ToString().Trim()
                   + "  -  Дата: " + evdate.Substring(6) + "." + evdate.Substring(4, 2) + "." + evdate.Substring(0, 4)
                   + "  -  Время: " + (evtime.Length == 5 ? "0" + evtime.Substring(0, 1) : evtime.Substring(0, 2)) + ":" +
                   evtime.Substring(evtime.Length - 4, 2) + ":" + evtime.Substring(evtime.Length - 2);
        }


        // Функции расчёта параметров для каждого отчёта
        //##########################################################################################


        /// <summary>
        /// Формирует и возвращает преобразованную дату из заданной системой.
        /// </summary>
        /// <param name="dr">строка с заданной в системе датой</param>
        /// <returns>строка вида "дд.мм.ггггг"</returns>
        private static string GetDateParam(DataRow dr)
        {
            string evdate = dr["EVDATE"].ToString().Trim();
            // This needs EVDATE as yyyymmdd. Substring(6) takes everything after the month, so a
            // longer string keeps its tail in the day part.
            return evdate.Substring(6) + "." + evdate.Substring(4, 2) + "." + evdate.Substring(0, 4);
        }


        /// <summary>
        /// Формирует и возвращает преобразованное время из заданного системой.
        /// </summary>
        /// <param name="dr">строка с заданным в системе временем</param>
        /// <returns>строка вида "чч:мм:сс"</returns>
        private static string GetTimeParam(DataRow dr)
        {
            string evtime = dr["EVTIME"].ToString().Trim();
            // Unlike the error-message format, the hour here is not padded. For example, 93015
            // becomes "9:30:15" and 143000 becomes "14:30:00".
            return evtime.Substring(0, evtime.Length - 4) + ":" + evtime.Substring(evtime.Length - 4, 2) + ":"
                   + evtime.Substring(evtime.Length - 2);
        }


        /// <summary>
        /// Формирует и возвращает преобразованное время из заданного системой минус 5 минут.
        /// </summary>
        /// <param name="time">заданное в системе время</param>
        /// <returns>число вида ччммсс</returns>
        private static int GetTimeMinus5Min(int time)
        {
            // TRADETIME is an hhmmss integer split into parts. For example, 93015 is 9:30:15,
            // minus five minutes gives 9:25:15, which is returned as 92515.
            var ct = new DateTime(1, 1, 1, time / 10000, (time / 100) % 100, time % 100);
            var mt = ct.Subtract(new TimeSpan(0, 5, 0));
            return mt.Hour * 10000 + mt.Minute * 100 + mt.Second;
        }


        /// <summary>
        /// Формирует и возвращает предыдущую от заданной системой дату.
        /// </summary>
        /// <param name="dr">строка с заданной в системе датой</param>
        /// <param name="daysPrev">кол-во дней, на которое пред-я дата отстоит от заданной в системе</param>
        /// <param name="prevLastTime">время (по Москве) последней сделки в пред-ю дату (возвращаемый параметр)</param>
        /// <returns>строка вида "дд.мм.ггггг"</returns>
        private static string GetPrevDateParam(DataRow dr, int daysPrev, out string prevLastTime)
        {
            prevLastTime = "";
            string evdate = dr["EVDATE"].ToString().Trim();
            // The date is rebuilt from yyyymmdd so that daysPrev is subtracted in calendar days,
            // with month and year rollover handled by DateTime.
            var d1 = new DateTime(Convert.ToInt32(evdate.Substring(0, 4), 10), Convert.ToInt32(evdate.Substring(4, 2), 10),
                                  Convert.ToInt32(evdate.Substring(6, 2), 10));
            var d2 = d1.Subtract(new TimeSpan(daysPrev, 0, 0, 0));
            string rdate = String.Format("{0:00}.{1:00}.{2}", d2.Day, d2.Month, d2.Year);

            string[] fields = { "MAXTIME" };
            Type[] ftypes = { typeof(String) };
            var txt = String.Format("SELECT MAX(TRADETIME) AS MAXTIME FROM FRC_TRADESVIEW WHERE EVDATE = {0}",
                                    String.Format("{0}{1:00}{2:00}", d2.Year, d2.Month, d2.Day));
            DbResponse dbResponse;
            try
            {
                dbResponse = GlobalSettings.Sdbc.SendRequest(new XmlRequest(new[] { new SqlBranch(txt, fields, ftypes) },
                                                                            GlobalSettings.UniversalFormId, false));
            }
            catch (Exception ex)
            {
                // If the query fails, the date is still returned and prevLastTime stays empty.
                return rdate;
            }
            // The time is filled only when exactly one row comes back. It is padded the same way
            // as EVTIME, so 5 or 6 digits are expected.
            if (dbResponse.Table.Rows.Count == 1)
            {
                string maxtime = dbResponse.Table.Rows[0]["MAXTIME"].ToString().Trim();
                prevLastTime = (maxtime.Length == 5 ? "0" + maxtime.Substring(0, 1) : maxtime.Substring(0, 2)) + ":"
                               + maxtime.Substring(maxtime.Length - 4, 2) + ":" + maxtime.Substring(maxtime.Length - 2);
            }
            return rdate;
        }


        /// <summary>
        /// Получение заданного в сигнале параметра
        /// </summary>
        /// <param name="pname">название заданного в сигнале параметра</param>
        /// <param name="extparam">словарь дополнительных параметров сигнала</param>
        private static string GetExtParam(string pname, IDictionary<string, string> extparam)
        {
            String value;
            // If the key is missing, value stays null. CheckExtParam returns null as it is, and
            // that null ends up in the report cell.
            extparam.TryGetValue(pname, out value);
            return CheckExtParam(value);
        }


        /// <summary>
        /// Преобразование типа бумаги.
        /// </summary>
        /// <param name="numtype">строка с числовым обозначением типа бумаги</param>
        /// <returns>строка с буквенным обозначением типа бумаги</returns>
        private static string GetSecType(string numtype)
        {
            // Codes 1 to 4 become the short security type. Any other value gives an empty cell.
            if (numtype.Equals("1")) return "АО";
            if (numtype.Equals("2")) return "АП";
            if (numtype.Equals("3")) return "ОБ";
            if (numtype.Equals("4")) return "ПА";
            return "";
        }


        /// <summary>
        /// Экранирование строкового значения для вставки в текст SQL-запроса.
        /// </summary>
        /// <param name="value">значение</param>
        /// <returns>значение с удвоенными апострофами</returns>
        private static string EscapeSql(string value)
        {
            return value.Replace("'", "''");
        }


        /// <summary>
        /// Проверка, что значение является целым числом.
        /// </summary>
        /// <param name="value">значение</param>
        /// <returns>true - целое число</returns>
        private static bool IsNumber(string value)
        {
            long number;
            return long.TryParse(value, out number);
        }


        /// <summary>
        /// Получение типа клиента
        /// </summary>
        /// <param name="firmid">код участника</param>
        /// <param name="clientcode">код клиента</param>
        /// <returns>тип клиента</returns>
        private static string GetClient(string firmid, string clientcode)
        {
            // Missing codes skip the query and give an empty cell.
            if (firmid == null || clientcode == null || firmid.Length == 0 || clientcode.Length == 0) return "";

            string[] fields = { "DETAILS" };
            Type[] ftypes = { typeof(String) };
            // Both sides are compared after TRIM, so padded codes in the view still match.
            // EscapeSql doubles apostrophes because the values are quoted.
            var txt = String.Format("SELECT DETAILS FROM FRC_CLIENTSVIEW WHERE TRIM(FIRMID) = '{0}'" +
                                    " AND TRIM(CLIENTCODE) = '{1}'", EscapeSql(firmid), EscapeSql(clientcode));
            DbResponse dbResponse;
            try
            {
                dbResponse = GlobalSettings.Sdbc.SendRequest(new XmlRequest(new[] { new SqlBranch(txt, fields, ftypes) },
                                                                            GlobalSettings.UniversalFormId, false));
            }
            catch (Exception ex)
            {
                return "";
            }

            // A type is returned only when exactly one client row matches. Zero or several rows
            // give "".
            if (dbResponse.Table.Rows.Count == 1)
            {
                return dbResponse.Table.Rows[0]["DETAILS"].ToString().Trim();
            }
            return "";
        }


        /// <summary>
        /// Получение кол-ва сделок дилера или клиента дилера
        /// </summary>
        /// <param name="firmid">код участника</param>
        /// <param name="evdate">дата торгов</param>
        /// <param name="seccode">код фин.инструмента</param>
        /// <param name="tradeid">номер сделки</param>
        /// <param name="isClient">true - клиент дилера, false - дилер</param>
        /// <returns>количество сделок</returns>
        private static string GetClientDealerTradesCount(string firmid, string evdate, string seccode, string tradeid,
                                                         bool isClient)
        {
            if (firmid == null || evdate == null || seccode == null || tradeid == null
                || firmid.Length == 0 || evdate.Length == 0 || seccode.Length == 0 || tradeid.Length == 0)
            {
                return "";
            }
            // EVDATE and the trade number go into the SQL unquoted, so they must parse as
            // integers. Otherwise the method returns "" without a query.
            if (!IsNumber(evdate) || !IsNumber(tradeid)) return "";

            string[] fields = { "CNT" };
            Type[] ftypes = { typeof(String) };
            // Only trades up to and including the signal trade number are counted.
            var txt = String.Format("SELECT COUNT(*) AS CNT FROM FRC_TRADESVIEW WHERE EVDATE = {0}" +
                                    " AND TRIM(SECCODE) = '{1}' AND TRADENO <= {3}" +
                                    " AND ((TRIM(FIRMCODE) = '{2}' AND TRIM(CLIENTCODE) IS{4}NULL) "
                                    + "OR (TRIM(CPFIRMCODE) = '{2}' AND TRIM(CPCLIENTCODE) IS{4}NULL))",
                                    evdate, EscapeSql(seccode), EscapeSql(firmid), tradeid, isClient ? " NOT " : " ");
            DbResponse dbResponse;
            try
            {
                dbResponse = GlobalSettings.Sdbc.SendRequest(new XmlRequest(new[] { new SqlBranch(txt, fields, ftypes) },
                                                                            GlobalSettings.UniversalFormId, false));
            }
            catch (Exception ex)
            {
                return "";
            }

            if (dbResponse.Table.Rows.Count == 1)
            {
                return dbResponse.Table.Rows[0]["CNT"].ToString().Trim();
            }
            return "";
        }


        /// <summary>
        /// Получение данных о сделках дилера или клиента дилера для расчёта разницы с котировками
        /// </summary>
        /// <param name="firmid">код участника</param>
        /// <param name="evdate">дата торгов</param>
        /// <param name="seccode">код фин.инструмента</param>
        /// <param name="tradeid">номер сделки</param>
        /// <param name="isClient">true - клиент дилера, false - дилер</param>
        /// <param name="isSell">true - возвращать данные о продажах, false - о покупках</param>
        /// <returns>данные о сделках</returns>
        private static DataTable GetClientDealerTradesData(string firmid, string evdate, string seccode, string tradeid,
                                                           bool isClient, bool isSell)
        {
            if (firmid == null || evdate == null || seccode == null || tradeid == null
                || firmid.Length == 0 || evdate.Length == 0 || seccode.Length == 0 || tradeid.Length == 0)
            {
                return null;
            }
            // As in the count query, the date and trade number are inlined unquoted and must be
            // integers.
            if (!IsNumber(evdate) || !IsNumber(tradeid)) return null;

            // A sale by the firm shows up as BUYSELL "S" in its own columns or as "B" in the
            // counterparty columns. bs1 and bs2 cover both cases.
            var bs1 = isSell ? "S" : "B";
            var bs2 = isSell ? "B" : "S";
            string[] fields = { "TRADENO", "TRADETIME", "PRICE" };
            Type[] ftypes = { typeof(Int64), typeof(Int32), typeof(Double) };
            var txt = String.Format("SELECT TRADENO, TRADETIME, PRICE FROM FRC_TRADESVIEW WHERE EVDATE = {0}" +
                                    " AND TRADETIME > {7} AND TRIM(SECCODE) = '{1}' AND TRADENO <= {3}" +
                                    " AND ((BUYSELL = '{5}' AND TRIM(FIRMCODE) = '{2}' AND TRIM(CLIENTCODE) IS{4}NULL) "
                                    + "OR (BUYSELL = '{6}' AND TRIM(CPFIRMCODE) = '{2}' AND TRIM(CPCLIENTCODE) IS{4}NULL))",
                                    evdate, EscapeSql(seccode), EscapeSql(firmid), tradeid, isClient ? " NOT " : " ", bs1, bs2, isClient ? "60000" : "55500");
            DbResponse dbResponse;
            try
            {
                dbResponse = GlobalSettings.Sdbc.SendRequest(new XmlRequest(new[] { new SqlBranch(txt, fields, ftypes) },
                                                                            GlobalSettings.UniversalFormId, false));
            }
            catch (Exception ex)
            {
                return null;
            }

            // An empty result becomes null so that the caller skips that side.
            return dbResponse.Table.Rows.Count < 1 ? null : dbResponse.Table;
        }


        /// <summary>
        /// Определяет кол-во значимых заявок через определение номеров сделок, для расчёта в SL_00105
        /// </summary>
        /// <param name="firmid">код участника</param>
        /// <param name="evdate">дата торгов</param>
        /// <param name="seccode">код фин.инструмента</param>
        /// <param name="tradeid">номер сделки</param>
        /// <param name="dTrade">параметр - номер сделки дилера</param>
        /// <param name="bTrade">параметр - номер сделки клиента дилера</param>
        /// <returns>количество значимых заявок</returns>
        private static string GetClientDealerTrades(string firmid, string evdate, string seccode, string tradeid, out string dTrade, out string bTrade)
        {
            dTrade = "";
            bTrade = "";

            if (firmid == null || evdate == null || seccode == null || tradeid == null
                || firmid.Length == 0 || evdate.Length == 0 || seccode.Length == 0 || tradeid.Length == 0)
            {
                return "";
            }
            // "0" means no match was found. It also keeps the long.Parse comparison below valid
            // when a side has no data.
            const string trade_empty = "0";

            var dtNumSel = trade_empty;
            var dtNumBuy = trade_empty;
            var btNumSell = trade_empty;
            var btNumBuy = trade_empty;

            // Four queries cover dealer and client on each side. Any null result, from an error or
            // no rows, skips the matching for that side.
            var dealerselltrades = GetClientDealerTradesData(firmid, evdate, seccode, tradeid, false, true);
            var dealerbuytrades = GetClientDealerTradesData(firmid, evdate, seccode, tradeid, false, false);
            var clientselltrades = GetClientDealerTradesData(firmid, evdate, seccode, tradeid, true, true);
            var clientbuytrades = GetClientDealerTradesData(firmid, evdate, seccode, tradeid, true, false);

            int evalidtime;
            int index = -1;
            long tradeno;

            int ndt = 0;
            if (dealerselltrades != null && clientselltrades != null)
            {
                foreach (DataRow dr in clientselltrades.Rows)               // Перебираем сделки клиента дилера
                {
                    evalidtime = GetTimeMinus5Min((int) dr["TRADETIME"]);
                    tradeno = (long) dr["TRADENO"];

                    // The dealer pointer only moves forward, so the scan expects both trade sets
                    // in ascending TRADENO order. It stops on the last dealer sell trade whose
                    // number is below the current client trade, and it keeps that position across
                    // client trades.
                    while (index + 1 < dealerselltrades.Rows.Count && (long)dealerselltrades.Rows[index + 1]["TRADENO"] < tradeno)
                        index++;
                    // No dealer sell trade comes before this client trade yet, so there is nothing
                    // to compare it with.
                    if (index < 0) continue;
                    // Every dealer trade is already used up and the last one is older than the
                    // five-minute window. Client trades later in the loop have later times, so the
                    // loop stops.
                    if (index+1 >= dealerselltrades.Rows.Count && (int)dealerselltrades.Rows[index]["TRADETIME"] < evalidtime)
                        break;

                    // Walk back through earlier dealer sells while they stay inside the
                    // five-minute window. The first one priced above the client's price counts as
                    // one match, and the client trade is not checked again.
                    for (int i = index; i >= 0; i--)
                    {
                        // Rows are ordered by trade number, so once one falls before the window,
                        // the rows before it do too.
                        if ((int) dealerselltrades.Rows[i]["TRADETIME"] < evalidtime)
                        {
                            break;
                        }
                        if ((double)dealerselltrades.Rows[i]["PRICE"] > (double)dr["PRICE"])
                        {
                            dtNumSel = dealerselltrades.Rows[i]["TRADENO"].ToString().Trim();
                            btNumSell = dr["TRADENO"].ToString().Trim();
                            ndt++;
                            break;
                        }
                    }
                }
            }

            // The pointer is reset because the buy side scans a separate dealer table.
            index = -1;
            if (dealerbuytrades != null && clientbuytrades != null)
            {
                foreach (DataRow dr in clientbuytrades.Rows)              // Перебираем сделки
                {
                    evalidtime = GetTimeMinus5Min((int)dr["TRADETIME"]);
                    tradeno = (long)dr["TRADENO"];

                    // This is the same forward-only pointer as on the sell side, now over dealer
                    // buy trades.
                    while (index + 1 < dealerbuytrades.Rows.Count && (long)dealerbuytrades.Rows[index + 1]["TRADENO"] < tradeno)
                        index++;
                    if (index < 0) continue;
                    if (index + 1 >= dealerbuytrades.Rows.Count && (int)dealerbuytrades.Rows[index]["TRADETIME"] < evalidtime)
                        break;

                    for (int i = index; i >= 0; i--)
                    {
                        if ((int)dealerbuytrades.Rows[i]["TRADETIME"] < evalidtime)
                        {
                            break;
                        }
                        // On the buy side a match is a dealer buy priced below the client's buy,
                        // which mirrors the sell side.
                        if ((double)dealerbuytrades.Rows[i]["PRICE"] < (double)dr["PRICE"])
                        {
                            dtNumBuy = dealerbuytrades.Rows[i]["TRADENO"].ToString().Trim();
                            btNumBuy = dr["TRADENO"].ToString().Trim();
                            ndt++;
                            break;
                        }
                    }
                }
            }

            // The pair whose client trade number is larger wins. Sides with no match keep "0", so
            // the other side wins. If neither side matched, both outputs are "0" from the sell
            // branch.
            if ( long.Parse(btNumBuy) >  long.Parse(btNumSell) )
            {
                dTrade = dtNumBuy;
                bTrade = btNumBuy;
            }
            else
            {
                dTrade = dtNumSel;
                bTrade = btNumSell;
            }
            // The result counts matched client trades on both sides together. It is not the number
            // of the pair returned.
            return ndt.ToString();
        }


        /// <summary>
        /// Получение данных о сделке
        /// </summary>
        /// <param name="tradeno">номер сделки</param>
        /// <param name="evdate">дата торгов</param>
        /// <returns>строка таблицы с данными о сделке</returns>
        private static DataRow GetTrade(string tradeno, string evdate)
        {
            string[] fields = { "SECCODE", "SECBOARD", "ORDERNO", "CPORDERNO", "TRADETYPE", "BUYSELL",
                                "FIRMCODE", "CPFIRMCODE", "CLIENTCODE", "CPCLIENTCODE", "PRICE", "QUANTITY", "VALUE" };
            Type[] ftypes = { typeof(String), typeof(String), typeof(String), typeof(String), typeof(String), typeof(String),
                              typeof(String), typeof(String), typeof(String), typeof(String),
                              typeof(String), typeof(String), typeof(String) };
            string fieldslist = "";
            foreach (var fld in fields)
            {
                fieldslist += (fld + ",");
            }
            // Both values are inlined unquoted, so non-numeric input gives null without a query.
            if (!IsNumber(tradeno) || !IsNumber(evdate)) return null;
            var txt = String.Format("SELECT {0} FROM FRC_TRADESVIEW WHERE TRADENO = {1} AND EVDATE = {2}",
                                    fieldslist.Substring(0, fieldslist.Length - 1), tradeno, evdate);
            DbResponse dbResponse;
            try
            {
                dbResponse = GlobalSettings.Sdbc.SendRequest(new XmlRequest(new[] { new SqlBranch(txt, fields, ftypes) },
                                                                            GlobalSettings.UniversalFormId, false));
            }
            catch (Exception ex)
            {
                return null;
            }

            // Only a single matching trade is used. Otherwise the buyer and seller columns stay
            // empty.
            if (dbResponse.Table.Rows.Count == 1)
            {
                return dbResponse.Table.Rows[0];
            }
            return null;
        }


        /// <summary>
        /// Функция проверки и приведения строки полученных данных к требуемому для формирования XLS-файла виду.
        /// </summary>
        /// <param name="chkstr">строка данных для проверки и приведения к нужному виду</param>
        /// <returns>строка, удовлетворяющая требованию формирования файла</returns>
        private static string CheckExtParam(string chkstr)
        {
            // Null, empty and a lone "-" are returned as they are.
            if (chkstr == null || chkstr.Length == 0 || (chkstr.Length == 1 && chkstr.Substring(0, 1) == "-"))
            {
                return chkstr;
            }

            string vstr = "";
            // This turns a plain decimal into the report's comma format. For example, "-12.5"
            // becomes "-12,5" and "300" stays "300". A second dot or any non-digit character
            // returns the input unchanged, so "1.2.3" and "12a" pass through as they are.
            bool issep = true;                       // Считаем, что первый встретившийся разделитель (точка или запятая) действительный
            int d;

            int i = 0;
            if (chkstr.Substring(0, 1) == "-")
            {
                vstr = "-";
                i++;
            }
            do
            {
                // The comma check happens before the digit check because int.TryParse accepts no
                // separators.
                if (chkstr.Substring(i, 1) == ".")
                {
                    if (issep)
                    {
                        vstr += ",";
                        issep = false;
                    }
                    else
                    {
                        return chkstr;
                    }
                }
                else if (int.TryParse(chkstr.Substring(i, 1), out d))
                {
                    vstr += chkstr.Substring(i, 1);
                }
                else
                {
                    return chkstr;
                }
            } while (++i < chkstr.Length);

            return vstr;
        }


        /// <summary>
        /// Вычисление данных для первого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_1(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = GetTimeParam(dr);                       // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields));          // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);                // Критерий
            darr[ +6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ +7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ +8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            darr[ +9] = GetExtParam("PrevTradePrice", extfields);       // Цена сделки в предыдущий день 
            darr[+10] = dr["FIRMCODE"].ToString().Trim();                        // Код участника сделки
            darr[+11] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+13] = GetExtParam("Val1", extfields);           // Наименование критерия по сделке
            darr[+14] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            darr[+16] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+17] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+18] = GetExtParam("OrderCount", extfields);           // Значимых с точки зрения исполнения заявок
            darr[+19] = GetExtParam("TradeCount", extfields);           // Сделок по балансу в указываемой сессии
            darr[+21] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+22] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                // BUYSELL applies to FIRMCODE. For "B" the firm is the buyer and the counterparty
                // is the seller, and "S" swaps them. Any other value leaves the buyer and seller
                // columns empty.
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+23] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+24] = GetClient(datatrade["FIRMCODE"].ToString().Trim(), datatrade["CLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+25] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+26] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(), datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+23] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+24] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(), datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+25] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+26] = GetClient(datatrade["FIRMCODE"].ToString().Trim(), datatrade["CLIENTCODE"].ToString().Trim());  // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для второго отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_2(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = GetTimeParam(dr);                       // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);    // Критерий
            darr[ +6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ +7] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            // A PrevTradePrice starting with "0" is written as an empty cell.
            darr[ +9] = GetExtParam("PrevTradePrice", extfields).Substring(0, 1).Equals("0") ? "" : GetExtParam("PrevTradePrice", extfields); // Цена последней сделки
            darr[+10] = GetExtParam("PrevClosePrice", extfields);// Цена закрытия в предыдущий день
            darr[+11] = dr["FIRMCODE"].ToString().Trim();                        // Код участника сделки
            darr[+12] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+14] = GetExtParam("Val1", extfields);           // Наименование критерия по сделке
            darr[+15] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            darr[+17] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+18] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+19] = GetExtParam("OrderCount", extfields);           // Значимых с точки зрения исполнения заявок
            darr[+20] = GetExtParam("TradeCount", extfields);           // Сделок по балансу в указываемой сессии
            darr[+22] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+23] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                // The direction column is filled only when the trade was found.
                darr[ +8] = datatrade["BUYSELL"].ToString().Trim();
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+24] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+25] = GetClient(datatrade["FIRMCODE"].ToString().Trim(), datatrade["CLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+26] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+27] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(), datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+24] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+25] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(), datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+26] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+27] = GetClient(datatrade["FIRMCODE"].ToString().Trim(), datatrade["CLIENTCODE"].ToString().Trim());  // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для третьего отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_3(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = GetTimeParam(dr);                       // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields));   // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);   // Критерий
            darr[ +6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ +7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ +8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                darr[ +9] = datatrade["BUYSELL"].ToString().Trim();
            }
            darr[+10] = dr["FIRMCODE"].ToString().Trim();              // Код участника сделки
            darr[+11] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+13] = GetExtParam("Val1", extfields);           // Наименование критерия по сделке
            darr[+14] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            darr[+16] = GetExtParam("Val2", extfields);           // Наименование критерия за торговый день
            darr[+17] = GetExtParam("FVal2", extfields);           // Значение критерия за торговый день
            darr[+18] = GetExtParam("BuyVolume", extfields);        // Сделки с оплатой покупки (Объем)
            darr[+19] = GetExtParam("SellVolume", extfields);        // Сделки с оплатой продажи (Объем)
            darr[+21] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+22] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            darr[+23] = GetExtParam("BuySum", extfields);        // Сделки с оплатой покупки (Сумма)
            darr[+24] = GetExtParam("SellSum", extfields);        // Сделки с оплатой продажи (Сумма)
            return darr;
        }


        /// <summary>
        /// Вычисление данных для четвёртого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_4(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            // Time and trade id are left blank on purpose for this criterion.
            darr[ +1] = "";                                     // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[ +6] = "";                                     // Идентификатор сделки
            darr[ +7] = GetExtParam("WithdrawPrice", extfields);     // Цена снятой заявки
            // Only "1" maps to "B". Every other value, including an empty one, becomes "S".
            darr[ +8] = GetExtParam("WithdrawDirect", extfields).Equals("1") ? "B" : "S";  // Направление снятой заявки
            darr[ +9] = dr["FIRMCODE"].ToString().Trim();                // Код участника сделки
            darr[+10] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+12] = GetExtParam("Val1X", extfields);           // Наименование критерия по сделке
            darr[+13] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            darr[+14] = GetExtParam("TradeCount", extfields);           // Сделок по балансу в указываемой сессии
            darr[+15] = GetExtParam("OrderCount", extfields);           // Значимых с точки зрения исполнения заявок
            darr[+17] = GetExtParam("Val2X", extfields);           // Наименование дополнительной информации(Х)
            darr[+18] = GetExtParam("FVal2X", extfields);           // Значение дополнительной информации(Х)
            darr[+19] = GetExtParam("Val2Y", extfields);           // Наименование дополнительной информации(Y)
            darr[+20] = GetExtParam("FVal2Y", extfields);           // Значение дополнительной информации(Y)
            darr[+21] = "";                                     // Дата предыдущей сделки
            darr[+22] = GetExtParam("TradePrice", extfields);    // Цена последней сделки
            darr[+24] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+25] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            darr[+26] = GetExtParam("WithdrawCount", extfields);     // Снятые заявки в 6-секунд. окне до 2-секунд. окна
            return darr;
        }


        /// <summary>
        /// Вычисление данных для пятого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_5(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +2] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ +3] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +4] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[ +5] = dr["FIRMCODE"].ToString().Trim();                // Код клиента дилера
            darr[ +7] = GetExtParam("Val1", extfields);           // Наименование критерия по сделке
            darr[ +8] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            string dt, bt;
            // Column 9 holds the count of matched trades. The out values give the dealer and
            // client trade numbers for columns 15 and 16.
            darr[ +9] = GetClientDealerTrades(dr["FIRMCODE"].ToString().Trim(), dr["EVDATE"].ToString().Trim(), 
                                         dr["SECCODE"].ToString().Trim(), dr["TSNO"].ToString().Trim(), out dt, out bt);
            darr[+11] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+12] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+13] = GetClientDealerTradesCount(dr["FIRMCODE"].ToString().Trim(), dr["EVDATE"].ToString().Trim(),
                                         dr["SECCODE"].ToString().Trim(), dr["TSNO"].ToString().Trim(), false); // Количество сделок дилера
            darr[+14] = GetClientDealerTradesCount(dr["FIRMCODE"].ToString().Trim(), dr["EVDATE"].ToString().Trim(),
                                         dr["SECCODE"].ToString().Trim(), dr["TSNO"].ToString().Trim(), true);  // Количество сделок клиентов дилера
            darr[+15] = dt;                                     // Номер сделки дилера
            darr[+16] = bt;                                     // Номер сделки клиента дилера
            return darr;
        }


        /// <summary>
        /// Вычисление данных для шестого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_6(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = GetTimeParam(dr);                       // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[ +6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ +7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ +8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            darr[ +9] = GetExtParam("CurAvgPrice", extfields);    // Величина отклонения от средневзвешенной цены
            darr[+10] = GetDateParam(dr);                       // Дата
            string atime = GetExtParam("CurAvgPriceTime", extfields);   // Время последней значащей сделки
            // A time of "0" or an empty time leaves the cell blank. Otherwise the hhmmss value is
            // split the same way as GetTimeParam, with an unpadded hour.
            if (atime != null && atime.Length > 0 && !atime.Equals("0"))
            {
                darr[+11] = atime.Substring(0, atime.Length - 4) + ":" + atime.Substring(atime.Length - 4, 2) + ":"
                            + atime.Substring(atime.Length - 2);
            }
            darr[+12] = dr["FIRMCODE"].ToString().Trim();                            // Код участника сделки
            darr[+13] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+15] = GetExtParam("Val1Y", extfields);           // Наименование критерия по сделке
            darr[+16] = GetExtParam("FVal1Y", extfields);          // Значение критерия по сделке
            darr[+17] = GetExtParam("Val1X", extfields);           // Диапазон критерия по сделке
            darr[+18] = GetExtParam("FVal1X", extfields);          // Диапазон критерия по сделке
            darr[+20] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+21] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+22] = GetExtParam("OrderCount", extfields);           // Значимых с точки зрения исполнения заявок
            darr[+23] = GetExtParam("TradeCount", extfields);           // Сделок по балансу в указываемой сессии
            darr[+25] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+26] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            // Only "1" selects the E-suffixed sums. Anything else, including a missing key,
            // selects the D-suffixed ones.
            bool isEvening = GetExtParam("isEvening", extfields).Equals("1");
            darr[+27] = isEvening ? GetExtParam("ClientSumE", extfields) : GetExtParam("ClientSumD", extfields); // Сумма сделок клиента за текущий день
            darr[+28] = isEvening ? GetExtParam("InstrSumE", extfields) : GetExtParam("InstrSumD", extfields); // Сумма сделок за текущий день
            darr[+29] = isEvening ? "Основная" : "Вечерняя";    // Сессия
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+30] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+31] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента покупателя
                    darr[+32] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+33] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim()); // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+30] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+31] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim()); // Тип клиента покупателя
                    darr[+32] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+33] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для седьмого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_7(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[+0] = GetDateParam(dr);                       // Дата
            darr[+1] = GetTimeParam(dr);                       // Время
            darr[+2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[+3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[+4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[+5] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[+6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[+7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[+8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            darr[+9] = dr["FIRMCODE"].ToString().Trim();                        // Код участника сделки
            darr[+10] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+12] = GetExtParam("Val1", extfields);           // Наименование критерия по сделке
            darr[+13] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            darr[+14] = GetExtParam("СуммаСделокКлиентИнстр", extfields);   // Суммы сделок клиента с инструментом
            darr[+15] = GetExtParam("СуммаСделокИнстр", extfields);     // Суммы всех сделок с инструментом
            darr[+17] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+18] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+19] = GetExtParam("СреднСуммаТорговИст", extfields);  // Средняя сумма торгов за последние 20 торговых дней
            darr[+21] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+22] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            // Column 23 repeats the total of all trades in the instrument from column 15.
            darr[+23] = darr[+15];                                 // Суммы всех сделок с инструментом
            darr[+24] = GetExtParam("СуммаСделокВчера", extfields);     // Суммы сделок клиента с инструментом вчера
            darr[+25] = "Основная";                                 // Сессия
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+26] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+27] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента покупателя
                    darr[+28] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+29] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim()); // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+26] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+27] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+28] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+29] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для восьмого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_8(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = GetTimeParam(dr);                       // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[ +6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ +7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ +8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            darr[ +9] = GetExtParam("CurAvgPrice", extfields);    // Величина отклонения от средневзвешенной цены
            darr[+10] = GetDateParam(dr);                       // Дата
            string atime = GetExtParam("CurAvgPriceTime", extfields);   // Время последней значащей сделки
            if (atime != null && atime.Length > 0 && !atime.Equals("0"))
            {
                darr[+11] = atime.Substring(0, atime.Length - 4) + ":" + atime.Substring(atime.Length - 4, 2) + ":"
                            + atime.Substring(atime.Length - 2);
            }
            darr[+12] = dr["FIRMCODE"].ToString().Trim();                           // Код участника сделки
            darr[+13] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+15] = GetExtParam("Val1Y", extfields);           // Наименование критерия по сделке
            darr[+16] = GetExtParam("FVal1Y", extfields);          // Значение критерия по сделке
            darr[+17] = GetExtParam("Val1X", extfields);           // Диапазон критерия по сделке
            darr[+18] = GetExtParam("FVal1X", extfields);          // Диапазон критерия по сделке
            darr[+20] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            var fval2_1 = GetExtParam("FVal2_1", extfields);       // Доля оборота с инструментом для поддержки цены 1
            var fval2_2 = GetExtParam("FVal2_2", extfields);       // Доля оборота с инструментом для поддержки цены 2
            // When both shares are positive, FVal2_2 is used. Otherwise the positive one is used,
            // and if neither is positive, FVal2_2 is used. A percent sign is appended.
            darr[+21] = (float.Parse(fval2_1) > 0 && float.Parse(fval2_2) > 0 ? GetExtParam("FVal2_2", extfields)
                                                 : float.Parse(fval2_1) > 0 ? fval2_1 : fval2_2) + "%";
            darr[+22] = GetExtParam("BuyClientSum", extfields);   // Сумма лучших котировок для покупки
            darr[+23] = GetExtParam("SellClientSum", extfields);  // Сумма лучших котировок для продажи
            darr[+25] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+26] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            darr[+27] = GetExtParam("MaxAmountBuySellTrades", extfields);           // Объем покупок из сделки
            darr[+28] = GetExtParam("InstrAmountTrades", extfields);           // Объем сделок инструмента
            darr[+29] = GetExtParam("СуммаСделокКлиентИнстр", extfields);
            darr[+30] = GetExtParam("СуммаСделокИнстр", extfields);
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+31] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+32] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента покупателя
                    darr[+33] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+34] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim()); // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+31] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+32] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+33] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+34] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для девятого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_9(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ +0] = GetDateParam(dr);                       // Дата
            darr[ +1] = GetTimeParam(dr);                       // Время
            darr[ +2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ +3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ +4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ +5] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[ +6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ +7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ +8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            darr[ +9] = GetExtParam("PrevTradePrice", extfields); // Цена сделки в предыдущий день
            darr[+10] = GetDateParam(dr);                       // Дата
            darr[+11] = "";                                     // Время
            darr[+12] = dr["FIRMCODE"].ToString().Trim();                // Код участника сделки
            darr[+13] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+15] = GetExtParam("Val1", extfields);           // Наименование критерия по сделке
            darr[+16] = GetExtParam("FVal1", extfields);           // Значение критерия по сделке
            darr[+18] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+19] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+20] = GetExtParam("FondIndex", extfields);      // Расчетное "Фондовое" значение индекса
            darr[+21] = GetExtParam("FondIndexPrev", extfields);  // "Фондовое" значении индекса на предыдущей сделке по цене
            darr[+23] = GetExtParam("Val3", extfields);           // Дополнительный параметр
            darr[+24] = GetExtParam("FVal3", extfields);           // Дополнительный параметр
            bool isEvening = GetExtParam("isEvening", extfields).Equals("1");
            darr[+25] = isEvening ? GetExtParam("ClientSumE", extfields) : GetExtParam("ClientSumD", extfields); // Сумма сделок клиента за текущий день
            darr[+26] = isEvening ? GetExtParam("InstrSumE", extfields) : GetExtParam("InstrSumD", extfields); // Сумма сделок за текущий день
            darr[+27] = isEvening ? "Основная" : "Вечерняя";    // Сессия
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+28] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+29] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента покупателя
                    darr[+30] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+31] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim()); // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+28] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+29] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(),
                                          datatrade["CPCLIENTCODE"].ToString().Trim()); // Тип клиента покупателя
                    darr[+30] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+31] = GetClient(datatrade["FIRMCODE"].ToString().Trim(),
                                          datatrade["CLIENTCODE"].ToString().Trim());   // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для десятого отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParams_10(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ + 0] = GetDateParam(dr);                       // Дата
            darr[ + 1] = GetTimeParam(dr);                       // Время
            darr[ + 2] = dr["SECNAME"].ToString().Trim();        // Наименование ценной бумаги
            darr[ + 3] = GetSecType(GetExtParam("SecTypeI", extfields)); // Тип ценной бумаги
            darr[ + 4] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ + 5] = GetExtParam("CriteriaGroup", extfields);     // Критерий
            darr[ + 6] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ + 7] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ + 8] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            darr[ + 9] = GetExtParam("PrevClosePrice", extfields);// Цена закрытия в предыдущий день
            // DaysFromPrev is parsed as an integer here. When it is positive, it serves as the
            // number of days back for the previous-date lookup.
            string prpr = GetExtParam("DaysFromPrev", extfields);
            if (prpr != null && prpr.Length>0)
            {
                try
                {
                    var prprnum = int.Parse(prpr);
                    if (prprnum > 0)
                    {
                        string lasttime;
                        darr[+10] = GetPrevDateParam(dr, prprnum, out lasttime);
                        darr[+11] = lasttime;                   // Время последней сделки в предыдущий день
                    }
                }
                catch (FormatException ex)
                {
                    /* Попытка добавить в поле числового типа нечислового */
                }
            }
            darr[+12] = dr["FIRMCODE"].ToString().Trim();                        // Код участника сделки
            darr[+13] = GetClient(dr["FIRMCODE"].ToString().Trim(), dr["CLIENTCODE"].ToString().Trim());  // Тип клиента
            darr[+15] = GetExtParam("Val1X", extfields);          // Цена за истекший период
            darr[+16] = GetExtParam("FVal1X", extfields);         // Цена за истекший период
            darr[+17] = GetExtParam("Val1Y", extfields);          // Текущая цена сделки
            darr[+18] = GetExtParam("FVal1Y", extfields);         // Текущая цена сделки
            darr[+20] = GetExtParam("Val2", extfields);           // Наименование дополнительной информации
            darr[+21] = GetExtParam("FVal2", extfields);           // Значение дополнительной информации
            darr[+22] = GetExtParam("СуммаСделокКлиентИнстр", extfields);   // Суммы сделок клиента с инструментом
            darr[+23] = GetExtParam("СуммаСделокИнстр", extfields);     // Суммы всех сделок с инструментом
            var datatrade = GetTrade(dr["TSNO"].ToString().Trim(), dr["EVDATE"].ToString().Trim());
            if (datatrade != null)                                              // Данные о клиенте
            {
                if (datatrade["BUYSELL"].ToString().Trim().Equals("B"))
                {
                    darr[+24] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-покупателя
                    darr[+25] = GetClient(datatrade["FIRMCODE"].ToString().Trim(), datatrade["CLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+26] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-продавца
                    darr[+27] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(), datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента продавца
                }
                else if (datatrade["BUYSELL"].ToString().Trim().Equals("S"))
                {
                    darr[+24] = datatrade["CPFIRMCODE"].ToString().Trim();       // Код участника-покупателя
                    darr[+25] = GetClient(datatrade["CPFIRMCODE"].ToString().Trim(), datatrade["CPCLIENTCODE"].ToString().Trim());  // Тип клиента покупателя
                    darr[+26] = datatrade["FIRMCODE"].ToString().Trim();        // Код участника-продавца
                    darr[+27] = GetClient(datatrade["FIRMCODE"].ToString().Trim(), datatrade["CLIENTCODE"].ToString().Trim());  // Тип клиента продавца
                }
            }
            return darr;
        }


        /// <summary>
        /// Вычисление данных для первого срочного рынка отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParamsFO_1(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ + 0] = GetDateParam(dr);                      // Дата заключения сделки
            darr[ + 1] = GetTimeParam(dr);                      // Время заключения сделки
            darr[ + 2] = dr["SECCODE"].ToString().Trim();       // Код ценной бумаги
            // The first two characters are removed from the criterion key. For example, "СР1"
            // becomes "1".
            darr[ + 3] = GetExtParam("CriteriaGroup", extfields).Substring(2);    // Номер критерия
            darr[ + 4] = dr["TSNO"].ToString().Trim();          // Идентификатор сделки
            darr[ + 5] = dr["PRICE"].ToString().Trim();         // Цена сделки
            darr[ + 6] = dr["QUANTITY"].ToString().Trim();      // Количество ценных бумаг
            darr[ + 7] = GetExtParam("PrevTradePrice", extfields);      // Цена сделки предыдущего дня
            string spc = GetExtParam("SpecCod", extfields);
            darr[+ 8] = spc;                                    // Спекулятивный код клиента участника - покупателя
            darr[+10] = GetExtParam("Val1", extfields);          // Наименование критерия по сделке
            darr[+11] = GetExtParam("FVal1", extfields);          // Значение критерия по сделке
            darr[+13] = GetExtParam("Val2", extfields);          // Наименование дополнительной информации
            darr[+14] = GetExtParam("FVal2", extfields);          // Значение дополнительной информации 
            darr[+15] = GetExtParam("ОбъемСделок", extfields);        // Объем сделок, удовл.кр. нестандартной сделки
            darr[+16] = GetExtParam("ОбъемТоргов", extfields);        // Объем торгов по инструменту за текущий день
            string ppc = GetExtParam("CPSpecCod", extfields);
            // CPSpecCod is two 7-character codes joined together. The half that differs from
            // SpecCod is the other party. For example, with "AAAAAAABBBBBBB" and SpecCod
            // "BBBBBBB", the result is "AAAAAAA". Other lengths give an empty cell.
            if (ppc.Length == 14 && spc.Length == 7)
            {
                darr[+17] = ppc.Substring(7).Equals(spc) ? ppc.Substring(0, 7) : ppc.Substring(7);
            }
            else
            {
                darr[+17] = "";
            }                                   // Спекулятивный код клиента участника - продавца: наименьшая длина 7, разделитель - 7 длина каждого
            return darr;
        }


        /// <summary>
        /// Вычисление данных для 3-го срочного рынка отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParamsFO_3(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ + 0] = GetDateParam(dr);                      // Дата заключения сделки
            darr[ + 1] = GetTimeParam(dr);                      // Время заключения сделки
            darr[ + 2] = dr["SECCODE"].ToString().Trim();       // Код ценной бумаги
            darr[ + 3] = GetExtParam("CriteriaGroup", extfields).Substring(2);    // Номер критерия
            darr[ + 4] = dr["TSNO"].ToString().Trim();          // Идентификатор сделки
            darr[ + 5] = dr["PRICE"].ToString().Trim();         // Цена сделки
            darr[ + 6] = dr["QUANTITY"].ToString().Trim();      // Количество ценных бумаг
            string spc = GetExtParam("SpecCod", extfields);
            string ppc = GetExtParam("CPSpecCod", extfields);
            darr[+ 7] = spc;                                    // Спекулятивный код клиента участника
            darr[+ 9] = GetExtParam("Val1", extfields);          // Наименование критерия по сделке
            darr[+10] = GetExtParam("FVal1", extfields);          // Значение критерия по сделке
            darr[+12] = GetExtParam("Val2", extfields);          // Наименование дополнительной информации
            darr[+13] = GetExtParam("FVal2", extfields);          // Значение дополнительной информации
            // If the second half of CPSpecCod is the participant's own code, the sales and
            // purchase volumes are swapped between columns 14 and 15. This needs CPSpecCod to be
            // longer than 7 characters.
            darr[+14] = ppc.Substring(7).Equals(spc) ? GetExtParam("ОбъемПродаж", extfields) : GetExtParam("ОбъемПокупок", extfields); // Объем оплачиваемых покупок из сделки
            darr[+15] = ppc.Substring(7).Equals(spc) ? GetExtParam("ОбъемПокупок", extfields) : GetExtParam("ОбъемПродаж", extfields); // Объем оплачиваемых продаж из сделки
            darr[+17] = GetExtParam("Val3", extfields);          // Дополнительный параметр
            darr[+18] = GetExtParam("FVal3", extfields);          // Дополнительный параметр
            darr[+19] = GetExtParam("ОбъемСделок", extfields);        // Объем сделок, удовл.кр. нестандартной сделки
            darr[+20] = GetExtParam("ОбъемТоргов", extfields);        // Объем торгов по инструменту за текущий день
            if (ppc.Length == 14 && spc.Length == 7)
            {
                darr[+21] = ppc.Substring(7).Equals(spc) ? ppc.Substring(0, 7) : ppc.Substring(7);
            }
            else
            {
                darr[+21] = "";
            }                              // Спекулятивный код(ы) клиента(ов) участника - встречного участника торгов - двух клиентов вместе. Наименьшая жлина 7, разделитель - 7
            return darr;
        }


        /// <summary>
        /// Вычисление данных для 4-го срочного рынка отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParamsFO_4(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ + 0] = GetDateParam(dr);                      // Дата заключения сделки
            darr[ + 1] = GetTimeParam(dr);                      // Время заключения сделки
            darr[ + 2] = dr["SECCODE"].ToString().Trim();       // Код ценной бумаги
            darr[ + 3] = GetExtParam("CriteriaGroup", extfields).Substring(2);    // Номер критерия
            darr[ + 4] = dr["TSNO"].ToString().Trim();          // Идентификатор сделки
            darr[ + 5] = dr["PRICE"].ToString().Trim();         // Цена сделки
            darr[ + 6] = dr["QUANTITY"].ToString().Trim();      // Количество ценных бумаг
            string spc = GetExtParam("SpecCod", extfields);
            darr[+ 7] = spc;                                    // Спекулятивный код клиента участника
            darr[+ 9] = GetExtParam("Val1", extfields);          // Наименование критерия по сделке
            darr[+10] = GetExtParam("FVal1", extfields);          // Значение критерия по сделке
            darr[+11] = GetExtParam("AvgPriceFirm", extfields);    // Средняя цена сделок участника по инструменту за время действия нестандартной сделки
            darr[+12] = GetExtParam("AvgPriceClient", extfields);    // Средняя цена сделок клиента по инструменту за время действия нестандартной сделки
            darr[+14] = GetExtParam("Val2", extfields);          // Наименование дополнительной информации
            darr[+15] = GetExtParam("FVal2", extfields);          // Значение дополнительной информации
            string ppc = GetExtParam("CPSpecCod", extfields);
            if (ppc.Length == 14 && spc.Length == 7)
            {
                darr[+16] = ppc.Substring(7).Equals(spc) ? ppc.Substring(0, 7) : ppc.Substring(7);
            }
            else
            {
                darr[+16] = "";
            }                              // Спекулятивный код клиента участника - продавца: наименьшая длина 7, разделитель - 7 длина каждого
            return darr;
        }
        /// <summary>
        /// Вычисление данных для 5-го срочного рынка отчёта на отдельных функциях для каждого отчёта
        /// </summary>
        /// <param name="dr">строка данных по сигналу</param>
        /// <param name="darr">массив длиной в ширину передаваемой таблицы с заполненными значениями параметров</param>
        /// <returns>заполненный параметрами массив - строка для заполнения строки таблицы – параметра GenerateReport()</returns>
        private static string[] CalcParamsFO_5(DataRow dr, string[] darr)
        {
            IDictionary<String, String> extfields = GetValuesForExtFields(dr["REPORTPARAMSEX"].ToString());

            darr[ + 0] = GetDateParam(dr);                       // Дата заключения сделки
            darr[ + 1] = GetTimeParam(dr);                       // Время заключения сделки
            darr[ + 2] = dr["SECCODE"].ToString().Trim();        // Код ценной бумаги
            darr[ + 3] = GetExtParam("CriteriaGroup", extfields).Substring(2);     // Номер критерия
            darr[ + 4] = dr["TSNO"].ToString().Trim();           // Идентификатор сделки
            darr[ + 5] = dr["PRICE"].ToString().Trim();          // Цена сделки
            darr[ + 6] = dr["QUANTITY"].ToString().Trim();       // Количество ценных бумаг
            string spc = GetExtParam("SpecCod", extfields);
            darr[ + 7] = spc;                                    // Спекулятивный код клиента участника
            darr[ + 9] = GetExtParam("Val1", extfields);          // Наименование критерия по сделке
            darr[+10] = GetExtParam("FVal1", extfields);          // Значение критерия по сделке
            darr[+11] = GetExtParam("MaxPrice", extfields);       // Наибольшая цена сделок участника по инструменту за время действия нестандартной сделки
            darr[+12] = GetExtParam("MinPrice", extfields);       // Наименьшая цена сделок участника по инструменту за время действия нестандартной сделки
            darr[+14] = GetExtParam("Val2", extfields);          // Наименование дополнительной информации
            darr[+15] = GetExtParam("FVal2", extfields);          // Значение дополнительной информации
            darr[+16] = GetExtParam("КлиентКолвоСделок", extfields);   // Количество сделок клиента
            darr[+17] = GetExtParam("ИнстрКолвоСделок", extfields);    // Количество всех сделок в облигации всех участников
            string ppc = GetExtParam("CPSpecCod", extfields);
            if (ppc.Length == 14 && spc.Length == 7)
            {
                darr[+18] = ppc.Substring(7).Equals(spc) ? ppc.Substring(0, 7) : ppc.Substring(7);
            }
            else
            {
                darr[+18] = "";
            }                              // Спекулятивный код клиента участника - продавца: наименьшая длина 7, разделитель - 7 длина каждого
            return darr;
        }
    }
}
