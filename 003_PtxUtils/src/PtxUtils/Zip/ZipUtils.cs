using System;
using System.Linq;
using Ionic.Zip;

namespace PtxUtils.Zip
{
	/// <summary>
	/// Handy utility functions for handling a ZipFile
	/// </summary>
	public static class ZipUtils
	{
		/// <summary>
		/// Extracts all entries in the given zipFile whose path matches the provided predicate function to the
		/// given directory
		/// </summary>
		/// <param name="zipFile">The zip file to extract from</param>
		/// <param name="directory">The location to put the entries</param>
		/// <param name="matches">The function that determines whether or not the file should be extracted</param>
		/// <returns>True if any file was extracted; false otherwise</returns>
		public static bool ExtractAll(this ZipFile zipFile, Func<string, bool> matches, string directory)
		{
			// Directory entries are passed to the predicate too, so it sees every entry name in
			// the archive.
			bool anyFileExtracted = false;
			// Select all the file entries
			foreach(var entry in zipFile.Where(entry => matches(entry.FileName)))
			{
				// Extract it
				entry.Extract(directory);
				// Only reports whether any entry matched, since Extract either completes or
				// throws.
				anyFileExtracted = true;
			}
			return anyFileExtracted;
		}
	}
}
