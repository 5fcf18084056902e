/*
 * Builds a new client group from a modal view. The view is prefilled with a generated id and
 * default name and description texts.
 */
using System.Collections.Generic;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Zalsazo.LogicalRepresentation;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Zalsazo.ClientLogic;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.SystemStateTree;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public class ClientGroupPresenter:IPresenter
    {
        ICreateClientGroupView _view;

        public ClientGroup ShowDialog()
        {
            _view = ViewManager.ViewFactory.CreateClientGroupView(this);
            // The id comes from NameGenerator, given every existing ClientGroup id in the state
            // tree and the prefix CG.
            _view.Id = NameGenerator.Generate(StateAuxiliary.GetAllIds(NodeType.ClientGroup), "CG");
            _view.GroupName = "Новая группа";
            _view.GroupDescription = "Описание группы";
            
            // The group is returned with an empty client list and is not stored here. On cancel
            // the result is null.
            if (_view.ShowModal())
                return new ClientGroup(_view.Id, _view.GroupName, _view.GroupDescription, new List<Client>());
            else
                return null;
        }
    }
}
