/*
 * Loads, edits and saves one row of FRC_METRICS. The id constructor reads eleven columns,
 * including the official and blocked flags, which are set only there. InitEditFormat builds eight
 * rows, two of them combo boxes filled from FRC_INNERTABLES and FRC_VALUETYPES. ApplyUserChanges_
 * reads the rows back by index and parses the table and result-type ids. Save_ inserts or updates
 * by Id and then tells the metrics tree node to reload its table.
 */
using Branelix.Auxiliary;
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Tools.Components.ModifyControl.RowFormats;
using Branelix.Pelvono.GUI.SystemStateTree;
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;
using log4net;

namespace Branelix.Pelvono.GUI.Objects
{
    public class MetricData : ModifyObject
    {
        /// <summary>
        /// Key/Value lookup tables behind the two combo boxes; each InitEditFormat call queries
        /// them again and replaces them.
        /// </summary>
        public DataTable DtTables;
        public DataTable DtTypes;
        public readonly bool IsOfficial;
        public readonly bool IsBlocked;

        public string Name { get; set; }
        public int TableId { get; set; }
        /// <summary>
        /// These names match both the column aliases in the lookup queries and the field list
        /// passed with them.
        /// </summary>
        public const string KeyColumn = "Key";
        public const string ValueColumn = "Value";

        protected override void Init()
        {
            NewTitle = "Создание метрики";
            ChangeTitle = "Редактирование метрики";
            Title = "Редактор метрик";
        }

        public string Comment = "";
        public string EvType = "";
        public string Filter = "";
        public string Formula = "";        
        public string Format = "";
        public string Category = "";
        public int ResultType = 0;

        public MetricData(int id)
            : base(id)
        {

            string sql = string.Format("SELECT TableID, MetricName, cComment, EvType, Filter, Formula, ResultType, Format, Category, is_official, is_blocked "+
                "FROM FRC_METRICS WHERE Metrics_ID = {0}", id);

            Type str = typeof (string);
            Type it = typeof (int);
            string[] fields = { "TableID", "MetricName", "cComment", "EvType", "Filter", "Formula", "ResultType", "Format", "Category", "is_official", "is_blocked" };

            // The type array lines up position by position with fields: TableID, ResultType and
            // the two flags are int, and the rest are string.
            var sql1 = new SqlBranch(sql, fields, new[] { it, str, str, str, str, str, it , str, str, it, it });

            var req = new XmlRequest(new[] { sql1 }, GlobalSettings.UniversalFormId, "0");
           
            var response = GlobalSettings.Sdbc.SendRequest(req);
            DataTable t = response.Table;

            // Only the first row is used; an unknown id makes Rows[0] throw.
            DataRow r = t.Rows[0];

            TableId = (int) r["TableID"];
            Name = (string) r["MetricName"];
            Comment = (string) r["cComment"];
            EvType = (string) r["EvType"];
            Filter = (string) r["Filter"];
            Formula = (string) r["Formula"];
            ResultType = (int) r["ResultType"];
            Format = (string) r["Format"];
            Category = (string)r["Category"];
            // A NULL flag is detected by its runtime type name and treated as false; otherwise any
            // positive value is true, so 1 gives true and 0 gives false.
            if ("System.DBNull" == r["is_official"].GetType().ToString())
                IsOfficial = false;
            else
                IsOfficial = (int)r["is_official"] > 0 ? true : false;
            if ("System.DBNull" == r["is_blocked"].GetType().ToString())
                IsBlocked = false;
            else
                IsBlocked = (int)r["is_blocked"] > 0 ? true : false;

            InitEditFormat();
        }

        public MetricData()
        {
            InitEditFormat();
        }

        /// <summary>
        /// With false, no lookup queries run and no edit rows are built.
        /// </summary>
        public MetricData(bool needToInitTables)
        {
            if (needToInitTables)
                InitEditFormat();
        }

        protected override void InitEditFormat()
        {
            var nameRow = new SimpleInputRow("Наименование", Name);
            var commentRow = new SimpleInputRow("Комментарий", Comment);
            var evTypeRow = new SimpleInputRow("Маска", EvType);
            var filterRow = new SimpleInputRow("Фильтр1", Filter);
            var formulaRow = new SimpleInputRow("Формула", Formula);
            var dataFormatRow = new SimpleInputRow("Формат", Format);
            // The current ids are passed as text, and ApplyUserChanges_ parses them back with
            // int.Parse.
            var tabletRow = new DataComboBoxRow("Таблица", TableId.ToString(), false, false);
            var typeRow = new DataComboBoxRow("Тип результата", ResultType.ToString(), false, false);

            var fieldsTables = new[] { KeyColumn, ValueColumn };
            var dataTypesTables = new[] { typeof(int), typeof(string) };
            DtTables = ZalsazoDbConnector.GetInstance().ExecuteSelectSql("SELECT Table_ID as Key, UName as Value FROM FRC_INNERTABLES", fieldsTables, dataTypesTables).Table;
            tabletRow.SetDataSource(DtTables);

            // Only value types with TYPE_ID of 6 or more are offered as result types.
            DtTypes = ZalsazoDbConnector.GetInstance().ExecuteSelectSql("SELECT TYPE_ID as Key, TypeName as Value FROM FRC_VALUETYPES WHERE TYPE_ID>=6", fieldsTables, dataTypesTables).Table;
            typeRow.SetDataSource(DtTypes);

            // The array order fixes the RowsList indexes used by ApplyUserChanges_: name 0, table
            // 1, mask 2, filter 3, formula 4, format 5, comment 6, type 7.
            var form = new ARowFormat[] { nameRow, tabletRow, evTypeRow, filterRow, formulaRow, dataFormatRow, commentRow, typeRow };

            DatObj = new PropertyTableData(form) { NameColumnWidth = 100 };
        }

