using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace PtxUtils.Fonts
{
	/// <summary>
	/// Helper class for parsing TTF file details
	/// </summary>
	public class TTFFile
	{
		/// <summary> This is the entry in the Dictionary for the list of all available tables </summary>
		private const string TABLE_DIRECTORY = "tableDirectory";

		/// <summary> This is the entry in the Dictionary for the name table in the TTFDirTabEntry </summary>
		private const string NAME = "name";


		/// <summary>
		/// Name of the font (Localized)
		/// </summary>
		[XmlIgnore]
		public string FullName { get; private set; }

		/// <summary>
		/// Name of the style (Localized)
		/// </summary>
		[XmlIgnore]
		public string SubFamilyName { get; private set; }

		/// <summary>
		/// This contains the actual Dictionary of all directory tables and their entry data for where/how to find the tables
		/// </summary>
		private Dictionary<string, TTFDirTabEntry> _dirTabs;

		private string _notice;
		private string _postScriptName;


		/// <summary>
		/// The family name of the font (as stored in the file)
		/// </summary>
		public List<string> FamilyNames { get; } = new List<string>();

		/// <summary>
		/// The preferred family name of the font (as stored in the file)
		/// </summary>
		public List<string> PreferredFamilyNames { get; } = new List<string>();

		/// <summary>
		/// Read the remaining part of the TTF File and store it in the _dirTabs Dictionary
		/// </summary>
		/// <param name="reader">The font file reader</param>
		public void ReadFont(FontFileReader reader)
		{
			ReadDirTabs(reader);
			ReadName(reader);
		}

		///<summary>
		/// This function Populates the TTFDirTabEntries in the _dirTabs Dictionary.
		///</summary>
		///<param name="reader">The font file reader</param>
		private void ReadDirTabs(FontFileReader reader)
		{
			// Skips the 4-byte version field; numTables follows, and then 6 bytes of search
			// fields.
			reader.ReadTTFULong();
			uint numTables = reader.ReadTTFUShort();
			reader.Skip(6);

			_dirTabs = new Dictionary<string, TTFDirTabEntry>((int)numTables + 1);
			for (int i = 0; i < numTables; ++i)
			{
				TTFDirTabEntry dirTabEntry = new TTFDirTabEntry();
				string dirTag = dirTabEntry.Read(reader);
				// A duplicate tag makes Add throw, which fails the whole font.
				_dirTabs.Add(dirTag, dirTabEntry);
			}
			// Add special table directory entry to dictionary
			_dirTabs.Add(TABLE_DIRECTORY, new TTFDirTabEntry(0, reader.CurrentPos));

		}

		private bool SeekTab(FontFileReader reader, string tableName, ulong offset)
		{
			_dirTabs.TryGetValue(tableName, out var toc);
			if (toc == null)
				return false;
			reader.SeekSet(toc.Offset + offset);
			return true;
		}

		private void ReadName(FontFileReader reader)
		{
			// The result is ignored, so without a name table the reading starts at wherever the
			// stream currently is. The +2 skips the format field.
			SeekTab(reader, NAME, 2);
			uint tableStart = reader.CurrentPos;
			uint count = reader.ReadTTFUShort();
			// The storage offset counts from the start of the name table, two bytes before
			// tableStart.
			uint stringOffset = reader.ReadTTFUShort() + tableStart - 2;
			tableStart += 4; //shift to start of name records
			while (count-- > 0)
			{
				// Seeks back to the next record each time, because reading a string moves the
				// stream elsewhere.
				reader.SeekSet(tableStart);

				uint platformID = reader.ReadTTFUShort();
				uint encodingID = reader.ReadTTFUShort();
				uint languageID = reader.ReadTTFUShort();
				uint nameID = reader.ReadTTFUShort();
				uint length = reader.ReadTTFUShort();
				// Only Macintosh and Windows platforms with encoding 0 or 1 are decoded; other
				// records are passed over.
				if ((platformID == 1 || platformID == 3) && (encodingID == 0 || encodingID == 1))
				{
					uint offset = reader.ReadTTFUShort();
					reader.SeekSet(stringOffset + offset);
					string name = (platformID == 3) ? reader.ReadTTFString(length, encodingID) : reader.ReadTTFString(length);
					switch (nameID)
					{
						case 0: //copyright notice
							if (string.IsNullOrEmpty(_notice))
								_notice = name;
							break;
						case 1: //family name
							if (!FamilyNames.Contains(name))
								FamilyNames.Add(name);
							break;
						case 16: // Preferred family name
							if (!PreferredFamilyNames.Contains(name))
								PreferredFamilyNames.Add(name);
							break;
						case 2: //subfamily
							if (string.IsNullOrEmpty(SubFamilyName))
								SubFamilyName = name;
							break;
						case 4: //"Full Name" but not the flavoured one
							// The first full name is kept unless a Windows US-English (0x409)
							// record is found, which always overrides it.
							if (string.IsNullOrEmpty(FullName) || (platformID == 3 && languageID == 0x409)) //use microsoft generic English
								FullName = name;
							break;
						case 6: //PostScript name
							if (string.IsNullOrEmpty(_postScriptName))
								_postScriptName = name;
							break;
					}
				}
				// Each name record is 12 bytes: six 16-bit fields.
				tableStart += 12;
			}
		}

		/// <summary>
		/// This is a Directory Entry. It describes information that points to where the data for a particular table is contained in the file.
		/// </summary>
		private sealed class TTFDirTabEntry
		{
			private ulong _offset;
			private ulong _length;

			private readonly byte[] tag = new byte[4]; //The 4 character tag of the table

			public TTFDirTabEntry()
			{

			}

			public TTFDirTabEntry(ulong offset, ulong length)
			{
				_offset = offset;
				_length = length;
			}

			public ulong Length
			{
				get { return _length; }
			}

			public ulong Offset
			{
				get { return _offset; }
			}

			/// <summary> 
			/// Pulls the description of this DirTable entry from the reader
			/// </summary> 
			/// <param name="reader">The font file reader</param>
			public string Read(FontFileReader reader)
			{
				tag[0] = reader.ReadTTFByte();
				tag[1] = reader.ReadTTFByte();
				tag[2] = reader.ReadTTFByte();
				tag[3] = reader.ReadTTFByte();
				// Skips the 4-byte checksum that comes before offset and length.
				reader.Skip(4);
				_offset = reader.ReadTTFULong();
				_length = reader.ReadTTFULong();
				// The 4 tag bytes become a 4-character key, one char per byte.
				return Encoding.GetEncoding("ISO-8859-1").GetString(tag);
			}

			public override string ToString()
			{
				return "Read dir tab [" + tag[0] + " " + tag[1] + " " + tag[2] + " " + tag[3] + "] offset: " + _offset +
					   " bytesToUpload: " + _length + " name: " + tag;
			}
		}
	}
}
