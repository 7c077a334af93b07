using System;
using System.IO;

namespace PtxUtils
{
	/// <summary>
	/// A collection of static methods to help creating proper URIs.
	/// </summary>
	public static class UriHelper
	{
		/// <summary>
		/// Create a relative URI to a specified relative path.
		/// </summary>
		/// <param name="relativePath"></param>
		/// <returns></returns>
		public static Uri CreateRelativeUri(string relativePath)
		{
			// Three slashes give an empty host, so relativePath becomes the path part of the URI.
			return new Uri("file:///" + relativePath);
		}

		/// <summary>
		/// Create an absolute URI to a specified absolute path.
		/// </summary>
		/// <param name="absolutePath"></param>
		/// <returns></returns>
		public static Uri CreateAbsoluteUri(string absolutePath)
		{
			return new Uri("file://" + absolutePath);
		}

		/// <summary>
		/// Create a URI to the path.  (A correctly-formed URI whether or not it exists.)  If the
		/// path is rooted, return an absolute URI.  Otherwise, return a relative URI.
		/// </summary>
		/// <param name="path"></param>
		/// <returns>
		/// Absolute URI if <code>path</code> is rooted.  Relative URI otherwise.
		/// </returns>
		public static Uri CreateUri(string path)
		{
			if (Path.IsPathRooted(path))
				return CreateAbsoluteUri(path);
			return CreateRelativeUri(path);
		}
	}
}
