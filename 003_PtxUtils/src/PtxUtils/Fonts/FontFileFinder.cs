using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace PtxUtils.Fonts
{
	/// <summary>
	/// Things get difficult to support when you want to know not just if a font exists, but
	/// which file to grab when you want to download it for embedding in a PDF for example. This
	/// allows you to make those decisions.
	/// </summary>
	public abstract class FontFileFinder
	{
		/// <summary>
		/// The default font finder for Windows platform
		/// </summary>
		public static FontFileFinder Default = new WinFontFileFinder();

		/// <summary>
		/// Gets the actual files that make up a font in a folder
		/// </summary>
		/// <param name="fontName">The name of the font on the computer.</param>
		/// <returns>The filenames of the font</returns>
		public abstract IEnumerable<string> GetFilesForFont(string fontName);

		/// <summary>
		/// Gets style variants of a font on the computer if you request a font witout 
		/// a variant specified in the path. So for example, if you want to know all the 
		/// styles available for "Courier", but you only have "Courier New" you want to know
		/// that the style name for "Courier New" - "New" is available
		/// </summary>
		/// <param name="knownFamilies">The families the you already knew about</param>
		/// <param name="fontName">Name of the font.</param>
		/// <returns>The style name for the font found that starts with the given name</returns>
		public abstract IEnumerable<string> GetStylesForFont(List<string> knownFamilies, string fontName);

		private class WinFontFileFinder : FontFileFinder
		{
			/// <summary>
			/// The cache is keyed by the trimmed, lower-cased name. Its lists are handed out
			/// directly, so callers must not change them.
			/// </summary>
			private readonly Dictionary<string, List<string>> fontNameToFiles = new Dictionary<string, List<string>>(100);

			private List<FontInformation> cachedRegistryFonts;

			/// <summary>
			/// File names from the registry are taken to be relative to this folder.
			/// </summary>
			private static readonly string fontsfolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

			[NotNull]
			private IEnumerable<FontInformation> FontsFromRegistry
			{
				get { return cachedRegistryFonts ?? (cachedRegistryFonts = BuildFontInfoList()); }
			}

			public override IEnumerable<string> GetFilesForFont(string fontName)
			{
				fontName = fontName.Trim().ToLowerInvariant();
				List<string> retval;
				if (!fontNameToFiles.TryGetValue(fontName, out retval))
				{
					retval = new List<string>();
					foreach (var iff in FontsFromRegistry)
					{
						// A font matches on either the name parsed from its registry entry or any
						// family name read from the file, both compared in lower case.
						if (fontName != iff.SimpleNameLower && !iff.FontFamilyNamesLower.Exists(ff => ff == fontName))
							continue;
						retval.Add(Path.Combine(fontsfolder, iff.FileName));
					}

					fontNameToFiles[fontName] = retval;
				}
				return retval;
			}

			public override IEnumerable<string> GetStylesForFont(List<string> knownFamilies, string fontName)
			{
				fontName = fontName.Trim();
				string fontNameLower = fontName.ToLowerInvariant();

				foreach (var iff in FontsFromRegistry)
				{
					if (iff.NameLower.StartsWith(fontNameLower, StringComparison.Ordinal))
					{
						var fontNameWithoutTrueTypeTag = iff.Name.Replace(" (TrueType)", string.Empty);
						// We only want to show styles that don't start with families we already know about
						var styleName = fontNameWithoutTrueTypeTag.Replace(fontName, string.Empty);
						if (!knownFamilies.Any(x => x.StartsWith(fontNameWithoutTrueTypeTag, StringComparison.Ordinal)))
							yield return styleName;
					}
				}
			}

			private static List<FontInformation> BuildFontInfoList()
			{
				var sw = Stopwatch.StartNew();
				// Entries are expected as "name=value" strings; an entry with no '=' is skipped.
				var regkeys = RegistryU.List("hkey_local_machine", @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts", 0);
				var outlist = new List<FontInformation>(regkeys.Count);
				foreach (var regkey in regkeys)
				{
					var kv = regkey.Split('=');
					// Text after a second '=' is dropped, because only kv[0] and kv[1] are used.
					if (kv.Length != 1) //may be empty or junk
					{
						var font = kv[1]; // This is the value of the font
						if (!font.EndsWith("ttf", StringComparison.OrdinalIgnoreCase)
							&& !font.EndsWith("otf", StringComparison.OrdinalIgnoreCase))
							// disallow paths to random files in registry
							continue;
						if (font.Any(c => Path.GetInvalidPathChars().Contains(c)))
							continue;
						var fullpath = Path.Combine(fontsfolder, font);
						// A corrupt font yields no family names rather than an exception, so it
						// can still match through its registry name.
						var fontFamilyNames = File.Exists(fullpath)
							? ErrorUtils.IgnoreErrors("Font may be corrupt or malformed", () => FontFileReader.ReadTTF(fullpath), true)?.FamilyNames ?? Enumerable.Empty<string>()
							: Enumerable.Empty<string>();
						outlist.Add(new FontInformation(kv[0].Trim(), font, fontFamilyNames));
					}
				}
				sw.Stop();
				Trace.TraceInformation("Loading information for {0} fonts took {1}ms", outlist.Count, sw.ElapsedMilliseconds);
				return outlist;
			}

			private sealed class FontInformation
			{
				/// <summary>
				/// The lazy name group stops before an optional Bold/Italic suffix and the
				/// "(TrueType)" tag. For example, "Arial Bold (TrueType)" gives "Arial".
				/// </summary>
				private static readonly Regex fontRegEx =
					new Regex(@"(?<name>(\s|\w)+?)(?<suffix>(Bold|Bold Italic|Italic)?\s?(\(TrueType\)))", RegexOptions.Compiled);

				public readonly List<string> FontFamilyNamesLower;

				public readonly string FileName;

				public readonly string SimpleNameLower;

				public readonly string Name;
				public readonly string NameLower;

				public FontInformation(string registryFontName, string fileName, IEnumerable<string> fontFamilyNames)
				{
					Name = registryFontName;
					NameLower = Name.ToLowerInvariant();
					var match = fontRegEx.Match(registryFontName);
					// Entries without "(TrueType)" get an empty simple name, so they can match
					// only through family names.
					SimpleNameLower = match.Success ? match.Groups["name"].Value.Trim().ToLowerInvariant() : string.Empty;
					FileName = fileName;
					FontFamilyNamesLower = fontFamilyNames.Select(fn => fn.ToLowerInvariant()).ToList();
				}

				public override string ToString()
				{
					return string.Format("{0} ({1})", Name, FileName);
				}
			}
		}
	}
}
