using System.Linq;
using System.Xml.XPath;

namespace PtxUtils.Xml
{
	/// <summary>
	/// Extensions to <see cref="XPathNavigator"/>
	/// </summary>
	public static class XPathNavigatorExtensions
	{
		/// <summary>
		/// Deletes all the child nodes of this xpath navigator
		/// </summary>
		/// <param name="t">The current xpath navigator to delete the nodes from</param>
		public static void DeleteChildren(this XPathNavigator t)
        {
			// Materialize queries so that the xpathdoc is not changed whilst moving through the navigator
            var xPathNavigatorsToDelete = t.SelectChildren(XPathNodeType.Element).Cast<XPathNavigator>().ToList();
			// The list is materialized first because deleting nodes while iterating the live
			// selection would change what the iterator walks.
			foreach (var xNavigator in xPathNavigatorsToDelete)
				xNavigator.DeleteSelf();
		}
	}
}
