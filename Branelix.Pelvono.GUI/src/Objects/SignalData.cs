/*
 * Loads one signal's row through SignalDdData and exposes its columns as strings. It keeps
 * editable copies of four date and number pairs: query, reply, notify and report. Setters mark the
 * object modified only when a value really changes, and Save sends all eight values to
 * nvp_TaskUtils.UpdateSignal only then. The instruments and firms tabs get trade aggregates that
 * are loaded on first request and cached per tab. When no row is found, Loaded is false, field
 * reads give "", table and report reads give null, and Save returns false.
 */
using System;
using System.Collections.Generic;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Reports;
using Branelix.Pelvono.GUI.Tools;

using System.Data;

namespace Branelix.Pelvono.GUI.Objects
{
    // общие данные сигнала и сопутствующих таблиц
    // для всех видов сигналов
    #region Класс "Данные сигнала"

    /// <summary>
    /// информация о сигнале,
    /// его загрузка и сохранение
    /// </summary>
    internal sealed class SignalData
    {
        // информация
        private readonly DataRow _theData;
        // запрос административного органа
        private string _queryDate;
        /// <summary>
        /// Each date is kept as a string; "" means no date, and otherwise it is text that
        /// DateTime.Parse can read.
        /// </summary>
        private string _queryNum;
        // ответ
        private string _replyDate;
        private string _replyNum;
        // уведомление о результатах
        private string _notifyDate;
        private string _notifyNum;
        // сводный отчет
        // (Только в обработке)
        private string _reportDate;
        private string _reportNum;
        // часто используемые данные
        private readonly char _signalType;
        private readonly int _signalId;
        /// <summary>
        /// Set by SmartUpdate on a real change. Save skips the database call while it is false.
        /// </summary>
        private bool _modified;
        /// <summary>
        /// Caches one table per tab type so each query runs once per SignalData instance.
        /// </summary>
        private readonly Dictionary<SignalTableType, DataTable> _tablesData;
        #region конструктор

        // конструктор
        public SignalData(int signalId, char signalType)
        {
            // Only the first returned row is used; with no rows _theData stays null and Loaded is
            // false.
            DataTable dt = SignalDdData.GetSignalData(new[] { new SignalId(signalId, signalType) });
            if (dt.Rows.Count > 0)
                _theData = dt.Rows[0];
            _signalType = signalType;
            _signalId = signalId;
            _modified = false;
            // дата запроса
            _queryDate = FieldValue("QryDate");
            // These copies come from the row once and are then edited here, while the read-only
            // properties below read the row on every call.
            _queryNum = FieldValue("QryNo");
            _replyDate = FieldValue("ReplyDate");
            _replyNum = FieldValue("ReplyNo");
            _notifyDate = FieldValue("NotifyDate");
            _notifyNum = FieldValue("NotifyNo");
            _reportDate = FieldValue("ReportDate");
            _reportNum = FieldValue("ReportNo");
            //наборы данных для вкладок
            _tablesData = new Dictionary<SignalTableType, DataTable>();
        }

        #endregion

        /// <summary>
        /// True when the constructor found a row; most members check this before touching _theData.
        /// </summary>
        public bool Loaded
        {
            get
            {
                return _theData != null;
            }
        }

