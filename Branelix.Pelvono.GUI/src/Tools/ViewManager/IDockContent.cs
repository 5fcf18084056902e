/*
 * Dockable content exposes only its DockContentHandler.
 */
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools.ViewManager.Win32;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    public interface IDockContent
    {
        DockContentHandler DockHandler { get; }

    }
}
