using System;
using System.Linq;
using System.Text;

namespace PtxUtils
{
	///-------------------------------------------------------------------------------------------------
	/// <summary>
	/// This is a helper class for doing operations on the string as if it were an array of
	/// characters. It handles surrogate pairs correctly. Note that the particular
	/// representation of a string as integers or as characters is not assumed.
	/// </summary>
	///-------------------------------------------------------------------------------------------------
	public abstract class UnicodeString
	{
		/// <summary>This is the number of characters in the string</summary>
		public abstract int Length {get;}

		/// <summary>This gets the Unicode character (i.e. code point) at the specified index</summary>
		public abstract int this[int index] {get;}

		protected abstract string OriginalString {get;}

		/// <summary>This gets a substring starting with the specified character index</summary>
		public abstract UnicodeString Substring(int start);

		/// <summary>This gets a substring with the specified character index and length</summary>
		public abstract UnicodeString Substring(int start, int length);

		/// <summary>Create the appropriate type of UnicodeString subclass.</summary>
		public static UnicodeString Create(string str)
		{
			// A null string is rejected with ArgumentException, not ArgumentNullException.
			if (str == null)
				throw new ArgumentException("str cannot be null");

			// The int-array representation is only built when a high surrogate is present.
			// Otherwise each UTF-16 char is already one code point and indexing the string
			// directly is enough.
			if (!str.Any(char.IsHighSurrogate))
				return new CharacterString(str);

			return new IntegerString(str);
		}

		public override string ToString()
		{
			return OriginalString;
		}

		public override bool Equals(object obj)
		{
			var us = obj as UnicodeString;
			return (us != null && OriginalString == us.OriginalString);
		}

		public override int GetHashCode()
		{
			return OriginalString.GetHashCode();
		}

		public static implicit operator string(UnicodeString str)
		{
			return str.OriginalString;
		}

		///-------------------------------------------------------------------------------------------------
		/// <summary>
		/// This is a subclass of UnicodeString where the original string was in a particular
		/// normalization where all characters were in the BMP. So each integer character can be
		/// represented as a single UTF-16 character.
		/// </summary>
		///-------------------------------------------------------------------------------------------------
		private sealed class CharacterString : UnicodeString
		{
			private readonly string str;

			public CharacterString(string str)
			{
				this.str = str;
			}

			/// <summary>Length in integer characters</summary>
			public override int Length {get {return str.Length;}}

			/// <summary>Unicode character of the specified Integer character index</summary>
			public override int this[int index] {get {return str[index];}}

			protected override string OriginalString {get {return str;}}

			/// <summary>This gets a substring starting with the specified character index</summary>
			public override UnicodeString Substring(int start)
			{
				return new CharacterString(str.Substring(start));
			}

			/// <summary>This gets a substring with the specified character index and length</summary>
			public override UnicodeString Substring(int start, int length)
			{
				return new CharacterString(str.Substring(start, length));
			}
		}

		///-------------------------------------------------------------------------------------------------
		/// <summary>
		/// This is a subclass of UnicodeString where the original string had character outside the
		/// Basic Multilingual Plane and so each of these integer characters are represented by one
		/// integer and two UTF-16 characters. In order to have random access to the characters, we need
		/// to convert prepare an int[] whose indices count characters and whose values are Unicode
		/// characters.
		/// </summary>
		///-------------------------------------------------------------------------------------------------
		private sealed class IntegerString : UnicodeString
		{
			private readonly int[] convertedCharacters;

			/// <summary>For a substring, index of first characer. Usually zero.</summary>
			private readonly int substringStart;

			/// <summary>Number of characters in string (substring).</summary>
			private readonly int convertedLength;

			/// <summary>Cached value of original string.</summary>
			private string originalString;

			public IntegerString(string str)
			{
				// Sized one less than the UTF-16 length. The string holds at least one surrogate
				// pair, so it has at most Length - 1 code points. For example, "a" plus one pair
				// is 3 chars and gives 2 code points.
				this.convertedCharacters = new int[str.Length - 1];
				for (var i = 0; i < str.Length;)
				{
					var charValue = str[i];
					if (char.IsHighSurrogate(charValue))
					{
						// This combines a surrogate pair into its code point. For example, D83D
						// DE00 gives 65536 + (0xD83D - 0xD800) * 1024 + (0xDE00 - 0xDC00) =
						// 0x1F600. It reads str[i + 1] without checking it is a low surrogate, so
						// a trailing lone high surrogate throws IndexOutOfRangeException.
						this.convertedCharacters[convertedLength++] =
							65536 + (charValue - 55296) * 1024 + (str[i + 1] - 56320);
						i += 2;
					}
					else
					{
						this.convertedCharacters[convertedLength++] = str[i];
						++i;
					}
				}
			}

			/// <summary>
			/// Substrings share the parent's array and use an offset and length instead of copying.
			/// The array is never written after construction.
			/// </summary>
			private IntegerString(int[] convertedCharacters, int start, int length)
			{
				this.convertedCharacters = convertedCharacters;
				substringStart = start;
				convertedLength = length;
			}

			/// <summary>Length in integer characters</summary>
			public override int Length {get {return convertedLength;}}

			/// <summary>Unicode character of the specified Integer character index</summary>
			public override int this[int index]
			{
				get
				{
					if (index < 0 || index >= Length)
						throw new ArgumentException("index out of bounds");

					return convertedCharacters[substringStart + index];
				}
			}

			protected override string OriginalString
			{
				get
				{
					if (originalString != null)
						return originalString;

					// The string is rebuilt from the code points on first use and cached. Code
					// points above 65535 are turned back into surrogate pairs.
					var bldr = new StringBuilder(convertedLength);
					for (var i = substringStart; i < substringStart + convertedLength; ++i)
					{
						if (convertedCharacters[i] > char.MaxValue)
							bldr.Append(char.ConvertFromUtf32(convertedCharacters[i]));
						else
							bldr.Append((char) convertedCharacters[i]);
					}
					originalString = bldr.ToString();
					return originalString;
				}
			}

			/// <summary>This gets a substring starting with the specified character index</summary>
			public override UnicodeString Substring(int start)
			{
				return Substring(start, Length - start);
			}

			/// <summary>This gets a substring with the specified character index and length</summary>
			public override UnicodeString Substring(int start, int length)
			{
				if (start < 0 || start > Length)
					throw new ArgumentException("start is not valid index");
				if (length < 0)
					throw new ArgumentException("lenght must be >= 0");
				// Length here is the substring's own length in code points, not the length of the
				// shared array.
				if (start + length > Length)
					throw new ArgumentException("length goes past end of string");

				// When the length equals the full length, start must be 0 (because start + length
				// <= Length), so the instance can be returned itself.
				if (length == Length)
					return this;

				return new IntegerString(convertedCharacters, substringStart + start, length);
			}
		}
	}
}
