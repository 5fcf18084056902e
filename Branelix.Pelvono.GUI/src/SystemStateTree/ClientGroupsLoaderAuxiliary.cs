/*
 * Builds two folders of the shared state tree from data-factory results. One folder lists client
 * groups and the other lists client-group calculation tasks; each child node carries table
 * parameters whose SQL query supplies its table. Each reload method finds its folder by a fixed
 * GUID, creates it under the tree root when it is missing, clears its children and adds one node
 * per item, so repeated reloads never duplicate entries. AddNewClientGroup stores a new group
 * first and then appends its node to the groups folder of the global tree. Load failures are
 * logged.
 */
using System;
using System.Globalization;
using System.Reflection;

using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.ClientViews;

using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Tools.Components.TableControl;

using log4net;

using Column = Branelix.Tools.Components.TableControl.Column;

namespace Branelix.Pelvono.GUI.SystemStateTree
{
    public static class ClientGroupsLoaderAuxiliary
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void ReloadClientGroupsToTree(SystemState tree)
        {
            Log.Debug("Start loading groups");

            // A missing folder is created here so that the second lookup returns a node.
            var groups = tree.FindByGuid(GlobalSettings.ClientGroupsGuid);

            if (groups == null)
            {
                var folderNode = new SystemStateNode("Группы клиентов");
                folderNode.Id = GlobalSettings.ClientGroupsGuid;
                folderNode.ImageIndex = 4;
                tree.TreeRoot.AddNode(folderNode);
            }
            groups = tree.FindByGuid(GlobalSettings.ClientGroupsGuid); //Получили папку или считанную или только что создали

            // Clearing before the reload stops repeated calls from stacking duplicate group nodes;
            // if the fetch below fails, the folder stays empty rather than showing stale entries.
            groups.DeleteChildNodes();

            try
            {
                var clientGroups = ClientViews.DataManager.DataFactory.GetClientGroups();

                foreach (var group in clientGroups)
                    AddClientGroupToTree(group, groups);
            }
            catch (Exception e)
            {
                // Any failure, including one partway through the loop, is only logged; groups
                // added before it stay in the folder.
                Log.Error("Cannot load client groups." + e);
            }

            Log.Debug("Finish loading groups");
        }

        public static void ReloadClientGroupsTaskToTree(SystemState tree)
        {
            Log.Debug("Start loading group tasks");

            var groups = tree.FindByGuid(GlobalSettings.ClientGroupsTaskGuid);

            if (groups == null)
            {
                var folderNode = new SystemStateNode("Расчет групп клиентов");
                folderNode.Id = GlobalSettings.ClientGroupsTaskGuid;
                folderNode.ImageIndex = 15;
                tree.TreeRoot.AddNode(folderNode);
            }
            groups = tree.FindByGuid(GlobalSettings.ClientGroupsTaskGuid); //Получили папку или считанную или только что создали

            // Uses the same clear-then-rebuild pattern as the groups folder, so a failed fetch
            // leaves this folder empty.
            groups.DeleteChildNodes();

            try
            {
                var tasks = ClientViews.DataManager.DataFactory.GetClientGroupTasks();

                foreach (var task in tasks)
                    AddClientGroupTaskToTree(task, groups);
            }
            catch (Exception e)
            {
                Log.Error("Cannot load client groups." + e);
            }

            Log.Debug("Finish loading group tasks");
        }

