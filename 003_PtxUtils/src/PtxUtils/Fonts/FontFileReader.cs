using System;
using System.IO;
using System.Text;

namespace PtxUtils.Fonts
{
	/// <summary>
	/// Helper class to read the font file and extract entity information
	/// </summary>
	public class FontFileReader : IDisposable
	{
		private readonly FileStream _stream;

		private FontFileReader(string fileName)
		{
			// The file is opened read-only. Dispose closes it.
			_stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
		}

		/// <summary>
		/// Closes the <see cref="FontFileReader"/>
		/// </summary>
		public void Dispose()
		{
			_stream.Dispose();
		}

		/// <summary>
		/// Read a TTF file, parse its content to obtain font information
		/// </summary>
		/// <param name="path">The full path of the font file</param>
		public static TTFFile ReadTTF(string path)
		{
			TTFFile ttf = new TTFFile();
			using (FontFileReader src = new FontFileReader(path))
				ttf.ReadFont(src);
			return ttf;
		}

		/// <summary>
		/// Reads a byte from the current position
		/// </summary>
		public byte ReadTTFByte()
		{
			return (byte)_stream.ReadByte();
		}

		public uint ReadTTFUByte()
		{
			// At end of file ReadByte returns -1, which this cast turns into 0xFFFFFFFF.
			return (uint)_stream.ReadByte();
		}
		public void SeekSet(ulong offset)
		{
			_stream.Seek((long)offset, SeekOrigin.Begin);
		}


		/// <summary>
		/// Skips the specified number of bytes
		/// </summary>
		/// <param name="add">the number of bytes to skip</param>
		public void Skip(uint add)
		{
			SeekSet((ulong)_stream.Position + add);
		}

		/// <summary>
		/// Reads 32 bits from the current position (unsigned)
		/// </summary>
		/// <returns>
		/// The 32 bits read as an unsigned long
		/// </returns>
		public ulong ReadTTFULong()
		{
			// Big-endian: the first byte read is the most significant. Bytes 00 01 00 00 give
			// 65536.
			long ret = ReadTTFUByte();
			ret = (ret << 8) + ReadTTFUByte();
			ret = (ret << 8) + ReadTTFUByte();
			ret = (ret << 8) + ReadTTFUByte();
			return (ulong)ret;
		}

		/// <summary>
		/// Reads 16 bits from the current position (unsigned)
		/// </summary>
		/// <returns>
		/// The 16 bits read as an unsigned int
		/// </returns>
		public uint ReadTTFUShort()
		{
			// The left operand of + is evaluated first, so the first byte read becomes the high
			// byte. Bytes 01 02 give 258.
			return (ReadTTFUByte() << 8) + ReadTTFUByte();
		}

		public uint CurrentPos => (uint)_stream.Position;

		public string ReadTTFString(uint len)
		{
			byte[] buf = new byte[(int)len];
			// Assumes a single Read fills the buffer; the bytes are not counted.
			_stream.Read(buf, 0, (int)len);
			// If the initial code is zero, the string is encoded using UTF-16BE (big-endian);
			// otherwise it is read as ISO-8859-1.
			string encodingID = (buf.Length > 0 && buf[0] == 0) ? "UTF-16BE" : "ISO-8859-1";
			return Encoding.GetEncoding(encodingID).GetString(buf);
		}

		public string ReadTTFString(uint len, uint encodingID)
		{
			byte[] buf = new byte[(int)len];
			_stream.Read(buf, 0, (int)len);
			// encodingID is ignored here; the bytes are always decoded as UTF-16BE.
			return Encoding.GetEncoding("UTF-16BE").GetString(buf);
		}
	}
}
