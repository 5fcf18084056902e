// Part of the Excel and Word stand-ins (stubs/Office): the window in which a visible application
// shows its workbook or document, as plain text.
using System.Drawing;
using System.Windows.Forms;

namespace Office
{
    internal static class Window
    {
        public static Form Show(string title, string text)
        {
            var form = new Form {Text = title, Size = new Size(800, 450), StartPosition = FormStartPosition.CenterScreen};
            form.Controls.Add(new TextBox {Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9), Text = Lines(text)});
            form.Show();
            ((TextBox) form.Controls[0]).Select(0, 0);
            return form;
        }

        private static string Lines(string text)
        {
            return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        public static void SetText(Form form, string text)
        {
            if (form != null && !form.IsDisposed)
                form.Controls[0].Text = Lines(text);
        }
    }
}
