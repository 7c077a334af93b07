using System;
using System.Security.Cryptography;
using System.Text;

namespace PtxUtils
{
	/// <summary>
	/// String helpers: the escaping that keeps an INI value on one line, and a hex digest of a text.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>
		/// Escapes '\' as "\\" and the line breaks '\r' and '\n' as "\r" and "\n", so the value
		/// stays on one line. Every other character is kept as it is.
		/// </summary>
		public static string EscapeText(string text)
		{
			if (text == null)
				return null;
			var result = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '\\': result.Append("\\\\"); break;
					case '\r': result.Append("\\r"); break;
					case '\n': result.Append("\\n"); break;
					default: result.Append(c); break;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// Reverses <see cref="EscapeText"/>. A backslash that starts no known escape is kept as it
		/// is, so a value written by hand reads back unchanged unless it holds "\\", "\r" or "\n".
		/// </summary>
		public static string UnescapeText(string text)
		{
			if (text == null || text.IndexOf('\\') < 0)
				return text;
			var result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				char next = i + 1 < text.Length ? text[i + 1] : '\0';
				if (c == '\\' && (next == '\\' || next == 'r' || next == 'n'))
				{
					result.Append(next == 'r' ? '\r' : next == 'n' ? '\n' : '\\');
					i++;
				}
				else
					result.Append(c);
			}
			return result.ToString();
		}

		/// <summary>
		/// Upper-case hexadecimal SHA-256 digest of the UTF-8 text: its first length digits, or all
		/// 64 of them when length is 0.
		/// </summary>
		public static string FindHashHex(string text, int length)
		{
			byte[] hash;
			using (var sha = SHA256.Create())
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			string hex = BitConverter.ToString(hash).Replace("-", string.Empty);
			return length == 0 ? hex : hex.Substring(0, length);
		}
	}
}
