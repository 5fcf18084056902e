/*
 * Builds the chart parameters for one security's spread view and handles the view once its data is
 * loaded. MakeParams describes four queries in a fixed order (trades, best quotes, orders,
 * withdrawals), then the series, the two panels and an axis-sync command that draw them. The
 * handlers read MData.Data as a DataTable array indexed in that same order. The zoom handler
 * totals the trades inside the visible time range into the bottom grid. The context-menu handler
 * turns the mouse position into a time for the quotation item, and the SetActive methods find a
 * row by ID and highlight its chart point.
 */
#region

using System;
using System.Data;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using SliChart.NET;
using Color=System.Drawing.Color;

#endregion

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Chart view that adds a one-row summary grid under the chart and a quotation item to the
	/// chart's popup menu; the table and series indices it uses must stay in step with MakeParams.
	/// </summary>
	public class SpreadView : ChartView
	{
		/// <summary>
		/// Time under the mouse when the popup menu last opened with a valid date, set just before
		/// the quotation item is shown so OnQuotationClick overrides can read it.
		/// </summary>
		protected DateTime QuotationTime { get; set; }
		/// <summary>
		/// Raised only while a SetActive method calls ChartSetActivePoint and cleared right after,
		/// so code reading it can tell a point change made here from one made by the user.
		/// </summary>
		protected bool IgnorePointActivate { get; set; }

		#region Designer generated code

    /// <summary>
    /// Summary grid: row 0 holds the headers set in the constructor and row 1 the totals written by
    /// the zoom handler.
    /// </summary>
    private global::Syncfusion.Windows.Forms.Grid.GridControl _gridControl;
	    /// <summary>
	    /// Docks the grid at the bottom with three columns and one data row, and subscribes the
	    /// zoom handler; the grid must exist before the constructor writes its header cells.
	    /// </summary>
	    private void InitializeComponent()
		{
      this._gridControl = new global::Syncfusion.Windows.Forms.Grid.GridControl();
      ((System.ComponentModel.ISupportInitialize)(this._gridControl)).BeginInit();
      this.SuspendLayout();
      // 
      // Chart
      // 
      this.Chart.Name = "Chart";
      this.Chart.Size = new global::System.Drawing.Size(335, 426);
      // 
      // ToolBar
      // 
      this.ToolBar.Name = "ToolBar";
      // 
      // _gridControl
      // 
      this._gridControl.ColCount = 3;
      this._gridControl.DefaultColWidth = 120;
      this._gridControl.Dock = global::System.Windows.Forms.DockStyle.Bottom;
      this._gridControl.Location = new global::System.Drawing.Point(27, 448);
      this._gridControl.Name = "_gridControl";
      this._gridControl.Properties.RowHeaders = false;
      this._gridControl.RowCount = 1;
      this._gridControl.Size = new global::System.Drawing.Size(709, 56);
      this._gridControl.SmartSizeBox = false;
      this._gridControl.TabIndex = 6;
      // 
      // SpreadView
      // 
      this.Controls.Add(this._gridControl);
      this.Name = "SpreadView";
      this.OnChangeZoomEvent += new Branelix.Pelvono.GUI.Container.Viewers.ChartView.ChangeZoomEvent(this.SpreadView_OnChangeZoomEvent);
      this.Controls.SetChildIndex(this.ToolBar, 0);
      this.Controls.SetChildIndex(this._gridControl, 0);
      ((System.ComponentModel.ISupportInitialize)(this._gridControl)).EndInit();
      this.ResumeLayout(false);

		}
		#endregion

	  /// <summary>
	  /// Popup item whose visibility and text are reset on every popup, depending on whether the
	  /// mouse is over a valid date.
	  /// </summary>
	  private readonly MenuItem _menuItemQuotation = new MenuItem();

	  public SpreadView()
		{
			// Must run first, because the following lines use Chart and _gridControl, which it
			// sets up.
			InitializeComponent();
			_menuItemQuotation.Text = "Котировки";
            _menuItemQuotation.Click += OnQuotationClick;
			// The item goes into the chart's own popup menu, so contextMenu_Popup controls it on
			// each opening.
			Chart.PopUp.MenuItems.Add(_menuItemQuotation);
			// Header cells in row 0: column 1 receives the sum of VALUE, column 2 the sum of
			// QUANTITY, and column 3 their ratio.
			_gridControl[0, 1].Text = "Объём";
			_gridControl[0, 2].Text = "Объём в лотах";
			_gridControl[0, 3].Text = "Средняя цена лота";
			// The grid stays read-only for the user; the zoom handler turns this off only while it
			// writes row 1.
			_gridControl.ReadOnly = true;
		}

		#region Параметры графика

		public const int ConstToday = 0; //Только для текущего дня
		public const int ConstHistory = 1; //Возможность указать период - дата начала / дата окончания

		/// <summary>
		/// Returns a SecSpreadParams carrying the SQL and column schema for four tables, plus the
		/// series, panels and commands. For aggregated requests it returns the bare params with no
		/// tables unless type is ConstToday. SQL is set only for ConstToday or ConstHistory; any
		/// other type leaves SqlAll unset while the columns and series are still built. showOrders
		/// decides whether the order and withdrawal series (indices 5 to 8) exist.
		/// </summary>
		public static ChartParams MakeParams(string secCode, string secBoard, DateTime fromDateTime, DateTime toDateTime, bool online, int type, bool agr, bool showOrders)
		{
			// Packs each date as Year*10000 + Month*100 + Day, so month 3 and day 5 add 305 after
			// the year times 10000; this matches the integer EVDATE and EntryDate columns compared
			// in the SQL.
			int nFromDate = fromDateTime.Year*10000+fromDateTime.Month*100+fromDateTime.Day;
			int nToDate = toDateTime.Year*10000+toDateTime.Month*100+toDateTime.Day;
			var newChartParams = new SecSpreadParams(secCode) {FormId = GlobalSettings.UniversalFormId, TargetId = "0"};
		    // Aggregated params for past days are returned before Tables is assigned, so callers
		    // get only the security code, FormId and TargetId.
		    if(agr&&type!=ConstToday)//Для агрегированных параметров за прошлые дни нет
			{
				return newChartParams;
			}
		  
			// Single quotes are doubled so the code can sit inside the quoted SQL literal;
			// trimming matches the TRIM(SECCODE) comparison.
			string secCodeSql = secCode.Trim().Replace("'", "''");
		   
			// The table order fixes the indices used elsewhere: 0 trades, 1 best quotes, 2 orders,
			// 3 withdrawals, as read by the zoom handler and the SetActive methods.
			newChartParams.Tables = new TableParamsDesc[4];
			newChartParams.Tables[0] = new TableParamsDesc();
			newChartParams.Tables[0].TableName = "Таблица сделок";
			// In history mode the online variant uses only the start date as a lower bound, while
			// the offline variant also caps EVDATE at the end date.
			if (type == ConstHistory)
			{
				if (online) {
                    // DATETIME is built as EVDATE*1000000 + TRADETIME, giving a 14-digit
                    // yyyyMMddHHmmss string even for morning times; a time of 93000 adds as
                    // 093000. StrToDateTime parses that layout.
                    newChartParams.Tables[0].SqlAll = "select SecBoard, ID, Cast(TRADETIME+1000000*EVDATE as varchar(14)) as DATETIME, PRICE, QUANTITY, VALUE, BUYSELL, TRADENO, ORDERNO, CPORDERNO, UserCode, CPUserCode, CPFirmCode,  TradeTime, EVDATE, TradeType, FirmCode, Period from FRC_TRADESView where TRIM(SECCODE) ='" + secCodeSql + "' and ((EVDATE>=" + nFromDate + ") and ID>0) order by EVDATE, ID";
				}
				else
				{
                    newChartParams.Tables[0].SqlAll = "select SecBoard, ID, Cast(TRADETIME+1000000*EVDATE as varchar(14)) as DATETIME, PRICE, QUANTITY, VALUE, BUYSELL, TRADENO, ORDERNO, CPORDERNO, UserCode, CPUserCode, CPFirmCode,  TradeTime, EVDATE, TradeType, FirmCode, Period from FRC_TRADESView where TRIM(SECCODE) ='" + secCodeSql + "' and ((EVDATE>=" + nFromDate + ") and ID>0 ) and  ((EVDATE<=" + nToDate + ")) order by EVDATE, ID";
				}
			}
			if (type == ConstToday)
			{
				// The today query builds the current date in the same packed yyyymmdd form inside
				// SQL, so the client clock is not used.
				newChartParams.Tables[0].SqlAll = "select SecBoard, ID, Cast(TRADETIME+1000000*EVDATE as varchar(14)) as DATETIME, PRICE, QUANTITY, VALUE, BUYSELL, TRADENO, ORDERNO, CPORDERNO, UserCode, CPUserCode, CPFirmCode, TradeTime, EVDATE, TradeType, FirmCode, Period from FRC_TRADESView where TRIM(SECCODE) ='" + secCodeSql + "' and ID>0 and EVDATE=EXTRACT (day from current_date)+EXTRACT (month from current_date)*100+EXTRACT (year from current_date)*10000 order by ID";
			}
            // Column names and types must match the select list, and the handlers cast cells to
            // these types: ID and QUANTITY as long, VALUE as double, BUYSELL as char, DATETIME as
            // string.
            newChartParams.Tables[0].Columns = new Column[18];

            newChartParams.Tables[0].Columns[0] = new Column("SecBoard", "SecBoard", "System.String", true, false);
            newChartParams.Tables[0].Columns[1] = new Column("ID", "ID", "System.Int64", true, false);
            newChartParams.Tables[0].Columns[2] = new Column("DATETIME", "DATETIME", "System.String", true, false);
            newChartParams.Tables[0].Columns[3] = new Column("PRICE", "PRICE", "System.Double", true, false);
            newChartParams.Tables[0].Columns[4] = new Column("QUANTITY", "QUANTITY", "System.Int64", true, false);
            newChartParams.Tables[0].Columns[5] = new Column("VALUE", "VALUE", "System.Double", true, false);
            newChartParams.Tables[0].Columns[6] = new Column("BUYSELL", "BUYSELL", "System.Char", true, false);
            newChartParams.Tables[0].Columns[7] = new Column("TRADENO", "TRADENO", "System.Int64", true, false);
            newChartParams.Tables[0].Columns[8] = new Column("ORDERNO", "ORDERNO", "System.Int64", true, false);
            newChartParams.Tables[0].Columns[9] = new Column("CPORDERNO", "CPORDERNO", "System.Int64", true, false);
            newChartParams.Tables[0].Columns[10] = new Column("UserCode", "UserCode", "System.String", true, false);
            newChartParams.Tables[0].Columns[11] = new Column("CPUserCode", "CPUserCode", "System.String", true, false);
            newChartParams.Tables[0].Columns[12] = new Column("CPFirmCode", "CPFirmCode", "System.String", true, false);
            newChartParams.Tables[0].Columns[13] = new Column("TradeTime", "TradeTime", "System.Int32", true, true);
            newChartParams.Tables[0].Columns[14] = new Column("EVDATE", "EVDATE", "System.Int32", true, true);
            newChartParams.Tables[0].Columns[15] = new Column("TradeType", "TradeType", "System.Char", true, false);
            newChartParams.Tables[0].Columns[16] = new Column("FirmCode", "FirmCode", "System.String", true, false);
			newChartParams.Tables[0].Columns[17] = new Column("Period", "Period", "System.Char", true, false);
			newChartParams.Tables[1] = new TableParamsDesc();
			newChartParams.Tables[1].TableName = "Таблица лучших предложений";

			if (type == ConstHistory)
			{
				if (online) {
                    // Best-quote rows exclude the SMAL board and are ordered by date and event
                    // number. Their DATETIME uses the same 14-digit packing as the trade table.
                    newChartParams.Tables[1].SqlAll = "select BESTASK, BESTBID, Cast(EntryDate*1000000 + EVTIME as varchar(14)) as DATETIME from FRC_SPREADVIEW where SECBOARD<>'SMAL' and TRIM(SECCODE) ='" + secCodeSql + "'  and ((EntryDate>=" + nFromDate + ")) order by EntryDate, EVNO";
				}
				else
				{
                    newChartParams.Tables[1].SqlAll = "select BESTASK, BESTBID, Cast(EntryDate*1000000 + EVTIME as varchar(14)) as DATETIME from FRC_SPREADVIEW where  SECBOARD<>'SMAL' and TRIM(SECCODE) ='" + secCodeSql + "'  and ((EntryDate>=" + nFromDate + ")) and ((EntryDate<=" + nToDate + ")) order by EntryDate, EVNO";
				}
			}
			if (type == ConstToday)
			{
                // Unlike the history queries, the today query also sorts by EVTIME before EVNO.
                newChartParams.Tables[1].SqlAll = "select BESTASK, BESTBID, Cast(EntryDate*1000000 + EVTIME as varchar(14)) as DATETIME from FRC_SPREADVIEW where  SECBOARD<>'SMAL' and TRIM(SECCODE) ='" + secCodeSql + "' and  EntryDate=EXTRACT (day from current_date)+EXTRACT (month from current_date)*100+EXTRACT (year from current_date)*10000 order by EntryDate, EVTIME, EVNO";
            }
            newChartParams.Tables[1].Columns = new Column[3];

			newChartParams.Tables[1].Columns[0] = new Column("BESTASK", "BESTASK", "System.Double", true, false);
			newChartParams.Tables[1].Columns[1] = new Column("BESTBID", "BESTBID", "System.Double", true, false);
			newChartParams.Tables[1].Columns[2] = new Column("DATETIME", "DATETIME", "System.String", true, false);

			newChartParams.Tables[2] = new TableParamsDesc();
			newChartParams.Tables[2].TableName = "Таблица заявок";
			if (type == ConstHistory)
			{
				if (online) {
                    // Order rows pack EVDATE with ORDERTIME into DATETIME, so they share the time
                    // axis of the trade series.
                    newChartParams.Tables[2].SqlAll = "select SecBoard, PRICE, BUYSELL, Cast(EVDATE*1000000 + ORDERTIME as varchar(14)) as DATETIME,  QUANTITY, ORDERNO, UserCode, ID, MKTLIMIT, OrderTime, Status, Negdeal, SplitFlag, ImmCancel, Hidden, Balance, WithdrawTime, FirmCode, Period, EVDATE from FRC_ORDERSView where TRIM(SECCODE) ='" + secCodeSql + "'  and  ((EVDATE>=" + nFromDate + ") and ID>0 ) order by EVDATE, ID";
				}
				else
				{
                    newChartParams.Tables[2].SqlAll = "select SecBoard, PRICE, BUYSELL, Cast(EVDATE*1000000 + ORDERTIME as varchar(14)) as DATETIME,  QUANTITY, ORDERNO, UserCode, ID, MKTLIMIT, OrderTime, Status, Negdeal, SplitFlag, ImmCancel, Hidden, Balance, WithdrawTime, FirmCode, Period, EVDATE from FRC_ORDERSView where TRIM(SECCODE) ='" + secCodeSql + "'  and ((EVDATE>=" + nFromDate + ") and ID>0 ) and  ((EVDATE<=" + nToDate + ")) order by EVDATE, ID";
				}
			}
			if (type == ConstToday)
			{
                newChartParams.Tables[2].SqlAll = "select SecBoard, PRICE, BUYSELL, Cast(EVDATE*1000000 + ORDERTIME as varchar(14)) as DATETIME,  QUANTITY, ORDERNO, UserCode, ID, MKTLIMIT, OrderTime, Status, Negdeal, SplitFlag, ImmCancel, Hidden, Balance, WithdrawTime, FirmCode, Period, EVDATE from FRC_ORDERSView where TRIM(SECCODE) ='" + secCodeSql + "' and ID>0 and EVDATE=EXTRACT (day from current_date)+EXTRACT (month from current_date)*100+EXTRACT (year from current_date)*10000 order by ID";
			}
            // SetActiveOrder reads ID and BUYSELL from this table by index 2, so those columns
            // must stay long and char.
            newChartParams.Tables[2].Columns = new Column[20];

            newChartParams.Tables[2].Columns[0] = new Column("SecBoard", "SecBoard", "System.String", true, false);
            newChartParams.Tables[2].Columns[1] = new Column("PRICE", "PRICE", "System.Double", true, false);
            newChartParams.Tables[2].Columns[2] = new Column("BUYSELL", "BUYSELL", "System.Char", true, false);
            newChartParams.Tables[2].Columns[3] = new Column("DATETIME", "DATETIME", "System.String", true, false);
            newChartParams.Tables[2].Columns[4] = new Column("QUANTITY", "QUANTITY", "System.Int64", true, false);
            newChartParams.Tables[2].Columns[5] = new Column("ORDERNO", "ORDERNO", "System.Int64", true, false);
            newChartParams.Tables[2].Columns[6] = new Column("UserCode", "UserCode", "System.String", true, false);
            newChartParams.Tables[2].Columns[7] = new Column("ID", "ID", "System.Int64", true, false);
            newChartParams.Tables[2].Columns[8] = new Column("MKTLIMIT", "MKTLIMIT", "System.Char", true, false);
            newChartParams.Tables[2].Columns[9] = new Column("OrderTime", "OrderTime", "System.Int32", true, true);
            newChartParams.Tables[2].Columns[10] = new Column("Status", "Status", "System.Char", true, false);
            newChartParams.Tables[2].Columns[11] = new Column("Negdeal", "Negdeal", "System.Char", true, false);
            newChartParams.Tables[2].Columns[12] = new Column("SplitFlag", "SplitFlag", "System.Char", true, false);
            newChartParams.Tables[2].Columns[13] = new Column("ImmCancel", "ImmCancel", "System.Char", true, false);
            newChartParams.Tables[2].Columns[14] = new Column("Hidden", "Hidden", "System.Int64", true, false);
            newChartParams.Tables[2].Columns[15] = new Column("Balance", "Balance", "System.Int64", true, false);
            newChartParams.Tables[2].Columns[16] = new Column("WithdrawTime", "WithdrawTime", "System.Int32", true, true);
            newChartParams.Tables[2].Columns[17] = new Column("FirmCode", "FirmCode", "System.String", true, false);
            newChartParams.Tables[2].Columns[18] = new Column("Period", "Period", "System.Char", true, false);
            newChartParams.Tables[2].Columns[19] = new Column("EVDATE", "EVDATE", "System.Int32", true, true);
            newChartParams.Tables[3] = new TableParamsDesc();
            newChartParams.Tables[3].TableName = "Таблица снятий";

            if (type == ConstHistory)
            {
                if (online) {
                    // Withdrawal rows pack EVDATE with WITHDRAWTIME, placing each point at its
                    // withdrawal time. SetActiveWithDraw reads this table by index 3.
                    newChartParams.Tables[3].SqlAll = "select SecBoard, PRICE, BUYSELL, Cast(EVDATE*1000000 + WITHDRAWTIME as varchar(14)) as DATETIME,  BALANCE, ORDERNO, UserCode, ID, MKTLIMIT, EVDATE, WithdrawTime, Negdeal from FRC_WITHDRAWSView where TRIM(SECCODE) ='" + secCodeSql + "' and ID>0  and  ((EVDATE>=" + nFromDate + ")) order by EVDATE, ID";
                }
                else {
                    newChartParams.Tables[3].SqlAll = "select SecBoard, PRICE, BUYSELL, Cast(EVDATE*1000000 + WITHDRAWTIME as varchar(14)) as DATETIME,  BALANCE, ORDERNO, UserCode, ID, MKTLIMIT, EVDATE, WithdrawTime, Negdeal from FRC_WITHDRAWSView where TRIM(SECCODE) ='" + secCodeSql + "' and ID>0  and  ((EVDATE>=" + nFromDate + ")) and ((EVDATE<=" + nToDate + ")) order by EVDATE, ID";
                }
            }
            if (type == ConstToday)
            {
                newChartParams.Tables[3].SqlAll = "select SecBoard, PRICE, BUYSELL, Cast(EVDATE*1000000 + WITHDRAWTIME as varchar(14)) as DATETIME,  BALANCE, ORDERNO, UserCode, ID, MKTLIMIT, EVDATE, WithdrawTime, Negdeal from FRC_WITHDRAWSView where TRIM(SECCODE) ='" + secCodeSql + "' and ID>0  and EVDATE=EXTRACT (day from current_date)+EXTRACT (month from current_date)*100+EXTRACT (year from current_date)*10000  order by ID";
            }
            newChartParams.Tables[3].Columns = new Column[12];
            newChartParams.Tables[3].Columns[0] = new Column("SecBoard", "SecBoard", "System.String", true, false);
            newChartParams.Tables[3].Columns[1] = new Column("PRICE", "PRICE", "System.Double", true, false);
            newChartParams.Tables[3].Columns[2] = new Column("BUYSELL", "BUYSELL", "System.Char", true, false);
            newChartParams.Tables[3].Columns[3] = new Column("DATETIME", "DATETIME", "System.String", true, false);
            newChartParams.Tables[3].Columns[4] = new Column("Balance", "Balance", "System.Int64", true, false);
            newChartParams.Tables[3].Columns[5] = new Column("ORDERNO", "ORDERNO", "System.Int64", true, false);
            newChartParams.Tables[3].Columns[6] = new Column("UserCode", "UserCode", "System.String", true, false);
            newChartParams.Tables[3].Columns[7] = new Column("ID", "ID", "System.Int64", true, false);
            newChartParams.Tables[3].Columns[8] = new Column("MKTLIMIT", "MKTLIMIT", "System.Char", true, false);
            newChartParams.Tables[3].Columns[9] = new Column("EVDATE", "EVDATE", "System.Int32", true, true);
            newChartParams.Tables[3].Columns[10] = new Column("WithdrawTime", "WithdrawTime", "System.Int32", true, true);
            newChartParams.Tables[3].Columns[11] = new Column("Negdeal", "Negdeal", "System.Char", true, false);
            // Five series are always built (buys, sells, volume, best ask, best bid); showOrders
            // adds four more at fixed indices 5 to 8, which SetActiveOrder and SetActiveWithDraw
            // address directly.
            if (showOrders)
				newChartParams.SeriesArr = new Series[9];
		    else
                newChartParams.SeriesArr = new Series[5];

			// The third constructor argument matches the index of the table whose columns the
			// series uses: 0 for trades, 1 for quotes, 2 for orders, 3 for withdrawals.
			newChartParams.SeriesArr[0] = new Series("DATETIME", "PRICE", 0, true);
			newChartParams.SeriesArr[0].ColorC = 1;
			newChartParams.SeriesArr[0].WidthLw = 0;
			newChartParams.SeriesArr[0].WidthW = 8;
			newChartParams.SeriesArr[0].Panel = 0;
			newChartParams.SeriesArr[0].Legend = @"Покупки";
			// Splits trades into two series by BUYSELL, so SetActiveTrade picks series 0 for 'B'
			// and 1 for anything else.
			newChartParams.SeriesArr[0].Where = @"BUYSELL=""B""";
			// The tooltip shows the counterparty firm before the own firm for buys; the sell
			// series below reverses that order.
			newChartParams.SeriesArr[0].Tr =
				@"""Сделка № ""&Format(""%.0f"",TRADENO)&Format(""\n%d/%m/%y %XT"", DATETIME)&""\n""&CPFirmCode&"">""&FirmCode&Format(""\nЦена: %.4f"",PRICE)&Format(""\nОбъём: %u"",QUANTITY)";
			// Tt emits semicolon-separated fields in the same order as the nine named columns of
			// Panels[0].TableTitle: date and time, price, quantity, the three numbers, then the
			// two firm codes.
			newChartParams.SeriesArr[0].Tt = @"Format(""%d/%m/%y;%XT"", DATETIME)&Format("";%.4f"",PRICE)&Format("";%u"",QUANTITY)&"";""&Format(""%d"",TRADENO)&"";""&Format(""%d"",ORDERNO)&"";""&Format(""%d"",CPORDERNO)&"";""&FirmCode&"";""&CPFirmCode";

			newChartParams.SeriesArr[1] = new Series("DATETIME", "PRICE", 0, true);
			newChartParams.SeriesArr[1].ColorC = 2;
			newChartParams.SeriesArr[1].WidthLw = 0;
			newChartParams.SeriesArr[1].WidthW = 8;
			newChartParams.SeriesArr[1].Panel = 0;
			newChartParams.SeriesArr[1].Legend = @"Продажи";
			newChartParams.SeriesArr[1].Where = @"BUYSELL=""S""";
			newChartParams.SeriesArr[1].Tr =
				@"""Сделка № ""&Format(""%.0f"",TRADENO)&Format(""\n%d/%m/%y %XT"", DATETIME)&""\n""&FirmCode&"">""&CPFirmCode&Format(""\nЦена: %.4f"",PRICE)&Format(""\nОбъём: %u"",QUANTITY)";
			newChartParams.SeriesArr[1].Tt = @"Format(""%d/%m/%y;%XT"", DATETIME)&Format("";%.4f"",PRICE)&Format("";%u"",QUANTITY)&"";""&Format(""%d"",TRADENO)&"";""&Format(""%d"",ORDERNO)&"";""&Format(""%d"",CPORDERNO)&"";""&FirmCode&"";""&CPFirmCode";

			// Volume is drawn as simple candles in panel 1, and the tooltip fills in each candle's
			// time span, summed height and trade count.
			newChartParams.SeriesArr[2] = new Series("DATETIME", "QUANTITY", 0, true);
			newChartParams.SeriesArr[2].WidthLw = 0;
			newChartParams.SeriesArr[2].Panel = 1;
			newChartParams.SeriesArr[2].Legend = @"Объёмы сделок";
			newChartParams.SeriesArr[2].Candle = Series.CandleSimple;
			newChartParams.SeriesArr[2].ColorC = 15;
			newChartParams.SeriesArr[2].Tr = @"""[CandleLeft%XT]--[CandleRight%XT]\n"+
				@"Суммарный объём=[CandleHigh]\n"+@"Число сделок=[CandleCount]""";

			// Best ask and best bid read table 1 and are drawn in the price panel, so the spread
			// appears around the trade points.
			newChartParams.SeriesArr[3] = new Series("DATETIME", "BESTASK", 1, true);
			newChartParams.SeriesArr[3].WidthW = 0;
			newChartParams.SeriesArr[3].ColorFc = 13;
			newChartParams.SeriesArr[3].ColorLc = 2;
			newChartParams.SeriesArr[3].Fd = 3;
			newChartParams.SeriesArr[3].Lp = 2;
			newChartParams.SeriesArr[3].Panel = 0;
			newChartParams.SeriesArr[3].Legend = @"Лучший Ask";

			newChartParams.SeriesArr[4] = new Series("DATETIME", "BESTBID", 1, true);
			newChartParams.SeriesArr[4].ColorFc = 10;
			newChartParams.SeriesArr[4].ColorLc = 1;
			newChartParams.SeriesArr[4].WidthW = 0;
			newChartParams.SeriesArr[4].Fd = 4;
			newChartParams.SeriesArr[4].Lp = 2;
			newChartParams.SeriesArr[4].Panel = 0;
			newChartParams.SeriesArr[4].Legend = @"Лучший Bid";

			if (showOrders)
			{
				// Order series read table 2 and, like the withdrawal series, keep only limit
				// orders (MKTLIMIT "L"), split by side.
				newChartParams.SeriesArr[5] = new Series("DATETIME", "PRICE", 2, true);
				newChartParams.SeriesArr[5].ColorC = 1;
				newChartParams.SeriesArr[5].WidthLw = 0;
				newChartParams.SeriesArr[5].S = 7;
				newChartParams.SeriesArr[5].WidthW = 8;
				newChartParams.SeriesArr[5].Panel = 0;
				newChartParams.SeriesArr[5].Legend = @"Заявки покупателей";
				newChartParams.SeriesArr[5].Where = @"((BUYSELL=""B"") and (MKTLIMIT=""L""))";
				newChartParams.SeriesArr[5].Tr =
					@"""Заявка № ""&Format(""%.0f"",ORDERNO)&Format(""\n%d/%m/%y %XT"", DATETIME)&""\n""&UserCode&Format(""\nЦена: %.4f"",PRICE)&Format(""\nОбъём: %u"",QUANTITY)";

				newChartParams.SeriesArr[6] = new Series("DATETIME", "PRICE", 2, true);
				newChartParams.SeriesArr[6].ColorC = 2;
				newChartParams.SeriesArr[6].WidthLw = 0;
				newChartParams.SeriesArr[6].S = 7;
				newChartParams.SeriesArr[6].WidthW = 8;
				newChartParams.SeriesArr[6].Panel = 0;
				newChartParams.SeriesArr[6].Legend = @"Заявки продавцов";
				newChartParams.SeriesArr[6].Where = @"((BUYSELL=""S"") and (MKTLIMIT=""L""))";
				// The sell-order series reuses the buy-order tooltip, since both show the same
				// fields.
				newChartParams.SeriesArr[6].Tr = newChartParams.SeriesArr[5].Tr;


				// Withdrawal series read table 3, and their tooltip shows Balance in place of
				// QUANTITY.
				newChartParams.SeriesArr[7] = new Series("DATETIME", "PRICE", 3, true);
				newChartParams.SeriesArr[7].ColorC = 1;
				newChartParams.SeriesArr[7].WidthLw = 0;
				newChartParams.SeriesArr[7].S = 8;
				newChartParams.SeriesArr[7].WidthW = 8;
				newChartParams.SeriesArr[7].Panel = 0;
				newChartParams.SeriesArr[7].Legend = @"Снятие покупатилей";
				newChartParams.SeriesArr[7].Where = @"((BUYSELL=""B"") and (MKTLIMIT=""L""))";
				newChartParams.SeriesArr[7].Tr = @"""Снятие заявки № ""&Format(""%.0f"",ORDERNO)&Format(""\n%d/%m/%y %XT"", DATETIME)&""\n""&UserCode&Format(""\nЦена: %.4f"",PRICE)&Format(""\nОбъём: %u"",Balance)";
				
				newChartParams.SeriesArr[8] = new Series("DATETIME", "PRICE", 3, true);
				newChartParams.SeriesArr[8].ColorC = 2;
				newChartParams.SeriesArr[8].WidthLw = 0;
				newChartParams.SeriesArr[8].S = 8;
				newChartParams.SeriesArr[8].WidthW = 8;
				newChartParams.SeriesArr[8].Panel = 0;
				newChartParams.SeriesArr[8].Legend = @"Снятие продавцов";
				newChartParams.SeriesArr[8].Where = @"((BUYSELL=""S"") and (MKTLIMIT=""L""))";
				newChartParams.SeriesArr[8].Tr = newChartParams.SeriesArr[7].Tr;
			}

			// Panel 0 holds prices and panel 1 volumes; series refer to them through their Panel
			// index.
			newChartParams.Panels = new PanelDesc[2];

			newChartParams.Panels[0] = new PanelDesc();
			newChartParams.Panels[0].Name = "SpreadPanel";
			// The title shows only the start date for online history, since that query has no end
			// bound.
			if (type == ConstHistory)
			{
				if (online)
				{
					newChartParams.Title = @"Спред" + @" для " + secCode + @" с " +
					                       fromDateTime.ToShortDateString();
				}
				else
				{
					newChartParams.Title = @"Спред" + @" для " + secCode + @" с " +
					                       fromDateTime.ToShortDateString() + @" по " +
					                       toDateTime.ToShortDateString();
				}
			}
			if (type == ConstToday)
			{
				newChartParams.Title = @"Спред" + @" для " + secCode + @" сегодня";
			}
			newChartParams.Panels[0].XAxis.IsDateTime = true;
			newChartParams.Panels[0].YAxis.Title = @"цена";
			newChartParams.Panels[0].AutoScale = 7;
			newChartParams.Panels[0].TableTitle = @";Дата;Время;Цена;Объём;Номер сделки;Номер заявки;Номер встречной трзаявки;Код трейдера;Код трейдера контрагента";
			newChartParams.Panels[0].HGrid = 1;
			newChartParams.Panels[0].VGrid = 1;
			newChartParams.Panels[0].FullName = @"Спред";

			newChartParams.Panels[1] = new PanelDesc();
			newChartParams.Panels[1].Name = @"VolumePanel";
			newChartParams.Panels[1].YAxis.Title = @"Объём";
			newChartParams.Panels[1].XAxis.IsDateTime = true;
			newChartParams.Panels[1].XAxis.Visible = false;
			newChartParams.Panels[1].AutoScale = 4;
			newChartParams.Panels[1].FullName = @"Объёмы сделок";

			// Sets a 3:1 height ratio between the price panel and the volume panel.
			newChartParams.PanelsHeight = new[] {3, 1}; ;
			newChartParams.PanelsWidth = new[] {1};

			newChartParams.Commands = new string[1];
			// Links the X axes of the two panels by name, so zooming or scrolling one keeps the
			// volume panel aligned with prices.
			newChartParams.Commands[0] = "#SyncAxis " + newChartParams.Panels[0].Name + ".XAxis " + newChartParams.Panels[1].Name + ".XAxis";
			return newChartParams;
		}

		#endregion

		/// <summary>
		/// Parses a 14-character yyyyMMddHHmmss string such as the DATETIME column; a shorter
		/// string or non-digits make Substring or int.Parse throw.
		/// </summary>
		protected DateTime StrToDateTime(string str)
		{
			DateTime dtRet = new DateTime(int.Parse(str.Substring(0, 4)), int.Parse(str.Substring(4, 2)), int.Parse(str.Substring(6, 2)),
							  int.Parse(str.Substring(8, 2)), int.Parse(str.Substring(10, 2)), int.Parse(str.Substring(12, 2)));
			return dtRet;
		}

		/// <summary>
		/// Refreshes grid row 1 for the visible range. It reads the zoom X bounds, converts each to
		/// a date and time, then sums QUANTITY and VALUE over trade rows whose DATETIME falls
		/// inside the range, including both ends. Example: rows of 10 lots worth 1000 and 30 lots
		/// worth 3300 give 4300.00, 40 and an average of 107.50.
		/// </summary>
		private void SpreadView_OnChangeZoomEvent(object sender)
		{
			CheckPanel(0);
			double minX = 0, maxX = 0, minY = 0, maxY = 0;
			Chart.ChartGetZoom(ref minX, ref maxX, ref minY, ref maxY);
			// Puts the bounds in ascending order so the range test below works whichever way the
			// zoom was dragged.
			if (minX > maxX)
			{
				double temp = minX;
				minX = maxX;
				maxX = temp;
			}
			DataTable dt = ((DataTable[])MData.Data)[0];
			int nDate = 0;
			int nTime = 0;
			int x = (int)minX;
			// Converts a chart X value into a packed date (yyyymmdd) and time (hhmmss); a
			// non-positive date means the X value maps to no valid date, so every cell shows the
			// undefined marker.
			TSliChart.CL_UtilGetDatetime(x, ref nDate, ref nTime);
			if (nDate <= 0)
			{
				_gridControl.ReadOnly = false;
				_gridControl[1, 1].CellValue = "Неопр.";
				_gridControl[1, 2].CellValue = "Неопр.";
				_gridControl[1, 3].CellValue = "Неопр.";
				_gridControl.ReadOnly = true;
				return;
			}
			// Unpacks the integers by division; a time of 93015 gives 9 hours, 30 minutes and 15
			// seconds.
			var dtStart = new DateTime(nDate / 10000, (nDate / 100) % 100, nDate % 100,
										nTime / 10000, (nTime / 100) % 100, nTime % 100);
			x = (int)maxX;
			TSliChart.CL_UtilGetDatetime(x, ref nDate, ref nTime);
			if (nDate <= 0)
			{
				_gridControl.ReadOnly = false;
				_gridControl[1, 1].CellValue = "Неопр.";
				_gridControl[1, 2].CellValue = "Неопр.";
				_gridControl[1, 3].CellValue = "Неопр.";
				_gridControl.ReadOnly = true;
				return;
			}
			var dtEnd = new DateTime(nDate / 10000, (nDate / 100) % 100, nDate % 100,
										nTime / 10000, (nTime / 100) % 100, nTime % 100);
			long nvol = 0;
			double dvalue = 0;
			// Parses every row's DATETIME on each zoom, so the cost grows with the number of
			// trades in table 0.
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if (StrToDateTime((string)dt.Rows[i]["DATETIME"]) >= dtStart && StrToDateTime((string)dt.Rows[i]["DATETIME"]) <= dtEnd)
				{
					nvol += (long)dt.Rows[i]["QUANTITY"];
					dvalue += (double)dt.Rows[i]["VALUE"];
				}
			}
			_gridControl.ReadOnly = false;
			// With "#.00", a zero total prints as ".00", because the integer part is optional.
			_gridControl[1, 1].CellValue = dvalue.ToString("#.00");
			_gridControl[1, 2].CellValue = nvol;
			// The average is written only when some volume was found; otherwise the undefined
			// marker replaces a division by zero.
			if (nvol > 0)
				_gridControl[1, 3].CellValue = (dvalue / nvol).ToString("#.00");
			else
				_gridControl[1, 3].CellValue = "Неопр.";
			_gridControl.ReadOnly = true;
		}

		/// <summary>
		/// Converts the mouse position into chart coordinates and its X into a date and time. If no
		/// valid date results, the separator and quotation item are hidden and the base popup logic
		/// is skipped; otherwise the base runs first, and then the item is shown, labelled with
		/// that time, and the time is stored.
		/// </summary>
		protected override void contextMenu_Popup(object sender, EventArgs e)
		{
			System.Drawing.Point ptMouse = new System.Drawing.Point();
			ptMouse = Control.MousePosition;
			ptMouse = Chart.PointToClient(ptMouse);
			int mouseX = ptMouse.X, mouseY = ptMouse.Y;
			double realX = 0, realY = 0, realW = 0;
			Chart.ChartScreenToReal(mouseX, mouseY, ref realX, ref realY, ref realW);
			int nDate = 0;
			int nTime = 0;
			int x = (int)realX;
			TSliChart.CL_UtilGetDatetime(x, ref nDate, ref nTime);
			if (nDate <= 0)
			{
				MenuItemDelimiter1.Visible = false;
				_menuItemQuotation.Visible = false;
				return;
			}
			var curTime = new DateTime(nDate / 10000, (nDate / 100) % 100, nDate % 100,
										nTime / 10000, (nTime / 100) % 100, nTime % 100);

			base.contextMenu_Popup(sender, e);

			MenuItemDelimiter1.Visible = true;
			_menuItemQuotation.Visible = true;
            _menuItemQuotation.Text = "Котировки на " + curTime;
            // Stored only on the valid-date path, so QuotationTime keeps its previous value when
            // the menu opens over an invalid position.
            QuotationTime = curTime;
		}

        /// <summary>
        /// Empty hook run when the quotation item is clicked; a subclass acts on QuotationTime
        /// here.
        /// </summary>
        protected virtual void OnQuotationClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Highlights the trade with the given ID in series 0 or 1 depending on BUYSELL, using the
		/// row index in table 0 as the point index. The scan does not stop at a match, so the last
		/// matching row wins. If no row matches, the point is -1 and series 1 is chosen.
		/// </summary>
		public void SetActiveTrade(long tradeId)
		{
			IgnorePointActivate = true;
			int nPos = -1;
			bool bBuy = false;
			DataTable dt = ((DataTable[])MData.Data)[0];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if ((long)dt.Rows[i]["ID"] == tradeId)
				{
					nPos = i;
					if (((char)dt.Rows[i]["BUYSELL"]).Equals('B'))
						bBuy = true;
					else
						bBuy = false;
				}
			}
			var info = new TSliChart.TPointInfo();
			if (bBuy)
				info.series = 0;
			else
				info.series = 1;
			info.point = nPos;
			Chart.ChartSetActivePoint(info, 0);
			IgnorePointActivate = false;
		}

		public void SetActiveOrder(long orderId)
		{
			IgnorePointActivate = true;
			int nPos = -1;
			bool bBuy = false;
			// The order table is read only if the loaded data has at least three tables; otherwise
			// the point stays -1.
			if (((DataTable[])MData.Data).Length > 2)
			{
				DataTable dt = ((DataTable[])MData.Data)[2];
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					if ((long)dt.Rows[i]["ID"] == orderId)
					{
						nPos = i;
						if (((char)dt.Rows[i]["BUYSELL"]).Equals('B'))
							bBuy = true;
						else
							bBuy = false;
					}
				}
			}
			var info = new TSliChart.TPointInfo();
			// Orders map to series 5 for buys and 6 otherwise; these exist only when MakeParams
			// ran with showOrders.
			if (bBuy)
				info.series = 5;
			else
				info.series = 6;
			info.point = nPos;
			Chart.ChartSetActivePoint(info, 0);
			IgnorePointActivate = false;
		}

		/// <summary>
		/// Works like SetActiveOrder on table 3, choosing withdrawal series 7 for buys and 8
		/// otherwise, and leaves the point at -1 when the table is absent or no ID matches.
		/// </summary>
		public void SetActiveWithDraw(long withDrawId)
		{
			IgnorePointActivate = true;
			int nPos = -1;
			bool bBuy = false;
			if (((DataTable[])MData.Data).Length > 3)
			{
				DataTable dt = ((DataTable[])MData.Data)[3];
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					if ((long)dt.Rows[i]["ID"] == withDrawId)
					{
						nPos = i;
						if (((char)dt.Rows[i]["BUYSELL"]).Equals('B'))
							bBuy = true;
						else
							bBuy = false;
					}
				}
			}
			var info = new TSliChart.TPointInfo();
			if (bBuy)
				info.series = 7;
			else
				info.series = 8;
			info.point = nPos;
			Chart.ChartSetActivePoint(info, 0);
			IgnorePointActivate = false;
		}
	}
}
