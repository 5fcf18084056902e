/*
 * Collects the settings for a client-group processing task in a modal view. It builds a
 * ClientGroupProcessingTask from them, inserts it through the data factory and adds it to the tree
 * under the node found by ClientGroupsTaskGuid. ChooseBoard and ChooseSecurity open nested
 * dictionary dialogs and write the picked code back into the open view. They use _view set by
 * ShowDialog, so they only work while that dialog is open.
 */
using System.Collections.Generic;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.ClientViews;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public interface ICreateClientGroupTaskPresenter : IPresenter
    {
        void ChooseBoard();

        void ChooseSecurity();
    }

    public class CreateClientGroupTaskPresenter : ICreateClientGroupTaskPresenter
    {
        ICreateClientGroupTaskView _view;

        public void ShowDialog()
        {
            _view = ViewManager.ViewFactory.CreateClientGroupTaskView(this);
            if (_view.ShowModal())
            {
                ClientGroupProcessingTask task = new ClientGroupProcessingTask();
                task.SecBoard = _view.SecBoard;
                task.SecCode = _view.Security;
                task.Start = _view.Start;
                task.End = _view.End;
                task.ShiftTimeRange = (float)_view.ShiftTimeRange;
                task.TimeRange = (float)_view.TimeRange;
                task.TaskName = _view.TaskName;
                // Every new task is stored with state N.
                task.TaskState = "N";
                // The view's TimeStep text must be one of the keys of _timeSteps, or the lookup
                // throws KeyNotFoundException. For example, the second key gives 2.
                task.TimeStep = _timeSteps[_view.TimeStep];
                task.Threshold = _view.Threshold;                

                // The id returned by the insert is stored on the task before the task is added to
                // the tree.
                task.TaskId = Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.InsertClientGroupTask(task);

                ClientGroupsLoaderAuxiliary.AddClientGroupTaskToTree(task, GlobalSettings.StateTree.FindByGuid(GlobalSettings.ClientGroupsTaskGuid));
            }
        }

        public void ChooseBoard()
        {
            ChooseDictItemPresenter presenter = new ChooseDictItemPresenter(DictionaryType.Board);
            string newBoard = presenter.ShowModal();
            // A cancelled pick returns null and keeps the board already in the view.
            if (newBoard != null)
                _view.SecBoard = newBoard;
        }

        public void ChooseSecurity()
        {
            ChooseDictItemPresenter presenter = new ChooseDictItemPresenter(DictionaryType.Security);
            string newSecurity = presenter.ShowModal();
            if (newSecurity != null)
                _view.Security = newSecurity;
        }
        /// <summary>
        /// Maps the five time-step captions to the codes 1 to 5, in the order listed.
        /// </summary>
        private Dictionary<string, int> _timeSteps = new Dictionary<string, int>
                                                         {
                                                             {"День", 1},
                                                             {"Час", 2},
                                                             {"Минута", 3},
                                                             {"Секунда", 4},
                                                             {"Микросекунда", 5},
                                                         };

    }
}
