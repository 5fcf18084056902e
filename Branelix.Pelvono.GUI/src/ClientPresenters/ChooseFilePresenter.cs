/*
 * Wraps a browse-file view created once, in the constructor. ShowDialog returns its path when the
 * dialog is confirmed, or null when it is cancelled.
 */
using Branelix.Zalsazo.ClientLogic;
using Branelix.Pelvono.GUI.ClientViews;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public class ChooseFilePresenter:IPresenter
    {
        IBrowseFileView _view;

        public ChooseFilePresenter()
        {
            _view = ViewManager.ViewFactory.CreateBrowseFileView();
        }

        public string ShowDialog()
        {
            return _view.ShowModal() ? _view.FilePath : null;
        }
    }
}
