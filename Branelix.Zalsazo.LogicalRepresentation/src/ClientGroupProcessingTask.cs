/*
 * Plain data holder for one processing task: id and name, security code and board, a start and end
 * time, time-range, shift, step and threshold settings, and a state string.
 */
using System;

namespace Branelix.Zalsazo.LogicalRepresentation
{
	public class ClientGroupProcessingTask
	{
		public int TaskId { get; set; }
		public string TaskName { get; set; }
		public string SecCode { get; set; }
		public string SecBoard { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public float TimeRange { get; set; }
		public float ShiftTimeRange { get; set; }
		public int TimeStep { get; set; }
		public float Threshold { get; set; }
		public string TaskState { get; set; }
	}
}
