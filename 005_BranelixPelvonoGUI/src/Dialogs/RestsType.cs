using System.Windows.Forms;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Zalsazo.Domain.Output;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Zalsazo.GUI.Output;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Holding report kinds: interim or final, at day, hour or minute level.
    /// </summary>
    public enum RestsType
    {
        IntermDay,
        IntermHour,
        FinalDay,
        FinalHour,
        FinalMinute
    }
}
