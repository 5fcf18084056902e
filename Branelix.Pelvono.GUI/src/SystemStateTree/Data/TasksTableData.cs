using System.Reflection;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.DataFactory;
using log4net;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.SystemStateTree.Data
{
  /// <summary>
  /// Дополнительные ветви для заданий
  /// </summary>
  public class TasksTableData : UpdatableTableData
  {
    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Recoloring runs after every data update through the OnUpdate event. The handler is attached
    /// once the request is built: the refresh thread, started first, loads only while someone
    /// listens, and would have sent a request not yet made.
    /// </summary>
    public override void SetParams(BaseParams Params)
    {
      base.SetParams(Params);
      OnUpdate += OnUpdateData;
      ForceUpdate();
    }

    /// <summary>
    /// Основной метод обновления данных таблицы по результатам полученных от клиент менеджера для визуализции в дереве
    /// </summary>
    protected void OnUpdateData()
    {
      if (GlobalSettings.StateTree != null)
      {
        // The task nodes are looked up by a fixed GUID on every update, so a tree rebuilt between
        // updates is still found.
        SystemStateNode TasksTable = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid);

        if (NeedtoSynhronize())
        {
          TreeSynhronize();
        }

        if (TasksTable != null)
        {
          for (int i = 0; i < TasksTable.Nodes.Count; i++)
          {
            // Each child node's scalar data holds the task ID, which is matched as a string
            // against the ID column of the loaded rows.
            string id = ((ScalarParams) ((SystemStateNode) TasksTable.Nodes[i]).Params).Data;

            string state = "";
            for (int j = 0; j < MData.Rows.Count; j++)
            {
              // Only the first row with a matching ID is used.
              if (MData.Rows[j]["ID"].ToString().Equals(id))
              {
                state = (string) MData.Rows[j]["StateName"];
                break;
              }
            }

            // Tasks with no matching row, or with a state text the switch does not list, keep
            // their current icon.
            if (!state.Equals(""))
            {
              int sIndex = -1;

              // The cases match exact state texts from the database; any change in wording leaves
              // the icon untouched.
              switch (state)
              {
                case "Не запускалось":
                case "Выполнено":
                  sIndex = (int) TaskStates.TaskNotRunning;
                  break;

                case "Запускается":
                case "Запущено":
                  sIndex = (int) TaskStates.TaskRunning;
                  break;

                case "Останавливается":
                case "Остановлено пользователем":
                  sIndex = (int) TaskStates.TaskStopedByUser;
                  break;

                case "Произошла ошибка":
                  sIndex = (int) TaskStates.TaskErrorStoped;
                  break;
                case "Остановлено администратором":
                  sIndex = (int) TaskStates.TaskStopedByAdmin;
                  break;
                case "Останавливается администратором":
                  sIndex = (int) TaskStates.TaskStopedByAdmin;
                  break;
              }
              if (sIndex >= 0)
                ((SystemStateNode) TasksTable.Nodes[i]).SetImageIndex(sIndex);
            }
          }
        }
        if (GlobalSettings.MUserInterface != null) GlobalSettings.MUserInterface.UpdateTasksButton();
      }
    }

    /// <summary>
    /// Values are image indexes in the tree image list, not an ordering of states.
    /// </summary>
    public enum TaskStates
    {
      TaskNotRunning = 22,
      TaskErrorStoped = 21,
      TaskStopedByUser = 19,
      TaskRunning = 18,
      TaskStopedByAdmin = 20
    };

    public void TreeSynhronize()
    {
    }

    public bool NeedtoSynhronize()
    {
      return false;
    }

  }
}
