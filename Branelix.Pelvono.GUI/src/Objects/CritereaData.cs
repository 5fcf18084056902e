/*
 * Loads, edits and saves one criterion row of FRC_CRITERIA through the Zalsazo database connector.
 * The id constructor reads sixteen columns into the public fields and only then builds the edit
 * rows. The parameterless constructor builds the rows from the field defaults. ApplyUserChanges_
 * copies the six edited rows back into fields by position. Save_ then writes the fields either as
 * an INSERT that fetches the new id in the same request or as an UPDATE keyed by Id, and after
 * either one the criteria tree node reloads.
 */
using System;
using Branelix.Auxiliary;
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Tools.Components.ModifyControl.RowFormats;

namespace Branelix.Pelvono.GUI.Objects
{
    /// <summary>
    /// An editable criterion row of FRC_CRITERIA. Id 0 means it is not saved yet, and Save_ then
    /// inserts instead of updating.
    /// </summary>
    public class CritereaData : ModifyObject
    {
        /// <summary>
        /// Holds the EvType column. It is edited as text and parsed back to int in
        /// ApplyUserChanges_.
        /// </summary>
        public int Period;
        public string Message;
        public bool IsOfficial;
        public bool IsBlocked;
        public string Name = "";
        public string Filter = "";
        public string Priority = "";
        public string Formula = "";
        /// <summary>
        /// This default goes into the INSERT for a new criterion. Initiator is not among the edit
        /// rows, so this form never changes it.
        /// </summary>
        public string Initiator = "B";
        /// <summary>
        /// MergeTime is also absent from the edit rows, so a new criterion is saved with 300 unless
        /// the field is set directly.
        /// </summary>
        public int MergeTime = 300;
        public string Category = "";
        public string ReportParams = "";
        public string ReportParamsEx = "";
        public string RepNotify = "";
        public string RepRequest = "";
        public string RepReport = "";


        #region Реализация

        protected override void Init()
        {
            NewTitle = "Создание критерия";
            ChangeTitle = "Редактирование критерия";
            Title = "Редактор критериев";
        }


        public CritereaData(int id)
            : base(id)
        {
            // The id is formatted straight into the SQL text.
            string sqlBranchRequest =
                string.Format(
                    "SELECT CritName, Filter, Formula, EvType, Priority, Message, "
                    + "Initiator, MergeTime, Category, ReportParams, RepNotify, RepRequest, RepReport, is_official, is_blocked, ReportParamsEx"
                    + " FROM FRC_CRITERIA WHERE Criteria_ID = {0}",
                    id);
            var strType = typeof (string);
            var intType = typeof (int);
            string[] fields = {"CritName", "Filter", "Formula", "EvType", "Priority", "Message", "Initiator",
                "MergeTime", "Category", "ReportParams", "RepNotify", "RepRequest", "RepReport", "is_official", "is_blocked", "ReportParamsEx"};
            // Types align index by index with the field list. EvType, MergeTime and the two flags
            // are read as int.
            Type[] types = { strType, strType, strType, intType, strType, strType, strType, intType, 
                strType, strType, strType, strType, strType, intType, intType, strType };
            var critSelect = new SqlBranch(sqlBranchRequest, fields, types);
            var request = new XmlRequest(new[] { critSelect }, GlobalSettings.UniversalFormId, "0");

            try
            {
                IDbConnector dataBase = ZalsazoDbConnector.GetInstance();
                DbResponse response = dataBase.SendRequest(request);
                System.Data.DataTable table = response.Table;
                // Rows[0] throws if no criterion has this id; the error reaches the caller as
                // CError.
                System.Data.DataRow criteriaRow = table.Rows[0];

                // These are direct casts. A DBNull in any of these columns throws
                // InvalidCastException, which the general catch rewraps as CError.
                Name = (string)criteriaRow["CritName"];
                Message = (string)criteriaRow["Message"];
                Filter = (string)criteriaRow["Filter"];
                Formula = (string)criteriaRow["Formula"];
                Period = (int)criteriaRow["EvType"];
                Priority = (string)criteriaRow["Priority"];
                Initiator = (string)criteriaRow["Initiator"];
                MergeTime = (int)criteriaRow["MergeTime"];
                Category = (string)criteriaRow["Category"];
                ReportParams = (string)criteriaRow["ReportParams"];
                ReportParamsEx = (string)criteriaRow["ReportParamsEx"];
                RepNotify = (string)criteriaRow["RepNotify"];
                RepRequest = (string)criteriaRow["RepRequest"];
                RepReport = (string)criteriaRow["RepReport"];
                // A NULL flag counts as false, and any positive value counts as true.
                if ("System.DBNull" == criteriaRow["is_official"].GetType().ToString())
                    IsOfficial = false;
                else
                    IsOfficial = (int)criteriaRow["is_official"] > 0;
                if ("System.DBNull" == criteriaRow["is_blocked"].GetType().ToString())
                    IsBlocked = false;
                else
                    IsBlocked = (int)criteriaRow["is_blocked"] > 0;
            }
            catch (DbXmlRequestError)
            {
                // DbXmlRequestError passes through unchanged. It must be caught before Exception,
                // or the general handler would turn it into CError as well.
                throw;
            }
            catch (Exception ce)
            {
                // Only the message is kept, so the original exception type and stack trace are
                // lost to the caller.
                throw new CError(ce.Message);
            }

            // This runs after the fields are loaded so the edit rows show the stored values.
            // Called earlier, the rows would show the defaults.
            InitEditFormat();
        }


