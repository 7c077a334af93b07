using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PtxUtils
{
	public static class StringExtensions
	{
		#region Reverse

		enum BidiContext
		{
			RTL,
			LTR,
			Weak
		}

		/// <summary>
		/// Splits the string into runs of grapheme clusters that share a direction context, so a
		/// base letter and its combining marks always stay in one run. An empty input never reaches
		/// here, because the caller returns it first.
		/// </summary>
		private static IEnumerable<string> Segments(string s) {
			var elements = new List<string>();
			var enumerator = StringInfo.GetTextElementEnumerator(s);
			while(enumerator.MoveNext()) {
				elements.Add(enumerator.GetTextElement());
			}
			var sb = new StringBuilder();
			var currentContext = FindNearestContext(elements, 0);
			for(int i = 0; i < elements.Count; i++) {
				// Each element is classified on its own, so a weak character such as a space or
				// digit joins whichever strong neighbour is nearer.
				var context = FindNearestContext(elements, i);
				if(currentContext == context) {
					sb.Append(elements[i]);
				}else {
					yield return sb.ToString();
					sb = new StringBuilder();
					sb.Append(elements[i]);
					currentContext = context;
				}
			}
			yield return sb.ToString();
		}

		/// <summary>
		/// Only the first char of a text element decides its direction. For a weak element, a
		/// strong character to the right wins when it is strictly closer or none is to the left; on a
		/// tie the left side wins, and with no strong character on either side the element is Weak.
		/// </summary>
		private static BidiContext FindNearestContext(List<string> list, int index) {
			if(CharExtensions.IsRandALCat(list[index][0])) return BidiContext.RTL;
			if(CharExtensions.IsLCat(list[index][0])) return BidiContext.LTR;	
			BidiContext contextToLeft, contextToRight;
			int countToLeft = DistanceToStrongChar(list, index, true, out contextToLeft);
			int countToRight = DistanceToStrongChar(list, index, false, out contextToRight);
			if(countToRight != -1 && (countToLeft == -1 || countToRight < countToLeft)) return contextToRight;
			if(countToLeft != -1) return contextToLeft;
			return BidiContext.Weak;
		}

		/// <summary>
		/// Returns the number of elements to the nearest strong character in the given direction,
		/// or -1 if there is none. For example, "a ,b" at index 1 gives 1 to the left.
		/// </summary>
		private static int DistanceToStrongChar(List<string> list, int startIndex, bool directionLeft,
			out BidiContext contextOfStrongChar) {
			contextOfStrongChar = BidiContext.Weak;
			if(directionLeft) {
				for(var i = startIndex - 1; i >= 0; --i) {
					if(CharExtensions.IsRandALCat(list[i][0])) {
						contextOfStrongChar = BidiContext.RTL;
						return startIndex - i;
					}
					if(CharExtensions.IsLCat(list[i][0])) {
						contextOfStrongChar = BidiContext.LTR;
						return startIndex - i;
					}
				}
			} else {
				for(var i = startIndex + 1; i < list.Count; i++) {
					if(CharExtensions.IsRandALCat(list[i][0])) {
						contextOfStrongChar = BidiContext.RTL;
						return i - startIndex;
					}
					if(CharExtensions.IsLCat(list[i][0])) {
						contextOfStrongChar = BidiContext.LTR;
						return i - startIndex;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Reverses segments of RTL text in a LTR text
		/// </summary>
		/// <param name="str">text string</param>
		public static string ReverseRTLSegmentsInString(this string str) {
			if(string.IsNullOrEmpty(str)) {
				return str;
			}
			StringBuilder sb = new StringBuilder();
			foreach(var s in Segments(str)) {
				if(!string.IsNullOrEmpty(s)) {
					// A run is RTL when it holds an RTL letter; weak characters may lead it.
					if(s.Any(CharExtensions.IsRandALCat)) {
						// Reverses text elements, so each letter keeps its combining marks after
						// it and surrogate pairs stay whole.
						int[] starts = StringInfo.ParseCombiningCharacters(s);
						for(int i = starts.Length - 1; i >= 0; i--)
							sb.Append(s, starts[i], (i + 1 < starts.Length ? starts[i + 1] : s.Length) - starts[i]);
					}else {
						sb.Append(s);
					}
				}
			}
			return sb.ToString();
		}

		#endregion

		/// <summary>
		/// Removes the Unicode Byte Order Mark (BOM, U+FEFF) from the start of the given string.
		/// This can be used to preprocess text files that were read in using a text encoding that leaves
		/// the BOM in place.
		/// </summary>
		public static string RemoveBOM(this string text)
		{
			if (text == null) return null;
			// Only one leading U+FEFF is removed; a second BOM or one later in the text is kept.
			if (text.Length > 0 && text[0] == '\uFEFF')
				text = text.Substring(1);
			return text;
		}
	}
}
