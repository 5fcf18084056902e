/*
 * A dialog view whose read-write properties carry a task's name, security and board, its start and
 * end times, two integer time ranges, a text time step and a single-precision threshold.
 */
using System;

namespace Branelix.Zalsazo.ClientLogic
{
    public interface ICreateClientGroupTaskView : global::ClientLogic.IDialogView
    {
        String TaskName { get; set; }
        String Security { get; set; }
        String SecBoard { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        Int32 TimeRange { get; set; }
        Int32 ShiftTimeRange { get; set; }
        String TimeStep { get; set; }
        Single Threshold { get; set; }
    }
}
