/*
 * Splitter drag contract and sizing constants: panes may shrink to size 0, and splitters are 4
 * wide.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    internal interface ISplitterDragSource : IDragSource
    {
        void BeginDrag(Rectangle rectSplitter);
        void EndDrag();
        bool IsVertical { get; }
        Rectangle DragLimitBounds { get; }
        /// <summary>
        /// Moves the splitter by the given offset from where the drag began.
        /// </summary>
        void MoveSplitter(int offset);
    }

    internal static class MeasurePane
    {
        public const int MinSize = 0;
    }

    internal static class Measures
    {
        public const int SplitterSize = 4;
    }
}
