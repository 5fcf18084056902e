/*
 * Message severity levels with fixed integers, rising from Debug 0 to FatalError 4.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public enum MessageType
	{
		Debug = 0,
		Info = 1,
		Warning = 2,
		Error = 3,
		FatalError = 4
	}
}
