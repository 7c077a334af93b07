/*
 * Xunit tests for IniFile, IniLines and EscapedIniFile. They check key writes, reads and removals,
 * round trips through a saved file, where new keys and sections land, the AlternateFunctionality
 * format, escaping and change detection. Tests that write files use the folder from
 * TempFolderTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PtxUtils.Tests
{
	public class IniTests : TempFolderTests
	{
		[Fact]
		public void IniFile_WritesReadsAndRemovesKeys_KeepingComments()
		{
			var path = Path.Combine(folder, "a.ini");
			File.WriteAllText(path, "# top comment\n[One]\na=1\n# keep me\n\n[Two]\nb=2\n");
			var ini = new IniFile(path);
			ini.Load();
			// Mixes CR LF, '=', backslash sequences, non-ASCII characters, a tab and '#'. Each
			// must come back unchanged after Save and Load.
			const string tricky = "line1\r\nline2 = \\x\\n é ✓\ttab # not a comment";
			ini.Write("One", "c", tricky);
			ini.Write("Two", "b", "22");
			ini.Write("Three", "d", "4");
			ini.Remove("One", "a");
			ini.Save();

			var reloaded = new IniFile(path);
			reloaded.Load();
			Assert.Equal(tricky, reloaded.Read("One", "c"));
			Assert.Equal("22", reloaded.Read("Two", "b"));
			Assert.Equal("4", reloaded.Read("Three", "d"));
			Assert.Null(reloaded.Read("One", "a"));
			Assert.Equal("dflt", reloaded.Read("One", "a", "dflt"));
			// Existing sections keep their order, and the new section Three is appended.
			Assert.Equal(new[] { "One", "Two", "Three" }, reloaded.GetSections());
			var text = File.ReadAllText(path);
			Assert.Contains("# top comment", text);
			Assert.Contains("# keep me", text);

			// Create adds a section and keeps what the file holds.
			new IniFile(path).Create("Four");
			// Load reads the file again, picking up Four added through a separate object.
			reloaded.Load();
			Assert.Equal(new[] { "One", "Two", "Three", "Four" }, reloaded.GetSections());
			Assert.Equal("22", reloaded.Read("Two", "b"));
		}

		[Fact]
		public void IniLines_NewKeyGoesAfterLastKeyOfItsSection()
		{
			var ini = new IniLines(new[] { "[S]", "a=1", "# note", "", "[T]", "x=9" });
			ini.Write("S", "b", "2");
			ini.Write("Empty", "k", "v");
			// The new key follows the last key of S, ahead of its comment and blank line. A
			// missing section is appended at the end, and lines are joined with CR LF.
			Assert.Equal("[S]\r\na=1\r\nb=2\r\n# note\r\n\r\n[T]\r\nx=9\r\n[Empty]\r\nk=v\r\n", ini.ToString());
			// A comment line is never taken for a key, and a value may hold '='.
			Assert.Null(new IniLines(new[] { "[S]", "#a=1" }).Read("S", "#a"));
			Assert.Equal("b=c", new IniLines(new[] { "[S]", "a=b=c" }).Read("S", "a"));
			// A backslash that starts no escape, as in a path written by hand, is kept.
			Assert.Equal(@"C:\temp\x", new IniLines(new[] { "[S]", @"p=C:\temp\x" }).Read("S", "p"));
		}

		[Fact]
		public void IniLines_ReadAndWriteSection()
		{
			var ini = new IniLines(new[] { "[S]", "a=1", "# gone", "[T]", "x=9" });
			Assert.Equal(new[] { "a" }, ini.ReadSection("S").Select(kv => kv.Key));
			ini.WriteSection("S", new[] { new System.Collections.Generic.KeyValuePair<string, string>("b", "2") });
			// WriteSection replaces the section's whole body, its comment included, and a blank
			// line separates it from T.
			Assert.Equal("[S]\r\nb=2\r\n\r\n[T]\r\nx=9\r\n", ini.ToString());
		}

		[Fact]
		public void AlternateFunctionality_UsesSpacedPairsAndUtf16()
		{
			var path = Path.Combine(folder, "alt.ini");
			var ini = new IniFile(path) { AlternateFunctionality = true };
			ini.Write("S", "key", "value");
			ini.Write("S", "empty", "");
			ini.Save();
			var bytes = File.ReadAllBytes(path);
			// The file starts with the UTF-16 little-endian byte-order mark.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
			Assert.Equal("[S]\r\nkey = value\r\nempty = \r\n".Replace("\r\n", Environment.NewLine),
				Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));

			var reloaded = new IniFile(path) { AlternateFunctionality = true };
			reloaded.Load();
			Assert.Equal("value", reloaded.Read("S", "key"));
			// An empty value reads back as "", not null.
			Assert.Equal("", reloaded.Read("S", "empty"));
		}

		[Fact]
		public void EscapedIniFile_RoundTripsSpecialCharacters()
		{
			var path = Path.Combine(folder, "esc.ini");
			// Leading and trailing spaces, a backslash, a newline, a tab, non-ASCII characters,
			// '=' and brackets must all survive the round trip.
			const string value = " lead\\trail\n\tä€ = [x] ";
			var ini = new EscapedIniFile(path);
			ini.Write("S", "k", value);
			ini.Save();
			var reloaded = new EscapedIniFile(path);
			reloaded.Load();
			Assert.Equal(value, reloaded.Read("S", "k"));
			Assert.Null(reloaded.Read("S", "missing"));
			// A default is given back as it is, not unescaped.
			Assert.Equal("C:\\temp\\new\\", reloaded.Read("S", "missing", "C:\\temp\\new\\"));
		}

		[Fact]
		public void LoadIfChanged_ReportsWhetherTheFileChanged()
		{
			var path = Path.Combine(folder, "c.ini");
			File.WriteAllText(path, "[S]\na=1\n");
			var ini = new IniFile(path);
			// The first call loads and reports true. An unchanged file then reports false, and a
			// rewritten file reports true and yields the new value.
			Assert.True(ini.LoadIfChanged(path));
			Assert.False(ini.LoadIfChanged(path));
			File.WriteAllText(path, "[S]\na=2\n");
			Assert.True(ini.LoadIfChanged(path));
			Assert.Equal("2", ini.Read("S", "a"));
		}
	}
}
