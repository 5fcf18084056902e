/*
 * Eight operating modes, numbered 0 to 7 by declaration order.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public enum WorkMode
	{
		OnlineMonitoring,
		HistoricalMonitoring,
		Normal,
		Real,
		Offline,
		MODELL,
		Embed,
		Emulator
	}
}
