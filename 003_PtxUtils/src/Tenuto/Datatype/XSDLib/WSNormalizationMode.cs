/*
 * Three whitespace normalization modes: Preserve, Replace and Collapse.
 */
namespace Tenuto.Datatype.XSDLib
{
	public enum WSNormalizationMode {
		Preserve,
		Replace,
		Collapse
	}
}
