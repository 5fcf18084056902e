namespace Branelix.Zalsazo.Client.Logic
{
	/// <summary>
	/// Result types of metrics: the ids of FRC_VALUETYPES.
	/// </summary>
	public enum MetrType
	{
		String = 1,
		Number = 3,
		Signal = 8
	}
}
