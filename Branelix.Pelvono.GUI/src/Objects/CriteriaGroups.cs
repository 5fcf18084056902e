/*
 * Loads, edits and saves one row of FRC_CriteriaGroups and keeps a matching node in the system
 * state tree. The id constructor reads Name, cComment and Filter through GlobalSettings.Sdbc.
 * InitEditFormat then turns those fields into three input rows, and ApplyUserChanges_ copies the
 * edited values back by row index. Save_ inserts or updates the row depending on whether Id is
 * zero. It then finds or creates the tree node whose Params.Tag equals the Id and gives it a table
 * query over the criteria linked to this group.
 */
using System;
using System.Data;
using System.Reflection;
using Branelix.Auxiliary;
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Tools.Components.ModifyControl.RowFormats;
using log4net;

namespace Branelix.Pelvono.GUI.Objects
{
    public class CriteriaGroups : ModifyObject
    {
        /// <summary>
        /// Supplies the titles for the new-record dialog, the edit dialog and the editor window.
        /// </summary>
        protected override void Init()
        {
            NewTitle = "Создание группы критериев";
            ChangeTitle = "Редактирование группы критериев";
            Title = "Редактор групп критериев"; 
        }

        /// <summary>
        /// These fields default to empty strings, so a group built by the parameterless constructor
        /// shows empty input rows instead of null values.
        /// </summary>
        public string Name = "";
        public string Comment = "";
        public string Filter = "";

        /// <summary>
        /// Used for a group that is not yet stored; the form is built from the empty field
        /// defaults.
        /// </summary>
        public CriteriaGroups()
        {
            InitEditFormat();
        }

        public CriteriaGroups(int id)
            : base(id)
        {
            // The fields array must name the SELECT columns in the same order, and each is typed
            // as string so the casts below read them back as text.
            string sql = string.Format(@"SELECT Name, cComment, Filter  FROM FRC_CriteriaGroups WHERE CriteriaGroups_ID = {0}", id);

            Type str = typeof (string);
            Type it = typeof (int);
            string[] fields = { "Name", "cComment", "Filter" };

            var sql1 = new SqlBranch(sql, fields, new[] {str, str, str});

            var req = new XmlRequest(new[] {sql1}, GlobalSettings.UniversalFormId, "0");
            try
            {
                var response = GlobalSettings.Sdbc.SendRequest(req);
                var t = response.Table;
                
                // Only the first row is used; if no group has this id, Rows[0] throws and the
                // exception leaves the constructor through the catch.
                DataRow r = t.Rows[0];
                Name = (string) r["Name"];
                Comment = (string) r["cComment"];
                Filter = (string) r["Filter"];
            }
            catch (Exception e)
            {
                throw e;
            }            

            // Runs after the fields are loaded, because the input rows are created with the
            // current Name, Comment and Filter values.
            InitEditFormat();
        }

        /// <summary>
        /// The row order here (name, comment, filter) is the RowsList index order 0 to 2 that
        /// ApplyUserChanges_ reads, so the two must change together.
        /// </summary>
        protected override void InitEditFormat()
        {
            var nameRow = new SimpleInputRow("Наименование", Name);
            var commentRow = new SimpleInputRow("Комментарий", Comment);
            var filterRow = new SimpleInputRow("Фильтр", Filter);
            DatObj = new PropertyTableData(new[] { nameRow, commentRow, filterRow });
            // Data() is the ModifyObjectGui extension that casts DatObj back to PropertyTableData.
            this.Data().NameColumnWidth = 100;
        }

