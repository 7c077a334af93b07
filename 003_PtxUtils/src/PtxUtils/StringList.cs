using System.Collections.Generic;

namespace PtxUtils
{
	/// <summary>
	/// A list of strings, as returned by <see cref="RegistryU"/>.
	/// </summary>
	public class StringList : List<string>
	{
	}
}
