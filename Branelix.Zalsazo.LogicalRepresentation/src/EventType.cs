namespace Branelix.Zalsazo.LogicalRepresentation
{
	/// <summary>
	/// Market event kinds: order, trade and withdrawal.
	/// </summary>
	public enum EventType
	{
		Order,
		Trade,
		WithDraw,
		Market,
		/// <summary>
		/// The TRANSTYPE bit of trades in FRC_TRANSACTIONTYPES, which the criterion editor compares with.
		/// </summary>
		etIncome = 4
	}
}
