/*
 * Outcomes of a Comparator: LESS, EQUAL, GREATER, or UNDECIDABLE.
 */
namespace Tenuto.Datatype.XSDLib
{
	public enum Order {
		LESS,
		EQUAL,
		GREATER,
		UNDECIDABLE
	}
}
