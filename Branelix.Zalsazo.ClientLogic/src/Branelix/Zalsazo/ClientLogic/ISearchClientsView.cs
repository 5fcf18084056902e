/*
 * A plain view whose ShowModal, unlike the one on IDialogView, returns no result.
 */
namespace Branelix.Zalsazo.ClientLogic
{
    public interface ISearchClientsView : global::ClientLogic.IView
    {
        void ShowModal();
    }
}
