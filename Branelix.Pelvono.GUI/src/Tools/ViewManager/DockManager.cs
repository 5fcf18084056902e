/*
 * Keeps a registry of controls that have been wrapped in dockable ViewControlHost windows, stored
 * as control/host pairs in _mDockedHosts, and turns host activity into its own events.
 * SetEnableDocking creates or drops a host. Each host's DockStateChanged and FormClosed events
 * feed back into DockContent_DockStateChanged and DockContent_FormClosed, which prune the
 * registry, rebuild the shared context menu and raise DockStateChanged or DockVisibilityChanged.
 * Lookups go through GetKvp, which returns the _kvpNull sentinel when nothing matches, and every
 * caller compares against it before using a pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools.ViewManager;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    public class DockManControlEventArgs : EventArgs
    {
        public DockManControlEventArgs(Control ctrl)
        {
            Control = ctrl;
        }

        public Control Control { get; private set; }
    }

    /// <summary>
    /// Carries the controls of all registered pairs, in registry order, after a dock state change.
    /// </summary>
    public class DockManControlsEventArgs : EventArgs
    {
        private Control[] _mControls;
        public DockManControlsEventArgs(Control[] ctrls)
        {
            _mControls = ctrls;
        }

        public Control[] Controls
        {
            get
            {
                return _mControls;
            }
        }
    }

    public class DockManager : Component
    {
        private DockPanel _mPanel;
        /// <summary>
        /// Holds boxed KeyValuePair&lt;Control, ViewControlHost&gt; entries, and each control
        /// appears at most once because SetEnableDocking adds only when GetKvp finds no match.
        /// </summary>
        private ArrayList _mDockedHosts;
        IContainer components;
        private ContextMenuStrip _mFormContextMenuStrip;
        private IDockContent _mActiveContent;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public DockManager(DockPanel panel, ArrayList controls)
        {
            _mPanel = panel;
            _mDockedHosts = new ArrayList();
            components = new System.ComponentModel.Container();
            // The strip is added to components, so Dispose releases it along with the manager;
            // every host uses it as its tab menu.
            _mFormContextMenuStrip = new ContextMenuStrip(components);
        }

        public ContextMenuStrip FormContextMenuStrip
        {
            get { return _mFormContextMenuStrip; }
        }

        public IDockContent ActiveContent
        {
            get
            {
                return _mActiveContent;
            }
            set
            {
                // The value is cast to ViewControlHost and matched against registered hosts; only
                // a registered host raises DockControlActivated with its control, while null just
                // clears the field.
                _mActiveContent = value;
                if (!GetKvp((ViewControlHost)_mActiveContent).Equals(_kvpNull)) 
                    OnDockControlActivated(new DockManControlEventArgs(GetKvp((ViewControlHost)_mActiveContent).Key));
            }
        }


        /// <summary>
        /// Sentinel for not found: KeyValuePair equality compares both fields, and stored pairs
        /// never hold a null control or host, so no real entry equals it.
        /// </summary>
        private readonly KeyValuePair<Control, ViewControlHost> _kvpNull  = new KeyValuePair<Control, ViewControlHost>(null, null);
        /// <summary>
        /// Static key objects index the inherited Events list, one per event declared here.
        /// </summary>
        private static readonly object DockControlActivatedEvent = new object();
        public event EventHandler DockControlActivated
        {
            add
            {
                Events.AddHandler(DockControlActivatedEvent, value);
            }
            remove
            {
                Events.RemoveHandler(DockControlActivatedEvent, value);
            }
        }

        /// <summary>
        /// Handlers receive a DockManControlEventArgs typed as EventArgs and must cast it to read
        /// the control.
        /// </summary>
        protected virtual void OnDockControlActivated(DockManControlEventArgs e)
        {
            EventHandler handler = (EventHandler)Events[DockControlActivatedEvent];
            if (handler != null) handler(this, e);
        }

        private static readonly object DockStateChangedEvent = new object();
        public event EventHandler DockStateChanged
        {
            add
            {
                Events.AddHandler(DockStateChangedEvent, value);
            }
            remove
            {
                Events.RemoveHandler(DockStateChangedEvent, value);
            }
        }

        protected virtual void OnDockStateChanged(DockManControlsEventArgs e)
        {
            EventHandler handler = (EventHandler)Events[DockStateChangedEvent];
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Snapshots the controls of all registered pairs, rebuilds the context menu, then raises
        /// DockStateChanged. Sender and e are not read, which is why UpdateState and
        /// DockContent_FormClosed pass nulls.
        /// </summary>
        private void DockContent_DockStateChanged(object sender, EventArgs e)
        {
            int i = _mDockedHosts.Count;
            Control[] ctrls = new Control[i];
            for (int cnt = 0; cnt < i; cnt++) ctrls[cnt] = ((KeyValuePair<Control, ViewControlHost>)_mDockedHosts[cnt]).Key;

            UpdateContextMenu();
            OnDockStateChanged(new DockManControlsEventArgs(ctrls));
        }


        private static readonly object DockVisibilityChangedEvent = new object();
        public event EventHandler DockVisibilityChanged
        {
            add
            {
                Events.AddHandler(DockVisibilityChangedEvent, value);
            }
            remove
            {
                Events.RemoveHandler(DockVisibilityChangedEvent, value);
            }
        }

        protected virtual void OnDockVisibilityChanged(DockManControlEventArgs e)
        {
            EventHandler handler = (EventHandler)Events[DockVisibilityChangedEvent];
            if (handler != null) handler(this, e);
        }


        /// <summary>
        /// Detaches from the closing host and flags it closed first, so SetEnableDocking will not
        /// close it again. A still-registered host has its pair removed and DockVisibilityChanged
        /// reports its control; the final refresh runs either way.
        /// </summary>
        private void DockContent_FormClosed(object sender, FormClosedEventArgs e)
        {
            ViewControlHost dock = (ViewControlHost)sender;
            dock.DockStateChanged -= DockContent_DockStateChanged;
            dock.FormClosed -= DockContent_FormClosed;
            dock.ContentFormClosed = true;

            KeyValuePair<Control, ViewControlHost> kvp = GetKvp(dock);
            if (!kvp.Equals(_kvpNull))
            {
                _mDockedHosts.Remove(kvp); 
                OnDockVisibilityChanged(new DockManControlEventArgs(kvp.Key));
            }
            DockContent_DockStateChanged(null, null);
        }

        /// <summary>
        /// Lets callers such as ViewControlHost.ShowDockedContent force a menu rebuild and a
        /// DockStateChanged event.
        /// </summary>
        public void UpdateState()
        {
            DockContent_DockStateChanged(null, null);
        }

        /// <summary>
        /// Iterating a clone keeps the loop valid even if the registry changes during the pass.
        /// Each open host gets one item with its caption, current Picture and ShowDockedContent as
        /// the click handler.
        /// </summary>
        private void UpdateContextMenu()
        {
            _mFormContextMenuStrip.Items.Clear();

            var arrline  = (ArrayList)_mDockedHosts.Clone();
            foreach (KeyValuePair<Control, ViewControlHost> kvp in arrline)
            {
                var dh = kvp.Value;
                if (dh.ContentFormClosed) continue;

                var menu = new ToolStripMenuItem(dh.Caption,dh.Picture, dh.ShowDockedContent)
                               {
                                   Name = dh.Caption
                               };
                _mFormContextMenuStrip.Items.Add(menu);
            }
        }

        /// <summary>
        /// Both overloads search by reference and return _kvpNull on no match, including for a null
        /// argument.
        /// </summary>
        private KeyValuePair<Control, ViewControlHost> GetKvp(Control ctrl)
        {
            foreach (KeyValuePair<Control, ViewControlHost> kvp in _mDockedHosts) if (ctrl == kvp.Key) return kvp;
            return _kvpNull;
        }

        private KeyValuePair<Control, ViewControlHost> GetKvp(ViewControlHost vch)
        {
            foreach (KeyValuePair<Control, ViewControlHost> kvp in _mDockedHosts) if (vch == kvp.Value) return kvp;
            return _kvpNull;
        }


        /// <summary>
        /// With true, an unregistered control gets AllowDrop turned off, a new host and
        /// subscriptions; a registered one is left alone, so repeated calls do nothing. With false,
        /// the pair is removed before closing, so if Close raises FormClosed,
        /// DockContent_FormClosed finds no pair and raises no DockVisibilityChanged.
        /// </summary>
        public void SetEnableDocking(Control ctrl, bool vl)
        {
            if (ctrl == null) return;

            var kvp = GetKvp(ctrl);

            if (vl)
            {
                if (kvp.Equals(_kvpNull))
                {
                    ctrl.AllowDrop = false;
                    var newdock = new ViewControlHost(ctrl, this);
                    _mDockedHosts.Add(new KeyValuePair<Control, ViewControlHost>(ctrl, newdock));
                    newdock.DockStateChanged += DockContent_DockStateChanged;
                    newdock.FormClosed += DockContent_FormClosed;
                }
            }
            else
            {
                if (kvp.Equals(_kvpNull)) return;

                _mDockedHosts.Remove(kvp);
                if (!kvp.Value.ContentFormClosed)
                {
                    kvp.Value.DockHandler.Close();  
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null or unregistered controls.
        /// </summary>
        public string GetDockLabel(Control ctrl)
        {
            if (ctrl == null) return "";
            var kvp = GetKvp(ctrl);
            return kvp.Equals(_kvpNull) ? "" : kvp.Value.Caption;
        }

        public void SetDockLabel(Control ctrl, string caption)
        {
            if (ctrl == null || caption == null) return;

            var kvp = GetKvp(ctrl);
            if (!kvp.Equals(_kvpNull)) kvp.Value.Caption = caption;
        }

        /// <summary>
        /// A host is shown in _mPanel the first time and only activated afterwards, with IsShow
        /// recording which case applies; a null or unregistered control does nothing.
        /// </summary>
        public void ActivateControl(Control ctrl)
        {
            var kvp = GetKvp(ctrl);
            if (!kvp.Equals(_kvpNull))
            {
                if (kvp.Value.IsShow)
                    kvp.Value.Activate();
                else
                {
                    kvp.Value.IsShow = true;
                    kvp.Value.Show(_mPanel);
                }
            }
        }

        /// <summary>
        /// Maps ActiveContent back to its control by scanning the registry, giving null when
        /// nothing is active or the content is not registered.
        /// </summary>
        public Control ActiveControl
        {
            get
            {
                if (ActiveContent != null)
                {
                    foreach (KeyValuePair<Control, ViewControlHost> kvp in _mDockedHosts) 
                        if (ActiveContent == kvp.Value) return kvp.Key;
                }
                return null;
            }
        }
    }
}
