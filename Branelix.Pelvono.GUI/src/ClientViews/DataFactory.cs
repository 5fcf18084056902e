/*
 * Reads and writes client groups, their member clients, group processing tasks and lookup
 * dictionaries by building SQL text for the shared ZalsazoDbConnector singleton. String values are
 * placed inside quoted literals after EscapeSql doubles their single quotes. Writes pass
 * ExecuteQueries a list of statements in the order they must run. Reads pass ExecuteSelectSql
 * parallel arrays of column names and types, and each method turns the returned DataTable into
 * model objects. Clearing all groups also removes their nodes from the global state tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelix.Zalsazo.LogicalRepresentation;
using System.Data;
using System.Globalization;

using Branelix.Auxiliary;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.ClientPresenters;
using log4net;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public class DataFactory : IDataFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Doubles each single quote so the value stays inside one '...' literal; for example
        /// O'Neil becomes O''Neil. Null passes through as null, which both string.Format and
        /// concatenation render as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Queues the group row first, then one detail row per client under the same group Id, and
        /// sends them all in one ExecuteQueries call. A null group does nothing; an empty
        /// GroupClients list inserts only the group row.
        /// </summary>
        public void AddClientGroup(ClientGroup clientGroup)
        {
            if (clientGroup != null)
            {
                string groupSql = string.Format(
                    "INSERT INTO FRC_CLIENTGROUPS (GroupId, GroupName, GroupDesc) VALUES ('{0}', '{1}', '{2}')",
                    EscapeSql(clientGroup.Id), EscapeSql(clientGroup.Name), EscapeSql(clientGroup.Description));

                List<string> sqls = new List<string>{groupSql};

                foreach (Client c in clientGroup.GroupClients)
                {
                    string clientSql = string.Format("insert into FRC_CLIENTGROUPS_DETAILS (GroupId, FirmCode, SpecialCode) values ('{0}', '{1}', '{2}')", EscapeSql(clientGroup.Id), EscapeSql(c.FirmId), EscapeSql(c.ClientCode));
                    sqls.Add(clientSql);
                }

                ZalsazoDbConnector.GetInstance().ExecuteQueries(sqls);
            }
        }

        /// <summary>
        /// Empties both group tables. It then removes every child of the client-groups node in
        /// GlobalSettings.StateTree, so the tree matches the now empty tables.
        /// </summary>
        public void DeleteAllClients()
        {
            ZalsazoDbConnector.GetInstance().ExecuteQueries(new[] {
                "DELETE FROM FRC_CLIENTGROUPS", "DELETE FROM FRC_CLIENTGROUPS_DETAILS"});
            
            SystemStateTree.SystemStateNode node = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ClientGroupsGuid);
            node.DeleteChildNodes();
        }

        /// <summary>
        /// Removes the group row and its detail rows by the same escaped id. An id that matches no
        /// rows deletes nothing.
        /// </summary>
        public void DeleteClientGroup(String id)
        {
            string groupSql = "DELETE FROM FRC_CLIENTGROUPS WHERE GroupId = '" + EscapeSql(id) + "'";
            string detailsSql = "DELETE FROM FRC_CLIENTGROUPS_DETAILS WHERE GroupID = '" + EscapeSql(id) + "'";

            ZalsazoDbConnector.GetInstance().ExecuteQueries(new[] {
                groupSql, detailsSql});
        }

        /// <summary>
        /// Builds the group list from one joined query rather than one query per group. It folds
        /// consecutive rows with the same GroupId into one ClientGroup.
        /// </summary>
        public IEnumerable<ClientGroup> GetClientGroups()
        {
            IList<ClientGroup> list = new List<ClientGroup>();

            Type strType = typeof(string);
            string[] names = new[] { "GroupId", "GroupName", "GroupDesc", "FirmCode", "SpecialCode" };
            Type[] types = new[] { strType, strType, strType, strType, strType };

            // The LEFT JOIN gives one row per group and client pair, and a group with no clients
            // still gets one row with empty client columns. Ordering by GroupId puts each group's
            // rows next to each other, which the folding loop below depends on.
            string sql = " select dd.GroupId, dd.GroupName, dd.GroupDesc, dt.FirmCode, dt.SpecialCode" +
                " from FRC_CLIENTGROUPS dd LEFT JOIN FRC_CLIENTGROUPS_DETAILS dt" +
                " on dd.GroupId = dt.GroupId order by dd.GroupId";

            Log.Debug("Getting groups by SQL =  select dd.GroupId, dd.GroupName, dd.GroupDesc, dt.FirmCode, dt.SpecialCode" +
                " from FRC_CLIENTGROUPS dd LEFT JOIN FRC_CLIENTGROUPS_DETAILS dt" +
                " on dd.GroupId = dt.GroupId order by dd.GroupId");

            DbResponse executionResult = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, names, types);

            DataTable table = executionResult.Table;

            // No groups at all returns the empty list, before the first row is read.
            if (table.Rows.Count == 0)
                return list;

            Log.Debug("Found "+table.Rows.Count+" in all groups ");

            DataRow current = table.Rows[0];

            ClientGroup currentGroup = new ClientGroup(current["GroupId"].ToString(), current["GroupName"].ToString(), current["GroupDesc"].ToString(), new List<Client>());

            // An empty FirmCode means the join found no detail row (the connectors read NULL as
            // ""), so the group stays without clients.
            if (current["FirmCode"].ToString() != "")
                currentGroup.GroupClients.Add(
                    new Client(current["FirmCode"].ToString(), current["SpecialCode"].ToString()));

            // Starts a new group whenever GroupId changes from the previous row. Example: rows
            // (A,f1,c1), (A,f2,c2), (B,empty,empty) give group A with two clients and group B with
            // none.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                current = table.Rows[i];
                if (currentGroup.Id != current["GroupId"].ToString())
                {
                    list.Add(currentGroup);
                    currentGroup = new ClientGroup(current["GroupId"].ToString(), current["GroupName"].ToString(), current["GroupDesc"].ToString(), new List<Client>());
                }

                if (current["FirmCode"].ToString() != "")
                    currentGroup.GroupClients.Add(
                        new Client(current["FirmCode"].ToString(), current["SpecialCode"].ToString()));
            }
            // A group is added to the list only when the next group starts, so the last one is
            // added here.
            list.Add(currentGroup);

            Log.Debug("Loaded "+list.Count+"groups");

            return list;
        }

        /// <summary>
        /// Loads every row of FRC_FPG_TASKS as a task. A row whose values fail to parse is logged
        /// and skipped, and the rest of the load goes on.
        /// </summary>
        public IEnumerable<ClientGroupProcessingTask> GetClientGroupTasks()
        {
            IList<ClientGroupProcessingTask> list = new List<ClientGroupProcessingTask>();

            Type strType = typeof(string);
            Type intType = typeof(int);
            Type floatType = typeof(double);
            string[] names = new[]
                                 {
                                     "TaskId", "Task_Name", "SecCode", "SecBoard", "Date_Start", "Time_Start", "Date_End", "Time_End",
                                     "Time_Range", "Shift_Time_Range", "Time_Step", "Threshold", "Task_State"
                                 };

            Type[] types = new[] {
                                     intType, strType, strType, strType, intType, intType, intType, intType,
                                     floatType, floatType, intType, floatType, strType
                                 };

            string sql = " select dt.TaskId, dt.Task_Name, dt.SecCode, dt.SecBoard, dt.Date_Start, dt.Time_Start, dt.Date_End, dt.Time_End, " +
                         " dt.Time_Range, dt.Shift_Time_Range, dt.Time_Step, dt.Threshold, dt.Task_State " +
                         " from FRC_FPG_TASKS dt ";

            Log.Debug("Getting groups by SQL =  select dt.TaskId, dt.Task_Name, dt.SecCode, dt.SecBoard, dt.Date_Start, dt.Time_Start, dt.Date_End, dt.Time_End, " +
                         " dt.Time_Range, dt.Shift_Time_Range, dt.Time_Step, dt.Threshold, dt.Task_State " +
                         " from FRC_FPG_TASKS dt ");


            DbResponse executionResult = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, names, types);

            DataTable table = executionResult.Table;

            if (table.Rows.Count == 0)
                return list;

            Log.Debug("Found "+table.Rows.Count+" in all groups ");


            for (int i = 0; i < table.Rows.Count; i++)
            {
                DataRow current = table.Rows[i];

                try
                {

                // Each date and time is stored as two integers, which DateConverter combines into
                // one DateTime. Every value is turned into text and parsed again, and the floating
                // columns, read as double, end up as float. Both ToString and float.Parse use the
                // current culture, so the decimal separator matches on the way back.
                ClientGroupProcessingTask pt = new ClientGroupProcessingTask
                                                   {
                                                       Start =
                                                           DateConverter.GetDateTimeFromZalsazoTime(
                                                           int.Parse(current["Date_Start"].ToString()),
                                                           int.Parse(current["Time_Start"].ToString())),
                                                       End =
                                                           DateConverter.GetDateTimeFromZalsazoTime(
                                                           int.Parse(current["Date_End"].ToString()),
                                                           int.Parse(current["Time_End"].ToString())),
                                                       SecBoard = current["SecBoard"].ToString(),
                                                       SecCode = current["SecCode"].ToString(),
                                                       ShiftTimeRange =
                                                           float.Parse(
                                                           current["Shift_Time_Range"].ToString()),
                                                       TaskId = int.Parse(current["TaskId"].ToString()),
                                                       TaskName = current["Task_Name"].ToString(),
                                                       TaskState = current["Task_State"].ToString(),
                                                       Threshold = float.Parse(current["Threshold"].ToString()),
                                                       TimeRange = float.Parse(current["Time_Range"].ToString()),
                                                       TimeStep = int.Parse(current["Time_Step"].ToString())
                                                   };

                    list.Add(pt);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            Log.Debug("Loaded "+list.Count+"groups");

            return list;
        }

        /// <summary>
        /// Takes the next value of FRC_FPG_TASKS_ID_SEQ as the task id, inserts the task under that
        /// id and returns it. A null task returns -1 without touching the database.
        /// </summary>
        public int InsertClientGroupTask(ClientGroupProcessingTask task)
        {

            if (task == null)
                return -1;

            const string nextSql = "select FRC_FPG_TASKS_ID_SEQ.NEXTVAL as NewId from dual";
            DbResponse newKey = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(nextSql, new[] { "NewId" }, new[] { typeof(int) });

            DataTable table = newKey.Table;
            // The sequence query returns a single row, whose NewId becomes the key used both in
            // the insert and as the return value.
            int key = int.Parse(table.Rows[0]["NewId"].ToString());

            // InvariantCulture keeps a period as the decimal separator for the float values, so
            // the numbers stay valid SQL in any locale. Argument {12} is the key, even though
            // TaskId is the first column.
            string sql = string.Format(CultureInfo.InvariantCulture,
                "INSERT INTO FRC_FPG_TASKS (TaskId, Task_Name, SecCode, SecBoard, Date_Start, Time_Start, Date_End, Time_End, " +
                " Time_Range, Shift_Time_Range, Time_Step, Threshold, Task_State) " +
                "select {12}, '{0}','{1}','{2}',{3},{4},{5},{6},{7},{8},{9},{10},'{11}' from dual",
                EscapeSql(task.TaskName), EscapeSql(task.SecCode), EscapeSql(task.SecBoard),
                DateConverter.GetZalsazoDate(task.Start), DateConverter.GetZalsazoTime(task.Start),
                DateConverter.GetZalsazoDate(task.End), DateConverter.GetZalsazoTime(task.End), task.TimeRange, task.ShiftTimeRange,
                task.TimeStep, task.Threshold, EscapeSql(task.TaskState), key
                );

            List<string> queries = new List<string>{sql};

            ZalsazoDbConnector.GetInstance().ExecuteQueries(queries);

            return key;
        }

        /// <summary>
        /// Removes a task together with its results and the groups those results point to.
        /// </summary>
        public void DeleteClientGroupTask(string taskId)
        {
            string deleteGroupsSql = string.Format("delete from FRC_FPG_GROUPS where FPG_GROUP_ID in (select FPG_GROUP_ID from FRC_FPG_TASK_RESULTS where TASKID = '{0}')",
                EscapeSql(taskId));

            string deleteResultsSql = string.Format("delete from FRC_FPG_TASK_RESULTS where TASKID = '{0}'", EscapeSql(taskId));

            string deleteTaskSql = string.Format("delete from FRC_FPG_TASKS where TASKID = '{0}'", EscapeSql(taskId));

            // The FRC_FPG_GROUPS delete finds its rows through FRC_FPG_TASK_RESULTS, so it must
            // run before the results are deleted. The task row is removed last.
            List<string> queries = new List<string>
                                 {
                                     deleteGroupsSql,
                                     deleteResultsSql, deleteTaskSql
                                 };

            ZalsazoDbConnector.GetInstance().ExecuteQueries(queries);
        }

        /// <summary>
        /// Stores the status as the text from ProcessingTaskStatusAuxiliary, the same form that
        /// CheckTasksWithStatus filters on.
        /// </summary>
        public void UpdateClientGroupTaskStatus(string taskId, ProcessingTaskStatus newStatus)
        {
            string updateSql = string.Format("update FRC_FPG_TASKS set Task_State = '{0}' where TaskId = '{1}'",
                                             ProcessingTaskStatusAuxiliary.GetStringForStatus(newStatus), EscapeSql(taskId));

            ZalsazoDbConnector.GetInstance().ExecuteQueries(new[] {updateSql});
        }

        /// <summary>
        /// Counts the tasks whose stored state equals the status text and returns the connector's
        /// Scalar cast to int.
        /// </summary>
        public int CheckTasksWithStatus(ProcessingTaskStatus status)
        {
            string selectSql = string.Format("select count(*) as cnt from FRC_FPG_TASKS where Task_State = '{0}'",
                                             ProcessingTaskStatusAuxiliary.GetStringForStatus(status));

            DbResponse result = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(selectSql,
                                                                      new[] {"cnt"}, new[] {typeof (int)});

            return (int) result.Scalar;
        }

        /// <summary>
        /// Returns the rows for the given user plus the rows with USERID 0, sorted by TaskName, as
        /// a raw DataTable.
        /// </summary>
        public DataTable GetTasksTable(int userId)
        {
            var result =
                ZalsazoDbConnector.GetInstance().ExecuteSelectSql(
                    String.Format("SELECT USERID, TASKID, LASTUPDATETIME, AUTHORID FROM FRC_Tasks WHERE USERID = 0 or USERID={0} order by TaskName", userId),
                    new[]
                        {
                            "USERID",
                            "TASKID",
                            "LASTUPDATETIME",
                            "AUTHORID",
                        },
                    new[] {typeof (int), typeof (int), typeof (long), typeof (int)});
            return result.Table;
        }

        #region "Множество клиент -> множества клиентских групп"

        /// <summary>
        /// Lists clients from FRC_CLIENT_VIEW that have no row in FRC_CLIENTGROUPS_DETAILS,
        /// filtered by the two patterns.
        /// </summary>
        public IList<Client> GetNonGroupClients(string firmPattern, string clientPattern)
        {
            IList<Client> list = new List<Client>();

            // The LEFT JOIN with dt.FirmCode is null keeps only clients that have no matching
            // detail row. Each pattern is wrapped in % wildcards, so a null or empty pattern
            // becomes '%%' and filters nothing. A % or _ typed by the user still acts as a LIKE
            // wildcard, because EscapeSql only doubles quotes.
            string sql = " select cl.FirmId, cl.SpecialCode " +
                " from FRC_CLIENT_VIEW cl left join FRC_CLIENTGROUPS_DETAILS dt " +
                " on cl.FirmId = dt.FirmCode and cl.SpecialCode = dt.SpecialCode " +
                " where dt.FirmCode is null and coalesce(cl.FirmId, '') like '%" + EscapeSql(firmPattern) + "%'" +
                " and coalesce(cl.SpecialCode, '') like '%" + EscapeSql(clientPattern) + "%'";

            Type strType = typeof(string);
            string[] names = new[] { "FirmId", "SpecialCode" };
            Type[] types = new[] { strType, strType };

            DbResponse executionResult = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, names, types);

            DataTable table = executionResult.Table;

            if (table.Rows.Count == 0)
                return list;

            for (int i = 0; i < table.Rows.Count; i++)
                list.Add(new Client(table.Rows[i]["FirmId"].ToString(), table.Rows[i]["SpecialCode"].ToString()));

            return list;
        }

        /// <summary>
        /// Returns a group id that holds this firm and client pair, or an empty string when none
        /// does. If the pair is in several groups, only the first row is used, and the query sets
        /// no order among them.
        /// </summary>
        public string GetClientGroup(string firm, string client)
        {
            string sql = " select distinct dt.GroupId" +
                " from FRC_CLIENTGROUPS_DETAILS dt " +
                " where dt.FirmCode = '" + EscapeSql(firm) + "' and dt.SpecialCode = '" + EscapeSql(client) + "'";

            Type strType = typeof(string);
            string[] names = new[] { "GroupId" };
            Type[] types = new[] { strType };

            DbResponse executionResult = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, names, types);

            DataTable table = executionResult.Table;

            if (table.Rows.Count == 0)
                return "";

            return table.Rows[0]["GroupId"].ToString();
        }

        /// <summary>
        /// Returns the clients of one group as firm and client code pairs; an unknown id gives an
        /// empty list.
        /// </summary>
        public IEnumerable<Client> GetGroupClients(string groupId)
        {
            IList<Client> list = new List<Client>();

            string sql = " select dt.FirmCode, dt.SpecialCode " +
                " from FRC_CLIENTGROUPS_DETAILS dt " +
                " where dt.GroupId = '" + EscapeSql(groupId) + "'";

            Type strType = typeof(string);
            string[] names = new[] { "FirmCode", "SpecialCode" };
            Type[] types = new[] { strType, strType };

            DbResponse executionResult = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, names, types);

            DataTable table = executionResult.Table;

            if (table.Rows.Count == 0)
                return list;

            for (int i = 0; i < table.Rows.Count; i++)
                list.Add(new Client(table.Rows[i]["FirmCode"].ToString(), table.Rows[i]["SpecialCode"].ToString()));

            return list;
        }

        /// <summary>
        /// Inserts the clients into one group in batches. Each statement is an INSERT ... SELECT
        /// whose rows are chained with UNION, up to 500 clients per statement. Example: 1200
        /// clients give three statements, of 500, 500 and 200 rows.
        /// </summary>
        public void AddClients(IEnumerable<Client> newClients, string groupId)
        {

            IList<string> sqls = new List<string>();
            int stringsCnt = 0;
            string query = "";

            foreach (Client client in newClients)
            {
                // Counts 0, 500, 1000 and so on close the previous statement and start a new one.
                // Every other client is appended to the current statement.
                if (stringsCnt % 500 == 0)
                {
                    if (stringsCnt > 0)
                        sqls.Add(query);

                    query = "";

                    query = string.Format(
                        "insert into FRC_CLIENTGROUPS_DETAILS (GroupId, FirmCode, SpecialCode) " +
                        "select '{0}', '{1}', '{2}' from dual ", EscapeSql(groupId), EscapeSql(client.FirmId), EscapeSql(client.ClientCode));

                }
                else
                {
                    // UNION, unlike UNION ALL, drops duplicate rows, so a client listed twice
                    // within one batch is inserted once.
                    query += string.Format(" union select '{0}', '{1}', '{2}' from dual ", EscapeSql(groupId), EscapeSql(client.FirmId), EscapeSql(client.ClientCode));
                }
                
                stringsCnt ++;
            }
            // Stores the last, possibly partial, statement; no clients give none.
            if (stringsCnt > 0)
                sqls.Add(query);
            ZalsazoDbConnector.GetInstance().ExecuteQueries(sqls);       
        }

        #endregion "Множество клиент -> множества клиентских групп"

        /// <summary>
        /// Maps each dictionary type to a query that aliases its columns to code and dicvalue, so a
        /// single reading loop serves both types. Any other enum value throws
        /// InvalidExpressionException before the database is queried.
        /// </summary>
        public IList<DictionaryItem> GetDictionary(DictionaryType type)
        {
            string sql;
            switch (type)
            {
                case DictionaryType.Board:
                    sql = "select secboard as code, boardname as dicvalue from DD_BOARD";
                    break;
                case DictionaryType.Security:
                    sql = "select SECCODE as code, SECNAME as dicvalue from DD_SECURITY";
                    break;
                default:
                    throw new InvalidExpressionException("Invalid enum: "+type);
            }

            DbResponse executionResult = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(sql, new[] { "code", "dicvalue" }, 
                new[] { typeof(string), typeof(string) });

            DataTable table = executionResult.Table;

            IList<DictionaryItem> list = new List<DictionaryItem>();

            for (int i = 0; i < table.Rows.Count; i++)
            {
                list.Add(new DictionaryItem{Code = table.Rows[i]["code"].ToString(), Description = table.Rows[i]["dicvalue"].ToString()});
            }

            return list;
        }
    }
}
