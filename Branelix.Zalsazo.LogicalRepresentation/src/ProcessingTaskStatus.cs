/*
 * Lifecycle states of a processing task; ProcessingTaskStatusAuxiliary maps each to a letter.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public enum ProcessingTaskStatus
	{
		New,
		Failed,
		Finished,
		Processing,
		Incorrect,
		Stopping
	}
}
