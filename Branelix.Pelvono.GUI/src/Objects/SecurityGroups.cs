/*
 * Lets a user create or edit an instrument group row in FRC_SecurityGroups and keeps a matching
 * node under the instrument groups tree node. The id constructor loads name and comment. Both
 * constructors then build a two-row edit form, and ApplyUserChanges_ copies the rows back into the
 * fields. Save_ inserts or updates the row, then finds or creates the tree node whose table lists
 * the group's securities. Form edits are saved only if ApplyUserChanges_ has run before Save_.
 */
using System;
using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;

using System.Data;
using System.Globalization;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Tools.Components.ModifyControl.RowFormats;

namespace Branelix.Pelvono.GUI.Objects
{
    public class SecurityGroups : Branelix.Zalsazo.Client.Objects.ModifyObject
    {
        /// <summary>
        /// Used only to log exceptions raised while scanning tree nodes in Save_.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Hold the values between the database, the form and the SQL in Save_; a new group starts
        /// with empty texts.
        /// </summary>
        private string _comment = "";
        private string _name = "";

        #region создание и редактирование

        /// <summary>
        /// Used for a new group: the form opens empty, and Save_ inserts while Id is 0.
        /// </summary>
        public SecurityGroups()
        {
            InitEditFormat();
        }

        /// <summary>
        /// Конструктор для  открытия обьекта на редактирование
        /// </summary>
        /// <param name="id">Id группы инструментов</param>
        public SecurityGroups(int id) : base(id)
        {
            //Выбрать из БД данные
            string sql = string.Format("SELECT Name, cComment  FROM FRC_SecurityGroups WHERE SecGroups_ID = {0}", id);
            // The two columns are typed as string, which the casts below rely on.
            SqlBranch branch = new SqlBranch(sql, new[] {"Name", "cComment"}, new[] {typeof (string), typeof (string)});

            XmlRequest request = new XmlRequest(new[] {branch}, GlobalSettings.UniversalFormId, "0");
            DbResponse resp = GlobalSettings.Sdbc.SendRequest(request);

            // A missing id gives an empty table, and indexing row 0 throws.
            DataRow row = resp.Table.Rows[0];

            _name = (string) row["Name"];
            _comment = (string) row["cComment"];

            // Runs after loading so the form shows the stored name and comment.
            InitEditFormat();
        }

        #endregion

        /// <summary>
        /// Supplies the window titles for creating, changing and browsing instrument groups.
        /// </summary>
        protected override void Init()
        {
            NewTitle = "Создание группы инструментов";
            ChangeTitle = "Редактирование группы инструментов";
            Title = "Редактор групп инструментов";
        }

        /// <summary>
        /// Name comes first and comment second, matching the indexes read in ApplyUserChanges_.
        /// </summary>
        protected override void InitEditFormat()
        {
            SimpleInputRow nameRow = new SimpleInputRow("Наименование", _name);
            SimpleInputRow commentRow = new SimpleInputRow("Комментарий", _comment);
            DatObj = new PropertyTableData(new[] {nameRow, commentRow}) {NameColumnWidth = 100};
        }

