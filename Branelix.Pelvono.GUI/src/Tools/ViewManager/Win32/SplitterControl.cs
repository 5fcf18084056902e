/*
 * Win32 constants as enums: SetWindowPos flags, GetWindowLong indices and non-client hit-test
 * codes.
 */
using System;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Tools.ViewManager.Win32;

namespace Branelix.Pelvono.GUI.Tools.ViewManager.Win32
{
    /// <summary>
    /// Flags combine bitwise. For example, SwpNosize | SwpNomove | SwpNozorder is 0x0007.
    /// </summary>
    [Flags]
    internal enum FlagsSetWindowPos : uint
    {
        SwpNosize = 0x0001,
        SwpNomove = 0x0002,
        SwpNozorder = 0x0004,
        SwpNoredraw = 0x0008,
        SwpNoactivate = 0x0010,
        SwpFramechanged = 0x0020,
        SwpShowwindow = 0x0040,
        SwpHidewindow = 0x0080,
        SwpNocopybits = 0x0100,
        SwpNoownerzorder = 0x0200,
        SwpNosendchanging = 0x0400,
        /// <summary>
        /// Aliases share a value, so SwpDrawframe equals SwpFramechanged, and ToString may return
        /// either name.
        /// </summary>
        SwpDrawframe = SwpFramechanged,
        SwpNoreposition = SwpNoownerzorder,
        SwpDefererase = 0x2000,
        SwpAsyncwindowpos = 0x4000
    }

    internal enum GetWindowLongIndex
    {
        /// <summary>
        /// The indices are negative by Win32 definition.
        /// </summary>
        GwlStyle = ((-16)),
        GwlExstyle = ((-20))
    }

    /// <summary>
    /// Hit test codes.
    /// </summary>
    internal enum HitTest
    {
        /// <summary>
        /// Only the transparent and error codes are negative. Some names are aliases of the same
        /// value.
        /// </summary>
        Httransparent       = -1,
        Hterror             = -2,
        Htnowhere           = 0,
        Htclient            = 1,
        Htcaption           = 2,
        Htsysmenu           = 3,
        Htgrowbox           = 4,
        Htsize              = Htgrowbox,
        Htmenu              = 5,
        Hthscroll           = 6,
        Htvscroll           = 7,
        Htminbutton         = 8,
        Htreduce            = Htminbutton,
        Htmaxbutton         = 9,
        Htzoom              = Htmaxbutton,
        Htleft              = 10,
        Htright             = 11,
        Httop               = 12,
        Httopleft           = 13,
        Httopright          = 14,
        Htbottom            = 15,
        Htbottomleft        = 16,
        Htbottomright       = 17,
        /// <summary>
        /// The sizing codes run from 10 to 17, so a code in that range means a resizing edge or
        /// corner.
        /// </summary>
        Htsizefirst         = Htleft,
        Htsizelast          = Htbottomright,
        Htborder            = 18,
        Htobject            = 19,
        Htclose             = 20,
        Hthelp              = 21
    }
}
