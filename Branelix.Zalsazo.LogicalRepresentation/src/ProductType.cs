/*
 * Five product variants, numbered 0 to 4 by declaration order.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public enum ProductType
	{
		Check4Trick,
		Zalsazo,
		Supervise,
		novice,
		AVFM,
	}
}
