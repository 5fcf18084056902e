using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    /// <summary>
    /// A source that can be dragged into a dock pane, a panel, or a floating window.
    /// </summary>
    internal interface IDockDragSource : IDragSource
    {
        Rectangle BeginDrag(Point ptMouse);
        bool IsDockStateValid(DockState dockState);
        bool CanDockTo(DockPane pane);
        void FloatAt(Rectangle floatWindowBounds);
        void DockTo(DockPane pane, DockStyle dockStyle, int contentIndex);
        void DockTo(DockPanel panel, DockStyle dockStyle);
    }

    internal interface IDragSource
    {
        Control DragControl { get; }
    }
}