        protected override void Save_(bool visualEditor)
        {

            if (Id == 0)
            {
                // {8} is the user id, written to both AuthorID and UserID; a new metric always
                // starts with is_blocked and is_official set to 0.
                string sql = string.Format("INSERT INTO FRC_METRICS ( Metrics_ID, AuthorID, UserID, MetricName, TableID, EvType, Filter, Formula, Format, cComment, ResultType, Category, is_blocked, is_official)" +
                        "VALUES ( FRC_Metrics_seq.NextVal, {8},{8},'{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}', {7}, '{9}', 0 , 0)",
                        EscapeSql(Name), TableId, EscapeSql(EvType), EscapeSql(Filter), EscapeSql(Formula), EscapeSql(Format), EscapeSql(Comment), ResultType, GlobalSettings.UserId, EscapeSql(Category));
                
                var sql1 = new SqlBranch(sql);
                // Reads the key just taken from FRC_Metrics_seq in the same request, which becomes
                // Id through response.Scalar.
                var sql2 = new SqlBranch("SELECT FRC_Metrics_seq.CurrVal as ID FROM dual", new[] { "ID" }, new[] { typeof(int) });

                var req = new XmlRequest(new[] { sql1, sql2 }, GlobalSettings.UniversalFormId, "0");
                try
                {
                    var dbconn = ZalsazoDbConnector.GetInstance();
                    
                    DbResponse response = dbconn.SendRequest(req);
                    Id = (int) response.Scalar;
                }
                catch (DbXmlRequestError)
                {
                    // Request errors are rethrown unchanged, and any other error is wrapped in a
                    // CError with its message.
                    throw;
                }
                catch (Exception e)
                {
                    throw new CError(e.Message);
                }
            }
            else
            {
                // {8} is Id and {9} is Category, following the order of the argument list.
                string sql = string.Format("UPDATE FRC_METRICS SET MetricName = '{0}', TableID = {1}, EvType = '{2}', Filter = '{3}', Formula = '{4}', Format = '{5}', cComment = '{6}', ResultType = {7}, Category = '{9}' WHERE Metrics_ID = {8}",
                                            EscapeSql(Name), TableId, EscapeSql(EvType), EscapeSql(Filter), EscapeSql(Formula), EscapeSql(Format), EscapeSql(Comment), ResultType, Id, EscapeSql(Category));

                var sql1 = new SqlBranch(sql);

                var req = new XmlRequest(sql1, GlobalSettings.UniversalFormId);
                try
                {
                    var dbconn = ZalsazoDbConnector.GetInstance();
                    dbconn.SendSilentRequest(req);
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
            // After either branch, the metrics node is asked to reload its data when it exists in
            // the tree; its Data is cast to UpdatableTableData.
            SystemStateNode metricsNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.MetricsGuid);
            if (metricsNode != null)
            {
                ((UpdatableTableData)metricsNode.Data).DataNeeded();
            }
        }

        protected override void ApplyUserChanges_()
        {

            Name = (string) ModifyObjectGui.Data(this).RowsList[0].Value;
            // Reset to 0 before parsing, so a missing or non-numeric selection leaves 0 and the
            // parse error is only logged.
            TableId = 0;
            try
            {
                TableId = int.Parse((string) ModifyObjectGui.Data(this).RowsList[1].Value);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            EvType = (string) ModifyObjectGui.Data(this).RowsList[2].Value;
            Filter = (string) ModifyObjectGui.Data(this).RowsList[3].Value;
            Formula = (string) ModifyObjectGui.Data(this).RowsList[4].Value;
            Format = (string) ModifyObjectGui.Data(this).RowsList[5].Value;
            Comment = (string) ModifyObjectGui.Data(this).RowsList[6].Value;            
            // The same rule applies here: an unparsable result type stays 0 and is logged.
            ResultType = 0;
            try
            {
                ResultType = int.Parse((string) ModifyObjectGui.Data(this).RowsList[7].Value);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for the SQL literals in Save_; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
