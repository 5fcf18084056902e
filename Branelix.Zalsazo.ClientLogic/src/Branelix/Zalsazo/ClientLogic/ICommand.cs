/*
 * An executable action that also reports whether it is currently enabled.
 */
namespace Branelix.Zalsazo.ClientLogic
{
    public interface ICommand
    {
        void Execute();
        bool IsEnabled { get; }
    }
}
