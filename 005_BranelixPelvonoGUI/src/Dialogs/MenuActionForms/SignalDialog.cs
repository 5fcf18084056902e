using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Dialogs.MenuActionForms
{
    /// <summary>
    /// Card of one signal, named by its id and type.
    /// </summary>
    public class SignalDialog : Form
    {
        public SignalDialog(int signalId, char signalType)
        {
            SignalId = signalId;
            SignalType = signalType;
            Text = "Информация о сигнале " + signalId;
            StartPosition = FormStartPosition.CenterParent;
        }

        public int SignalId { get; private set; }
        public char SignalType { get; private set; }
    }
}
