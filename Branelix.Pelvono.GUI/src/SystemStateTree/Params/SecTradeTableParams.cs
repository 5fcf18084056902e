/*
 * Serializable settings for a security's order and trade view. They name the security and board,
 * hold date, event id, time, step, mode, variant and layout proportions, and carry three table
 * descriptions for asks, bids and trades. The two-argument constructor fills the descriptions
 * through CreateTableDescription, while the parameterless one leaves them null. CopyTo writes all
 * of this into another instance, filling the description objects that instance already holds.
 */
using System;
using System.Xml.Serialization;
using Branelix.Tools.Components.TableControl;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Auxiliary;


namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	public class SecTradeTableParams : BaseParams
	{
		[XmlAttribute]
		public string SecName="";
		[XmlAttribute]
		public string BoardName="";
		/// <summary>
		/// Defaults to today's date in DateTimeFormat.DateToInt's integer form, evaluated when each
		/// instance is created.
		/// </summary>
		public int CurData=DateTimeFormat.DateToInt(DateTime.Now);
		public int CurEventId;
		public int CurTime;
		public int Step=1;
		public int StepCo;
		public WorkMode Mode=WorkMode.Real;

		public SecTableVisualProperties VisualProperties = new SecTableVisualProperties();

		public int CurVariant = 1;

		/// <summary>
		/// The four proportions default to 10, 30, 30 and 30, which sum to 100.
		/// </summary>
		public class SecTableVisualProperties
		{
			[XmlAttribute]
			public bool ShowTranLog = true;
			[XmlAttribute]
			public int LogProc = 10;
			[XmlAttribute]
			public int AsksProc = 30;
			[XmlAttribute]
			public int TradesProc = 30;
			[XmlAttribute]
			public int BidsProc = 30;

			/// <summary>
			/// Overwrites the target's fields in place rather than replacing the object, so
			/// references to the target stay valid.
			/// </summary>
			public void CopyTo(SecTableVisualProperties copy)
			{
				copy.ShowTranLog = ShowTranLog;
				copy.AsksProc = AsksProc;
				copy.BidsProc = BidsProc;
				copy.TradesProc = TradesProc;
				copy.LogProc = LogProc;
			}
		}

		public TableXmlDescription AsksTableDescription;
		public TableXmlDescription BidsTableDescription;
		public TableXmlDescription TradesTableDescription;

		/// <summary>
		/// Static and mutable, so it is shared by all instances.
		/// </summary>
		public static int DayStart = 90000;

		public SecTradeTableParams()
		{
		}
		/// <summary>
		/// Type names stored in Column.Type; TableParams and ChartData turn such strings into types
		/// with Type.GetType.
		/// </summary>
		private const string T_INT = "System.Int32";
		private const string T_STRING = "System.String";
		private const string T_CHAR = "System.Char";
		private const string T_DOUBLE = "System.Double";

		public void CreateTableDescription()
		{
			AsksTableDescription = new TableXmlDescription();
			// Index 0, ID, is the only asks column built with the first flag true; order number,
			// time, status flags, price, volume and owner codes follow.
			AsksTableDescription.DataColumns = new Column[17];
			AsksTableDescription.DataColumns[0] = new Column("ID", "ID", T_INT, true, false);
			AsksTableDescription.DataColumns[1] = new Column("Номер", "OrderNo", T_INT, false, false);
			AsksTableDescription.DataColumns[2] = new Column("Время", "OrderTime", T_INT, false, false);
			AsksTableDescription.DataColumns[3] = new Column("Статус", "Status", T_CHAR, false, false);
			AsksTableDescription.DataColumns[4] = new Column("Negdeal", "Negdeal", T_CHAR, false, false);
			AsksTableDescription.DataColumns[5] = new Column("MktLimit", "MktLimit", T_CHAR, false, false);
			AsksTableDescription.DataColumns[6] = new Column("BuySell", "BuySell", T_CHAR, false, false);
			AsksTableDescription.DataColumns[7] = new Column("SplitFlag", "SplitFlag", T_CHAR, false, false);
			AsksTableDescription.DataColumns[8] = new Column("ImmCancel", "ImmCancel", T_CHAR, false, false);
			AsksTableDescription.DataColumns[9] = new Column("Цена", "Price", T_DOUBLE, false, false);
			AsksTableDescription.DataColumns[10] = new Column("Объем", "Quantity", T_DOUBLE, false, false);
			AsksTableDescription.DataColumns[11] = new Column("Hidden", "Hidden", T_INT, false, false);
			AsksTableDescription.DataColumns[12] = new Column("Balance", "Balance", T_INT, false, false);
			AsksTableDescription.DataColumns[13] = new Column("Period", "Period", T_CHAR, false, false);
			AsksTableDescription.DataColumns[14] = new Column("Снятие", "WithdrawTime", T_INT, false, false);
			AsksTableDescription.DataColumns[15] = new Column("UserCode", "UserCode", T_STRING, false, false);
			AsksTableDescription.DataColumns[16] = new Column("FirmCode", "FirmCode", T_STRING, false, false);
			AsksTableDescription.VisibleColumnOrder = new string[5] { "OrderTime", "OrderNo", "Price", "Quantity", "UserID" };
			BidsTableDescription = new TableXmlDescription();
			// Bids are filled from Asks through TableXmlDescription.CopyTo instead of being built
			// column by column.
			AsksTableDescription.CopyTo(BidsTableDescription);
			TradesTableDescription = new TableXmlDescription();
			// Trades get their own 11-column layout, again with ID first and the only column
			// flagged true.
			TradesTableDescription.DataColumns = new Column[11];
			TradesTableDescription.DataColumns[0] = new Column("ID", "ID", T_INT, true, false);
			TradesTableDescription.DataColumns[1] = new Column("Номер", "TradeNo", T_INT, false, false);
			TradesTableDescription.DataColumns[2] = new Column("Номер Заявки", "OrderNo", T_INT, false, false);
			TradesTableDescription.DataColumns[3] = new Column("Время", "TradeTime", T_INT, false, false);
			TradesTableDescription.DataColumns[4] = new Column("CPOrderNo", "CPOrderNo", T_INT, false, false);
			TradesTableDescription.DataColumns[5] = new Column("Buy/Sell", "BuySell", T_CHAR, false, false);
			TradesTableDescription.DataColumns[6] = new Column("Цена", "Price", T_DOUBLE, false, false);
			TradesTableDescription.DataColumns[7] = new Column("Колво", "Quantity", T_INT, false, false);
			TradesTableDescription.DataColumns[8] = new Column("Тип", "TradeType", T_CHAR, false, false);
			TradesTableDescription.DataColumns[9] = new Column("UserCode", "UserCode", T_STRING, false, false);
			TradesTableDescription.DataColumns[10] = new Column("FirmCode", "FirmCode", T_STRING, false, false);
		}

		public SecTradeTableParams(string inSecCode, string inBoardName)
			: this()
		{
			// Sets the names and then builds fresh descriptions, so each instance made this way
			// has non-null Asks, Bids and Trades descriptions.
			SecName = inSecCode;
			BoardName = inBoardName;
			CreateTableDescription();
		}

		public override void CopyTo(BaseParams copy)
		{
			base.CopyTo(copy);
			// Accepts a SecTradeTableParams or a subclass of this instance's type; for any other
			// target only the BaseParams part is copied, by the call above.
			if (copy is SecTradeTableParams || copy.GetType().IsSubclassOf(GetType()))
			{
				base.CopyTo(copy);
				((SecTradeTableParams)copy).SecName = SecName;
				((SecTradeTableParams)copy).BoardName = BoardName;
				((SecTradeTableParams)copy).CurData = CurData;
				((SecTradeTableParams)copy).CurEventId = CurEventId;
				((SecTradeTableParams)copy).CurTime = CurTime;
				((SecTradeTableParams)copy).Step = Step;
				((SecTradeTableParams)copy).CurVariant = CurVariant;
				((SecTradeTableParams)copy).StepCo = StepCo;
				((SecTradeTableParams)copy).Mode = Mode;
				// The visual properties and the three descriptions are copied into objects the
				// target already holds, so the target needs non-null descriptions, such as one
				// made with the two-argument constructor.
				VisualProperties.CopyTo(((SecTradeTableParams)copy).VisualProperties);
				AsksTableDescription.CopyTo(((SecTradeTableParams)copy).AsksTableDescription);
				BidsTableDescription.CopyTo(((SecTradeTableParams)copy).BidsTableDescription);
				TradesTableDescription.CopyTo(((SecTradeTableParams)copy).TradesTableDescription);
			}
		}
	}
}
