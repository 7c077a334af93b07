/*
 * Checks text helpers (reversing right-to-left runs, BOM removal, a code-point string, script
 * detection and a Unicode category table) and font file lookup. FontTests writes a minimal
 * TrueType file into the system fonts folder and a registry value under the fonts key in its
 * constructor, then removes both in Dispose. xUnit makes a new instance for every test, so this
 * setup runs again for each one, and it needs write access to the fonts folder and the
 * local-machine registry hive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using PtxUtils.Fonts;
using PtxUtils.Text;
using Xunit;

namespace PtxUtils.Tests
{
	public class TextTests
	{
		[Fact]
		public void ReverseRTLSegments_ReversesOnlyRightToLeftRuns()
		{
			// Only the right-to-left run is reversed; the Latin text and the space before the run
			// keep their places.
			Assert.Equal("ab \u05D2\u05D1\u05D0", "ab \u05D0\u05D1\u05D2".ReverseRTLSegmentsInString());
			Assert.Equal("plain", "plain".ReverseRTLSegmentsInString());
			// Each letter keeps its vowel mark after it.
			Assert.Equal("ab\u05D1\u05D0\u05B8cd", "ab\u05D0\u05B8\u05D1cd".ReverseRTLSegmentsInString());
			Assert.Equal("", "".ReverseRTLSegmentsInString());
			// A space nearer the RTL word goes with it, and a leading one takes the context to its right.
			Assert.Equal("ab \u05D1\u05D0 ", "ab  \u05D0\u05D1".ReverseRTLSegmentsInString());
			Assert.Equal("\u05D1\u05D0 ", " \u05D0\u05D1".ReverseRTLSegmentsInString());
			Assert.True('\u05D0'.IsRandALCat());
			Assert.True('a'.IsLCat());
			Assert.False(' '.IsLCat());
			// The int overload takes a code point outside the 16-bit range, which a char can't
			// hold.
			Assert.True(CharExtensions.IsLCat(0x10400));
		}

		[Fact]
		public void RemoveBOM_RemovesOneLeadingMark()
		{
			// Only the first mark is removed, so a later one stays in the text; null comes back as
			// null.
			Assert.Equal("x\uFEFF", "\uFEFFx\uFEFF".RemoveBOM());
			Assert.Null(((string)null).RemoveBOM());
		}

		[Fact]
		public void UnicodeString_TreatsSurrogatePairAsOneCodePoint()
		{
			// The text is four UTF-16 chars but three code points, and Length counts code points.
			var text = UnicodeString.Create("a\U0001F600b");
			Assert.Equal(3, text.Length);
			// The indexer returns the whole code point as an int, not half of a surrogate pair.
			Assert.Equal(0x1F600, text[1]);
			Assert.Equal("\U0001F600b", (string)text.Substring(1));
			Assert.Equal("b", text.Substring(1).Substring(1).ToString());
			Assert.Equal(UnicodeString.Create("a\U0001F600b"), text);
			// Index 3 and a substring running past the end both throw ArgumentException rather
			// than IndexOutOfRangeException.
			Assert.Throws<ArgumentException>(() => text[3]);
			Assert.Throws<ArgumentException>(() => text.Substring(2, 2));
			Assert.Equal(2, UnicodeString.Create("ab").Length);
			Assert.Throws<ArgumentException>(() => UnicodeString.Create(null));
		}

		[Fact]
		public void TTFScriptNameFinder_FindsScriptDirectionAndLanguage()
		{
			// The result is script tag, direction and language; the one Arabic letter decides the
			// script even though Latin letters come first.
			Assert.Equal(new[] { "arab", "rtl", "ar" }, TTFScriptNameFinder.GetScriptInfo("abc \u0628"));
			Assert.Equal(new[] { "cyrl", "ltr", "ru" }, TTFScriptNameFinder.GetScriptInfo("\u0434"));
			// No language is known for this script, so that slot is an empty string.
			Assert.Equal(new[] { "thaa", "rtl", "" }, TTFScriptNameFinder.GetScriptInfo("\u078B\u07A8\u0788\u07AC\u0780\u07A8"));
			Assert.Equal("latn", TTFScriptNameFinder.GetScriptName("Hello"));
			Assert.Equal("he", TTFScriptNameFinder.GetLangID("\u05D0"));
			// Digits alone have no script name, yet GetScriptInfo falls back to Latin,
			// left-to-right and an empty language.
			Assert.Equal("", TTFScriptNameFinder.GetScriptName("123"));
			Assert.Equal(new[] { "latn", "ltr", "" }, TTFScriptNameFinder.GetScriptInfo("123"));
		}

		[Fact]
		public void UnicodeCategoryTable_KnowsNewerCodePoints()
		{
			// Categories come from the helper's own table; 0x110000, one past the last code point,
			// gives OtherNotAssigned.
			Assert.Equal(UnicodeCategory.OtherLetter, CharUnicodeInfoExtensions.GetNonFrameworkDependentUnicodeCategory(0x0870));
			Assert.Equal(UnicodeCategory.OtherSymbol, CharUnicodeInfoExtensions.GetNonFrameworkDependentUnicodeCategory(0x1F972));
			Assert.Equal(UnicodeCategory.PrivateUse, CharUnicodeInfoExtensions.GetNonFrameworkDependentUnicodeCategory(0x10FFFD));
			Assert.Equal(UnicodeCategory.UppercaseLetter, CharUnicodeInfoExtensions.GetNonFrameworkDependentUnicodeCategory('A'));
			Assert.Equal(UnicodeCategory.OtherNotAssigned, CharUnicodeInfoExtensions.GetNonFrameworkDependentUnicodeCategory(0x110000));
		}
	}

	public class FontTests : IDisposable
	{
		/// <summary>
		/// The registry key that maps font names to font files.
		/// </summary>
		private const string FontsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
		private readonly string fontFile = "PtxUtilsTestSansBold.ttf";
		private readonly string fontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

		/// <summary>
		/// Writes a TrueType file holding only a name table with Windows Unicode records.
		/// </summary>
		private static void WriteFont(string path, string family, string subfamily, string fullName)
		{
			// Name IDs 1, 2 and 4 are the TrueType family, subfamily and full-name records.
			var names = new[] { (1, family), (2, subfamily), (4, fullName) };
			// Big-endian UTF-16, the encoding that platform 3, encoding 1 name records use.
			var strings = names.Select(n => Encoding.BigEndianUnicode.GetBytes(n.Item2)).ToArray();
			var data = new List<byte>();
			// TrueType numbers are big-endian, so the high byte goes first.
			void U16(int v) { data.Add((byte)(v >> 8)); data.Add((byte)v); }
			void U32(int v) { U16(v >> 16); U16(v & 0xFFFF); }
			// Offset table: version 0x00010000, one table, and search fields left at zero.
			U32(0x00010000); U16(1); U16(0); U16(0); U16(0);
			// The directory entry for "name": checksum 0, data at offset 28 (the 12-byte offset
			// table plus this 16-byte entry), and length 0.
			data.AddRange(Encoding.ASCII.GetBytes("name")); U32(0); U32(12 + 16); U32(0);
			// Name table header: format 0, three records, and string storage after 6 + 12 × 3 = 42
			// bytes.
			U16(0); U16(names.Length); U16(6 + 12 * names.Length);
			var offset = 0;
			for (var i = 0; i < names.Length; i++)
			{
				// Each record is Windows platform, Unicode BMP encoding, US English, with its
				// length and offset into the string storage; "Bold" takes 8 bytes, for example.
				U16(3); U16(1); U16(0x409); U16(names[i].Item1); U16(strings[i].Length); U16(offset);
				offset += strings[i].Length;
			}
			// Strings follow in the same order as the records, which keeps the accumulated offsets
			// valid.
			foreach (var s in strings)
				data.AddRange(s);
			File.WriteAllBytes(path, data.ToArray());
		}

		public FontTests()
		{
			// The fonts folder may not exist on this machine, so it is created first.
			Directory.CreateDirectory(fontsFolder);
			WriteFont(Path.Combine(fontsFolder, fontFile), "PtxUtils Test Sans", "Bold", "PtxUtils Test Sans Bold");
			// The registry name differs from the names inside the file, so a lookup of "Ptx
			// Registry Sans" can only succeed through the registry, and "PtxUtils Test Sans" only
			// through the file's own name table.
			using (var key = Registry.LocalMachine.CreateSubKey(FontsKey))
				key.SetValue("Ptx Registry Sans Bold (TrueType)", fontFile);
		}

		public void Dispose()
		{
			File.Delete(Path.Combine(fontsFolder, fontFile));
			using (var key = Registry.LocalMachine.CreateSubKey(FontsKey))
				key.DeleteValue("Ptx Registry Sans Bold (TrueType)");
		}

		[Fact]
		public void ReadTTF_ReadsNames()
		{
			var ttf = FontFileReader.ReadTTF(Path.Combine(fontsFolder, fontFile));
			Assert.Equal(new[] { "PtxUtils Test Sans" }, ttf.FamilyNames);
			Assert.Equal("Bold", ttf.SubFamilyName);
			Assert.Equal("PtxUtils Test Sans Bold", ttf.FullName);
		}

		[Fact]
		public void FontFileFinder_FindsFileByRegistryAndFamilyNameAndStyles()
		{
			var expected = new[] { Path.Combine(fontsFolder, fontFile) };
			// The registry value is found with its style and "(TrueType)" suffix removed.
			Assert.Equal(expected, FontFileFinder.Default.GetFilesForFont("Ptx Registry Sans"));
			// Family names match without regard to case or surrounding spaces.
			Assert.Equal(expected, FontFileFinder.Default.GetFilesForFont(" ptxutils test sans "));
			Assert.Empty(FontFileFinder.Default.GetFilesForFont("No Such Font"));
			// Styles come back with a leading space; a style whose full name is already in the
			// given list is left out.
			Assert.Equal(new[] { " Bold" }, FontFileFinder.Default.GetStylesForFont(new List<string>(), "Ptx Registry Sans"));
			Assert.Empty(FontFileFinder.Default.GetStylesForFont(new List<string> { "Ptx Registry Sans Bold" }, "Ptx Registry Sans"));
		}
	}
}
