/*
 * Lets a user create or edit a participant group row in FRC_PartGroups and keeps a matching node
 * in the system state tree. The id constructor reads name, comment and part type from the
 * database. Both constructors then build a three-row edit form whose part type row is a combo box
 * filled from FRC_PARTTYPES. ApplyUserChanges_ copies the form rows back into the fields. Save_
 * writes those fields with an INSERT or UPDATE and then adds or refreshes the tree node that lists
 * the group's members. Form edits reach the database only if ApplyUserChanges_ has run before
 * Save_.
 */
using System;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable;

using System.Globalization;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Tools.Components.ModifyControl.RowFormats;
using TableColumn = Branelix.Tools.Components.TableControl.Column;

namespace Branelix.Pelvono.GUI.Objects
{
    public sealed class PartGroups : Branelix.Zalsazo.Client.Objects.ModifyObject
    {
        /// <summary>
        /// Used only to log exceptions raised while scanning tree nodes in Save_.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These three fields carry values between the database, the edit form and the SQL built in
        /// Save_; a new group starts with part type 0 and empty texts.
        /// </summary>
        private int _partType;
        private string _name = "";
        private string _comment = "";

        #region создание и редактирование

        /// <summary>
        /// Used for a new group: the fields keep their defaults, so the form opens empty, and Save_
        /// takes the INSERT branch while Id is 0.
        /// </summary>
        public PartGroups()
        {
            InitEditFormat();
        }

        /// <summary>
        /// Supplies the window titles for creating, changing and browsing groups.
        /// </summary>
        protected override void Init()
        {
            NewTitle = "Создание группы участников";
            ChangeTitle = "Редактирование группы участников";
            Title = "Редактор групп участников";
        }

         /// <summary>
        /// Конструктор для  открытия обьекта на редактирование
        /// </summary>
        /// <param name="id">Id группы участников</param>
        public PartGroups(int id)
            : base(id)
        {
            //Выбрать из БД данные
            string sql = string.Format("SELECT Name, cComment, PartType FROM FRC_PartGroups WHERE PartGroups_ID = {0}", id);
            // The column names and types given here set how the row is typed, and the casts below
            // depend on them: Name and cComment as string, PartType as int.
            SqlBranch branch = new SqlBranch(sql, new[] { "Name", "cComment", "PartType" }, new[] { typeof(string), typeof(string), typeof(int) });

            XmlRequest request = new XmlRequest(new[] { branch }, GlobalSettings.UniversalFormId, "0");
            DbResponse resp = GlobalSettings.Sdbc.SendRequest(request);

            // If no group has this id the result has no rows, and indexing row 0 throws.
            System.Data.DataRow row = resp.Table.Rows[0];

            _name = (string)row["Name"];
            _comment = (string)row["cComment"];
            _partType = (int)row["PartType"];

            // Runs after the fields are loaded so that the form shows the stored values.
            InitEditFormat();
        }

        #endregion

        /// <summary>
        /// Row order is name, comment, part type, and ApplyUserChanges_ reads the rows back by
        /// index 0, 1 and 2, so both places must change together.
        /// </summary>
        protected override void InitEditFormat()
        {
            SimpleInputRow nameRow = new SimpleInputRow("Наименование", _name);
            SimpleInputRow commentRow = new SimpleInputRow("Комментарий", _comment);

            // The selected key is the part type written as an invariant-culture string (for
            // example 2 becomes "2"), and it matches the Key column loaded below.
            DataComboBoxRow partTypeRow = new DataComboBoxRow(
                "Тип участников", _partType.ToString(CultureInfo.InvariantCulture), false, false);

            string[] cols = { "Key", "Value" };
            Type[] types = { typeof(int), typeof(string) };
            // Aliases the columns to Key and Value so that they fit the names and types given to
            // the branch.
            string sql = "SELECT PARTTYPE_ID as Key, PARTTYPENAME as Value FROM FRC_PARTTYPES";
            SqlBranch branch = new SqlBranch(sql, cols, types);
            XmlRequest request = new XmlRequest(new[] { branch }, GlobalSettings.UniversalFormId, "0");
            DbResponse resp = GlobalSettings.Sdbc.SendRequest(request);
            System.Data.DataTable table = resp.Table;
            partTypeRow.SetDataSource(table);

            DatObj = new PropertyTableData(new ARowFormat[] 
			{
				nameRow,
				commentRow,
                partTypeRow
			})
            { NameColumnWidth = 100 };
        }