        /// <summary>
        /// Экранирование кавычек в строковом значении для SQL
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s.
            // Null passes through as null, which concatenation renders as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        protected override void Save_(bool visualEditor)
        {
            // Id 0 marks a group not yet stored.
            if (Id == 0)
                //Сохранение нового объекта
            {
                // The key comes from FRC_SECURITYGROUPS_SEC.NextVal; the user id is concatenated
                // unquoted, and the name and comment are quoted after escaping.
                string sql = "INSERT INTO FRC_SecurityGroups ( SecGroups_ID, UserID, Name, cComment) " +
                    "VALUES (FRC_SECURITYGROUPS_SEC.NextVal, " +GlobalSettings.UserId + ",'" + EscapeSql(_name) + "', '" + EscapeSql(_comment) + "' )";
                SqlBranch branch = new SqlBranch(sql);
                // Uses the same sequence as the insert and must follow it in the request, because
                // Oracle's CurrVal returns the value last drawn by NextVal in that session, which
                // is the new key.
                SqlBranch branch1 = new SqlBranch("SELECT FRC_SECURITYGROUPS_SEC.CurrVal as ID FROM dual",
                                                  new[] {"ID"}, new[] {typeof (int)});

                XmlRequest request = new XmlRequest(new[] {branch, branch1}, GlobalSettings.UniversalFormId, "0");
                // DbXmlRequestError passes through as is, and other exceptions become a CError
                // carrying only the message.
                try
                {
                    IDbConnector dbc = ZalsazoDbConnector.GetInstance();
                    DbResponse answer = dbc.SendRequest(request);
                    // With the id set, later saves update this row and the tree node can be tagged
                    // with it.
                    Id = (int) answer.Scalar;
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
            else
                //Сохранение объекта
            {
                // Only the name and comment change; Id is an integer appended unquoted.
                string sql = "UPDATE FRC_SecurityGroups SET Name = '" + EscapeSql(_name) + "', cComment = '" + EscapeSql(_comment) + "'" +
                             " WHERE SecGroups_ID = " + Id;
                SqlBranch branch = new SqlBranch(sql);

                XmlRequest request = new XmlRequest(branch, GlobalSettings.UniversalFormId);
                try
                {
                    IDbConnector dbc = ZalsazoDbConnector.GetInstance();
                    // An update returns nothing useful, so the silent call is enough.
                    dbc.SendSilentRequest(request);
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

            SystemStateNode parentNode = null, nodeToSave = null;
            // Unlike participant groups, every instrument group lives under this one node.
            parentNode = GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.InsrumentsGroupsGuid);
            //Нужно найти этот в поддереве
            foreach (object node in parentNode.Nodes)
            {
                // A child that is not a SystemStateNode, or lacks Params, throws on the cast or
                // member access. The error is logged and the loop goes on.
                try
                {
                    // String == compares by value, so this matches the Tag written below for the
                    // same id.
                    if (((SystemStateNode) node).Params.Tag == Id.ToString())
                    {
                        nodeToSave = (SystemStateNode) node;
                        break;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            // The member query joins FRC_SEC_SECGROUP to dd_security on trimmed codes, so a padded
            // code such as 'ABC  ' still matches 'ABC'. SECCODE_ID is always null. The four
            // columns follow the SQL aliases, and Tag holds the id for the lookup above.
            TableParams tableParams = new TableParams
                                     {
                                         FormId = GlobalSettings.UniversalFormId,
                                         SqlAll =
                                             "select null as SECCODE_ID," +
                                             " sg.SecCode," +
                                             " SECDCT.SecName," +
                                             " SEC_SECGROUP_ID" +
                                             " from FRC_SEC_SECGROUP sg" +
                                             " INNER JOIN dd_security SECDCT on TRIM(SECDCT.SecCode) = TRIM(sg.SecCode) " +
                                             " where SECGROUPID=" + Id,
                                         TableDescription =
                                             {
                                                 DataColumns = new[]
                                                                   {
                                                                       new Branelix.Tools.Components.TableControl.Column(
                                                                           "SECCODE_ID", "SECCODE_ID", "System.Int32",
                                                                           true),
                                                                       new Branelix.Tools.Components.TableControl.Column("Код",
                                                                                                                "SecCode",
                                                                                                                "System.String"),
                                                                       new Branelix.Tools.Components.TableControl.Column(
                                                                           "Название", "SecName", "System.String"),
                                                                       new Branelix.Tools.Components.TableControl.Column(
                                                                           "SEC_SECGROUP_ID", "SEC_SECGROUP_ID",
                                                                           "System.Int32", true)
                                                                   }
                                                 
                                             },
                                         Tag = Id.ToString(CultureInfo.InvariantCulture)
                                     };

            // No tagged child was found, so a node is created with image 10 and the default
            // refresh time and added under the instrument groups node.
            if (nodeToSave == null)
            {
                //Это новый обьект , нужно его добавить в дерево
                nodeToSave = new SystemStateNode(_name, "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView")
                                 {
                                     ImageIndex = 10,
                                     EtalonParams = tableParams,
                                     RefreshTime = GlobalSettings.DefaultTableRefreshTime
                                 };
                parentNode.AddNode(nodeToSave);
            }
            else
            {
                // An existing node keeps its place in the tree and only gets the new query
                // parameters.
                nodeToSave.EtalonParams = tableParams;
            }
            // Runs for both new and existing nodes so the tree shows the saved name.
            nodeToSave.Rename(_name);
        }

        

        /// <summary>
        /// Reads rows 0 and 1 in the order InitEditFormat built them.
        /// </summary>
        protected override void ApplyUserChanges_()
        {
            _name = (string) ModifyObjectGui.Data(this).RowsList[0].Value;
            _comment = (string) ModifyObjectGui.Data(this).RowsList[1].Value;
        }
    }
}
