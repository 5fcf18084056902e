/*
 * The root interface that every view interface here extends, exposing one object through
 * GetObject.
 */
namespace ClientLogic
{
    public interface IView
    {
        object GetObject();
    }
}
