namespace PtxUtils.Http
{
  using System.Collections.Specialized;
  using System.Net;
  using System.Text;

  /// <summary>
  /// Query-string helpers that treat '+' as a space.
  /// </summary>
  public static class HttpUtils
	{
    /// <param name="queryString">This expects a full query string that begins with a ?</param>
		public static NameValueCollection ParseQueryString(string queryString)
		{
			var result = new CustomNameValueCollection();

			// Empty segments such as "a=1&&b=2" are skipped.
			var pairs = queryString.Split(new[] { '&' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (var pair in pairs)
			{
				// Only the first '=' separates key from value; text after a second '=' is dropped,
				// so "a=b=c" gives a = "b".
				var bits = pair.Split(new[] { '=' });
				if (bits.Length == 0) continue;
				// Strips the leading '?' from the first key and surrounding spaces.
				var left = bits[0].Trim(new[] { '?', ' ' });
				var right = bits.Length > 1 ? bits[1].Trim() : string.Empty;
				// BCL uncoverts + to space, so java-specified spaces 
				// do something sane.
				result.Add(left, System.Uri.UnescapeDataString(right.Replace("+", "%20")));
			}

			return result;
		}

		class CustomNameValueCollection : NameValueCollection
		{
			public override string ToString()
			{
				if (Count == 0)
					return string.Empty;

			var tempSb = new StringBuilder();
			foreach (var key in this.Keys)
			{
				// NameValueCollection joins repeated keys with commas, so splitting them back
				// emits one pair per value; a value that itself contains a comma is split too.
				var values = this[(string)key].Split(new[]{ ',' });
				foreach (var value in values)
					tempSb.Append(string.Format("{0}={1}&", key, System.Uri.EscapeDataString(value).Replace("%20", "+")));
			}
			// Drops the trailing '&'.
			return tempSb.ToString().TrimEnd(new[]{ '&' });
			}
    }

    /// <param name="test">Uses WebUtility.HtmlDecode to translate character codes back to standard characterss.</param>
    public static string HtmlDecode(string test)
    {
      return WebUtility.HtmlDecode(test);
    }
  }
}