        /// <summary>
        /// At this point Message is still null and Period is 0, so the Message row starts from null
        /// and the Period row shows "0".
        /// </summary>
        public CritereaData()
        {
            InitEditFormat();
        }


        /// <summary>
        /// Only six fields can be edited. ApplyUserChanges_ reads them back by position, so the two
        /// row orders must stay the same.
        /// </summary>
        protected override void InitEditFormat()
        {
            var nameRow = new SimpleInputRow("Наименование", Name);
            var periodRow = new SimpleInputRow("Период", Period.ToString());
            var messageRow = new SimpleInputRow("Сообщение", Message);
            var filterRow = new SimpleInputRow("Фильтр", Filter);
            var formulaRow = new SimpleInputRow("Формула", Formula);
            var priorityRow = new SimpleInputRow("Приоритет", Priority);

            ARowFormat[] rows = { nameRow, periodRow, messageRow, filterRow, formulaRow, priorityRow };
            DatObj = new PropertyTableData(rows);

            // Sets the width of the label column in the property table to 100.
            ModifyObjectGui.Data(this).NameColumnWidth = 100;
        }


        /// <summary>
        /// Doubles single quotes for an SQL string literal, e.g. O'Neil becomes O''Neil. Null stays
        /// null, and string.Format then writes nothing between the surrounding quotes.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        protected override void Save_(bool visualEditor)
        {
            if (Id == 0)
            {
                // Placeholder {0} fills both UserID and AuthorID with the current user.
                // is_official and is_blocked are always inserted as 0. Period ({4}) and MergeTime
                // ({8}) are written without quotes as numbers.
                string sqlText =
                    string.Format(
                        "INSERT INTO FRC_CRITERIA ( Criteria_ID, UserID, AuthorID, CritName, Filter, Formula, EvType, Priority, "
                        + "Message, Initiator, MergeTime, Category, ReportParams, RepNotify, RepRequest, RepReport, is_official, is_blocked, ReportParamsEx)"
                        + "VALUES ( FRC_CRITERIA_seq.NextVal, {0}, {0}, '{1}', '{2}', '{3}', {4}, '{5}', '{6}', '{7}', {8}, '{9}','{10}','{11}','{12}','{13}',0,0,'{14}' )",
                        GlobalSettings.UserId, Quote(Name), Quote(Filter), Quote(Formula), Period, Quote(Priority), Quote(Message), Quote(Initiator), 
                        MergeTime, Quote(Category), Quote(ReportParams), Quote(RepNotify), Quote(RepRequest), Quote(RepReport), Quote(ReportParamsEx));
                var branch = new SqlBranch(sqlText);

                // CurrVal in the same request returns the sequence value the insert just used.
                // That value becomes the new Id.
                var newIdSelect = new SqlBranch("SELECT FRC_CRITERIA_seq.CurrVal as ID FROM dual", 
                    new[] { "ID" }, new[] { typeof(int) });

                // The INSERT branch comes before the CurrVal select. With the order reversed,
                // CurrVal would be read before the sequence had advanced for this row.
                var request = new XmlRequest(new[] { branch, newIdSelect }, GlobalSettings.UniversalFormId, "0");

                try
                {
                    IDbConnector dataBase = ZalsazoDbConnector.GetInstance();
                    DbResponse response = dataBase.SendRequest(request);
                    // Scalar carries the ID column, declared as int in newIdSelect. Assigning it
                    // makes Id non-zero, so a later Save_ updates this row instead of inserting
                    // again.
                    Id = (int)response.Scalar;
                }
                catch (DbXmlRequestError)
                {
                    throw;
                }
                catch (Exception ce)
                {
                    throw new CError(ce.Message);
                }
            }
            else
            {
                // The placeholders do not follow the argument order: {4} is Priority, {5} Message
                // and {6} the Id in the WHERE clause. Reordering the arguments would write values
                // into the wrong columns. The flags, UserID and AuthorID are left unchanged.
                string sqlBranchRequest =
                    string.Format(
                        "UPDATE FRC_CRITERIA SET CritName = '{0}', Filter = '{1}', Formula = '{2}', evType = {3}, Message = '{5}', Priority = '{4}', Initiator = '{7}', MergeTime = {8}, Category = '{9}', ReportParams = '{10}', RepNotify = '{11}', RepRequest = '{12}', RepReport = '{13}', ReportParamsEx = '{14}' WHERE Criteria_ID = {6}",
                        Quote(Name), Quote(Filter), Quote(Formula), Period, Quote(Priority), Quote(Message), Id, Quote(Initiator), MergeTime, Quote(Category), 
                        Quote(ReportParams), Quote(RepNotify), Quote(RepRequest), Quote(RepReport), Quote(ReportParamsEx));
                var critUpdate = new SqlBranch(sqlBranchRequest);
                var request = new XmlRequest(critUpdate, GlobalSettings.UniversalFormId);

                try
                {
                    var dataBase = ZalsazoDbConnector.GetInstance();
                    // Nothing is read back from the UPDATE, and Id keeps its value.
                    dataBase.SendSilentRequest(request, true);
                }
                catch (DbXmlRequestError)
                {
                    throw;
                }
                catch (Exception ce)
                {
                    throw new CError(ce.Message);
                }
            }
            // After a save, the criteria tree node is asked to reload so the list shows the
            // change.
            var nodeCriteres = GlobalSettings.StateTree.FindByGuid(GlobalSettings.CritereaGuid);
            // When the tree has no criteria node, the reload is skipped. This code is outside the
            // try blocks, so a node whose Data is not UpdatableTableData throws
            // InvalidCastException rather than CError.
            if (nodeCriteres != null)
            {
                ((UpdatableTableData)nodeCriteres.Data).DataNeeded();
            }
        }

        protected override void ApplyUserChanges_()
        {
            // Indices 0 to 5 match the row order built in InitEditFormat: name, period, message,
            // filter, formula, priority. Each Value is cast to string.
            Name = (string)ModifyObjectGui.Data(this).RowsList[0].Value;
            // A period that is not an integer throws a FormatException here.
            Period = int.Parse((string)ModifyObjectGui.Data(this).RowsList[1].Value);
            Message = (string)ModifyObjectGui.Data(this).RowsList[2].Value;
            Filter = (string)ModifyObjectGui.Data(this).RowsList[3].Value;
            Formula = (string)ModifyObjectGui.Data(this).RowsList[4].Value;
            Priority = (string)ModifyObjectGui.Data(this).RowsList[5].Value;
        }

        #endregion Реализация
    }
}
