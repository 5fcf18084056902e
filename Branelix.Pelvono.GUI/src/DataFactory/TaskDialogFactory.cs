/*
 * Opens the signal, task, metric, criteria and generic modify dialogs, and starts, stops and
 * deletes tasks on the database. Each entry point is gated by GlobalSettings.Security.CheckAction.
 * Most wrap their work in a loop: an exception is logged, SystemMessage.RetryOnError asks the
 * user, and the work repeats until it succeeds or the user picks Cancel. Every dialog is parented
 * to the shared static Window field. Task 1 can never be deleted, started or stopped. Start and
 * stop look up the task name through GetTaskNameById to pass it to the permission check.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.Client.Objects;
using Branelix.Zalsazo.LogicalRepresentation;
using log4net;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Dialogs.Editors;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.Dialogs.MenuActionForms;

namespace Branelix.Pelvono.GUI.DataFactory 
{
    public static class TaskDialogFactory 
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Owner for every dialog shown here; being a public static field, whatever value was last
        /// assigned applies process-wide.
        /// </summary>
        public static IWin32Window Window;

        /// <summary>
        /// Has no permission check and no retry loop, so an exception from the dialog goes straight
        /// to the caller; the call blocks until the modal dialog closes.
        /// </summary>
        public static void RunSignalDialog(int signalId, char signalType)
        {
            SignalDialog dialog = new SignalDialog(signalId, signalType);
            dialog.ShowDialog(Window);
        }

        /// <summary>
        /// A null task means creating a new one under AddTask. A TaskId of 0 is treated as a copy
        /// and checked with CopyTask; any other id is an edit checked with EditTask. The checks sit
        /// inside the loop, so they run again on every retry, and a denial returns without showing
        /// anything.
        /// </summary>
        public static void RunTaskDialog(TaskData task) 
        {
        	// Starts true so the loop body always runs at least once.
        	bool hasErrors = true;
            
            while (hasErrors) {
                if (task == null) {
                	if(!GlobalSettings.Security.CheckAction(Actions.AddTask, null))
                		return;
                    try {
                        TaskDialog dialog = new TaskDialog();
                        dialog.ShowDialog(Window);
                        hasErrors = false;
                    } catch (Exception ex) {
                        Log.Error(ex);
                        // Any answer other than Cancel leaves hasErrors true, so the loop builds a
                        // fresh dialog instance and tries again.
                        DialogResult result = SystemMessage.RetryOnError("Не удалось запустить требуемый диалог.");
                        if (result == DialogResult.Cancel) {
                            hasErrors = false;
                        }
                    }
                }
                else {
                    //check task modify permissions
                	if(task.TaskId == 0) {
                		if(!GlobalSettings.Security.CheckAction(Actions.CopyTask, task.Name))
                			return;
                	}
                	else {
                		if(!GlobalSettings.Security.CheckAction(Actions.EditTask, task.Name))
                			return;
                	}
                	
                    try {
                        TaskDialog dialog = new TaskDialog(task);
                        dialog.ShowDialog(Window);
                        hasErrors = false;
                        
                    } catch (Exception ex) {
                        Log.Error(ex);
                        DialogResult result = SystemMessage.RetryOnError("Не удалось запустить требуемый диалог.");
                        if (result == DialogResult.Cancel) {
                            hasErrors = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the editor by the object's runtime type, testing MetricData first, then
        /// CritereaData, then falling back to ModifyDialog. No permission check happens here.
        /// Metric and criteria editors open modeless, while the fallback opens modally.
        /// </summary>
        public static void RunModifyDialog(ModifyObject mObject) 
        {
            bool hasErrors = true;
            if (mObject is MetricData)
            {
                while (hasErrors)
                {
                    try
                    {
                        MetricsModify dialog = new MetricsModify((MetricData)mObject);
                        // Show returns at once and leaves the editor open, so only exceptions
                        // thrown while constructing or showing the form reach the retry prompt.
                        dialog.Show(Window);
                        hasErrors = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        DialogResult result = SystemMessage.RetryOnError("Произошла ошибка во время редактирования метрики.");
                        if (result == DialogResult.Cancel)
                        {
                            hasErrors = false;
                        }
                    }
                }
            }
            else if (mObject is CritereaData)
            {
                while (hasErrors)
            	{
                    try
                    {
                        CriteriaModify dialog = new CriteriaModify((CritereaData)mObject);
                        dialog.Show(Window);
                        hasErrors = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        DialogResult result = SystemMessage.RetryOnError("Произошла ошибка во время редактирования критерия.");
                        if (result == DialogResult.Cancel)
                        {
                            hasErrors = false;
                        }
                    }
                }
            }
            else
            {
                while (hasErrors) {
                    try {
                        ModifyDialog dialog = new ModifyDialog(mObject);
                        dialog.ShowDialog(Window);
                        hasErrors = false;
                    } catch (Exception ex) {
                        Log.Error(ex);
                        DialogResult result = SystemMessage.RetryOnError("Не удалось запустить требуемый диалог.");
                        if (result == DialogResult.Cancel) {
                            hasErrors = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens an editor for a new object of the given type. The two group-type checks run once,
        /// before the loop. The metric and criteria checks run inside the loop and repeat on each
        /// retry. Other types reach ModifyDialog(objectType) without any check of their own.
        /// </summary>
        public static void RunModifyDialog(Type objectType) 
        {
        	if(objectType.Equals(typeof(CriteriaGroups)) && !GlobalSettings.Security.CheckAction(Actions.AddCriteriaGroup, null))
        		return;
        	
        	if(objectType.Equals(typeof(PartGroups)) && !GlobalSettings.Security.CheckAction(Actions.AddParticipantsFirmGroup, null))
        		return;
        	
            bool hasErrors = true;
            while (hasErrors) {
                try {
                	// Every branch that does not return assigns dialog, so the Show below always
                	// has a form.
                	Form dialog=null;
                	
                	if(objectType.Equals(typeof(MetricData))) {
                		if(!GlobalSettings.Security.CheckAction(Actions.AddMetric, null))
                			return;
                		
                		MetricData mObject = new MetricData();
                		dialog = new MetricsModify(mObject);
                	}
                	else {
                		if(objectType.Equals(typeof(CritereaData))) {
                			if(!GlobalSettings.Security.CheckAction(Actions.AddCriteria, null))
                				return;
                			
                			CritereaData mObject = new CritereaData();
                			dialog = new CriteriaModify(mObject);
                		}
                		else 
                			dialog = new ModifyDialog(objectType);
                	}
                	
                    // All branches open modeless here, including ModifyDialog, unlike the object
                    // overload, which shows ModifyDialog modally.
                    dialog.Show(Window);
                    hasErrors = false;
                } catch (Exception ex) {
                    Log.Error(ex);
                    DialogResult result = SystemMessage.RetryOnError("Не удалось запустить требуемый диалог.");
                    if (result == DialogResult.Cancel) {
                        hasErrors = false;
                    }
                }
            }
        }

        /// <summary>
        /// The permission check uses the node's name. The local tree node and the dump entry are
        /// removed only after the server call returns without an exception, so a failed call leaves
        /// them in place for a retry.
        /// </summary>
        public static void RunDeleteTask(SystemStateNode taskNode) 
        {
        	if(!GlobalSettings.Security.CheckAction(Actions.DeleteTask, taskNode.Name))
        		return;
        	
            int taskId = taskNode.GetTaskId();
            // Task 1 is protected: the user gets a message and nothing is sent to the server.
            if (taskId == 1)
            {
                SystemMessage.Post("Задание \"Официальный мониторинг\" нелья удалять");
                return;
            }
            bool hasErrors = true;
            while (hasErrors) {
                try {
                    // The task id is formatted straight into an anonymous PL/SQL block that calls
                    // the package's DeleteTask procedure.
                    SqlBranch branch = new SqlBranch(string.Format("begin nvp_TaskUtils.DeleteTask ({0}); end;", taskId));
                    IDbConnector connector = (IDbConnector)ZalsazoDbConnector.GetInstance();
                    connector.SendSilentRequest(new XmlRequest(branch, GlobalSettings.UniversalFormId));

                    GlobalSettings.StateTree.DeleteNode(taskNode);
                    DumpProvider.DeleteTask(taskNode.Id);
                    // hasErrors is cleared here, but the catch below reassigns it. An exception in
                    // the remaining steps therefore still leads to the retry prompt, and choosing
                    // Retry runs the whole sequence again.
                    hasErrors = false;
                    
                    DataTable table = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(
                    "SELECT USERID, TASKID, LASTUPDATETIME, AUTHORID FROM FRC_Tasks WHERE USERID = 0 or USERID="+GlobalSettings.UserId,
                    new string[] { "USERID", "TASKID", "LASTUPDATETIME", "AUTHORID" },
                    new Type[] { typeof(int), typeof(int), typeof(Int64), typeof(int) }).Table;

                    // For a non-zero id, such as 5, the user sees a confirmation. For id 0, no
                    // message is posted; instead the CANCELOFFICIALMONITORBLANK procedure runs and
                    // commits.
                    if (taskId != 0)
                        SystemMessage.Post("Задание удалено.");
                    else {
                        string query = string.Format("BEGIN CANCELOFFICIALMONITORBLANK;COMMIT;END;");
                        ZalsazoDbConnector.GetInstance().ExecuteQueries(new List<string> { query });

                    }

                } catch (Exception ex) {
                    Log.Error(ex);
                    // Cancel yields false and ends the loop; any other answer yields true and
                    // repeats the delete.
                    hasErrors = SystemMessage.RetryOnError("Не удалось удалить задачу. \nВозможно отсутсвует связь с сервером.") == DialogResult.Cancel ? false : true;
                }
            }
        }

        /// <summary>
        /// The task name for the permission check comes from GetTaskNameById, which may be null if
        /// the lookup fails. Stopping sets State to 0 for the given TaskID.
        /// </summary>
        public static void RunStopTask(int taskId)
        {
        	if(!GlobalSettings.Security.CheckAction(Actions.StopTask, GetTaskNameById(taskId)))
        		return;
        	
            bool hasErrors = true;
            // For task 1 the tasks table is still refreshed before returning, so the list redraws
            // even though nothing changed.
            if (taskId == 1)
            {
                SystemMessage.Post("Задание Официальный мониторинг нелья запускать или останавливать, оно и так всегда запущено");
                (GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid).Data as UpdatableTableData).ForceUpdate();
                return;
            }

            while (hasErrors) 
            {
                // Rebuilt on every pass with the same text, so a retry resends the identical
                // update.
                SqlBranch sqlBranch = new SqlBranch(string.Format("UPDATE FRC_Tasks SET State = 0 WHERE TaskID = {0}", taskId));
                try 
                {
                	
                    IDbConnector connector = (IDbConnector)ZalsazoDbConnector.GetInstance();
                    connector.SendSilentRequest(new XmlRequest(sqlBranch, GlobalSettings.UniversalFormId));
                    
                    
                    // The refresh of the tasks node runs inside the try after the update. A
                    // failure there also triggers the retry prompt and resends the update.
                    hasErrors = false;
                    SystemMessage.Post("Задача остановлена.");
                    
                    (GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid).Data as UpdatableTableData).ForceUpdate();
                } catch (Exception ex) 
                {
                    Log.Error(ex);
                    if (SystemMessage.RetryOnError("Не удалось остановить задачу. \nВозможно отсутсвует связь с сервером.") == DialogResult.Cancel) 
                    {
                        hasErrors = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors RunStopTask but sets State to 1. It has the same task 1 guard, the same refresh
        /// of the tasks node and the same retry behaviour.
        /// </summary>
        public static void RunStartTask(int taskId)
        {
        	if(!GlobalSettings.Security.CheckAction(Actions.StartTask, GetTaskNameById(taskId)))
        		return;
        	
            bool hasErrors = true;
            if (taskId == 1)
            {
                SystemMessage.Post("Задание Официальный мониторинг нелья запускать или останавливать, оно и так всегда запущено");
                (GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid).Data as UpdatableTableData).ForceUpdate();
                return;
            }
            while (hasErrors)
            {
                // Like the stop query, the id is formatted into the statement text and the branch
                // is rebuilt on each retry.
                SqlBranch sqlBranch = new SqlBranch(string.Format("UPDATE FRC_Tasks SET State = 1 WHERE TaskID = {0}", taskId));
                try
                {
                    IDbConnector connector = (IDbConnector)ZalsazoDbConnector.GetInstance();
                    connector.SendSilentRequest(new XmlRequest(sqlBranch, GlobalSettings.UniversalFormId));
                    
                    hasErrors = false;
                    SystemMessage.Post("Задача успешно запущена.");

                    (GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid).Data as UpdatableTableData).ForceUpdate();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    if (SystemMessage.RetryOnError("Не удалось запустить задачу. \nВозможно отсутсвует связь с сервером.") == DialogResult.Cancel)
                    {
                        hasErrors = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs a single-column select through GlobalSettings.Sdbc rather than ZalsazoDbConnector.
        /// Any exception is swallowed and turned into null, including a request failure or a cast
        /// error when TASKNAME holds DBNull. Callers must therefore accept null as the name.
        /// </summary>
        private static string GetTaskNameById(int taskId)
        {
        	try {
	        	DbResponse response = GlobalSettings.Sdbc.SendRequest(new XmlRequest(
        			new SqlBranch[]
        			{
        				new SqlBranch(
        				        string.Format("SELECT TASKNAME FROM FRC_Tasks WHERE TaskID = {0}",taskId),
        				        new string[] {"TASKNAME"},
        				        new Type[] { typeof(string) })
        			}, GlobalSettings.UniversalFormId,
        			false));
	        	
	        	// If the select matches no row, for example an id of 42 that does not exist,
	        	// Rows.Count is 0 and null is returned.
	        	if(response.Table.Rows.Count < 1)
	        		return null;
	        	
	        	// Only the first row is read; TaskID is expected to select at most one task.
	        	DataRow row = response.Table.Rows[0];
	        	
	        	return (string)row["TASKNAME"];
                
            } catch (Exception) {
                return null;
            }
        }
    }
}
