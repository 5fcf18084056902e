using System.ComponentModel;

namespace Branelix.Zalsazo.LogicalRepresentation
{
	public static class ProcessingTaskStatusAuxiliary
	{
		public static string GetStringForStatus(ProcessingTaskStatus status)
		{
			switch (status)
			{
				case ProcessingTaskStatus.New:
					return "N";
				// Finished maps to S and Stopping to T, not to their initials, so callers cannot
				// derive codes from member names.
				case ProcessingTaskStatus.Finished:
					return "S";
				case ProcessingTaskStatus.Failed:
					return "F";
				case ProcessingTaskStatus.Processing:
					return "P";
				case ProcessingTaskStatus.Incorrect:
					return "I";
				case ProcessingTaskStatus.Stopping:
					return "T";
				default:
					// Any value outside the defined members, such as a cast integer, throws.
					throw new InvalidEnumArgumentException("Invalid enum value: " + status);
			}
		}
	}
}
