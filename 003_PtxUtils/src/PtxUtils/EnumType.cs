namespace PtxUtils
{
	/// <summary>
	/// Marker for the classes that hold the known values of an <see cref="Enum{T}"/> as public
	/// static fields.
	/// </summary>
	public interface EnumType
	{
	}
}