        public static void AddClientGroupTaskToTree(ClientGroupProcessingTask task, SystemStateNode clientTaskNode)
        {
            // The caption is the task name followed directly by its id, e.g. name "Calc" and id 7
            // give "Calc(ID = 7)"; the same two type-name strings are also used for group nodes.
            var taskNode = new SystemStateNode(task.TaskName + "(ID = " + task.TaskId + ")", "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView");
            int imageId = -1;
            switch (task.TaskState)
            {
                case "N":
                    imageId = 18;
                    break;
                case "S":
                case "P":
                case "T":
                    imageId = 22;
                    break;
                case "F":
                    imageId = 21;
                    break;
                case "I":
                    imageId = 19;
                    break;
            }
            if (imageId >= 0)
                taskNode.ImageIndex = imageId;
					
            // The query lists the groups produced by this task by joining its result rows to the
            // group table on group id, filtered by task id; the four columns below map the result
            // fields to captions.
            TableParams tableParams = new TableParams{SqlAll = " select res.FPG_GROUP_ID, gr.FIRMID, gr.SPECIALCODE, gr.TRANS_TYPE from FRC_FPG_TASK_RESULTS " +
                                " res JOIN FRC_FPG_GROUPS gr ON gr.FPG_GROUP_ID = res.FPG_GROUP_ID where res.TASKID = " + task.TaskId};
            tableParams.TableDescription.DataColumns = new Column[4];
            tableParams.TableDescription.DataColumns[0] = new Column("ID группы", "FPG_GROUP_ID", "System.String", false, false);
            tableParams.TableDescription.DataColumns[1] = new Column("Фирма (FirmCode)", "FirmId", "System.String", false, false);
            tableParams.TableDescription.DataColumns[2] = new Column("Клиент (ClientCode)", "SpecialCode", "System.String", false, false);
            tableParams.TableDescription.DataColumns[3] = new Column("Способ включения группы", "Trans_Type", "System.String", false, false);
            tableParams.FormId = GlobalSettings.UniversalFormId;
            // Tag keeps the task id as an invariant-culture string, so its digits never depend on
            // the user's locale.
            tableParams.Tag = task.TaskId.ToString(CultureInfo.InvariantCulture);
            taskNode.EtalonParams = tableParams;

            clientTaskNode.AddNode(taskNode);
        }

        public static void AddNewClientGroup(ClientGroup clientGroup)
        {            
            // The group is stored first; if AddClientGroup throws, no tree node is added.
            ClientViews.DataManager.DataFactory.AddClientGroup(clientGroup);

            // Expects the groups folder to exist already, as ReloadClientGroupsToTree creates it;
            // the new node is appended at the end, not sorted among the others.
            var groupsNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ClientGroupsGuid);
            AddClientGroupToTree(clientGroup, groupsNode);
        }

        private static void AddClientGroupToTree(ClientGroup clientGroup, SystemStateNode clientNode)
        {
            // The caption is the name with the id in parentheses, e.g. "Retail (42)"; the node
            // refreshes at the default table refresh interval.
            var groupNode = new SystemStateNode(clientGroup.Name + " (" + clientGroup.Id + ")",
                    "Branelix.Pelvono.GUI.SystemStateTree.UpdatableTableData", "Branelix.Pelvono.GUI.Container.Viewers.TableView")
            {ImageIndex = 8, RefreshTime = GlobalSettings.DefaultTableRefreshTime};

            // The group id is converted with the invariant culture and quote-escaped before being
            // placed between single quotes, so id 42 gives where GroupId = '42'.
            var tableParams = new TableParams
            {
                SqlAll = "select GroupId, FirmCode, SpecialCode from FRC_CLIENTGROUPS_DETAILS where GroupId = '" + EscapeSql(Convert.ToString(clientGroup.Id, CultureInfo.InvariantCulture)) +"'"
            };
            tableParams.TableDescription.DataColumns = new Column[3];
            tableParams.TableDescription.DataColumns[0] = new Column("ID группы", "GroupId", "System.String", false, false);
            tableParams.TableDescription.DataColumns[1] = new Column("Фирма (FirmCode)", "FirmCode", "System.String", false, false);
            tableParams.TableDescription.DataColumns[2] = new Column("Клиент (ClientCode)", "SpecialCode", "System.String", false, false);
            tableParams.FormId = GlobalSettings.UniversalFormId;
            // Tag holds the group id in invariant form, the same way task nodes hold their id.
            tableParams.Tag = clientGroup.Id.ToString(CultureInfo.InvariantCulture);
            groupNode.EtalonParams = tableParams;

            clientNode.AddNode(groupNode);
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside a quoted SQL literal;
            // null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
