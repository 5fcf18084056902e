// Stand-in for Syncfusion's Tools controls (namespace Syncfusion.Windows.Forms.Tools), which no served
// package holds: the number text boxes and the docking manager as the chart windows use them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>
    /// Imitates the Syncfusion Tools controls with plain WinForms parts. The two number boxes drop
    /// any typed character that is not a control key, digit, minus sign or (for DoubleTextBox)
    /// decimal separator, and clamp the parsed value into MinValue..MaxValue. DockingManager wraps
    /// each docked control in a DockHost panel with a caption label and a Splitter, nested inside
    /// the target's pane when the target is itself docked. Auto-hide here folds a pane down to its
    /// caption and reopens it on a caption click, unlike Syncfusion, which moves an auto-hidden
    /// pane to a tab on the host's edge. BeginInit and EndInit do nothing.
    /// </summary>
    public enum DockingStyle { Top, Bottom, Left, Right, Fill }

    /// <summary>A text box for a whole number between MinValue and MaxValue; empty shows NullString.</summary>
    public class IntegerTextBox : TextBox, ISupportInitialize
    {
        public IntegerTextBox()
        {
            MinValue = long.MinValue;
            MaxValue = long.MaxValue;
            NullString = "";
        }

        public long MinValue { get; set; }
        public long MaxValue { get; set; }
        public string NullString { get; set; }
        public bool NegativeInputPendingOnSelectAll { get; set; }
        public string OverflowIndicatorToolTipText { get; set; }

        public long IntegerValue
        {
            get
            {
                long value;
                long.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
                return Math.Max(MinValue, Math.Min(MaxValue, value));
            }
            set { Text = Math.Max(MinValue, Math.Min(MaxValue, value)).ToString(CultureInfo.CurrentCulture); }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-';
            base.OnKeyPress(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            Text = Text.Trim().Length == 0 || Text == NullString ? NullString : IntegerValue.ToString(CultureInfo.CurrentCulture);
            base.OnValidating(e);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A text box for a number between MinValue and MaxValue, written with NumberDecimalSeparator.</summary>
    public class DoubleTextBox : TextBox, ISupportInitialize
    {
        private readonly NumberFormatInfo _format = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();

        public DoubleTextBox()
        {
            MinValue = double.MinValue;
            MaxValue = double.MaxValue;
            NullString = "";
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string NullString { get; set; }
        public bool NegativeInputPendingOnSelectAll { get; set; }
        public string NumberDecimalSeparator { get { return _format.NumberDecimalSeparator; } set { _format.NumberDecimalSeparator = value; } }

        public double DoubleValue
        {
            get
            {
                double value;
                double.TryParse(Text, NumberStyles.Float, _format, out value);
                return Math.Max(MinValue, Math.Min(MaxValue, value));
            }
            set { Text = Math.Max(MinValue, Math.Min(MaxValue, value)).ToString(_format); }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-'
                        && NumberDecimalSeparator.IndexOf(e.KeyChar) < 0;
            base.OnKeyPress(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            Text = Text.Trim().Length == 0 || Text == NullString ? NullString : DoubleValue.ToString(_format);
            base.OnValidating(e);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A docked pane: a caption with icon and label over the docked control.</summary>
    public class DockHost : Panel
    {
        private readonly DockingManager _manager;
        private readonly Panel _content = new Panel {Dock = DockStyle.Fill};
        private readonly Control _control;
        internal Splitter Splitter;
        internal int ImageIndex = -1;
        internal int Extent;
        internal bool AutoHide, Collapsed;
        private readonly ToolTip _tip = new ToolTip();

        internal DockHost(DockingManager manager, Control control)
        {
            _manager = manager;
            _control = control;
            Caption = new Label {Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText,
                                 TextAlign = ContentAlignment.MiddleLeft, ImageAlign = ContentAlignment.MiddleLeft};
            Caption.Click += (s, e) => { if (AutoHide) Fold(!Collapsed); };
            _content.Controls.Add(control);
            Controls.Add(_content);
            Controls.Add(Caption);
        }

        internal Label Caption { get; private set; }
        internal Control Content { get { return _content; } }

        internal void ShowCaption(string text)
        {
            Caption.Text = (ImageIndex >= 0 ? "     " : "") + (AutoHide ? (Collapsed ? "▲ " : "▼ ") : "") + text;
            ImageList images = _manager.ImageList;
            Caption.Image = images != null && ImageIndex >= 0 && ImageIndex < images.Images.Count ? images.Images[ImageIndex] : null;
            _tip.SetToolTip(Caption, _manager.ShowToolTips ? text : null);
        }

        /// <summary>An auto-hidden pane folds down to its caption and opens again on a click on it.</summary>
        internal void Fold(bool collapse)
        {
            Collapsed = collapse;
            _content.Visible = !collapse;
            if (Splitter != null)
                Splitter.Visible = !collapse;
            int size = collapse ? Caption.Height : Extent;
            if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
                Height = size;
            else if (Dock != DockStyle.Fill)
                Width = collapse ? Caption.Height : Extent;
            ShowCaption(_manager.LabelOf(_control));
        }
    }

    /// <summary>Docks controls to an edge of the host control, or of another docked control's pane.</summary>
    public class DockingManager : Component, ISupportInitialize
    {
        private readonly Dictionary<Control, DockHost> _hosts = new Dictionary<Control, DockHost>();
        private readonly Dictionary<Control, string> _labels = new Dictionary<Control, string>();
        private bool _filled;

        public DockingManager() { }
        public DockingManager(IContainer container) { if (container != null) container.Add(this); }

        public ContainerControl HostControl { get; set; }
        public bool DockToFill { get; set; }
        public ImageList ImageList { get; set; }
        public bool ShowToolTips { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        internal string LabelOf(Control control)
        {
            string label;
            return _labels.TryGetValue(control, out label) ? label : control.Text;
        }

        /// <summary>
        /// Puts the control in a pane at the given edge of the target (the host control or a docked control)
        /// with the given width or height; with DockToFill the first pane on the host fills it.
        /// </summary>
        public bool DockControl(Control control, Control target, DockingStyle style, int size)
        {
            DockHost targetHost;
            Control parent = _hosts.TryGetValue(target, out targetHost) ? targetHost.Content : target;
            if (control.Parent != null)
                control.Parent.Controls.Remove(control);
            control.Dock = DockStyle.Fill;
            var host = new DockHost(this, control) {Extent = size};
            _hosts[control] = host;
            bool fill = DockToFill && !_filled && target == HostControl;
            if (fill)
            {
                _filled = true;
                host.Dock = DockStyle.Fill;
                host.Caption.Visible = false;
                parent.Controls.Add(host);
                host.BringToFront();
            }
            else
            {
                DockStyle dock = style == DockingStyle.Top ? DockStyle.Top : style == DockingStyle.Bottom ? DockStyle.Bottom
                                 : style == DockingStyle.Left ? DockStyle.Left : DockStyle.Right;
                host.Splitter = new Splitter {Dock = dock};
                parent.Controls.Add(host.Splitter);
                host.Splitter.SendToBack();
                host.Dock = dock;
                if (dock == DockStyle.Top || dock == DockStyle.Bottom)
                    host.Height = size;
                else
                    host.Width = size;
                parent.Controls.Add(host);
                host.SendToBack();
                if (targetHost != null)
                    foreach (Control c in targetHost.Content.Controls)
                        if (c.Dock == DockStyle.Fill)
                            c.BringToFront();
            }
            host.ShowCaption(LabelOf(control));
            return true;
        }

        public void SetDockLabel(Control control, string label)
        {
            _labels[control] = label;
            Update(control, h => { });
        }

        public void SetDockIcon(Control control, int imageIndex) { Update(control, h => h.ImageIndex = imageIndex); }
        public void SetAutoHideMode(Control control, bool autoHide) { Update(control, h => { h.AutoHide = autoHide; h.Fold(autoHide); }); }

        /// <summary>Panes here have no close button, so there is nothing to show or hide.</summary>
        public void SetCloseButtonVisibility(Control control, bool visible) { }

        private void Update(Control control, Action<DockHost> change)
        {
            DockHost host;
            if (!_hosts.TryGetValue(control, out host))
                return;
            change(host);
            host.ShowCaption(LabelOf(control));
        }
    }
}
