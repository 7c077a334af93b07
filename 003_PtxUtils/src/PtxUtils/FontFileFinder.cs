/*
 * Finds font files and style suffixes by reading the machine-wide Fonts registry key. The default
 * finder turns registry entries into name/file pairs, keeps those matching the requested font, and
 * joins each file name to the folder returned by SHGetFolderPath. Both lookups are lazy iterators,
 * so the registry is read only when results are enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace PtxUtils
{
	public abstract class FontFileFinder
	{
		public static FontFileFinder Default = new WinFontFileFinder();
		public abstract IEnumerable<string> GetFilesForFont(string fontName);

		public abstract IEnumerable<string> GetStylesForFont(List<string> knownFamilies, string fontName);


		private class WinFontFileFinder : FontFileFinder
		{
			/// <summary>
			/// The lazy name group grows until an optional style word and the TrueType tag can
			/// follow, so "Arial Bold (TrueType)" gives a name of "Arial " that is trimmed to
			/// "Arial".
			/// </summary>
			private readonly Regex fontRegEx = new Regex(@"(?<name>(\s|\w)+?)(?<suffix>(Bold|Bold Italic|Italic)?\s?(\(TrueType\)))");

			[DllImport("shell32.dll")]
			private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags,
				[Out] StringBuilder pszPath);

			public override IEnumerable<string> GetFilesForFont(string fontName)
			{
				fontName = fontName.Trim();
				IEnumerable<Tuple<string, string>> allFonts = FontsFromRegistry();
				foreach (Tuple<string, string> fr in allFonts)
				{
					if (IsFontMatch(fontName, fr))
					{
						yield return Path.Combine(GetFontFolderPath(), fr.Item2);
					}
				}
			}

			public override IEnumerable<string> GetStylesForFont(List<string> knownFamilies, string fontName)
			{
				fontName = fontName.Trim();
				StringList list = RegistryU.ValueNames("hkey_local_machine", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts");
				foreach (string l in list)
				{
					if (l.StartsWith(fontName, StringComparison.Ordinal)
						&& l.Contains("TrueType"))
					{
						var fontNameWithoutTrueTypeTag = l.Replace(" (TrueType)", string.Empty);
						var suffix = fontNameWithoutTrueTypeTag.Replace(fontName, string.Empty);
						// A suffix is yielded only when no known family starts with the full entry
						// name; for font "Foo", "Foo Bold (TrueType)" yields " Bold", with its
						// leading space kept.
						if (!knownFamilies.Any(x => x.StartsWith(fontNameWithoutTrueTypeTag, StringComparison.Ordinal)))
						{
							yield return suffix;
						}
					}
				}
			}

			protected virtual bool IsFontMatch(string fontToCheck, Tuple<string, string> fontFromRegistry)
			{
				string regName = fontFromRegistry.Item1.Trim();
				var fileName = fontFromRegistry.Item2;

				// Entries whose file name has invalid path characters are rejected before the Path
				// calls below.
				bool hasInvalidPathChars = fileName.Any(c => Path.GetInvalidPathChars().Contains(c));
				if (hasInvalidPathChars)
				{
					return false;
				}

				// A match on the file name, with numbering and extension removed, wins before the
				// family name parsed from the registry name is tried.
				var nameOnDisk = Path.GetFileNameWithoutExtension(PathUtils.TrimFileNumbering(fileName));
				if (nameOnDisk == fontToCheck)
				{
					return true;
				}

				Match match = fontRegEx.Match(regName);
				string familyName = match.Groups["name"].Value.Trim();
				return familyName == fontToCheck;
			}

			private static IEnumerable<Tuple<string, string>> FontsFromRegistry()
			{
				StringList list = RegistryU.List("hkey_local_machine",
					@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", 0);
				foreach (string l in list)
				{
					string[] nameAndValue = l.Split('=');
					// Lines without '=' are skipped, and only the first two parts are kept.
					if (nameAndValue.Length != 1)
					{
						yield return new Tuple<string, string>(nameAndValue[0], nameAndValue[1]);
					}
				}
			}

			private static string GetFontFolderPath()
			{
				// SHGetFolderPath expects a buffer of at least MAX_PATH (260) characters.
				var sb = new StringBuilder(260);
				SHGetFolderPath(IntPtr.Zero, 0x14, IntPtr.Zero, 0, sb);
				return sb.ToString();
			}
		}
	}
}
