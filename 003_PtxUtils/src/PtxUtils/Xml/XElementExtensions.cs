using System.Xml.Linq;

namespace PtxUtils.Xml
{
	/// <summary>
	/// Useful extensions that allow you to get information from a <see cref="System.Xml.Linq.XElement"/>
	/// </summary>
	public static class XElementExtensions
	{
		/// <summary>
		/// Gets the attribute of an xElement (or optionally returns the supplied defaultValue) 
		/// </summary>
		public static string GetAttribute(this XElement element, string name, string defaultValue = "")
		{
		    var xAttribute = element.Attribute(name);
		    // A missing attribute gives defaultValue, and so does passing a null default. An
		    // attribute that is present but empty gives "".
		    return xAttribute?.Value ?? defaultValue;
		}
	}
}
