/*
 * Starts or stops a client-group processing task shown as a tree node. The status is written
 * through the data factory, keyed by the node's Params.Tag.
 */
using Branelix.Zalsazo.ClientLogic;
using Branelix.Zalsazo.LogicalRepresentation;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public static class ClientGroupTaskCommands
    {
        internal class StartTaskCommand : ICommand
        {
            private SystemStateNode _task;

            public StartTaskCommand(SystemStateNode task)
            {
                _task = task;
            }

            public void Execute()
            {
                // Only one task may be processing at a time. If any task already has Processing
                // status, a message is posted and nothing changes.
                int n = Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.CheckTasksWithStatus(ProcessingTaskStatus.Processing);

                if (n > 0)
                    SystemMessage.Post(string.Format("Уже запущено одно задание на расчет групп."));
                else
                {
                    Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.UpdateClientGroupTaskStatus(_task.Params.Tag, ProcessingTaskStatus.Processing);
                    // Only starting changes the node's image. Stop leaves it as it is.
                    _task.ImageIndex = 22;
                }
            }

            public bool IsEnabled
            {
                get { return true; }
            }
        }

        internal class StopTaskCommand : ICommand
        {
            private SystemStateNode _task;

            public StopTaskCommand(SystemStateNode task)
            {
                _task = task;
            }

            public void Execute()
            {
                // Stop only writes the Stopping status. It does not check the task's current
                // status first.
                Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.UpdateClientGroupTaskStatus(_task.Params.Tag, ProcessingTaskStatus.Stopping);
            }

            public bool IsEnabled
            {
                get { return true; }
            }
        }
    }
}
