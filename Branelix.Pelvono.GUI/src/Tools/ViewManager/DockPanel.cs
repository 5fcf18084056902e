using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    /// <summary>
    /// Shows its contents as tab pages, one page each. Selecting a page activates its content;
    /// the button at the top right closes the active one.
    /// </summary>
    public class DockPanel : Panel
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

        public DockPanel()
        {
            var close = new Button
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                FlatStyle = FlatStyle.Flat,
                Padding = Padding.Empty,
                Size = new Size(24, 22),
                Text = "X"
            };
            close.Location = new Point(Width - close.Width, 0);
            close.Click += delegate
            {
                var content = ActiveContent;
                if (content != null) content.DockHandler.Close();
            };
            Controls.Add(close);
            Controls.Add(_tabs);
            _tabs.SelectedIndexChanged += delegate
            {
                var content = ActiveContent;
                if (content == null) return;
                content.Activate();
            };
            // The window list opens over the tabs only; as the tab control's own menu it also
            // opened over a right click inside a view, which passes the click up to its parents.
            _tabs.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right && ActiveContent != null)
                    ActiveContent.TabPageContextMenuStrip?.Show(_tabs, e.Location);
            };
        }

        /// <summary>
        /// Shares of the panel given to contents docked at each side.
        /// </summary>
        public double DockBottomPortion { get; set; }
        public double DockLeftPortion { get; set; }
        public double DockRightPortion { get; set; }
        public double DockTopPortion { get; set; }

        private DockContent ActiveContent
        {
            get { return _tabs.SelectedTab == null ? null : (DockContent)_tabs.SelectedTab.Tag; }
        }

        /// <summary>
        /// The content's controls move onto its page and the content form itself is never shown:
        /// Mono lays out a form inside another window badly (a zero-sized one recurses forever).
        /// </summary>
        internal void AddContent(DockContent content)
        {
            var page = new TabPage(content.TabText) { Tag = content };
            while (content.Controls.Count > 0) page.Controls.Add(content.Controls[0]);
            page.Enter += delegate { content.Activate(); };
            _tabs.TabPages.Add(page);
            if (IsHandleCreated) CreateViewHandles(page);
        }

        /// <summary>
        /// A page never shown has no windows, while its views wait for their own handle on their
        /// data threads, holding their data; so the views' handles are made with the panel's.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            foreach (TabPage page in _tabs.TabPages) CreateViewHandles(page);
        }

        private static void CreateViewHandles(TabPage page)
        {
            foreach (Control view in page.Controls)
            {
                var handle = view.Handle; // made on the first read
            }
        }

        internal void SelectContent(DockContent content)
        {
            var page = PageOf(content);
            if (page != null && _tabs.SelectedTab != page) _tabs.SelectedTab = page;
        }

        /// <summary>
        /// Returns the content's page, taken out of the panel; the page shown in its place becomes
        /// the active content.
        /// </summary>
        internal TabPage RemoveContent(DockContent content)
        {
            var page = PageOf(content);
            if (page == null) return null;
            _tabs.TabPages.Remove(page);
            // Mono keeps the removed page's index selected without showing the page now at it,
            // so the index is selected anew.
            var index = _tabs.SelectedIndex;
            _tabs.SelectedIndex = -1;
            _tabs.SelectedIndex = index;
            var next = ActiveContent;
            if (next != null) next.Activate();
            return page;
        }

        /// <summary>
        /// Captions change from the data threads too, so the page is renamed on the window's thread.
        /// </summary>
        internal void SetTabText(DockContent content, string text)
        {
            var window = TopLevelControl ?? this;
            MethodInvoker rename = () =>
            {
                var page = PageOf(content);
                if (page != null) page.Text = text;
            };
            if (window.IsHandleCreated && window.InvokeRequired) window.BeginInvoke(rename);
            else rename();
        }

        private TabPage PageOf(DockContent content)
        {
            foreach (TabPage page in _tabs.TabPages)
                if (page.Tag == content) return page;
            return null;
        }
    }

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
