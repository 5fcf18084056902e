/*
 * Internal contract for keeping dock contents in a list and moving focus to one of them or away
 * from it.
 */
using Branelix.Pelvono.GUI.Tools.ViewManager.Win32;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    internal interface IContentFocusManager
    {
        void Activate(IDockContent content);
        void GiveUpFocus(IDockContent content);
        void AddToList(IDockContent content);
        void RemoveFromList(IDockContent content);
    }
}
