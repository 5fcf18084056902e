using System.Collections.ObjectModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    /// <summary>
    /// A group of contents; a floating pane lives in its own window.
    /// </summary>
    public class DockPane
    {
        public FloatWindow FloatWindow { get; set; }
    }

    public class FloatWindow : Form
    {
    }

    public class NestedPaneCollection : Collection<DockPane>
    {
    }

    public class VisibleNestedPaneCollection : Collection<DockPane>
    {
    }

    /// <summary>
    /// Design-time editor of the DockAreas flags; the default drop-down editing is enough.
    /// </summary>
    public class DockAreasEditor : UITypeEditor
    {
    }
}
