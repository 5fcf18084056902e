namespace SliChart.NET
{
        using System;
        using System.Drawing;
        using System.Drawing.Imaging;
        using System.Windows.Forms;

        /// <summary>
        /// Puts the chart's picture on the clipboard (Ctrl+C / Ctrl+Ins on the chart).
        /// </summary>
        public static class ClipboardMetafileHelper
        {
                /// <summary>
                /// The caller disposes the metafile afterwards, so the clipboard gets its own copy: a
                /// bitmap of the window's size (left white by a metafile with no size, as a screen
                /// metafile is under Mono).
                /// </summary>
                public static void PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile metafile)
                {
                        Size size = Control.FromHandle(hWnd).ClientSize;
                        Bitmap picture = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
                        using (Graphics graphics = Graphics.FromImage(picture))
                        {
                                graphics.Clear(Color.White);
                                if (metafile.Width > 0 && metafile.Height > 0)
                                        graphics.DrawImage(metafile, new Rectangle(Point.Empty, picture.Size));
                        }
                        Clipboard.SetImage(picture);
                }
        }
}
