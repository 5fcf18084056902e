using System;
using System.Data;
using System.Collections;
using System.Reflection;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using log4net;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
    /// <summary>
    /// Holds one security/board for one trading day: the loaded order, trade and withdrawal history
    /// plus the bid and ask books rebuilt by replaying that history through MatchingTool. Setup
    /// finishes in SetParams, which needs SecTradeTableParams.
    /// </summary>
    public class SecTableData : BaseUpdatableData
    {
        #region Instance data
        
        #region DataSets

        private DataTable _bids;
        private DataTable _asks;
        private DataTable _tradeHistory;
        private DataTable _orderHistory;
        private DataTable _withDrawHistory;
        private string[] _withDrawDllColumnNames;
        private string[] _withDrawTableColumnNames;
        private Type[] _withDrawTableColumnTypes;
        private string[] _orderDllColumnNames;
        private string[] _orderTableColumnNames;
        private Type[] _orderTableColumnTypes;
        private string[] _tradeDllColumnNames;
        private string[] _tradeTableColumnNames;
        private Type[] _tradeTableColumnTypes;

        /// <summary>
        /// Both DataSetVariant1 and DataSetVariant2 return this same table, so CreateDs1 and
        /// CreateDs2 fill one Hashtable. CreateDs1 clears it first. CreateDs2 does not, so calling
        /// it twice without CreateDs1 throws on the duplicate "TradesTable" key.
        /// </summary>
        private readonly Hashtable _mDs1 = new Hashtable();
        public Hashtable DataSetVariant1 { get { return _mDs1; } }

        public Hashtable DataSetVariant2 { get { return _mDs1; } }

        #endregion

        #region  Log data

		/// <summary>
		/// TranLogEntry items in the order they were sent to MatchingTool. LastParsedId and
		/// LastParsedTime read the last entry.
		/// </summary>
		private readonly ArrayList _log = new ArrayList();

		#endregion
        
        #endregion

        public SecTradeTableParams Params => (SecTradeTableParams)MBaseParams;

        /// <summary>
        /// Конструктор объекта. Инициализация закончится в SetParams
        /// </summary>
		public SecTableData()
		{
            //Создаём колонки в данных

            var intType = typeof(int);
            var stringType = typeof(string);
            var charType = typeof(char);
            var doubleType = typeof(double);

            // Table column lists start with ID. The Dll lists leave out ID (and UserCode/FirmCode)
            // and fix the field order in each event string for MatchingTool. Each Types array must
            // line up index by index with its TableColumnNames array.
            _withDrawTableColumnNames = new[] { "ID", "OrderNo", "BuySell", "Negdeal", "Balance", "WithdrawTime" };
            _withDrawDllColumnNames = new[] { "OrderNo", "BuySell", "Negdeal", "Balance", "WithdrawTime" };
            _withDrawTableColumnTypes = new[] { intType, intType, charType, charType, intType, intType };

            _tradeTableColumnNames = new[] { "ID", "TradeNo", "OrderNo", "CPOrderNo", "TradeTime", "BuySell", "Price", "Quantity", "TradeType", "UserCode", "FirmCode" };
            _tradeDllColumnNames = new[] { "TradeNo", "OrderNo", "CPOrderNo", "TradeTime", "BuySell", "Price", "Quantity", "TradeType" };
            _tradeTableColumnTypes = new[] { intType, intType, intType, intType, intType, charType, doubleType, intType, charType, stringType, stringType };

            _orderTableColumnNames = new[] { "ID", "OrderNo", "OrderTime", "Status", "Negdeal", "MktLimit", "BuySell", "SplitFlag", "ImmCancel", "Price", "Quantity", "Hidden", "Balance", "Period", "WithdrawTime", "UserCode", "FirmCode" };
            _orderDllColumnNames = new[] { "OrderNo", "OrderTime", "Status", "Negdeal", "MktLimit", "BuySell", "SplitFlag", "ImmCancel", "Price", "Quantity", "Hidden", "Balance", "Period", "WithdrawTime" };
            _orderTableColumnTypes = new[] { intType, intType, intType, charType, charType, charType, charType, charType, charType, doubleType, intType, intType, intType, charType, intType, stringType, stringType };

            _asks = NewOrderTable("Asks");
            _bids = NewOrderTable("Bids");
            _tradeHistory = NewTable("Trades", _tradeTableColumnNames, _tradeTableColumnTypes);
            _orderHistory = NewTable("Orders", _orderTableColumnNames, _orderTableColumnTypes);
            _withDrawHistory = NewTable("WithDraws", _withDrawTableColumnNames, _withDrawTableColumnTypes);
		}

        //Создает пустую таблицу для ордеров
        private DataTable NewOrderTable(string tableName)
        {
            return NewTable(tableName, _orderTableColumnNames, _orderTableColumnTypes);
        }

        //Создает пустую таблицу для сделок
        private DataTable NewTradeTable(string tableName)
        {
            return NewTable(tableName, _tradeTableColumnNames, _tradeTableColumnTypes);
        }

        //Создает новую таблицу
        private DataTable NewTable(string tableName, string[] columnNames, Type[] columnTypes)
        {
            var res = new DataTable(tableName);

            for (int i = 0; i < columnNames.Length; ++i)
                res.Columns.Add(new DataColumn(columnNames[i], columnTypes[i]));
            return res;
        }

        /// <summary>
        ///  Делает ReInit для всех таблиц
        /// </summary>
        private void ClearHistory()
        {
            _tradeHistory.Clear();
            _orderHistory.Clear();
            _withDrawHistory.Clear();
        }

        /// <summary>
        /// Делает ReInit для всех стэков
        /// </summary>
        private void ClearStacks()
        {
            MatchingTool.ClearSecurity(Params.SecName, Params.BoardName);
            _log.Clear();
            _asks.Clear();
            _bids.Clear();
        }

        /// <summary>
        /// Добавляет одну DataTable к концу другой (без учета типов)
        /// </summary>
        /// <param name="history"></param>
        /// <param name="newData"></param>
        private void AddToHistory(DataTable history, DataTable newData)
        {
            // Rows are copied by position from ItemArray, so newData must have the same column
            // order as history. Column types are not checked here.
            for (int iRow = 0; iRow < newData.Rows.Count; ++iRow)
            {
                history.Rows.Add(newData.Rows[iRow].ItemArray);
            }
        }

        //Выбирает DataRow событий, лежащих в порядке их ID в таблице dt,
        //вокруг события с номером searchVal
        //с учетом возможной нехватки данных по краям
        private DataRow[] SelectInterval(DataTable dt, string colName, int searchVal, int recBefore, int recAfter)
        {
            //Происходит поиск точки интереса по таблице dt. Если не находит, то вернет таблицу длины ноль
            int iEv = -1;
            for (int i = 0; i < dt.Rows.Count; ++i)
            {
                // Casting with (int) means colName must hold int values. A DBNull value here
                // throws.
                if ((int)dt.Rows[i][colName] == searchVal)
                {
                    iEv = i;
                    break;
                }
            }

            var rowsArray = new ArrayList();
            if (iEv >= 0)
            {
                int startInd = 0;
                int endInd = dt.Rows.Count;

                //Максимально рассматривается интервал между первым событием и dt.Rows.Count
                //Если количество строчек недостаточно
                if (iEv - recBefore < 0)
                {
                    int neededLen = recBefore - iEv;
                    endInd = Math.Min(dt.Rows.Count, iEv + recAfter + neededLen + 1);
                }
                else if (dt.Rows.Count < iEv + recAfter + 1)
                {
                    int neededLenToLeft = iEv + recAfter + 1 - dt.Rows.Count;
                    startInd = Math.Max(0, iEv - recBefore - neededLenToLeft);
                }
                else
                {
                    startInd = Math.Max(0, iEv - recBefore);
                    endInd = Math.Min(dt.Rows.Count, iEv + recAfter + 1);
                }

                for (int i = startInd; i < endInd; ++i)
                    rowsArray.Add(dt.Rows[i]);
            }

            return (DataRow[])rowsArray.ToArray(typeof(DataRow));
        }

        public int GetMaxTableId(DataTable dt)
        {
            var res = 0;
            if (dt.Rows.Count > 0)
                res = (int)dt.Rows[dt.Rows.Count - 1]["ID"];
            return res;
        }

        public int GetMinTableId(DataTable dt)
        {
            var res = 0;
            if (dt.Rows.Count > 0)
                res = (int)dt.Rows[0]["ID"];
            return res;
        }

        /// <summary>
        /// Returns the ID of the last trade before the first row whose TradeTime is later than
        /// time. This assumes the rows are in time order. Row 0 is never compared, so a single
        /// trade, or a time before all trades, still gives the first trade's ID rather than 0.
        /// </summary>
        public int GetMaxTradeIdBefore(int time)
        {
            DataTable tHistTab = _tradeHistory;
            switch (tHistTab.Rows.Count)
            {
                case 0: return 0;
                case 1: return (int)(tHistTab.Rows[0]["ID"]);
                default:
                    {
                        for (int i = 1; i < tHistTab.Rows.Count; i++)
                            if ((int)(tHistTab.Rows[i]["TradeTime"]) > time)
                                return (int)(tHistTab.Rows[i - 1]["ID"]);
                        return (int)(tHistTab.Rows[tHistTab.Rows.Count - 1]["ID"]);
                    }
            }
        }

        public int GetMaxEventId()
        {
            int res;
            int iW = GetMaxTableId(_withDrawHistory);
            int iT = GetMaxTableId(_tradeHistory);
            int iO = GetMaxTableId(_orderHistory);

            res = Math.Max(iO, Math.Max(iT, iW));
            return res;
        }

        public int GetMaxTime()
        {
            // The last row is taken as the latest time, which holds only if rows ordered by ID are
            // also ordered by time. An empty history, or times before the start of the day, give
            // SecTradeTableParams.DayStart.
            int t1 = _orderHistory.Rows.Count > 0 ? (int)_orderHistory.Rows[_orderHistory.Rows.Count - 1]["OrderTime"] : 0;
            int t2 = _tradeHistory.Rows.Count > 0 ? (int)_tradeHistory.Rows[_tradeHistory.Rows.Count - 1]["TradeTime"] : 0;
            // DataTable column lookup ignores case when there is no exact match, so "WithDrawTime"
            // finds the WithdrawTime column.
            int t3 = _withDrawHistory.Rows.Count > 0 ? (int)_withDrawHistory.Rows[_withDrawHistory.Rows.Count - 1]["WithDrawTime"] : 0;

            return Math.Max(SecTradeTableParams.DayStart, Math.Max(t1, Math.Max(t2, t3)));
        }

        /// <summary>
        /// id последнего распарсенного события
        /// </summary>
        public int LastParsedId
        {
            get
            {
                if (_log.Count == 0)
                    return 0;
                // Cast to int, so LastParsedId (and Params.CurEventId after parsing) assumes event
                // IDs fit in an int.
                return (int)((TranLogEntry)_log[_log.Count - 1]).Id;
            }
        }

        /// <summary>
        /// time последнего распарсенного события
        /// </summary>
        public int LastParsedTime
        {
            get
            {
                if (_log.Count == 0)
                    return 0;
                return ((TranLogEntry)_log[_log.Count - 1]).Time;
            }
        }

        /// <summary>
        /// A row matching eId gives back its event time. Orders are checked first, then
        /// trades, then withdrawals; the result is 0 when no table has that ID.
        /// </summary>
        public int GetEventTime(int eId)
        {
            string findExpr = $"[ID] = {eId}";
            DataRow[] timeCell = null;
            
            timeCell = _orderHistory.Select(findExpr);
            if (timeCell.Length != 0)
                return (int)timeCell[0]["OrderTime"];

            timeCell = _tradeHistory.Select(findExpr);
            if (timeCell.Length != 0)
                return (int)timeCell[0]["TradeTime"];

            timeCell = _withDrawHistory.Select(findExpr);
            if (timeCell.Length != 0)
                return (int)timeCell[0]["WithdrawTime"];

            return 0;
        }
        
        private XmlRequest CreateRequest(int sinceId)
        {
            if (MBaseParams == null)
                throw new CError("Параметры не инициализированы!");

            // Single quotes are doubled because the names go straight into SQL string literals.
            // CurData and sinceId are inserted unquoted, as numbers.
            var secName = Params.SecName.Trim().Replace("'", "''");
            var boardName = Params.BoardName.Trim().Replace("'", "''");

            var wSql = "SELECT " + string.Join(", ", _withDrawTableColumnNames) + " FROM FRC_WITHDRAWSView WHERE " +
                String.Format("ID > {1} AND SecCode = '{2}'  AND SecBoard = '{3}' AND EvDate = {0} ORDER BY ID",
                    Params.CurData, sinceId, secName, boardName);

            var oSql = "SELECT " + string.Join(", ", _orderTableColumnNames) + " FROM FRC_ORDERSView WHERE " +
                String.Format("ID > {1} AND SecCode = '{2}'  AND SecBoard = '{3}' AND EvDate = {0} ORDER BY ID",
                    Params.CurData, sinceId, secName, boardName);

            var tSql = "SELECT " + string.Join(", ", _tradeTableColumnNames) + " FROM FRC_TRADESView WHERE " +
                String.Format("ID > {1} AND SecCode = '{2}'  AND SecBoard = '{3}' AND EvDate = {0} ORDER BY ID",
                    Params.CurData, sinceId, secName, boardName);

            // The order of these branches, withdrawals, orders, trades, is what ParseResponse and
            // Initialize rely on when they read Sql[0], Sql[1] and Sql[2].
            return new XmlRequest(
                new[]
                {
                    new SqlBranch(wSql, _withDrawTableColumnNames, _withDrawTableColumnTypes, "WithDraw"),
                    new SqlBranch(oSql, _orderTableColumnNames, _orderTableColumnTypes, "Order"),
                    new SqlBranch(tSql, _tradeTableColumnNames, _tradeTableColumnTypes, "Trade")
                },
                GlobalSettings.UniversalFormId, "0");
        }
        
        //Вместо того, чтобы передавать в дллку каждый раз работающую структуру данных, пусть будет специальная
        //структура, содержащая числа, разделенные запятыми. В одной строчке находится информация об одном событии
        /// <summary>
        /// Делает из строки данных строку для обработки дллкой
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="cols"></param>
        /// <returns></returns>
        private string DataRowToString(DataRow dr, string[] cols)
        {
            var result = "";
            for (int i = 0; i < cols.Length; ++i)
            {
                // Commas in a value become dots so they do not split fields. Fields are joined
                // with ',' and each event ends with ';'. Example: values 12, 'B', 3,5 give
                // "12,B,3.5;".
                result = result + dr[cols[i]].ToString().Trim().Replace(",", ".") + (i < cols.Length - 1 ? "," : ";");
            }
            return result;
        }

        private string OrderToString(DataRow oData)
        {
            // Event strings start with a type code: 1 = order, 2 = trade, 3 = withdrawal. Board
            // and security come next, then the Dll columns.
            return string.Format("1,{0},{1},", Params.BoardName, Params.SecName) + DataRowToString(oData, _orderDllColumnNames);
        }

        private string TradeToString(DataRow tData)
        {
            return string.Format("2,{0},{1},", Params.BoardName, Params.SecName) + DataRowToString(tData, _tradeDllColumnNames);
        }

        private string WithDrawToString(DataRow wData)
        {
            return string.Format("3,{0},{1},", Params.BoardName, Params.SecName) + DataRowToString(wData, _withDrawDllColumnNames);
        }

        //Если в нескольких queue стоят действия с одинаковыми id, то
        //выбираем порядок действий: (ord; trade; withdraw)
        /// <summary>
        /// Определяет тип требуемой в данный момент операции
        /// </summary>
        /// <param name="wId"></param>
        /// <param name="oId"></param>
        /// <param name="tId"></param>
        /// <returns></returns>
        private EventType ResolveQueue(int wId, int oId, int tId)
        {
            if (wId == 0)
            {
                if (tId == 0)
                    return EventType.Order;
                if (oId == 0)
                    return EventType.Trade;
                return oId < tId ? EventType.Order : EventType.Trade;
            }
            
            if (oId == 0)
            {
                if (wId == 0)
                    return EventType.Trade;
                return tId == 0 ? EventType.WithDraw : wId < tId ? EventType.WithDraw : EventType.Trade;
            }

            if (tId == 0)
            {
                if (wId == 0)
                    return EventType.Order;
                return oId == 0 ? EventType.WithDraw : wId < oId ? EventType.WithDraw : EventType.Order;
            }

            if (wId <= oId && wId <= tId)
                return EventType.WithDraw;
            if (tId <= wId && tId <= oId)
                return EventType.Trade;

            return EventType.Order;
        }

        /// <summary>
        /// Делает архив событий, отсортированный по id и подготовленный для парсинга. 
        /// Эта функция подготавливает данные лишь из трех таблиц: текущий ордера, текущие сделки, текущие снятые
        /// </summary>
        /// <param name="wT"></param>
        /// <param name="oT"></param>
        /// <param name="tT"></param>
        /// <param name="tillId"></param>
        /// <returns></returns>
        private string MakeEventsSequence(DataTable wT, DataTable oT, DataTable tT, int tillId)
        {
            var wCounter = 0;
            var oCounter = 0;
            var tCounter = 0;

            var result = "";

            // A three-way merge by ID. It assumes each table is already sorted by ID (the queries
            // use ORDER BY ID) and that IDs are positive. Every event sent is also added to _log,
            // so _log follows the order sent to MatchingTool.
            while (true)
            {
                int wId = (wCounter < wT.Rows.Count) ? (int)wT.Rows[wCounter]["ID"] : 0;
                int oId = (oCounter < oT.Rows.Count) ? (int)oT.Rows[oCounter]["ID"] : 0;
                int tId = (tCounter < tT.Rows.Count) ? (int)tT.Rows[tCounter]["ID"] : 0;

                // A tillId of 0 means no limit. Otherwise events with a larger ID are held back.
                // CountData uses this to replay only up to the current event.
                if (tillId > 0)
                {
                    wId = (wId > tillId) ? 0 : wId;
                    oId = (oId > tillId) ? 0 : oId;
                    tId = (tId > tillId) ? 0 : tId;
                }

                if ((wId + oId + tId) == 0)
                    break;

                switch (ResolveQueue(wId, oId, tId))
                {
                    case EventType.Order:
                        result += OrderToString(oT.Rows[oCounter]);
                        _log.Add(new TranLogEntry(EventType.Order, oT.Rows[oCounter]));
                        oCounter++;
                        break;
                    case EventType.Trade:
                        result += TradeToString(tT.Rows[tCounter]);
                        _log.Add(new TranLogEntry(EventType.Trade, tT.Rows[tCounter]));
                        tCounter++;
                        break;
                    case EventType.WithDraw:
                        result += WithDrawToString(wT.Rows[wCounter]);
                        _log.Add(new TranLogEntry(EventType.WithDraw, wT.Rows[wCounter]));
                        wCounter++;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Обновляет список активных ордеров. Если какие-то ордера не были изменены, то берем их в старом списке, иначе - в обновленном
        /// </summary>
        /// <param name="data"></param>
        /// <param name="originData"></param>
        /// <param name="newData"></param>
        private void UpdateOrdersTable(string data, ref DataTable originData, DataTable newData)
        {
            var matchList = new DataTable();
            matchList.Columns.Add("OrderNo", typeof(int));
            matchList.Columns.Add("Volume", typeof(int));

            string[] allData = data.Split(new[] { ';' });

            for (int i = 0; i < allData.Length; ++i)
            {
                if (i == (allData.Length - 1) && (allData[i].Trim() == ""))
                    continue;

                string[] elements = allData[i].Split(new[] { ',' });
                try
                {
                    if (elements.Length != 2)
                        throw new Exception();

                    DataRow r = matchList.NewRow();
                    r["OrderNo"] = int.Parse(elements[0]);
                    r["Volume"] = int.Parse(elements[1]);

                    matchList.Rows.Add(r);
                }
                catch
                {
                    Log.Error($"Таблица котировок ({Params.SecName},{Params.BoardName},{Params.CurData}). Ошибка парсинга ответа Matching.dll ({data},{i})");
                    continue;
                }
            }

            var newStack = NewOrderTable(originData.TableName);

            for (int i = 0; i < matchList.Rows.Count; ++i)
            {
                var curOrderId = (int)matchList.Rows[i]["OrderNo"];

                //Поиск в исходной таблице
                bool flag = false;
                for (int iSearch = 0; iSearch < originData.Rows.Count; ++iSearch)
                {
                    if ((int)originData.Rows[iSearch]["OrderNo"] == curOrderId)
                    {
                        var addRow = newStack.Rows.Add(originData.Rows[iSearch].ItemArray);
                        addRow["Quantity"] = (int)matchList.Rows[i]["Volume"];
                        flag = true;

                        break;
                    }
                }

                if (flag)
                    continue;

                // Если не найден в исходной, то поиск в подгруженной таблице заявок
                for (int iSearch = 0; iSearch < newData.Rows.Count; ++iSearch)
                {
                    if ((int)newData.Rows[iSearch]["OrderNo"] == curOrderId)
                    {
                        var addRow = newStack.Rows.Add(newData.Rows[iSearch].ItemArray);
                        addRow["Quantity"] = (int)matchList.Rows[i]["Volume"];
                        break;
                    }
                }
            }

            // The whole book table is replaced, not edited in place, which is why this takes ref.
            originData = newStack;
        }

        //Функция для соединения в одну строку всех данных по id, передача этой основы в parser Matching.dll
        //Этой информации парсить дллкой бид и аск листы. Затем перепарсить бид-лист с помощью новых данных и установить
        //в глобальные таблицы для работы.
        //Стэк оставить в таблице (вдруг будет спрашивать интерфейс)
        private void ParseTables(DataTable wT, DataTable oT, DataTable tT, int tillId)
        {
            // MakeEventsSequence adds to _log even when MatchingTool is not called, so CurEventId
            // and CurTime below always come from the log.
            var eventsStr = MakeEventsSequence(wT, oT, tT, tillId);

            if (eventsStr != "")
            {
                MatchingTool.ProcessEvents(eventsStr);
                string askList = MatchingTool.GetAskList(Params.SecName, Params.BoardName);
                string bidList = MatchingTool.GetBidList(Params.SecName, Params.BoardName);

                // Only oT is searched for orders that are new to the book. Orders from an earlier
                // load must already be in _asks/_bids to keep their data.
                UpdateOrdersTable(askList, ref _asks, oT);
                UpdateOrdersTable(bidList, ref _bids, oT);
            }

            Params.CurEventId = LastParsedId;
            Params.CurTime = Math.Max(SecTradeTableParams.DayStart, LastParsedTime);
        }

        //Парсим ответ через xml-файл
        private void ParseResponse(DbResponse xResp, XmlRequest xReq)
        {
            var wT = xResp.GetTable(xReq.Sql[0].TableName);
            var oT = xResp.GetTable(xReq.Sql[1].TableName);
            var tT = xResp.GetTable(xReq.Sql[2].TableName);

            // The new rows are replayed before they are added to history, so the matching state
            // continues from the last load and is not rebuilt.
            ParseTables(wT, oT, tT, 0);

            AddToHistory(_orderHistory, oT);
            AddToHistory(_tradeHistory, tT);
            AddToHistory(_withDrawHistory, wT);
        }
        
        public void ReInitialise()
        {
            // MatchingTool state and the books are cleared before history is reloaded, so no event
            // is replayed twice.
            ClearStacks();
            ClearHistory();
            Initialize();
        }

        public void CountData()
        {
            // Replays the whole history up to Params.CurEventId from an empty book, so the user
            // can step back and forward in time.
            ClearStacks();
            ParseTables(_withDrawHistory, _orderHistory, _tradeHistory, Params.CurEventId);
        }

        /// <summary>
        /// "загружает данные"
        /// </summary>
        private void Initialize()
        {
            try
            {
                var request = CreateRequest(0);
                // Initialize only loads history and does not replay it. A null response leaves
                // history empty with no error.
                var xResp = GlobalSettings.Sdbc.SendRequest(request);

                if (xResp != null)
                {
                    var wHtab = xResp.GetTable(request.Sql[0].TableName);
                    var oHtab = xResp.GetTable(request.Sql[1].TableName);
                    var tHtab = xResp.GetTable(request.Sql[2].TableName);

                    AddToHistory(_orderHistory, oHtab);
                    AddToHistory(_tradeHistory, tHtab);
                    AddToHistory(_withDrawHistory, wHtab);
                
                    xResp.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Rethrowing here makes SetParams and ReInitialise fail so the caller sees the
                // load error. Note that "throw ex" resets the stack trace.
                throw ex; /* ЭТО СДЕЛАНО СПЕЦИАЛЬНО, ЧТОБЫ СКАЗАТЬ ВЫШЕСТОЯЩЕЙ ТАБЛИЦЕ, ЧТО БЫЛА ОШИБКА */
            }
        }
        
        public override bool UpdateData()
        {
            if (Params == null)
                return true;

            // Embed mode never queries the database.
            if (Params.Mode == WorkMode.Embed)
                return true;

            try
            {
                // Asks only for rows with an ID above CurEventId. CurEventId is then set to the
                // largest ID loaded, not to the last replayed event.
                var request = CreateRequest(Params.CurEventId);
                var dbResponse = GlobalSettings.Sdbc.SendRequest(request);

                if (dbResponse != null)
                {
                    ParseResponse(dbResponse, request);
                    dbResponse.Dispose();
                }

                Params.CurEventId = GetMaxEventId();
                Params.CurTime = GetMaxTime();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
            
            return base.UpdateData();
        }

        /// <summary>
        /// Метод запуска и подключения к данным
        /// </summary>
        /// <param name="inParams"></param>
        public override void SetParams(BaseParams inParams)
        {
            if (!(inParams is SecTradeTableParams))
            {
                throw new ArgumentException(
                    "Попытка передать в SecTableData.SetParams() аргумент, не являющийся SecTradeTableParams.");
            }

            base.SetParams(inParams);

            // Подготовка стэка
            ++MatchingTool.Connections;
            MatchingTool.AddSecurity(Params.SecName, Params.BoardName);
            Initialize();
        }

        public override object Data => MBaseParams == null ? null : (((SecTradeTableParams)MBaseParams).CurVariant == 1 ? DataSetVariant1 : DataSetVariant2);

        public override bool IsUpdatable => true;

        public void CreateDs1()
        {
            _mDs1.Clear();
            var asks = NewOrderTable("");
            for (var i = 0; i < _asks.Rows.Count; i++)
            {
                asks.Rows.Add(_asks.Rows[i].ItemArray);
            }
            var bids = NewOrderTable("");
            for (var i = 0; i < _bids.Rows.Count; i++)
            {
                bids.Rows.Add(_bids.Rows[i].ItemArray);
            }
            var trades = SelectInterval(_tradeHistory, "ID", Params.CurEventId, 5, 5);
            var hTrades = NewTradeTable("");
            // SelectInterval gives at most recBefore + recAfter + 1 = 11 rows. Min keeps this safe
            // if those numbers change.
            var len = Math.Min(11, trades.Length);
            for (var i = 0; i < len; i++)
            {
                hTrades.Rows.Add(trades[i].ItemArray);
            }
            _mDs1.Add("Asks", asks);
            _mDs1.Add("Bids", bids);
            _mDs1.Add("Trades", hTrades);
            string[] log = null;
            // Shows the newest 50 entries, newest first. When more exist, a 51st slot holds "..."
            // at the end. Example: 60 entries gives startIndex 10, so entry 59 goes to slot 0 and
            // entry 10 to slot 49.
            const int maxRows = 50;
            var startIndex = Math.Max(_log.Count - maxRows, 0);
            if (startIndex == 0)
            {
                log = new string[_log.Count];
                for (var i = 0; i < _log.Count; i++)
                {
                    log[_log.Count - i - 1] = _log[i].ToString();
                }
            }
            else
            {
                log = new string[maxRows + 1];
                log[maxRows] = "...";
                for (int i = startIndex; i < _log.Count; i++)
                {
                    log[maxRows - i + startIndex - 1] = _log[i].ToString();
                }
            }
            _mDs1.Add("TLog", log);
        }

        public void CreateDs2()
        {
            var tradesTable = NewOrderTable("");
            // Bids and asks go in one table, and _T marks each row 'B' or 'A'.
            tradesTable.Columns.Add(new DataColumn("_T", typeof(char)));
            tradesTable.BeginLoadData();
            for (var r = 0; r < _bids.Rows.Count; r++)
            {
                var row = tradesTable.NewRow();
                row["_T"] = 'B';
                for (var c = 0; c < _orderTableColumnNames.Length; c++)
                    row[_orderTableColumnNames[c]] = _bids.Rows[r][_orderTableColumnNames[c]];
                tradesTable.Rows.Add(row);
            }
            for (var r = 0; r < _asks.Rows.Count; r++)
            {
                var row = tradesTable.NewRow();
                row["_T"] = 'A';
                for (var c = 0; c < _orderTableColumnNames.Length; c++)
                    row[_orderTableColumnNames[c]] = _asks.Rows[r][_orderTableColumnNames[c]];
                tradesTable.Rows.Add(row);
            }
            tradesTable.EndLoadData();
            _mDs1.Add("TradesTable", tradesTable);
        }
        
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
