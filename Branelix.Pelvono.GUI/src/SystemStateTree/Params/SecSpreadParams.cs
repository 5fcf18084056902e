/*
 * Extends the chart parameters with one security's state: its name, current date, transaction and
 * event identifiers, time, event type, step settings and work mode. It also holds visual
 * properties and four table descriptions, for asks, bids, trades and a log. The one-string
 * constructor sets the name and then calls CreateTableDescription to build the column sets; the
 * parameterless constructor leaves all four descriptions null. CopyTo first runs the ChartParams
 * copy and then transfers this class's fields, copying visual properties and table descriptions
 * into objects the target already holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Tools.Components.TableControl;
using static Branelix.Pelvono.GUI.SystemStateTree.Params.SecTradeTableParams;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.SystemStateTree.Params
{
	/// <summary>
	/// Параметры графика цен
	/// </summary>
    public class SecSpreadParams : ChartParams
    {
        [XmlAttribute]
        public string SecName = "";
        /// <summary>
        /// Set from the current date when the instance is constructed, through
        /// DateTimeFormat.DateToInt, which defines the integer form.
        /// </summary>
        public int CurData = Branelix.Auxiliary.DateTimeFormat.DateToInt(DateTime.Now);
        public long CurTransId = 0;
        public long CurEventId = 0;
        public int CurTime = 0;
        public EventType CurEventType = EventType.Market;
        public int Step = 1;
        public int CurVariant = 1;
        public int StepCo = 0;
        public WorkMode Mode = WorkMode.Offline;
        public Branelix.Tools.Components.TableControl.TableXmlDescription AsksTableDescription;
        public Branelix.Tools.Components.TableControl.TableXmlDescription BidsTableDescription;
        public Branelix.Tools.Components.TableControl.TableXmlDescription TradesTableDescription;
        public Branelix.Tools.Components.TableControl.TableXmlDescription LogTableDescription;
        /// <summary>
        /// Created with the instance, unlike the four table descriptions below.
        /// </summary>
        public SecTableVisualProperties VisualProperties = new SecTableVisualProperties();

        /// <summary>
        /// Leaves the four table descriptions null; XmlSerializer uses this constructor, so they
        /// are filled only when the XML carries them.
        /// </summary>
        public SecSpreadParams()
        { }

        /// <summary>
        /// Replaces all four descriptions with new objects; calling it again discards any column or
        /// order changes made to the previous ones.
        /// </summary>
        public void CreateTableDescription()
        {
            this.AsksTableDescription = new TableXmlDescription();
            // Full .NET type names passed as each column's type.
            const string cTypeInt32 = "System.Int32";
            const string cTypeString = "System.String";
            const string cTypeChar = "System.Char";
            const string cTypeDouble = "System.Double";

            // Twenty columns. Each Column takes two names, a type name and two flags. In this
            // method the first flag is true only for the first column of each table, and the
            // second only for the time, date and DATETIME columns.
            this.AsksTableDescription.DataColumns = new Column[20];
            this.AsksTableDescription.DataColumns[0] = new Column("ID", "ID", cTypeInt32, true, false);
            this.AsksTableDescription.DataColumns[1] = new Column("Номер", "ORDERNO", cTypeInt32, false, false);
            this.AsksTableDescription.DataColumns[2] = new Column("Время", "OrderTime", cTypeInt32, false, true);
            this.AsksTableDescription.DataColumns[3] = new Column("Статус", "Status", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[4] = new Column("Negdeal", "Negdeal", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[5] = new Column("MktLimit", "MKTLIMIT", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[6] = new Column("BuySell", "BUYSELL", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[7] = new Column("SplitFlag", "SplitFlag", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[8] = new Column("ImmCancel", "ImmCancel", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[9] = new Column("Цена", "PRICE", cTypeDouble, false, false);
            this.AsksTableDescription.DataColumns[10] = new Column("Объем", "QUANTITY", cTypeDouble, false, false);
            this.AsksTableDescription.DataColumns[11] = new Column("Hidden", "Hidden", cTypeInt32, false, false);
            this.AsksTableDescription.DataColumns[12] = new Column("Balance", "Balance", cTypeInt32, false, false);
            this.AsksTableDescription.DataColumns[13] = new Column("Period", "Period", cTypeChar, false, false);
            this.AsksTableDescription.DataColumns[14] = new Column("Снятие", "WithdrawTime", cTypeInt32, false, true);
            this.AsksTableDescription.DataColumns[15] = new Column("UserCode", "UserCode", cTypeString, false, false);
            this.AsksTableDescription.DataColumns[16] = new Column("FirmCode", "FirmCode", cTypeString, false, false);
            this.AsksTableDescription.DataColumns[17] = new Column("DATETIME", "DATETIME", cTypeString, false, true);
            this.AsksTableDescription.DataColumns[18] = new Column("Дата", "EVDATE", cTypeInt32, false, true);
            this.AsksTableDescription.DataColumns[19] = new Column("SecBoard", "SecBoard", cTypeString, false, false);
            // Names columns by their second constructor argument, in the order given here; many
            // columns, such as ID and the single-character flags, are absent from this list.
            this.AsksTableDescription.VisibleColumnOrder = new string[] {"EVDATE",
                                                                         "OrderTime",
                                                                         "ORDERNO",
                                                                         "PRICE",
                                                                         "Quantity",
                                                                         "UserCode"};
            // Bids get a new description filled by copying asks, so they start with the same
            // twenty columns and the same order list.
            this.BidsTableDescription = new TableXmlDescription();
            this.AsksTableDescription.CopyTo(BidsTableDescription);


            this.TradesTableDescription = new TableXmlDescription();
            // Seventeen trade columns; the trade's own number and the order number are separate
            // columns, TRADENO and ORDERNO.
            this.TradesTableDescription.DataColumns = new Column[17];
            this.TradesTableDescription.DataColumns[0] = new Column("ID", "ID", cTypeInt32, true, false);
            this.TradesTableDescription.DataColumns[1] = new Column("Номер", "TRADENO", cTypeInt32, false, false);
            this.TradesTableDescription.DataColumns[2] = new Column("Номер Заявки", "ORDERNO", cTypeInt32, false, false);
            this.TradesTableDescription.DataColumns[3] = new Column("Время", "TradeTime", cTypeInt32, false, true);
            this.TradesTableDescription.DataColumns[4] = new Column("CPOrderNo", "CPORDERNO", cTypeInt32, false, false);
            this.TradesTableDescription.DataColumns[5] = new Column("Buy/Sell", "BUYSELL", cTypeChar, false, false);
            this.TradesTableDescription.DataColumns[6] = new Column("Цена", "PRICE", cTypeDouble, false, false);
            this.TradesTableDescription.DataColumns[7] = new Column("Колво", "QUANTITY", cTypeInt32, false, false);
            this.TradesTableDescription.DataColumns[8] = new Column("Тип", "TradeType", cTypeChar, false, false);
            this.TradesTableDescription.DataColumns[9] = new Column("UserCode", "UserCode", cTypeString, false, false);
            this.TradesTableDescription.DataColumns[10] = new Column("FirmCode", "FirmCode", cTypeString, false, false);
            this.TradesTableDescription.DataColumns[11] = new Column("DATETIME", "DATETIME", cTypeString, false, true);
            this.TradesTableDescription.DataColumns[12] = new Column("VALUE", "VALUE", cTypeDouble, false, false);
            this.TradesTableDescription.DataColumns[13] = new Column("CPUserCode", "CPUserCode", cTypeString, false, false);
            this.TradesTableDescription.DataColumns[14] = new Column("CPFirmCode", "CPFirmCode", cTypeString, false, false);
            this.TradesTableDescription.DataColumns[15] = new Column("Дата", "EVDATE", cTypeInt32, false, true);
            this.TradesTableDescription.DataColumns[16] = new Column("SecBoard", "SecBoard", cTypeString, false, false);
            // Twelve of the seventeen columns are listed, starting with EVDATE and ID.
            this.TradesTableDescription.VisibleColumnOrder = new string[] {"EVDATE",
                                                                           "ID",
                                                                           "TRADENO",
                                                                           "ORDERNO",
                                                                           "TradeTime",
                                                                           "CPORDERNO",
                                                                           "BUYSELL",
                                                                           "PRICE",
                                                                           "QUANTITY",
                                                                           "TradeType",
                                                                           "UserCode",
                                                                           "FirmCode"};
            this.LogTableDescription = new TableXmlDescription();
            // Nine log columns; unlike the other tables, the first column here is Type rather than
            // ID, and FirmCode is typed Int32.
            this.LogTableDescription.DataColumns = new Column[9];
            this.LogTableDescription.DataColumns[0] = new Column("Type", "Type", cTypeInt32, true, false);
            this.LogTableDescription.DataColumns[1] = new Column("Время", "Time", cTypeInt32, false, true);
            this.LogTableDescription.DataColumns[2] = new Column("Тип", "Flags", cTypeInt32, false, false);
            this.LogTableDescription.DataColumns[3] = new Column("ID", "ID", cTypeInt32, false, false);
            this.LogTableDescription.DataColumns[4] = new Column("OrderNo", "OrderNo", cTypeInt32, false, false);
            this.LogTableDescription.DataColumns[5] = new Column("Цена", "Price", cTypeDouble, false, false);
            this.LogTableDescription.DataColumns[6] = new Column("Колво", "Quantity", cTypeInt32, false, false);
            this.LogTableDescription.DataColumns[7] = new Column("FirmCode", "FirmCode", cTypeInt32, false, false);
            this.LogTableDescription.DataColumns[8] = new Column("Дата", "EVDATE", cTypeInt32, false, true);
            // Every log column except Type is listed.
            this.LogTableDescription.VisibleColumnOrder = new string[] {"EVDATE",
                                                                        "Time",
                                                                        "Flags",
                                                                        "ID",
                                                                        "OrderNo",
                                                                        "Price",
                                                                        "Quantity",
                                                                        "FirmCode"};
        }

        /// <summary>
        /// The passed code becomes SecName, then the four table descriptions are built, so
        /// instances made this way have what CopyTo needs.
        /// </summary>
        public SecSpreadParams(string inSecCode)
            : this()
        {
            this.SecName = inSecCode;
            CreateTableDescription();
        }

        /// <summary>
        /// The ChartParams copy runs before the type check, so a target that is a ChartParams but
        /// not a SecSpreadParams still receives the chart fields and nothing more.
        /// </summary>
        public override void CopyTo(BaseParams copy)
        {
            base.CopyTo(copy);
            if (!((copy is SecSpreadParams) || copy.GetType().IsSubclassOf(this.GetType()))) return;
            base.CopyTo(copy);
            SecSpreadParams target = copy as SecSpreadParams;
            if (target != null)
            {
                // CurTransId and CurEventType are not assigned below, so the target keeps its own
                // values for them.
                target.SecName = this.SecName;
                target.CurData = this.CurData;
                target.CurEventId = this.CurEventId;
                target.CurTime = this.CurTime;
                target.Step = this.Step;
                target.CurVariant = this.CurVariant;
                target.StepCo = this.StepCo;
                target.Mode = this.Mode;
                // Visual properties and all four table descriptions are copied into the target's
                // existing objects, so both instances must already hold them, as the one-string
                // constructor ensures.
                this.VisualProperties.CopyTo(target.VisualProperties);
                this.AsksTableDescription.CopyTo(target.AsksTableDescription);
                this.BidsTableDescription.CopyTo(target.BidsTableDescription);
                this.TradesTableDescription.CopyTo(target.TradesTableDescription);
                this.LogTableDescription.CopyTo(target.LogTableDescription);
            }
        }
    }
}
