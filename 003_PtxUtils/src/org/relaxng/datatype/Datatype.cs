namespace org.relaxng.datatype
{
	/// <summary>
	/// A datatype made by a DatatypeLibrary or a DatatypeBuilder.
	/// </summary>
	public interface Datatype
	{
	}
}
