/*
 * A top-level view that the logic can close through CloseView.
 */
namespace ClientLogic
{
    public interface IMainView : IView
    {
        void CloseView();
    }
}
