using System;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    /// <summary>
    /// A form whose controls are shown as a page of a DockPanel. Activating it reports it to the
    /// manager as the active content.
    /// </summary>
    public class DockContent : Form, IDockContent
    {
        private string _tabText = "";

        public DockContent()
        {
            DockHandler = new DockContentHandler(this);
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop |
                        DockAreas.DockBottom | DockAreas.Document;
        }

        public DockContentHandler DockHandler { get; private set; }

        public DockAreas DockAreas { get; set; }

        public ContextMenuStrip TabPageContextMenuStrip { get; set; }

        /// <summary>
        /// The panel the content was shown in; null until then.
        /// </summary>
        public DockPanel DockPanel { get; private set; }

        public event EventHandler DockStateChanged;

        public string TabText
        {
            get { return _tabText; }
            set
            {
                _tabText = value;
                if (DockPanel != null) DockPanel.SetTabText(this, value);
            }
        }

        protected virtual string GetPersistString()
        {
            return GetType().ToString();
        }

        public void Show(DockPanel dockPanel)
        {
            DockPanel = dockPanel;
            dockPanel.AddContent(this);
            if (DockStateChanged != null) DockStateChanged(this, EventArgs.Empty);
            Activate();
        }

        /// <summary>
        /// Brings the content's page to the front and makes it the active content.
        /// </summary>
        public new void Activate()
        {
            if (DockPanel != null) DockPanel.SelectContent(this);
            DockHandler.ReportActive();
        }

        /// <summary>
        /// Takes the content out of its panel, raises FormClosed and disposes it with its page.
        /// </summary>
        internal void CloseContent()
        {
            var page = DockPanel == null ? null : DockPanel.RemoveContent(this);
            OnFormClosed(new FormClosedEventArgs(CloseReason.UserClosing));
            if (page != null) page.Dispose();
            Dispose();
        }
    }

    /// <summary>
    /// The docking state of one content, with the manager that activation is reported to.
    /// </summary>
    public class DockContentHandler
    {
        private readonly DockContent _content;

        public DockContentHandler(DockContent content)
        {
            _content = content;
        }

        public DockManager DockManager { get; set; }

        /// <summary>
        /// Contents are always shown as pages of their panel, never as floating windows.
        /// </summary>
        public bool IsFloat
        {
            get { return false; }
        }

        public DockPane FloatPane
        {
            get { return null; }
        }

        public void Close()
        {
            _content.CloseContent();
        }

        internal void ReportActive()
        {
            if (DockManager != null && DockManager.ActiveContent != _content) DockManager.ActiveContent = _content;
        }
    }
}
