/*
 * Draws the three window list icons on first use as 16×16 bitmaps and keeps each in its own field,
 * so later gets return the same Bitmap: a black frame, dotted for the hidden window, topped by a
 * two-pixel navy strip.
 */
using System.Drawing;

namespace Branelix.Pelvono.GUI.Tools.ViewManager
{
    /// <summary>
    /// Window list icons: a floating window, a hidden floating window and a docked page.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap _float, _hide, _pane;

        public static Bitmap DockPane_Option_Float
        {
            get { return _float ?? (_float = Icon(new Rectangle(2, 2, 11, 9), false)); }
        }

        public static Bitmap DockPane_Hide
        {
            get { return _hide ?? (_hide = Icon(new Rectangle(2, 2, 11, 9), true)); }
        }

        public static Bitmap DockPane_Option_Pane
        {
            get { return _pane ?? (_pane = Icon(new Rectangle(1, 1, 13, 13), false)); }
        }

        private static Bitmap Icon(Rectangle frame, bool dashed)
        {
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.Black) { DashStyle = dashed ? System.Drawing.Drawing2D.DashStyle.Dot : System.Drawing.Drawing2D.DashStyle.Solid })
            {
                // A one-pixel pen outlines Width+1 by Height+1 pixels, so the 11×9 frame at (2,2)
                // ends at x=13, y=11, inside the bitmap.
                g.DrawRectangle(pen, frame);
                g.FillRectangle(Brushes.Navy, frame.X, frame.Y, frame.Width, 2);
            }
            return bitmap;
        }
    }
}
