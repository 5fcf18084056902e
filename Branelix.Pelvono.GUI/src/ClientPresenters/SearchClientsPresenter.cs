/*
 * Runs a modal search for clients that are in no group and adds the chosen ones to the group id
 * given at construction. The search and add members are explicit interface implementations, so the
 * view reaches them only through ISearchClientPresenter.
 */
using System.Collections.Generic;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Zalsazo.LogicalRepresentation;
using static Branelix.Pelvono.GUI.ClientViews.DataManager;
using Branelix.Zalsazo.ClientLogic;

namespace Branelix.Pelvono.GUI.ClientPresenters
{
    public interface ISearchClientPresenter : IPresenter
    {
        IList<Client> DoSearch(string firmPattern, string clientPattern);

        void AddClients(IList<Client> newClients);
    }

    public class SearchClientsPresenter:ISearchClientPresenter
    {
        ISearchClientsView _view;
        string _groupId;

        public SearchClientsPresenter(string groupId)
        {
            _groupId = groupId;
        }

        public void ShowDialog()
        {
            _view = ViewManager.ViewFactory.CreateSearchClientsView(this);
            // The dialog's result is ignored. Clients are added only when the view calls
            // AddClients.
            _view.ShowModal();
        }

        #region ISearchClientPresenter members
        IList<Client> ISearchClientPresenter.DoSearch(string firmPattern, string clientPattern)
        {
            // Both patterns are passed on unchanged. Matching is left to GetNonGroupClients.
            return Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.GetNonGroupClients(firmPattern, clientPattern);
        }

        void ISearchClientPresenter.AddClients(IList<Client> newClients)
        {
            Branelix.Pelvono.GUI.ClientViews.DataManager.DataFactory.AddClients(newClients, _groupId);
        }
        #endregion
    }
}