        /// <summary>
        /// Экранирование кавычек в строковом значении для SQL
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes for quoted SQL literals, so it's becomes it''s; null stays
            // null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// сохранение изменений
        /// </summary>
        public bool Save()
        {
            // An unloaded signal cannot be saved and returns false. An unchanged one counts as
            // saved and returns true without a request.
            if (!Loaded)
                return false;
            if (!_modified)
                return true;
            // Numbers go through EscapeSql, while dates are inserted as their stored strings and
            // the signal type as one character. For id 42, type A and empty fields the text starts
            // begin nvp_TaskUtils.UpdateSignal(42,'A','','', and so on.
            string sql = string.Format("begin nvp_TaskUtils.UpdateSignal({0},'{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}'); end;", 
                                       _signalId, _signalType, _queryDate, EscapeSql(_queryNum), _replyDate, EscapeSql(ReplyNum), _notifyDate, EscapeSql(_notifyNum), _reportDate, EscapeSql(_reportNum));
            try
            {
                IDbConnector db = ZalsazoDbConnector.GetInstance();
                db.SendSilentRequest(new XmlRequest(new SqlBranch(sql), 
                                                                        GlobalSettings.UniversalFormId), true);
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported to the user with the exception text, and the method
                // returns false instead of throwing.
                SystemMessage.Post("Ошибка при сохранении изменений\n" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// значения полей сигнала
        /// </summary>
        private string FieldValue(string name)
        {
            // Casts the column straight to string, so it depends on the query returning text for
            // every name read here. Without a row every field reads as "".
            return Loaded ? (string)_theData[name] : "";
        }

        // информация о подписке
        public string CritName { get { return FieldValue("CritName"); } }
        // инструмент
        public string SecCode { get { return FieldValue("SecCode"); } }
        public string SecName { get { return FieldValue("SecName"); } }
        public string SecBoard { get { return FieldValue("SecBoard"); } }
        // режим торгов
        public string TsNo { get { return FieldValue("TsNo"); } }
        public string TransName { get { return FieldValue("TransName"); } }
        // дата и время совершения сделки
        public string EvDate { get { return FieldValue("TradeDate"); } }
        public string EvTime { get { return FieldValue("TradeTime"); } }
        // фирма
        public string FirmCode { get { return FieldValue("FirmCode"); } }
        public string FirmShortName { get { return FieldValue("FirmShortName"); } }
        // клиентский код
        public string ClientCode { get { return FieldValue("SpecialCode"); } }

        // сопутствующие свойства
        public string Message { get { return FieldValue("Message"); } }
        public string EvNo { get { return FieldValue("EvNo"); } }
        /// <summary>
        /// This raw EvDate text and EvNo go unquoted into the trade queries below.
        /// </summary>
        public string EvDateZalsazo { get { return FieldValue("EvDate"); } }

        /// <summary>
        /// вспомогательный код для свойст формы
        /// </summary>
        private void SmartUpdate(ref string baseValue, string newValue)
        {
            // Comparing by value means setting the current value again leaves _modified as it was.
            if (newValue != baseValue)
            {
                _modified = true;
                baseValue = newValue;
            }
        }

        // запрос административного органа
        public bool QueryDateEmpty
        {
            // Setting true clears the date, and setting false does nothing; a date is set only
            // through QueryDate.
            get
            {
                return _queryDate == "";
            }
            set
            {
                if (value)
                    SmartUpdate(ref _queryDate, "");
            }
        }

        public DateTime QueryDate
        {
            get
            {
                // An empty date reads as today's date, so callers need QueryDateEmpty to tell
                // unset from set. Parsing uses the current culture, matching the format the setter
                // stores.
                return QueryDateEmpty ? DateTime.Now.Date : DateTime.Parse(_queryDate);
            }
            set
            {
                // Stores the date part as a short date string in the current culture, dropping the
                // time.
                SmartUpdate(ref _queryDate, value.ToShortDateString());
            }
        }

        public string QueryNum
        {
            get
            {
                return _queryNum;
            }
            set
            {
                SmartUpdate(ref _queryNum, value);
            }
        }

        // ответ
        public bool ReplyDateEmpty
        {
            // Same rules as the query date: true clears it and false is ignored.
            get
            {
                return _replyDate == "";
            }
            set
            {
                if (value)
                    SmartUpdate(ref _replyDate, "");
            }
        }

        public DateTime ReplyDate
        {
            get
            {
                // Like QueryDate: empty reads as today, and the value is parsed in the current
                // culture.
                return ReplyDateEmpty ? DateTime.Now.Date : DateTime.Parse(_replyDate);
            }
            set
            {
                SmartUpdate(ref _replyDate, value.ToShortDateString());
            }
        }

        public string ReplyNum
        {
            get
            {
                return _replyNum;
            }
            set
            {
                SmartUpdate(ref _replyNum, value);
            }
        }

        // уведомление
        public bool NotifyDateEmpty
        {
            get
            {
                // Same clearing rule as the query and reply dates.
                return _notifyDate == "";
            }
            set
            {
                if (value)
                    SmartUpdate(ref _notifyDate, "");
            }
        }

        public DateTime NotifyDate
        {
            get
            {
                // Empty reads as today; otherwise the stored short date is parsed.
                return NotifyDateEmpty ? DateTime.Now.Date : DateTime.Parse(_notifyDate);
            }
            set
            {
                SmartUpdate(ref _notifyDate, value.ToShortDateString());
            }
        }

        public string NotifyNum
        {
            get
            {
                return _notifyNum;
            }
            set
            {
                SmartUpdate(ref _notifyNum, value);
            }
        }

        // сводный отчет
        public bool ReportDateEmpty
        {
            get
            {
                // Same clearing rule as the other date flags.
                return _reportDate == "";
            }
            set
            {
                if (value)
                    SmartUpdate(ref _reportDate, "");
            }
        }

        public DateTime ReportDate
        {
            get
            {
                // Empty reads as today; otherwise the stored short date is parsed.
                return ReportDateEmpty ? DateTime.Now.Date : DateTime.Parse(_reportDate);
            }
            set
            {
                SmartUpdate(ref _reportDate, value.ToShortDateString());
            }
        }

        public string ReportNum
        {
            get
            {
                return _reportNum;
            }
            set
            {
                SmartUpdate(ref _reportNum, value);
            }
        }

        #region шаблоны и отчеты

        public string GetTemplateName(ReportKind repType)
        {
            // Returns "" for an unloaded signal, otherwise whatever ReportAssist picks for this
            // row and report kind.
            return Loaded ? ReportAssist.GetTemplateFileName(_theData, repType) : "";
        }

        public System.Collections.IEnumerable GetReportDataEx(ReportKind repType)
        {
            // Returns null for an unloaded signal; callers must allow for that.
            return Loaded ? ReportAssist.Instance.GetReportDataEx(_theData, repType) : null;
        }

        #endregion

        #region работа с таблицами

        public DataTable GetTableData(SignalTableType tabType)
        {
            // Returns null when unloaded. The first call for a tab type runs its query and caches
            // the result, and later calls return the same table.
            if (!Loaded)
                return null;
            DataTable dt;
            if (!_tablesData.TryGetValue(tabType, out dt))
            {
                // Tab types other than the two below leave dt null, and that null is cached too.
                switch (tabType)
                {
                    case SignalTableType.TabInstrs:
                        dt = LoadInstrsTable();
                        break;
                    case SignalTableType.TabFirms:
                        dt = LoadFirmsTable();
                        break;
                }
                // The key is known to be absent because TryGetValue failed, so Add cannot hit a
                // duplicate.
                _tablesData.Add(tabType, dt);
            }
            return dt;
        }

        private DataTable LoadInstrsTable()
        {
            Type[] types = { typeof(string), typeof(int), typeof(double) };
            string[] cols = { "SECCODE", "TRADECOUNT", "TRADESUM" };
            // For the market whose DirName is "EQ", only boards starting with EQ count; any other
            // market gets no board filter.
            string boardFilter = (GlobalSettings.Market.DirName != "EQ") ? string.Empty : "and secboard like 'EQ%'";
            // Counts and sums the signal firm's trades of type T on the event date, up to event id
            // EvNo, with the firm on either side. Rows are grouped by security and sorted by total
            // value, largest first. {2} is used twice, once for each side.
            string sql =
                string.Format(@"select t.seccode, count(1) as TRADECOUNT, sum(t.value) as TRADESUM from frc_tradesview t
where evdate={0} and id<={1} and (firmcode='{2}' or cpfirmcode='{2}')
{3} and t.TradeType='T'
group by t.seccode
order by  sum(t.value) desc",
                              EvDateZalsazo, EvNo, EscapeSql(FirmCode), boardFilter);
            return LoadSql(sql, cols, types);
        }

        private DataTable LoadFirmsTable()
        {
            Type[] types = { typeof(string), typeof(int), typeof(double) };
            string[] cols = { "FIRMID", "TRADECOUNT", "TRADESUM" };
            string boardFilter = (GlobalSettings.Market.DirName != "EQ") ? string.Empty : "and secboard like 'EQ%'";
            // For the signal's security, per-firm totals are taken once for the firm side and once
            // for the counterparty side, joined with union all and summed again per firm. A firm
            // on both sides of one trade counts it twice.
            string sql =
                string.Format(@"select firmcode as FIRMID, sum(cc) as TRADECOUNT, sum(sm) as TRADESUM
from
(
select t.firmcode, count(1) as cc, sum(t.value) as sm from frc_tradesview t
where evdate={0} and id<={1} and t.seccode ='{2}'
{3} and t.TradeType='T'
group by t.firmcode
union all
select t.cpfirmcode, count(1) as cc, sum(t.value) as sm from frc_tradesview t
where evdate={0} and id<={1} and t.seccode ='{2}'
{3} and t.TradeType='T'
group by t.cpfirmcode
)
group by firmcode
order by sum(sm) desc", EvDateZalsazo, EvNo, EscapeSql(SecCode), boardFilter);
            return LoadSql(sql, cols, types);
        }

        /// <summary>
        /// Sends one typed query. DbXmlRequestError is rethrown as is, and other errors become a
        /// CError with the message.
        /// </summary>
        private DataTable LoadSql(string sql, string[] cols, Type[] types)
        {
            SqlBranch sqlB = new SqlBranch(sql, cols, types);
            XmlRequest request = new XmlRequest(new[] { sqlB }, GlobalSettings.UniversalFormId, "0");
            try
            {
                IDbConnector dbc = ZalsazoDbConnector.GetInstance();
                DbResponse resp = dbc.SendRequest(request);
                DataTable table = resp.Table;
                return table;
            }
            catch (DbXmlRequestError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new CError(e.Message);
            }
        }
        #endregion
    }
    #endregion
}
