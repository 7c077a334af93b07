using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Ionic.Zip;

namespace PtxUtils.Zip
{
	/// <summary>
	/// Since Ionic.Zip is not thread safe, this provides a wrapper class around the library to lock
	/// access to the file during read operations
	/// </summary>
	/// <example>
	/// <code>
	/// void ReadFile() {
	///		var zipfile = ZipFile.Read("foo.zip");
	///		using (var reader = new LockingStreamReader(zipfile, zipfile["test.txt"])) {
	///			return reader.ReadToEnd();
	///		}
	/// }
	/// </code>
	/// </example>
	public class LockingStreamReader : StreamReader
	{
		/// <summary>
		/// Holds the monitor on the ZipFile, which is taken during construction and released in
		/// Dispose.
		/// </summary>
		private LockedZipFile _zipFile;
		private bool _closed;

		/// <summary>
		/// The LockedZipFile is built before the base constructor opens the entry, so the monitor
		/// is already held while the entry stream is opened.
		/// </summary>
		public LockingStreamReader(ZipFile zipFile, ZipEntry entry, Encoding encoding): this(new LockedZipFile(zipFile), entry, encoding)
		{
		}
		protected LockingStreamReader(LockedZipFile lockedZipFile, ZipEntry entry, Encoding encoding) : base(lockedZipFile.OpenReader(entry, encoding != null), encoding)
		{
			_zipFile = lockedZipFile;
		}
		protected override void Dispose(bool dispose)
		{
			// _closed keeps Monitor.Exit from running twice on repeated Dispose. Dispose must run
			// on the thread that created the reader, because Monitor.Exit throws on any other
			// thread.
			if(dispose && !_closed)
			{
				Monitor.Exit(_zipFile.SynchronizationObject());
				_closed = true;
			}
			base.Dispose(dispose);
		}

		/// <summary>
		/// The finalizer only logs; it cannot release the monitor, because it runs on the finalizer
		/// thread.
		/// </summary>
		~LockingStreamReader()
        {
            // If we're finalizing the object, it was opened and not closed properly
            if(!_closed) {
                Trace.TraceError("LockingStreamReader hasn't been closed: {0}", _zipFile != null ? _zipFile.ToString() : "Unknown File");
            }
        }
	}

	/// <summary>
	/// Since Ionic.Zip is not thread safe, this provides a wrapper class around the library to lock
	/// access to the file during read operations
	/// </summary>
	/// <example>
	/// <code>
	/// void ReadPicture() {
	///		var zipfile = ZipFile.Read("foo.zip");
	///		using (var reader = new LockingBinaryReader(zipfile, zipfile["test.png"])) {
	///			return Image.FromStream(reader.BaseStream);
	///		}
	/// }
	/// </code>
	/// </example>
	public class LockingBinaryReader : BinaryReader
	{
		private LockedZipFile _zipFile;
		private bool _closed;

		public LockingBinaryReader(ZipFile zipfile, ZipEntry entry): this(new LockedZipFile(zipfile), entry)
		{

		}

		/// <summary>
		/// As with LockingStreamReader, the lock is taken in LockedZipFile before OpenReader runs.
		/// </summary>
		protected LockingBinaryReader(LockedZipFile lockedZipFile, ZipEntry entry) : base(lockedZipFile.OpenReader(entry))
		{
			_zipFile = lockedZipFile;
		}

		protected override void Dispose(bool dispose)
		{
			if (dispose && !_closed)
			{
				Monitor.Exit(_zipFile.SynchronizationObject());
				_closed = true;
			}
			base.Dispose(dispose);
		}

		~LockingBinaryReader()
		{
			// If we're finalizing the object, it was opened and not closed properly
			if (!_closed) {
				// This message names LockingStreamReader even though it is raised by
				// LockingBinaryReader.
				Trace.TraceError("LockingStreamReader hasn't been closed: {0}", _zipFile != null ? _zipFile.ToString() : "Unknown File");
			}
		}
	}

	/// <summary>
	/// Creating one enters the ZipFile's monitor, which stays held until a reader's Dispose exits
	/// it. Monitor is re-entrant, so the same thread can open nested readers.
	/// </summary>
	public class LockedZipFile
	{
		/// <summary>
		/// This is the object that is used to synchronize reads of the file - it can be 
		/// used for coarser-grained synchronization
		/// </summary>
		private readonly ZipFile _zipfile;
		internal LockedZipFile(ZipFile zipfile)
		{
			Monitor.Enter(zipfile);
			_zipfile = zipfile;
		}

		/// <summary>
		/// Opens the entry while the monitor is held. If it can't be opened, or a text reader has no
		/// encoding, the monitor is released before the exception goes on, as no reader will hold it.
		/// </summary>
		internal Stream OpenReader(ZipEntry entry, bool hasEncoding = true)
		{
			try
			{
				if (!hasEncoding)
					throw new ArgumentNullException("encoding");
				return entry.OpenReader();
			}
			catch
			{
				Monitor.Exit(_zipfile);
				throw;
			}
		}

		internal ZipFile SynchronizationObject()
		{
			return _zipfile;
		}

		public override string ToString()
		{
			// Falls back to "Unknown File" when either the ZipFile or its Name is null.
			return _zipfile == null ? "Unknown File" : _zipfile.Name ?? "Unknown File";
		}
	}

}
