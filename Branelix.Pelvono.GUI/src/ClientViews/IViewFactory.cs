using ClientLogic;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.ClientPresenters;

namespace Branelix.Pelvono.GUI.ClientViews
{
    /// <summary>
    /// Lets presenters create their views without knowing the form classes. Every method except
    /// CreateBrowseFileView takes the presenter the view will call back.
    /// </summary>
    public interface IViewFactory
    {
        ICreateClientGroupView CreateClientGroupView(IPresenter pres);

        ICreateClientGroupTaskView CreateClientGroupTaskView(ICreateClientGroupTaskPresenter pres);

        IChooseDictItemDialog CreateChooseDictItemView(IChooseDictItemPresenter pres);

        IBrowseFileView CreateBrowseFileView();

        ISearchClientsView CreateSearchClientsView(IPresenter pres);

        IMainView CreateMainView(IPresenter pres);
    }
}
