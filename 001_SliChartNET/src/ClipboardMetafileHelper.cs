namespace SliChart.NET
{
        using System;
        using System.Drawing.Imaging;
        using System.Windows.Forms;

        /// <summary>
        /// Puts the chart's picture on the clipboard (Ctrl+C / Ctrl+Ins on the chart).
        /// </summary>
        public static class ClipboardMetafileHelper
        {
                public static void PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile metafile)
                {
                        Clipboard.SetImage(metafile);
                }
        }
}
