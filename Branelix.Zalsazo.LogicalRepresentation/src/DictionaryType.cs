/*
 * Chooses between two dictionary kinds, boards or securities.
 */
namespace Branelix.Zalsazo.LogicalRepresentation
{
	public enum DictionaryType
	{
		Board,
		Security
	}
}
