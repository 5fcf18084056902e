/*
 * Data access contract used by the presenters. It covers client groups, client-group processing
 * tasks and their statuses, clients with or without a group, and dictionaries by type.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public interface IDataFactory
    {
        void AddClientGroup(ClientGroup clientGroup);
        void DeleteAllClients();
        void DeleteClientGroup(string id);
        IEnumerable<ClientGroup> GetClientGroups();

        IEnumerable<ClientGroupProcessingTask> GetClientGroupTasks();
        /// <summary>
        /// Returns the new task's id as an int. Delete and update take the id as a string.
        /// </summary>
        int InsertClientGroupTask(ClientGroupProcessingTask task);
        void DeleteClientGroupTask(string taskId);
        void UpdateClientGroupTaskStatus(string taskId, ProcessingTaskStatus newStatus);
        /// <summary>
        /// Returns how many tasks have the given status. StartTaskCommand treats any count above
        /// zero as busy.
        /// </summary>
        int CheckTasksWithStatus(ProcessingTaskStatus status);
        
        DataTable GetTasksTable(int userId);

        IList<Client> GetNonGroupClients(string firmPattern, string clientPattern);
        string GetClientGroup(string firm, string client);
        IEnumerable<Client> GetGroupClients(string groupId);
        void AddClients(IEnumerable<Client> newClients, string groupId);
        IList<DictionaryItem> GetDictionary(DictionaryType type);
    }
}
