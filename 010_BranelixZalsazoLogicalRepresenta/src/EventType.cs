namespace Branelix.Zalsazo.LogicalRepresentation
{
	/// <summary>
	/// Market event kinds: order, trade and withdrawal.
	/// </summary>
	public enum EventType
	{
		Order,
		Trade,
		WithDraw
	}
}
