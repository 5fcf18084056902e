using System.Windows.Forms;
using Branelix.Pelvono.GUI.Objects;

namespace Branelix.Pelvono.GUI.Dialogs.MenuActionForms
{
    /// <summary>
    /// Task editor: a new task, or an existing one (TaskId above 0) or its copy (TaskId 0).
    /// </summary>
    public class TaskDialog : Form
    {
        public TaskDialog() : this(new TaskData())
        {
        }

        public TaskDialog(TaskData task)
        {
            Task = task;
            Text = task.TaskId > 0 ? "Задание \"" + task.Name + "\"" : "Новое задание";
            StartPosition = FormStartPosition.CenterParent;
        }

        public TaskData Task { get; private set; }
    }
}
