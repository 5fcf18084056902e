/*
 * A view shown modally, where ShowModal returns a bool result to the caller.
 */
namespace ClientLogic
{
    public interface IDialogView:IView
    {
        bool ShowModal();
    }
}
