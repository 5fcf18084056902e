/*
 * Shared docking types: delegates to save and restore content by a persist string, document
 * styles, dock area flags, dock states, alignments and the nested-panes container contract.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools.ViewManager.Win32;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    public delegate string GetPersistStringCallback();

    /// <summary>
    /// Turns a saved persist string back into dock content.
    /// </summary>
    public delegate IDockContent DeserializeDockContent(string persistString);

    public enum DocumentStyle
    {
        DockingMdi = 0,
        DockingWindow = 1,
        DockingSdi = 2,
        SystemMdi = 3
    }

    /// <summary>
    /// A flags enum, so areas combine bitwise. For example, DockLeft | DockRight is 0x6. The Editor
    /// attribute assigns DockAreasEditor as its designer editor.
    /// </summary>
    [Editor(typeof(DockAreasEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Flags, Serializable]
    public enum DockAreas
    {
        Float = 0x1,
        DockLeft = 0x2,
        DockRight = 0x4,
        DockTop = 0x8,
        DockBottom = 0x10,
        Document = 0x20
    }

    public enum DockState
    {
        /// <summary>
        /// Unknown is 0 and so is the default of an unset DockState.
        /// </summary>
        Unknown = 0,
        Float = 1,
        DockTopAutoHide = 2,
        DockLeftAutoHide = 3,
        DockBottomAutoHide = 4,
        DockRightAutoHide = 5,
        Document = 6,
        DockTop = 7,
        DockLeft = 8,
        DockBottom = 9,
        DockRight = 10,
        Hidden = 11
    }

    public enum DockAlignment
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public interface INestedPanesContainer
    {
        DockState DockState { get; }
        Rectangle DisplayingRectangle { get; }
        NestedPaneCollection NestedPanes { get; }
        VisibleNestedPaneCollection VisibleNestedPanes { get; }
        bool IsFloat { get; }
    }
}
