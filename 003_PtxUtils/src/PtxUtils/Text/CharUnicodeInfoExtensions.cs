using System.Globalization;
using System.IO;
using System.Linq;
using Ionic.Crc;
using Ionic.Zip;

namespace PtxUtils.Text
{
	/// <summary>
	/// Functions to extract <see cref="CharUnicodeInfo"/> from a bundled data table
	/// instead of relying only on the framework's Unicode data
	/// </summary>
	public static class CharUnicodeInfoExtensions
	{
		private const string UnicodeCategoryZipFileName = "UnicodeCat.zip";
		
		private static readonly byte[] _UnicodeCategoryData;
		private static readonly bool _failedToLocateUnicodeCatZipFile;

		static CharUnicodeInfoExtensions()
		{
			// Looks in the current working directory first, then in the application base
			// directory.
			string zipFile = UnicodeCategoryZipFileName;
			if (!File.Exists(zipFile))
			{
				zipFile = Path.Combine(Platform.BaseDirectory, UnicodeCategoryZipFileName);
				// Couldn't find the Unicode Cat zip file - default to the framework dependent function only
				if (!File.Exists(zipFile))
				{
					_failedToLocateUnicodeCatZipFile = true;
					return;
				}
			}
			using (var zipfile = ZipFile.Read(zipFile))
			{
				var entry = zipfile.First();
				// The table is indexed by code point and holds one byte per UnicodeCategory value,
				// taken from the first entry in the zip.
				_UnicodeCategoryData = new byte[entry.UncompressedSize];
				using (CrcCalculatorStream stream = entry.OpenReader())
				{
					// Assumes a single Read fills the whole buffer. A short read would leave
					// trailing zero bytes, which map to UppercaseLetter.
					stream.Read(_UnicodeCategoryData, 0, _UnicodeCategoryData.Length);
				}
			}
		}

		/// <summary>
		/// Gets the non framework dependent unicode category, but attempts
		/// to read known values from a table first
		/// </summary>
		/// <param name="c">The character.</param>
		/// <returns>UnicodeCategory from the Unicode Standards UniDataSet</returns>
		public static UnicodeCategory GetNonFrameworkDependentUnicodeCategory(char c)
		{
			return GetNonFrameworkDependentUnicodeCategory((int) c);
		}

		/// <summary>
		/// Gets the Unicode category from the known values supplied.
		/// </summary>
		/// <param name="c">The character.</param>
		/// <returns>UnicodeCategory from the Unicode Standards UniDataSet</returns>
		public static UnicodeCategory GetNonFrameworkDependentUnicodeCategory(int c)
        {
            // Code points beyond the table fall back to the framework. Anything above 0xFFFF then
            // reports OtherNotAssigned, because char cannot hold it.
            if (_failedToLocateUnicodeCatZipFile || c >= _UnicodeCategoryData.Length)
            {
                // Fall back on the Framework dependent - Framework is still using an older version of Unicode which uses different char values
				return c > ushort.MaxValue
					? UnicodeCategory.OtherNotAssigned
					: CharUnicodeInfo.GetUnicodeCategory((char) c); // We only want Framework Unicode Char input if this is known and below the ushort.MaxValue
            }
            return (UnicodeCategory) _UnicodeCategoryData[c];
        }
	}
}
