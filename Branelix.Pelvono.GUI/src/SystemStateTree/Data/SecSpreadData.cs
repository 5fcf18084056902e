/*
 * Builds an order-book and trade view for one security from three history tables (trades, orders,
 * withdrawals) taken from the base class's MData. UpdateData and CountData pass these tables to
 * ParseTables. ParseTables calls MakeEventsSequence, which merges the tables by event ID into
 * LogTable and sends the selected events to MatchingTool as comma-separated text. ParseTables then
 * reads ask and bid lists back from MatchingTool and rebuilds _asks and _bids. CreateDs1 and
 * CreateDs2 copy those books, and a window of trades, into the _mDs1 hashtable for display.
 * SetParams must run first, since it creates _asks, _bids and LogTable and binds the history
 * tables.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using log4net;


namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
	public class SecSpreadData : UpdatableChartData
	{
		/// <summary>
		/// Merged event log with one row per history row taken by MakeEventsSequence; SetParams
		/// creates it with the nine log columns and ClearStacks empties it.
		/// </summary>
		public DataTable LogTable;
		
		/// <summary>
		/// Display tables: CreateDs1 clears this and adds "Asks", "Bids" and "Trades"; CreateDs2
		/// adds "TradesTable" without clearing.
		/// </summary>
		private Hashtable _mDs1 = new Hashtable();
		private Hashtable _mDs2 = new Hashtable();

		/// <summary>
		/// Current book sides; UpdateOrdersTable replaces these tables after each matching pass,
		/// using the order-table schema from Params.Tables[2].
		/// </summary>
		private DataTable _bids;
		private DataTable _asks;

		/// <summary>
		/// Bound to MData[0], MData[2] and MData[3] by Initialise and UpdateData; they refer to the
		/// base class's tables rather than holding their own rows.
		/// </summary>
		private DataTable _tradeHistory;
		private DataTable _orderHistory;
		private DataTable _withDrawHistory;

		/// <summary>
		/// Board codes already registered with MatchingTool, kept sorted so the BinarySearch in
		/// CheckBoard finds them.
		/// </summary>
		private ArrayList _boards = new ArrayList();

		/// <summary>
		/// Fields, in order, that are serialized for each event kind; MakeEventsSequence matches
		/// these names against history columns, ignoring case.
		/// </summary>
		private string[] _withDrawDllColumnNames;
		private string[] _orderDllColumnNames;
		private string[] _tradeDllColumnNames;

		/// <summary>
		/// Parallel arrays: NewLogTable pairs each name with the type at the same index.
		/// </summary>
		private string[] _logTableColumnNames;
		private Type[] _logTableColumnTypes;


		/// <summary>
		/// The tree node makes its data with this constructor (SystemStateNode.Initialize).
		/// </summary>
		public SecSpreadData() : this(new Hashtable())
		{
		}

		/// <summary>
		/// Only stores the hashtable and fixes the column lists; no DataTable exists until
		/// SetParams runs.
		/// </summary>
		public SecSpreadData(Hashtable mDs2)
		{
			_mDs2 = mDs2;

			Type i = typeof(int);
			Type ll = typeof(long);
			Type s = typeof(string);
			Type c = typeof(char);
			Type d = typeof(double);

			_withDrawDllColumnNames = new string[]{"OrderNo", "BuySell" ,"Negdeal" ,"Balance" ,"WithdrawTime" ,"ID"};
			_tradeDllColumnNames = new string[]{"TradeNo", "OrderNo" , "CPOrderNo" , "TradeTime" ,"BuySell" , "Price" , "Quantity" ,"TradeType" , "ID" , "Period"};
			_orderDllColumnNames = new string[]{"OrderNo","OrderTime","Status","Negdeal","MktLimit","BuySell","SplitFlag","ImmCancel","Price","Quantity","Hidden","Balance","Period","WithdrawTime","ID"};
			_logTableColumnNames = new string[]{"EVDATE","Type","Time","Flags","ID","OrderNo","Price","Quantity","FirmCode"};
			// Types per log column: EVDATE, Type and Time are int, Flags is string, ID and OrderNo
			// are long, Price is double, Quantity is long, FirmCode is string.
			_logTableColumnTypes = new Type[]{i,i,i,s,ll,ll,d,ll,s};
		}


		public Hashtable DataSetVariant1
		{
			get { return _mDs1;}
		}

		public Hashtable DataSetVariant2
		{
			get { return _mDs1;}
		}

		public SecSpreadParams Params
		{
			// Null before SetParams; afterwards the cast succeeds, because SetParams accepts only
			// SecSpreadParams.
			get{return (SecSpreadParams)MBaseParams;}
		}

		private DataTable NewLogTable(string tableName)
		{
			return NewTable(tableName, _logTableColumnNames, _logTableColumnTypes);
		}

		private DataTable NewOrderTable(string tableName)
		{
			// Rows copied from _orderHistory (MData[2]) go into tables built here, so this schema
			// has to accept their ItemArray.
			return NewTable(tableName, Params.Tables[2]);
		}

		private DataTable NewTradeTable(string tableName)
		{
			return NewTable(tableName, Params.Tables[0]);
		}


		private DataTable NewTable(string tableName, string[] columnNames, Type[] columnTypes)
		{
			DataTable dt = new DataTable(tableName);
			
			for (int i=0; i<columnNames.Length; i++)
				dt.Columns.Add(new DataColumn(columnNames[i], columnTypes[i]));
			
			return dt;
		}

		/// <summary>
		/// Each column takes its name from SysName and its type from Type.GetType applied to the
		/// descriptor's type string.
		/// </summary>
		private DataTable NewTable(string tableName, TableParamsDesc asTable)
		{
			DataTable dt = new DataTable(tableName);
			
			for (int i=0; i<asTable.Columns.Length; i++)
				dt.Columns.Add(new DataColumn(asTable.Columns[i].SysName, Type.GetType(asTable.Columns[i].Type)));
			
			return dt;
		}

		private void ClearStacks()
		{	
			// Resets the matching state for this security and empties the log and both book sides,
			// so the next ParseTables replays from a blank state.
			MatchingTool.ClearSecurity(Params.SecName, "");
			LogTable.Clear();
			_asks.Clear();
			_bids.Clear();
		}

		private void AddToHistory(DataTable history, DataTable newData)
		{
			for (int i = 0; i < newData.Rows.Count; i++)
			{
				history.Rows.Add(newData.Rows[i].ItemArray);
			}
		}

		/// <summary>
		/// Returns a window around the first row whose colName equals searchVal; near an edge the
		/// window shifts so up to recBefore+recAfter+1 rows still show. With 20 rows, a match at
		/// index 2 and 5/5, rows 0-10 are returned; a match at 18 gives rows 9-19. No match returns
		/// an empty array, and the column must hold boxed longs.
		/// </summary>
		private DataRow[] SelectInterval(DataTable dt, string colName, long searchVal, int recBefore, int recAfter)
		{
			int curRowInd = -1; // Cтрока, номерная колонка которой содержит значение searchVal
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if ((long)dt.Rows[i][colName] == searchVal) 
				{
					curRowInd = i;
					break;
				}
			}

			ArrayList intervalData = new ArrayList();
			if (curRowInd >= 0)
			{
				int startInd = 0;
				int endInd = dt.Rows.Count;
				if (curRowInd - recBefore < 0)
				{
					int notShownBefore = recBefore - curRowInd;
					endInd = Math.Min(dt.Rows.Count, curRowInd + recAfter + notShownBefore + 1);
				}											
				else if (dt.Rows.Count < curRowInd + recAfter + 1)
				{
					int notShownAfter = curRowInd + recAfter + 1 - dt.Rows.Count;
					startInd = Math.Max(0, curRowInd - recBefore - notShownAfter);
				}
				else
				{
					startInd = Math.Max(0, curRowInd - recBefore);
					endInd = Math.Min(dt.Rows.Count, curRowInd + recAfter + 1);
				}
				for (int i = startInd; i < endInd; i++) intervalData.Add(dt.Rows[i]);
			}

			return (DataRow[])intervalData.ToArray(typeof(DataRow));
		}

		public int GetMaxTableId(DataTable dt)
		{
			// Takes the last row's ID, so it relies on the rows being in ascending ID order; the
			// stored long is narrowed to int, and an empty table gives 0.
			return dt.Rows.Count > 0 ? (int)(long)dt.Rows[dt.Rows.Count - 1]["ID"] : 0;
		}

		public int GetMinTableId(DataTable dt)
		{
			return dt.Rows.Count > 0 ? (int)(long)dt.Rows[0]["ID"] : 0;
		}

		/// <summary>
		/// Scans from the second row; the first row dated `date` whose time exceeds `time` makes it
		/// return the previous row's ID. With times 100, 200 and 300 and time 250, it returns the
		/// ID of the 200 row. With no such row, it returns the last ID; with one row, that row's
		/// ID; with none, 0.
		/// </summary>
		public long GetMaxWithdrawIdBefore(int time, int date)
		{
			DataTable dt = _withDrawHistory;
			if (dt.Rows.Count == 0)
				return 0;
			else if (dt.Rows.Count == 1)
				return (long)dt.Rows[0]["ID"];
			else 
			{
				for (int i = 1; i < dt.Rows.Count; i++) 
					if ((int)dt.Rows[i]["EVDATE"] == date)
						if ((int)dt.Rows[i]["WithdrawTime"] > time) 
							return(long)dt.Rows[i-1]["ID"];

				return (long)dt.Rows[dt.Rows.Count - 1]["ID"];;
			}
		}

		/// <summary>
		/// Same search as GetMaxWithdrawIdBefore, using OrderTime in the order history.
		/// </summary>
		public long GetMaxOrderIdBefore(int time, int date)
		{
			DataTable dt = _orderHistory;
			if (dt.Rows.Count == 0)
				return 0;
			else if (dt.Rows.Count == 1)
				return (long)dt.Rows[0]["ID"];
			else 
			{
				for (int i = 1; i < dt.Rows.Count; i++) 
					if ((int)dt.Rows[i]["EVDATE"] == date)
						if ((int)dt.Rows[i]["OrderTime"] > time) 
							return(long)dt.Rows[i-1]["ID"];

				return (long)dt.Rows[dt.Rows.Count - 1]["ID"];;
			}
		}

		
		/// <summary>
		/// Same search as GetMaxWithdrawIdBefore, using TradeTime in the trade history.
		/// </summary>
		public long GetMaxTradeIdBefore(int time, int date)
		{
			DataTable dt = _tradeHistory;
			
			if (dt.Rows.Count == 0)
				return 0;
			else if (dt.Rows.Count == 1)
				return (long)dt.Rows[0]["ID"];
			else 
			{
				for (int i = 1; i < dt.Rows.Count; i++) 
					if ((int)dt.Rows[i]["EVDATE"] == date)
						if ((int)dt.Rows[i]["TradeTime"] > time)
							return((long)dt.Rows[i-1]["ID"]);

				return (long)dt.Rows[dt.Rows.Count - 1]["ID"];
			}
		}


		public int GetMinTradeId()
		{
			return GetMinTableId(_tradeHistory);
		}

		public int GetMaxTradeId()
		{
			return GetMaxTableId(_tradeHistory);
		}


		/// <summary>
		/// An empty table contributes 0, so the result is the largest last-row ID among the
		/// non-empty tables.
		/// </summary>
		public int GetMaxEventId()
		{
			int withdrawMaxId = GetMaxTableId(_withDrawHistory);
			int tradeMaxId = GetMaxTableId(_tradeHistory);
			int orderMaxId = GetMaxTableId(_orderHistory);

			return Math.Max(orderMaxId, Math.Max(tradeMaxId, withdrawMaxId));
		}

		/// <summary>
		/// An empty table contributes 0 here too, and 0 then becomes the minimum.
		/// </summary>
		public int GetMinEventId()
		{
			int orderMinId = GetMinTableId(_orderHistory);
			int tradeMinId = GetMinTableId(_tradeHistory);
			int withdrawMinId = GetMinTableId(_withDrawHistory);

			return Math.Min(orderMinId, Math.Min(tradeMinId, withdrawMinId));
		}

		/// <summary>
		/// Latest time among the last rows of the three tables, never lower than
		/// SecTradeTableParams.DayStart.
		/// </summary>
		public int GetMaxTime()
		{
			int orderTime = _orderHistory.Rows.Count > 0 ? (int)_orderHistory.Rows[_orderHistory.Rows.Count - 1]["OrderTime"] : 0;
			int tradeTime = _tradeHistory.Rows.Count > 0 ? (int)_tradeHistory.Rows[_tradeHistory.Rows.Count - 1]["TradeTime"] : 0;
			int withdrawTime = _withDrawHistory.Rows.Count > 0 ? (int)_withDrawHistory.Rows[_withDrawHistory.Rows.Count - 1]["WithDrawTime"] : 0;

			return Math.Max(Math.Max(SecTradeTableParams.DayStart, orderTime), Math.Max(tradeTime, withdrawTime));
		}

		public int GetEventTime(int eId)
		{
			// Tables are searched in the order orders, trades, withdrawals; the first match gives
			// its own time column, and no match returns 0.
			string selectString = string.Format("[ID] = {0}", eId);
			DataRow[] selectedRows = null;
			selectedRows = _orderHistory.Select(selectString);
			if (selectedRows.Length != 0) return (int)selectedRows[0]["OrderTime"];
			selectedRows = _tradeHistory.Select(selectString);
			if (selectedRows.Length != 0) return (int)selectedRows[0]["TradeTime"];
			selectedRows = _withDrawHistory.Select(selectString);
			if (selectedRows.Length != 0) return (int)selectedRows[0]["WithdrawTime"];
			return 0;
		}

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Produces one event record: the type code, the board read from column sbInd, the security
		/// name, then the chosen columns by index. Commas inside values become dots so they cannot
		/// split fields, and ';' ends the record.
		/// </summary>
		private string DataToString(DataRow dr, int[] cols, int sbInd, string tableType)
		{
			string res = tableType + "," + dr[sbInd].ToString().Trim()  + "," + Params.SecName + ",";
			for (int i=0; i < cols.Length; i++)
			{ 
				res += dr[cols[i]].ToString().Trim().Replace(",",".") + (i < cols.Length - 1 ? "," : ";");
			}
			return res;
		}

		/// <summary>
		/// Same field rules as DataToString, but columns are picked by name.
		/// </summary>
		private string DataRowToString(DataRow dr, string[] cols)
		{
			string res = "";
			for (int i=0; i < cols.Length; i++)
			{ 
				res += dr[cols[i]].ToString().Trim().Replace(",",".") + (i < cols.Length - 1 ? "," : ";");
			}
			return res;
		}

		private string OrderToString(DataRow oData)
		{
			// Codes 1, 2 and 3 mark order, trade and withdrawal, the same codes MakeEventsSequence
			// writes.
			return string.Format("1,{0},{1},", oData["SecBoard"].ToString().Trim(), Params.SecName) + DataRowToString(oData, _orderDllColumnNames);
		}

		private string TradeToString(DataRow tData)
		{
			return string.Format("2,{0},{1},", tData["SecBoard"].ToString().Trim(), Params.SecName) + DataRowToString(tData, _tradeDllColumnNames);
		}

		private string WithDrawToString(DataRow wData)
		{
			return string.Format("3,{0},{1},", wData["SecBoard"].ToString().Trim(), Params.SecName) + DataRowToString(wData, _withDrawDllColumnNames);
		}

		/// <summary>
		/// Chooses which table's head row comes next, with ID 0 meaning the table is exhausted.
		/// First, any head dated later than another live head is set aside, so earlier dates go
		/// first. Among the remaining heads, the smallest ID wins. For example, withdrawal ID 10 on
		/// date 5 beats order ID 7 on date 6 because its date is earlier.
		/// </summary>
		private EventType ResolveQueue(long wId, int wDate, long oId, int oDate, long tId, int tDate)
		{
			if ((wDate > oDate && oDate != 0 && oId != 0) || (wDate > tDate && tDate != 0 && tId != 0)) wId = 0;
			if ((oDate > wDate && wDate != 0 && wId != 0) || (oDate > tDate && tDate != 0 && tId != 0)) oId = 0;
			if ((tDate > oDate && oDate != 0 && oId != 0) || (tDate > wDate && wDate != 0 && wId != 0)) tId = 0;
			if (wId == 0)
			{  // wid = 0
				if (tId == 0)  // tid = 0
					return EventType.Order;
				else
					if (oId == 0)  
						return EventType.Trade;
					else
						if (oId < tId)
						return EventType.Order;
					else
						return EventType.Trade;
			}
			else
			{ // wid != 0
				if (oId == 0)  // oId = 0
					if (wId == 0) 
						return EventType.Trade;
					else
						if (tId == 0) 
						return EventType.WithDraw;
					else
						if (wId < tId)
						return EventType.WithDraw;
					else
						return EventType.Trade;
				else // oId != 0
					if (tId == 0)
				{
					if (wId == 0)
						return EventType.Order;
					else						
						if (oId == 0)
						return EventType.WithDraw;
					else
						if (wId < oId)
						return EventType.WithDraw;
					else
						return EventType.Order;
				}
				else // tId != 0
				if (wId <= oId && wId <= tId)  
					return EventType.WithDraw;
				else
					if (tId <=  wId && tId <= oId) 
					return EventType.Trade;
				else
					return EventType.Order;
			}
		}

		private void CheckBoard(string newBoard)
		{
			// On the first sighting of a board, it registers the security on that board,
			// increments MatchingTool.Connections and re-sorts the list.
			if (_boards.BinarySearch(newBoard) < 0)
			{
				_boards.Add(newBoard);
				MatchingTool.Connections++;
				MatchingTool.AddSecurity(Params.SecName, newBoard);
				_boards.Sort();
			}
		}

		/// <summary>
		/// A three-way merge over the withdrawal, order and trade tables. Each row goes into
		/// LogTable, but only rows dated Params.CurData with an ID up to tillId are serialized for
		/// MatchingTool. Returns "Y" if any text was sent and "" otherwise.
		/// </summary>
		private string MakeEventsSequence(DataTable wT, DataTable oT, DataTable tT, long tillId)
		{ 
			int wI = 0, oI = 0, tI = 0; // текущие индексы в таблицах
			bool 
				Sec2Disp = false;
			string Sec2DispLine="";

			DataTable[] tables = new DataTable[]{wT, oT, tT};

			// Column positions default to 0 when a table has no column with that name.
			int[] idInds = new int[3];
			int[] dateInds = new int[3];
			int[] boardInds = new int[3];

			// Определение индексов колонок с данными в таблицах
			for (int i=0; i<3; i++) 
			{
				for (int j=0; j<tables[i].Columns.Count; j++)
				{
					if (tables[i].Columns[j].ColumnName.ToUpper().Equals("ID")) idInds[i] = j;
					if (tables[i].Columns[j].ColumnName.ToUpper().Equals("EVDATE")) dateInds[i] = j;
					if (tables[i].Columns[j].ColumnName.ToUpper().Equals("SECBOARD")) boardInds[i] = j;
				}
			}
			
			// Сохраняем индексы, по которым будем переносить данные из таблиц выгрузки истории торгов в ЛОГ
			int[] wCols = new int[_withDrawDllColumnNames.Length];
			// Maps each serialized field to its column position in each table, so rows can be read
			// by index inside the loop.
			for (int i=0; i<_withDrawDllColumnNames.Length; i++) 
			{
				for (int j = 0; j<wT.Columns.Count; j++)
				{
					if (_withDrawDllColumnNames[i].ToUpper().Equals(wT.Columns[j].ColumnName.ToUpper()))
					{
						wCols[i] = j;
					}
				}
			}
			
			int[] oCols = new int[_orderDllColumnNames.Length];
			for (int i=0; i<_orderDllColumnNames.Length; i++) 
			{
				for (int j = 0; j<oT.Columns.Count; j++)
				{
					if (_orderDllColumnNames[i].ToUpper().Equals(oT.Columns[j].ColumnName.ToUpper()))
					{
						oCols[i] = j;
					}
				}
			}
			
			int[] tCols = new int[_tradeDllColumnNames.Length];
			for (int i=0; i<_tradeDllColumnNames.Length; i++) 
			{
				for (int j = 0; j<tT.Columns.Count; j++)
				{
					if (_tradeDllColumnNames[i].ToUpper().Equals(tT.Columns[j].ColumnName.ToUpper()))
					{
						tCols[i] = j;
					}
				}
			}
			
			// Suspends notifications and constraint checks while many log rows are added;
			// EndLoadData restores them.
			LogTable.BeginLoadData();
			while (true)
			{
				// An exhausted table yields ID 0 and date 0, which ResolveQueue treats as absent.
				long w = wI < wT.Rows.Count ? (long)wT.Rows[wI][idInds[0]] : 0;
				long o = oI < oT.Rows.Count ? (long)oT.Rows[oI][idInds[1]] : 0;
				long t = tI < tT.Rows.Count ? (long)tT.Rows[tI][idInds[2]] : 0;

				int wD = wI < wT.Rows.Count ? (int)wT.Rows[wI][dateInds[0]] : 0;
				int oD = oI < oT.Rows.Count ? (int)oT.Rows[oI][dateInds[1]] : 0;
				int tD = tI < tT.Rows.Count ? (int)tT.Rows[tI][dateInds[2]] : 0;

				// Stops once all three tables are exhausted.
				if (w + o + t == 0) break;

				TranLogEntry tle;
				switch (ResolveQueue(w, wD, o, oD, t, tD))
				{
					case EventType.Order:
						// Every chosen row is logged, but only current-date rows up to tillId are
						// sent to matching.
						if (oD == Params.CurData && o <= tillId)
						{CheckBoard((string)oT.Rows[oI][boardInds[1]]);
							Sec2DispLine += DataToString(oT.Rows[oI], oCols, boardInds[1], "1");
						}
						tle = new TranLogEntry(EventType.Order, oT.Rows[oI]);
						LogTable.Rows.Add(tle.ToObjectArray());
						oI++;
						break;
					case EventType.Trade:
						if (tD == Params.CurData && t <= tillId)
						{
							CheckBoard((string)tT.Rows[tI][boardInds[2]]);
							Sec2DispLine += DataToString(tT.Rows[tI], tCols, boardInds[2], "2");
						}
						tle = new TranLogEntry(EventType.Trade, tT.Rows[tI]);
						LogTable.Rows.Add(tle.ToObjectArray());
						tI++;
						break;
					case EventType.WithDraw:
						if (wD == Params.CurData && w <= tillId)
						{
							CheckBoard((string)wT.Rows[wI][boardInds[0]]);
							Sec2DispLine += DataToString(wT.Rows[wI], wCols, boardInds[0], "3");
						}
						tle = new TranLogEntry(EventType.WithDraw, wT.Rows[wI]);
						LogTable.Rows.Add(tle.ToObjectArray());
						wI++;
						break;
					default:
						break;
				}
				// Flushes the text once it passes 1,000,000 characters, so the buffer stays
				// bounded and the loop continues with an empty one.
				if (Sec2DispLine.Length > 1000000)
				{
					Sec2Disp = true;
					MatchingTool.ProcessEvents(Sec2DispLine);
					Sec2DispLine = "";
				}
			}
			LogTable.EndLoadData();
			if (Sec2DispLine.Length > 0)
			{
				Sec2Disp = true;
				MatchingTool.ProcessEvents(Sec2DispLine);
			}

			return Sec2Disp ? "Y" : "";
		}


		/// <summary>
		/// Parses data as "OrderNo,Volume;" records, logging and skipping malformed ones. Each
		/// order number is looked up first in originData and then in newData. A matched row is
		/// copied with Quantity set to the returned volume, and an order found in neither is left
		/// out. The new table replaces originData through ref, in the order given by data.
		/// </summary>
		private void UpdateOrdersTable(string data, ref DataTable originData, DataTable newData)
		{
			DataTable req = new DataTable();
			req.Columns.Add("OrderNo", typeof(long));
			req.Columns.Add("Volume", typeof(long));


			string[] rows = data.Split(';');
			for (int i = 0; i < rows.Length; i++)
			{
				// A trailing ';' leaves one empty piece: "5,10;7,3;" splits into "5,10", "7,3" and
				// "", and the last is skipped.
				if (i == rows.Length - 1 && rows[i].Trim() == "") continue;
				string[] cols = rows[i].Split(',');
				try
				{
					if (cols.Length != 2) throw new Exception();

					DataRow dr = req.NewRow();
					dr["OrderNo"] = long.Parse(cols[0]);
					dr["Volume"] = long.Parse(cols[1]);
					req.Rows.Add(dr);
				}
				catch (Exception)
				{
					Log.Error(string.Format("Таблица котировок ({2},{3}). Ошибка парсинга ответа Matching.dll ({0},{1})", data, i, Params.SecName, Params.CurData));
				}
			}

			DataTable result = NewOrderTable(originData.TableName);

			for (int i = 0; i < req.Rows.Count; i++)
			{
				long reqOrderNo = (long)req.Rows[i]["OrderNo"];
				bool founded = false;
				for (int j = 0; j < originData.Rows.Count; j++)
				{
					if ((long)originData.Rows[j]["OrderNo"] == reqOrderNo) 
					{
						DataRow newRow = result.Rows.Add(originData.Rows[j].ItemArray);
						newRow["Quantity"] = (long)req.Rows[i]["Volume"];
						founded = true;
						break;
					}
				}
				if (founded) continue;
				for (int j = 0; j < newData.Rows.Count; j++)
				{
					if ((long)newData.Rows[j]["OrderNo"] == reqOrderNo) 
					{
						DataRow newRow = result.Rows.Add(newData.Rows[j].ItemArray);
						newRow["Quantity"] = (long)req.Rows[i]["Volume"];
						break;
					}
				}
			}

			originData = result;
		}

		private void ParseTables(DataTable wT, DataTable oT, DataTable tT, long tillId)
		{
			
			Log.Debug("BEFORE MakeEventsSequence");
			string secDispLine = MakeEventsSequence(wT, oT, tT, tillId);
			Log.Debug("AFTER MakeEventsSequence");
			// The books are rebuilt only when MakeEventsSequence sent events. A board's non-empty
			// list overwrites the one kept from an earlier board, so the last board with a
			// non-empty list is used.
			if (secDispLine != "") 
			{
				string askList = "";
				string bidList = "";
				for (int i = 0; i < _boards.Count; i++)
				{
					string curAskList = MatchingTool.GetAskList(Params.SecName, (string)_boards[i]);
					if (curAskList != "") askList = curAskList;

					string curBidList = MatchingTool.GetBidList(Params.SecName, (string)_boards[i]);
					if (curBidList != "") bidList = curBidList;
				}

				UpdateOrdersTable(askList, ref _asks, oT);
				UpdateOrdersTable(bidList, ref _bids, oT);
			}
		}

		public void ReInitialise()
		{
			ClearStacks();
			Initialise();
		}

		/// <summary>
		/// Replays the history from a cleared state, sending events only up to ID evId.
		/// </summary>
		public void CountData(long evId)
		{
			ClearStacks();
			ParseTables(_withDrawHistory, _orderHistory, _tradeHistory, evId);
		}

		private void Initialise()
		{
			// MData indexes: 0 is trades, 2 is orders, 3 is withdrawals, matching the
			// Params.Tables indexes used for the table schemas.
			_orderHistory = MData[2];
			_withDrawHistory = MData[3];
			_tradeHistory = MData[0];
		}

		/// <summary>
		/// Returns true without work when there are no params or in emulator mode, and false when
		/// the base update fails; otherwise it rebinds the tables and runs a pass with tillId 0.
		/// </summary>
		public override bool UpdateData()
		{
			if (Params == null) return true;
			if (Params.Mode == WorkMode.Emulator) return true;

			if (!base.UpdateData()) return false;

			_orderHistory = MData[2];
			_withDrawHistory = MData[3];
			_tradeHistory = MData[0];

			ParseTables(_withDrawHistory, _orderHistory, _tradeHistory, 0);

			return true;
		}

		public override void SetParams(BaseParams inParams)
		{
			if (!(inParams is SecSpreadParams))
			{
				ArgumentException ex = 
					new ArgumentException("Попытка передать в SecSpreadData.SetParams() аргумент, не являющийся SecSpreadParams.");
				throw ex;
			}

			// The base call must come first, so that Params resolves when NewOrderTable reads
			// Params.Tables.
			base.SetParams(inParams);

			_asks = NewOrderTable("Asks");
			_bids = NewOrderTable("Bids");

			LogTable = NewLogTable("LogTable");
			
			Initialise();
		}

		public object SecData
		{
			get
			{
				// Null before params are set; CurVariant 1 selects DataSetVariant1, and any other
				// value selects DataSetVariant2.
				if (MBaseParams == null)
					return null;
				else
					return (MBaseParams as SecSpreadParams).CurVariant == 1 ? DataSetVariant1 : DataSetVariant2;
			}
		}

		public override bool IsUpdatable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Snapshot copies of both book sides plus up to 11 trades around curEventId (5 before, 5
		/// after) found by SelectInterval; if curEventId is not a trade ID, "Trades" is empty.
		/// </summary>
		public void CreateDs1(long curEventId)
		{
			_mDs1.Clear();

			DataTable aT = NewOrderTable("");
			for (int i = 0; i < _asks.Rows.Count; i++) aT.Rows.Add(_asks.Rows[i].ItemArray);

			DataTable bT = NewOrderTable("");
			for (int i = 0; i < _bids.Rows.Count; i++) bT.Rows.Add(_bids.Rows[i].ItemArray);

			DataRow[] tradeIntervalData = SelectInterval(_tradeHistory, "ID", curEventId, 5, 5);
			DataTable tT = NewTradeTable("");
			int tradeRecCount = Math.Min(11, tradeIntervalData.Length);
			for (int i = 0; i < tradeRecCount; i++) tT.Rows.Add(tradeIntervalData[i].ItemArray);

			_mDs1.Add("Asks", aT);
			_mDs1.Add("Bids", bT);
			_mDs1.Add("Trades", tT);
		}

		/// <summary>
		/// One combined table with bids first, tagged 'B', then asks, tagged 'A'. _T is the last
		/// column, so the Count - 1 loops copy every other column by name.
		/// </summary>
		public void CreateDs2()
		{
			DataTable aT = NewOrderTable("");
			aT.Columns.Add(new DataColumn("_T", typeof(char)));
			aT.BeginLoadData();
			for (int i = 0; i < _bids.Rows.Count; i++)
			{
				DataRow newRow = aT.NewRow();
				newRow["_T"] = 'B';
				for (int j = 0; j < aT.Columns.Count - 1; j++)
					newRow[aT.Columns[j].ColumnName] = _bids.Rows[i][aT.Columns[j].ColumnName];
				aT.Rows.Add(newRow);
			}
			for (int i = 0; i < _asks.Rows.Count; i++)
			{
				DataRow newRow = aT.NewRow();
				newRow["_T"] = 'A';
				for (int j = 0; j < aT.Columns.Count - 1; j++)
					newRow[aT.Columns[j].ColumnName] = _asks.Rows[i][aT.Columns[j].ColumnName];
				aT.Rows.Add(newRow);
			}
			aT.EndLoadData();

			_mDs1.Add("TradesTable", aT);
		}
	}

}
