using System.Drawing;
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Shown over the dimmed windows while the connection to the database is lost.
    /// </summary>
    public class WaitForm : Form
    {
        public WaitForm()
        {
            var label = new Label
            {
                Dock = DockStyle.Fill,
                Text = "Потеряно соединение с базой данных.\nИдет восстановление, подождите...",
                TextAlign = ContentAlignment.MiddleCenter
            };
            Controls.Add(label);
            ClientSize = new Size(320, 80);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Подождите";
            TopMost = true;
        }
    }
}