        protected override void Save_(bool visualEditor)
        {
            string sql;
            // An Id of zero marks a group that has no database row yet.
            if (Id == 0)
            {
                // Placeholders {0} to {2} are the escaped text fields and {3} is the numeric user
                // id; the key comes from the sequence's NextVal.
                sql = string.Format("INSERT INTO FRC_CriteriaGroups ( CriteriaGroups_ID, UserID, Name, cComment, Filter) VALUES ( FRC_CRITERIAGROUPS_SEQ.NextVal, {3},'{0}', '{1}', '{2}' )",
                    EscapeSql(Name), EscapeSql(Comment), EscapeSql(Filter), GlobalSettings.UserId);
                
                var sql1 = new SqlBranch(sql);
                // CurrVal returns the value NextVal last produced in the same session, so this
                // branch follows the insert in one request; its ID comes back as response.Scalar
                // and becomes Id.
                var sql2 = new SqlBranch("SELECT FRC_CRITERIAGROUPS_SEQ.CurrVal as ID FROM dual", new[] { "ID" }, new[] { typeof(int) });

                var req = new XmlRequest(new[] { sql1, sql2 }, GlobalSettings.UniversalFormId, "0");
                try
                {
                    var dbconn = ZalsazoDbConnector.GetInstance();
                    DbResponse response = dbconn.SendRequest(req);
                    Id = (int) response.Scalar;
                }
                catch (DbXmlRequestError e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    // Errors other than DbXmlRequestError are rethrown as CError carrying only the
                    // original message.
                    throw new CError(e.Message);
                }
                
            }
            else
            {
                // The placeholder order differs from the column order: {2} is Id and {3} is
                // Filter, matching the argument list.
                sql = string.Format("UPDATE FRC_CriteriaGroups SET Name = '{0}', cComment = '{1}', Filter='{3}' WHERE CriteriaGroups_ID = {2}",
                                        EscapeSql(Name), EscapeSql(Comment), Id , EscapeSql(Filter));

                var sql1 = new SqlBranch(sql);
                var req = new XmlRequest(sql1, GlobalSettings.UniversalFormId);
                try
                {
                    var dbconn = ZalsazoDbConnector.GetInstance();
                    dbconn.SendSilentRequest(req);
                }
                catch (DbXmlRequestError e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw new CError(e.Message);
                }
                
            }
            // Looks among the children of the criteria-groups node for the one whose Params.Tag
            // equals the Id as text; for example, Id 42 matches Tag "42".
            SystemStateNode cg = null;
            var node = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.CritereaGroupsGuid);
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                try
                {
                    if (((SystemStateNode)(node.Nodes[i])).Params.Tag.Equals(Id.ToString()))
                    {
                        cg = (SystemStateNode)node.Nodes[i];
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A child that fails the cast or the Tag lookup is logged and skipped, and the
                    // search goes on with the next child.
                    Log.Error(ex);
                }
            }


            var etalonParams = new TableParams();
            etalonParams.FormId = GlobalSettings.UniversalFormId;
            // Joins the link table to the criteria table, so that only criteria attached to this
            // group are listed.
            etalonParams.SqlAll = "select Criteria_ID, UserID, CritName, Filter, Formula, EvType, Priority, Message, Category, Criteria_CriteriaGroup_ID from FRC_Criteria_CriteriaGroup, FRC_CRITERIA where CRITERIAGROUPID=" + Id +
                  " and Criteria_ID=CRITERIAID";

            // Each Column takes a caption, the SQL field name and a .NET type name; the array has
            // nine slots, so indexes 0 to 8 must all be filled.
            etalonParams.TableDescription.DataColumns = new Branelix.Tools.Components.TableControl.Column[9];           
            etalonParams.TableDescription.DataColumns[0] = new Branelix.Tools.Components.TableControl.Column("Criteria_CriteriaGroup_ID", "Criteria_CriteriaGroup_ID", "System.Int32", true, false);
            etalonParams.TableDescription.DataColumns[1] = new Branelix.Tools.Components.TableControl.Column("Criteria_ID", "Criteria_ID", "System.Int32", true, false);
            etalonParams.TableDescription.DataColumns[2] = new Branelix.Tools.Components.TableControl.Column("Наименование", "CritName", "System.String", false, false);
            etalonParams.TableDescription.DataColumns[3] = new Branelix.Tools.Components.TableControl.Column("Сообщение", "Message", "System.String", false, false);
            etalonParams.TableDescription.DataColumns[4] = new Branelix.Tools.Components.TableControl.Column("Фильтр", "Filter", "System.String", false, false);
            etalonParams.TableDescription.DataColumns[5] = new Branelix.Tools.Components.TableControl.Column("Формула", "Formula", "System.String", false, false);
            etalonParams.TableDescription.DataColumns[6] = new Branelix.Tools.Components.TableControl.Column("Тип Транзакции", "EvType", "System.Int32", false, false);
            etalonParams.TableDescription.DataColumns[7] = new Branelix.Tools.Components.TableControl.Column("Приоритет", "Priority", "System.String", false, false);
            etalonParams.TableDescription.DataColumns[8] = new Branelix.Tools.Components.TableControl.Column("Категория", "Category", "System.String", false, false);
            // The Tag is set to the Id so that the search above finds this node on the next save.
            etalonParams.Tag = Id.ToString();

            if (cg == null)
            {
                // Reached for a new group, or when no child matched; the node is built from the
                // table data and viewer type names and added under the criteria-groups node.
                cg = new SystemStateNode(Name, "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView");

                cg.ImageIndex = 3;
                cg.RefreshTime = GlobalSettings.DefaultTableRefreshTime;
                cg.EtalonParams = etalonParams;
                node.AddNode(cg);
            }
            else
            {
                cg.EtalonParams = etalonParams;
            }
            // Runs for both new and existing nodes, so a changed Name shows up in the tree.
            cg.Rename(Name);
        }

        protected override void ApplyUserChanges_()
        {

            // Values are read by index, in the order InitEditFormat built the rows.
            Name = (string)ModifyObjectGui.Data(this).RowsList[0].Value;
            Comment = (string)ModifyObjectGui.Data(this).RowsList[1].Value;
            Filter = (string)ModifyObjectGui.Data(this).RowsList[2].Value;
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so the text can sit inside a '...' SQL literal, for example
            // it's becomes it''s; null passes through and formats as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
