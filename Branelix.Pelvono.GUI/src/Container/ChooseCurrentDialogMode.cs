using System.ComponentModel;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Pelvono.GUI.ClientViews;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;

namespace Branelix.Pelvono.GUI.Container
{
    /// <summary>
    /// Represents modes of operation of dialog user interface elements.
    /// </summary>
    public enum ChooseCurrentDialogMode
    {
        /// <summary>
        /// User is choosing a market mode code from the list.
        /// </summary>
        Board,
        /// <summary>
        /// User is choosing a security code from the list.
        /// </summary>
        Security,
        /// <summary>
        /// User is choosing a participant (firm or client code) from the list.
        /// </summary>
        Participant,
        /// <summary>
        /// User is choosing a client group from the list.
        /// </summary>
        ParticipantsGroup
    }
}
