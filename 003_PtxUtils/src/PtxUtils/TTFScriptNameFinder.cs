/*
 * Guesses the script of a text by checking its characters against a fixed table of inclusive
 * character ranges, each giving a script tag, a direction ("rtl" or "ltr") and a language ID that
 * may be empty. The table is built once in the static constructor. All three public lookups share
 * one search, which returns the first table entry that any character hits. They differ only in
 * which fields they return and in what they return when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace PtxUtils
{
	/// <summary>
	/// A range of characters belonging to a script, with the script's OpenType tag, its
	/// writing direction and a typical language ID.
	/// </summary>
	public class TTFScriptRange
	{
		public string ScriptName;
		public string ScriptDir;
		public string LangID;
		/// <summary>
		/// StartChar and EndChar are both inclusive bounds, compared against single UTF-16 chars of
		/// the text.
		/// </summary>
		public char StartChar;
		public char EndChar;

		public TTFScriptRange(string scriptName, string scriptDir, string langID, char startChar, char endChar)
		{
			ScriptName = scriptName;
			ScriptDir = scriptDir;
			LangID = langID;
			StartChar = startChar;
			EndChar = endChar;
		}
	}

	/// <summary>
	/// Finds the script of a text from the character ranges its characters fall in.
	/// </summary>
	public static class TTFScriptNameFinder
	{
		/// <summary>
		/// The order of this list is the lookup priority: an earlier entry beats a later one even
		/// when the later one's characters come first in the text.
		/// </summary>
		private static readonly List<TTFScriptRange> scripts;

		static TTFScriptNameFinder()
		{
			scripts = new List<TTFScriptRange>();
			scripts.Add(new TTFScriptRange("syrc", "rtl", "", '܀', 'ݏ'));
			scripts.Add(new TTFScriptRange("arab", "rtl", "ar", '\u0600', 'ۿ'));
			scripts.Add(new TTFScriptRange("armn", "ltr", "hy", '\u0530', '֏'));
			scripts.Add(new TTFScriptRange("beng", "ltr", "bn", 'ঀ', '\u09FF'));
			scripts.Add(new TTFScriptRange("bopo", "ltr", "", '\u3100', 'ㄯ'));
			scripts.Add(new TTFScriptRange("cans", "ltr", "", '᐀', 'ᙿ'));
			scripts.Add(new TTFScriptRange("cher", "ltr", "", 'Ꭰ', '\u13FF'));
			scripts.Add(new TTFScriptRange("hani", "ltr", "zh", '一', '龿'));
			scripts.Add(new TTFScriptRange("cyrl", "ltr", "ru", 'Ѐ', 'ӿ'));
			scripts.Add(new TTFScriptRange("deva", "ltr", "hi", 'ऀ', 'ॿ'));
			scripts.Add(new TTFScriptRange("ethi", "ltr", "am", 'ሀ', '\u137F'));
			scripts.Add(new TTFScriptRange("geor", "ltr", "ka", 'Ⴀ', 'ჿ'));
			scripts.Add(new TTFScriptRange("grek", "ltr", "el", 'Ͱ', 'Ͽ'));
			scripts.Add(new TTFScriptRange("gujr", "ltr", "gu", '\u0A80', '૿'));
			scripts.Add(new TTFScriptRange("guru", "ltr", "", '\u0A00', '\u0A7F'));
			scripts.Add(new TTFScriptRange("jamo", "ltr", "ko", 'ᄀ', 'ᇿ'));
			scripts.Add(new TTFScriptRange("hang", "ltr", "ko", '가', '\uD7AF'));
			scripts.Add(new TTFScriptRange("hebr", "rtl", "he", '\u0590', '\u05FF'));
			scripts.Add(new TTFScriptRange("kana", "ltr", "ja", '\u3040', 'ゟ'));
			scripts.Add(new TTFScriptRange("knda", "ltr", "kn", 'ಀ', '\u0CFF'));
			// A second "kana" entry covers another block under the same tag, so text in either
			// block yields "kana", "ltr", "ja".
			scripts.Add(new TTFScriptRange("kana", "ltr", "ja", '゠', 'ヿ'));
			scripts.Add(new TTFScriptRange("khmr", "ltr", "km", 'ក', '\u17FF'));
			scripts.Add(new TTFScriptRange("lao", "ltr", "lo", '\u0E80', '\u0EFF'));
			scripts.Add(new TTFScriptRange("mlym", "ltr", "ml", 'ഀ', 'ൿ'));
			scripts.Add(new TTFScriptRange("mong", "ltr", "mn", '᠀', '\u18AF'));
			scripts.Add(new TTFScriptRange("mymr", "ltr", "my", 'က', '႟'));
			scripts.Add(new TTFScriptRange("orya", "ltr", "or", '\u0B00', '\u0B7F'));
			scripts.Add(new TTFScriptRange("sinh", "ltr", "si", '\u0D80', '\u0DFF'));
			scripts.Add(new TTFScriptRange("taml", "ltr", "ta", '\u0B80', '\u0BFF'));
			scripts.Add(new TTFScriptRange("telu", "ltr", "te", 'ఀ', '౿'));
			scripts.Add(new TTFScriptRange("thaa", "rtl", "", 'ހ', '\u07BF'));
			scripts.Add(new TTFScriptRange("thai", "ltr", "th", '\u0E00', '\u0E7F'));
			scripts.Add(new TTFScriptRange("tibt", "ltr", "bo", 'ༀ', '\u0FFF'));
			scripts.Add(new TTFScriptRange("yi", "ltr", "ii", 'ꀀ', '꾏'));
			// "latn" is added last, so any character from another listed range wins. For example,
			// "Ab Ж" gives "cyrl", not "latn".
			scripts.Add(new TTFScriptRange("latn", "ltr", "", 'A', 'z'));
		}

		/// <summary>Gets the first script range that any character of the text falls in.</summary>
		private static TTFScriptRange GetScriptRange(string text)
		{
			// The search is entry-major: for each range in list order, the whole text is scanned.
			// On empty text no entry matches and the result is null; null text throws from Any.
			return scripts.FirstOrDefault(scriptRange =>
				text.Any(cc => cc >= scriptRange.StartChar && cc <= scriptRange.EndChar));
		}

		public static string GetScriptName(string text)
		{
			var range = GetScriptRange(text);
			if (range != null)
				return range.ScriptName;
			// Text with no character in any range, such as "123" or "", gives an empty script
			// name.
			return "";
		}

		public static string GetLangID(string text)
		{
			var range = GetScriptRange(text);
			if (range != null)
				return range.LangID;
			return "";
		}

		/// <summary>Gets the script name, direction and language ID of the text.</summary>
		public static string[] GetScriptInfo(string text)
		{
			var range = GetScriptRange(text);
			if (range != null)
				return new[] { range.ScriptName, range.ScriptDir, range.LangID };
			// Unlike GetScriptName and GetLangID, no match falls back to Latin left-to-right, so
			// "123" gives { "latn", "ltr", "" }.
			return new[] { "latn", "ltr", "" };
		}
	}
}
