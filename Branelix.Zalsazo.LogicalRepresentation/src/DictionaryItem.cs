/*
 * Pairs a code string with its description; both are freely settable.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public class DictionaryItem
	{
		public string Code { get; set; }
		public string Description { get; set; }
	}
}