        /// <summary>
        /// Экранирование кавычек в строковом значении для SQL
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal: it's
            // becomes it''s. Null stays null, and string concatenation and string.Format render it
            // as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        protected override void Save_(bool visualEditor)
        {
            // Id 0 marks a group that is not yet in the database.
            if (Id == 0)
            //Сохранение нового объекта
            {
                // The placeholders are out of order: {2} takes the user id, {0} and {1} take the
                // escaped name and comment, and {3} takes the part type. For user 5, name A and
                // type 2 the VALUES clause is (FRC_PARTGROUPS_SEQ.NextVal, 5,'A', '', 2).
                string sql = string.Format("INSERT INTO FRC_PartGroups ( PartGroups_ID, UserID, Name, cComment, PartType) "
                    + "VALUES ( FRC_PARTGROUPS_SEQ.NextVal, {2},'{0}', '{1}', {3} )", EscapeSql(_name), EscapeSql(_comment), GlobalSettings.UserId, _partType);
                SqlBranch branch = new SqlBranch(sql);
                // Must follow the insert in the same request. In Oracle, CurrVal returns the last
                // value NextVal produced in the same session, so the scalar returned is the new
                // group's id.
                SqlBranch branch1 = new SqlBranch("SELECT FRC_PARTGROUPS_SEQ.CurrVal as ID FROM dual", new[] { "ID" }, new[] { typeof(int) });

                XmlRequest request = new XmlRequest(new[] { branch, branch1 }, GlobalSettings.UniversalFormId, "0");
                // DbXmlRequestError is rethrown unchanged, and any other exception is wrapped in a
                // CError that keeps only its message.
                try
                {
                    IDbConnector dbc = ZalsazoDbConnector.GetInstance();
                    DbResponse answer = dbc.SendRequest(request);
                    // Storing the new id turns later saves of this object into updates and
                    // supplies the Tag used for the tree node below.
                    Id = (int)answer.Scalar;
                }
                catch (DbXmlRequestError) { throw; }
                catch (Exception e)
                { throw new CError(e.Message); }
            }
            else
            //Сохранение объекта
            {
                // Only the name and comment are quoted and escaped; the part type and Id are
                // integers concatenated as they are.
                string sql = "UPDATE FRC_PartGroups SET Name = '" + EscapeSql(_name) + "', cComment = '" + EscapeSql(_comment) + "'"
                    + ", PartType=" + _partType + " WHERE PartGroups_ID = " + Id;
                SqlBranch branch = new SqlBranch(sql);

                XmlRequest request = new XmlRequest(branch, GlobalSettings.UniversalFormId);
                try
                {
                    IDbConnector dbc = ZalsazoDbConnector.GetInstance();
                    // No result is needed from an update, so the silent call is used.
                    dbc.SendSilentRequest(request);
                }
                catch (DbXmlRequestError) { throw; }
                catch (Exception e)
                { throw new CError(e.Message); }
            }

            SystemStateNode parentNode = null;
            TableParams tableParams = new TableParams();
            // Part type picks the tree parent. Firm and TrAccount also get a member query and
            // columns. Values 1 and 3 use the ParticipantsGroupsGuid node and leave tableParams
            // without SQL or columns. Any other value returns here, so the row is saved but no
            // tree node is touched.
            switch (_partType)
            {
                case (int)ParticipantType.Firm:
                    parentNode = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.ParticipantsFirmGroupsGuid);
                    // Joins the group's memberships to DD_FIRM by PARTCODE. The column list below
                    // follows the SQL aliases one for one, with ID always null.
                    tableParams.SqlAll = "select Part_PartGROUP_ID, null as ID, FRM.PARTCODE as ShortName, FRM.FirmName as FullName, FRM.Type, FRM.SUBTYPE as category from FRC_Part_PartGROUP "
                    + "INNER JOIN  DD_FIRM frm on frm.PARTCODE = FRC_Part_PartGROUP.PARTID where PARTGROUPID=" + Id;
                    tableParams.TableDescription.DataColumns = new[] 
							{
								new TableColumn("Part_PartGROUP_ID", "Part_PartGROUP_ID", "System.Int32", true),
								new TableColumn("ID", "ID", "System.Int32", true),
								new TableColumn("Код", "ShortName", "System.String"),
								new TableColumn("Наименование", "FullName", "System.String"),
								new TableColumn("Тип", "Type", "System.String" ),
								new TableColumn("Категория", "category", "System.String" )
							};
                    break;
                case 1:
                    parentNode = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.ParticipantsGroupsGuid);
                    break;
                case (int)ParticipantType.TrAccount:
                    {
                        parentNode = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.ParticipantsTrdAcctGroupsGuid);
                        // Same pattern for trading accounts: memberships are joined to DD_ACCOUNT
                        // by PartCODE, and the columns match partcode, FirmCode and TrdAccType.
                        string sql = "select Part_PartGROUP_ID, null as ID, acc.partcode, acc.FirmCode, acc.TrdAccType from FRC_Part_PartGROUP "+
                        "INNER JOIN DD_ACCOUNT acc on FRC_Part_PartGROUP.PARTID=acc.PartCODE where PARTGROUPID=" + Id;
                    tableParams.SqlAll = sql;
                     tableParams.TableDescription.DataColumns = new[] 
							{
								new TableColumn("Part_PartGROUP_ID", "Part_PartGROUP_ID", "System.Int32", true),
								new TableColumn("ID", "ID", "System.Int32", true),
								new TableColumn("Код", "partcode", "System.String"),
								new TableColumn("Код фирмы", "FirmCode", "System.String"),
								new TableColumn("Тип", "TrdAccType", "System.String" )
							}; break;
                        }
                case 3:
                    parentNode = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.ParticipantsGroupsGuid);
                    break;
                default:
                    return;
            }
            //Нужно найти этот в поддереве
            SystemStateNode nodeToSave = null;
            // Looks among the parent's direct children for the node whose Tag equals this group's
            // id, which Save_ itself wrote on an earlier save.
            int index = 0;
            while (index < parentNode.Nodes.Count)
            {
                // A child that is not a SystemStateNode, or has no Params or Tag, throws here. The
                // error is logged and the scan moves on to the next child.
                try
                {
                    if (((SystemStateNode)parentNode.Nodes[index]).Params.Tag.Equals(Id.ToString(CultureInfo.InvariantCulture)))
                    {
                        nodeToSave = (SystemStateNode)parentNode.Nodes[index];
                        break;
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
                index++;
            }

            // Tag is set to the id in invariant culture, so the lookup above finds this node the
            // next time the group is saved.
            tableParams.FormId = GlobalSettings.UniversalFormId;
            tableParams.Tag = Id.ToString(CultureInfo.InvariantCulture);

            // No matching child means the group has no node yet, so one is built with the table
            // data and viewer type names, image 7 and the default refresh time.
            if (nodeToSave == null)
            {
                //Это новый обьект , нужно его добавить в дерево
                nodeToSave = new SystemStateNode(_name, "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView")
                {
                  ImageIndex = 7, EtalonParams = tableParams, RefreshTime = GlobalSettings.DefaultTableRefreshTime
                };
                parentNode.AddNode(nodeToSave);
            }
            else
            {
                // For an existing node only its parameters are replaced, so its query points at
                // the current id and part type.
                nodeToSave.EtalonParams = tableParams;
            }
            // Runs in both branches, so a changed name shows up in the tree after every save.
            nodeToSave.Rename(_name);
        }

        /// <summary>
        /// Reads the rows in the order InitEditFormat built them. The combo value is a string key,
        /// for example "3", which int.Parse turns into 3 and throws on if it is not a number.
        /// </summary>
        protected override void ApplyUserChanges_()
        {
            _name = (string)ModifyObjectGui.Data(this).RowsList[0].Value;
            _comment = (string)ModifyObjectGui.Data(this).RowsList[1].Value;
            _partType = int.Parse((string)ModifyObjectGui.Data(this).RowsList[2].Value);
        }
    }
}
