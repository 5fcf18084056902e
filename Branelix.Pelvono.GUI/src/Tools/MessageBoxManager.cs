using System;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Tools
{
    /// <summary>
    /// Between Register and Unregister the buttons of the message boxes shown on the calling (UI)
    /// thread carry the captions set here. Under Mono a message box is a managed form, so a timer
    /// of that thread relabels its buttons while it is open; the native Windows box keeps its own
    /// captions. Nothing here throws.
    /// </summary>
    public static class MessageBoxManager
    {
        public static string Cancel = "Cancel";
        public static string Retry = "Retry";
        public static string Yes = "Yes";
        public static string No = "No";

        private static Timer _timer;

        public static void Register()
        {
            try
            {
                if (_timer == null)
                {
                    _timer = new Timer { Interval = 20 };
                    _timer.Tick += RelabelOpenBoxes;
                }
                _timer.Start();
            }
            catch (Exception)
            {
            }
        }

        public static void Unregister()
        {
            try
            {
                if (_timer != null) _timer.Stop();
            }
            catch (Exception)
            {
            }
        }

        private static void RelabelOpenBoxes(object sender, EventArgs e)
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name != "MessageBoxForm") continue;
                    foreach (Control control in form.Controls)
                        if (control is Button) control.Text = Caption(control.Text);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The caption set for a button that still has its default text; any other text is kept.
        /// </summary>
        private static string Caption(string text)
        {
            switch (text.Replace("&", ""))
            {
                case "Cancel": return Cancel;
                case "Retry": return Retry;
                case "Yes": return Yes;
                case "No": return No;
                default: return text;
            }
        }
    }
}
