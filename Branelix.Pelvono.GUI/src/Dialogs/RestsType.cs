/*
 * Kinds of rests table that TableCommands.CreateRestsTable hands to the rests report dialog.
 */
using System.Windows.Forms;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.SystemStateTree;

namespace Branelix.Pelvono.GUI.Dialogs
{
    public enum RestsType
    {
        IntermDay,
        IntermHour,
        FinalDay,
        FinalHour,
        FinalMinute
    }
}
