/*
 * Wraps one control in a borderless dockable window that it fills, limited to floating or docking
 * at the top, and shares the manager's context menu as its tab menu. DockManager reads and sets
 * its closed, shown and floating-visibility flags, and Caption keeps Name, Text and TabText in
 * step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    public class ViewControlHost : DockContent
    {
        private IContainer components;

        private bool _mIsShow;
        private bool _mContentFormClosed;
        private bool _mFloatContentVisible;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout key from the full type name and Name, so a host captioned Log gives
        /// "Branelix.Pelvono.GUI.Tools.ViewManager.ViewControlHost - Log"; two hosts with the same
        /// caption share a key.
        /// </summary>
        protected override string GetPersistString()
        {
            return GetType() + " - " + Name;
        }

        public ViewControlHost(Control viewControl, DockManager dockManager)
        {
            components = new System.ComponentModel.Container();
            TabPageContextMenuStrip = dockManager.FormContextMenuStrip;

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;

            viewControl.Dock = DockStyle.Fill;
            DockAreas = DockAreas.Float | DockAreas.DockTop;
            
            Controls.Add(viewControl);
            FormBorderStyle = FormBorderStyle.None;

            ResumeLayout(false);
            PerformLayout();
            
            DockHandler.DockManager = dockManager;
            
            _mIsShow = false;
            _mContentFormClosed = false;
            _mFloatContentVisible = true;
        }

        /// <summary>
        /// Menu click handler: a hidden floating window is made visible again and moved to the
        /// panel's top-left screen point, then the host is activated. If it was hidden, the manager
        /// refreshes so the menu icon changes.
        /// </summary>
        public void ShowDockedContent(object sender, EventArgs e)
        {
            bool becameVisible = false;
            if (DockHandler.IsFloat)
            {
                if (!FloatContentVisible)
                {
                    becameVisible = true;
                    FloatContentVisible = true;
                }
                DockHandler.FloatPane.FloatWindow.Location = DockPanel.PointToScreen(new Point(0,0));
            }

            Activate();
            
            if (becameVisible) DockHandler.DockManager.UpdateState();
        }

        public String Caption
        {
            get { return Name;}
            set
            {
                SuspendLayout();
                Name = value;
                Text = value;
                TabText = value;
                ResumeLayout(false);
                PerformLayout();
            }
        }

        public bool IsShow
        {
            get { return _mIsShow; }
            set { _mIsShow = value; }
        }

        public bool ContentFormClosed
        {
            get { return _mContentFormClosed; }
            set { _mContentFormClosed = value; }
        }

        /// <summary>
        /// The setter writes through to the float window, so it is used only while the host floats,
        /// as ShowDockedContent checks.
        /// </summary>
        public bool FloatContentVisible
        {
            get { return _mFloatContentVisible; }
            set
            {
                _mFloatContentVisible = value;
                DockHandler.FloatPane.FloatWindow.Visible = value;
            }
        }

        /// <summary>
        /// Picks the float icon for a visible floating host, the hide icon for a hidden one and the
        /// pane icon when docked.
        /// </summary>
        public Bitmap Picture
        {
            get
            {
                return DockHandler.IsFloat
                           ? _mFloatContentVisible
                                 ? Resources.DockPane_Option_Float
                                 : Resources.DockPane_Hide
                           : Resources.DockPane_Option_Pane;
            }
        }
    }
}
