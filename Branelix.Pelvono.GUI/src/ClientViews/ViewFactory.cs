/*
 * WinForms implementation of IViewFactory. Each method creates a form and, except for the
 * browse-file view, gives it its presenter. It also keeps the single main view, which serves as
 * the fallback owner for dialogs.
 */
using System;
using ClientLogic;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Pelvono.GUI.ClientPresenters;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.Container;

namespace Branelix.Pelvono.GUI.ClientViews
{
    public class ViewFactory:IViewFactory
    {
        static UserInterfaceMainView _mainView;

        /// <summary>
        /// Returns the active form, else the main view. This is null before CreateMainView has run
        /// if no form is active.
        /// </summary>
        public static IWin32Window DialogOwner
        {
            get { return Form.ActiveForm ?? MainView; }
        }

        public static UserInterfaceMainView MainView
        {
            get { return _mainView; }
            private set
            {
                // The main view can be set only once. A second CreateMainView call throws
                // InvalidOperationException.
                if (_mainView != null) throw new InvalidOperationException("MainView already set");
                _mainView = value;
            }
        }

        #region IViewFactory Members

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through IViewFactory.
        /// </summary>
        ICreateClientGroupView IViewFactory.CreateClientGroupView(IPresenter pres)
        {
            CreateClientGroupView view = new CreateClientGroupView();
            view.SetPresenter(pres);
            return view;
        }

        public ICreateClientGroupTaskView CreateClientGroupTaskView(Branelix.Pelvono.GUI.ClientPresenters.ICreateClientGroupTaskPresenter pres)
        {
            var view = new CreateClientGroupTaskView();
            view.SetPresenter(pres);
            return view;
        }

        public IChooseDictItemDialog CreateChooseDictItemView(IChooseDictItemPresenter pres)
        {
            var view = new ChooseDictItemDialog();
            view.SetPresenter(pres);
            return view;
        }

        public IBrowseFileView CreateBrowseFileView()
        {
            return new FileSelectDialog();
        }

        public ISearchClientsView CreateSearchClientsView(IPresenter pres)
        {
            var view = new SearchClientsView();
            // The presenter must implement ISearchClientPresenter. Any other presenter throws
            // InvalidCastException here.
            view.SetPresenter((ISearchClientPresenter)pres);
            return view;
        }

        public IMainView CreateMainView(IPresenter pres)
        {
            var view = new UserInterfaceMainView();
            MainView = view;
            return view;
        }

        #endregion
    }
}
