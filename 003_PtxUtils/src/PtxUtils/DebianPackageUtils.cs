using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PtxUtils
{
	/// <summary>
	/// Looks up installed Debian packages in dpkg's database.
	/// </summary>
	public static class DebianPackageUtils
	{
		private const string DpkgStatusFile = "/var/lib/dpkg/status";

		/// <summary>
		/// The installed packages whose whole name matches the regular expression, as
		/// (package name, version) pairs. None where there is no dpkg database.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> FindInstalledPackages(string pattern)
		{
			if (!File.Exists(DpkgStatusFile))
				yield break;
			var nameRegex = new Regex("^(?:" + pattern + ")$");
			string name = null, status = null, version = null;
			// Each package is a paragraph of "Field: value" lines, ended by a blank line (one is
			// added for the last paragraph).
			foreach (var line in File.ReadLines(DpkgStatusFile).Concat(new[] { string.Empty }))
			{
				if (line.Length == 0)
				{
					if (name != null && status == "install ok installed" && nameRegex.IsMatch(name))
						yield return new KeyValuePair<string, string>(name, version);
					name = status = version = null;
				}
				else if (line.StartsWith("Package: "))
					name = line.Substring(9).Trim();
				else if (line.StartsWith("Status: "))
					status = line.Substring(8).Trim();
				else if (line.StartsWith("Version: "))
					version = line.Substring(9).Trim();
			}
		}
	}
}
