/*
 * Xunit tests for Memento's XML persistence: file writes that keep a backup, and round trips
 * through strings, byte arrays, gzip files and clones. They also cover named sections in one
 * settings file, the keyed store in the user settings, and the retry rules of
 * SettingsExtensions.SafeSave. The keyed-store test works on the one process-wide settings object
 * behind DataSettings{IPtxUtilsSettings}.Default.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using PtxUtils.Extensions;
using Xunit;

namespace PtxUtils.Tests
{
	public class Point
	{
		public int X;
		public string Name;
	}

	public class MementoTests : TempFolderTests
	{
		[Fact]
		public void SetXml_KeepsGoodFileAsBackupButNotCorruptOne()
		{
			var path = Path.Combine(folder, "p.xml");
			Memento.SetXml(new Point { X = 1 }, path);
			Memento.SetXml(new Point { X = 2 }, path);
			Assert.Equal(2, Memento.GetXml<Point>(path).X);
			// The second write moved the good first file to ".bak".
			Assert.Equal(1, Memento.GetXml<Point>(path + ".bak").X);

			File.WriteAllText(path, "<Point><X>");
			Assert.Throws<CorruptXMLException>(() => Memento.GetXml<Point>(path));
			// The existing file is corrupt, so it is dropped rather than backed up, and the older
			// backup with X=1 survives.
			Memento.SetXml(new Point { X = 3 }, path);
			Assert.Equal(3, Memento.GetXml<Point>(path).X);
			Assert.Equal(1, Memento.GetXml<Point>(path + ".bak").X);
		}

		public class Unwritable
		{
			/// <summary>
			/// The getter throws while being serialised, making the save itself fail.
			/// </summary>
			public int X { get => throw new IOException("disk full"); set { } }
		}

		[Fact]
		public void SetXml_FailedWriteLeavesFileAsItWas()
		{
			var path = Path.Combine(folder, "p.xml");
			Memento.SetXml(new Point { X = 1 }, path);
			var before = File.ReadAllText(path);
			Assert.ThrowsAny<Exception>(() => Memento.SetXml(new Unwritable(), path));
			Assert.Equal(before, File.ReadAllText(path));
			// The failed save removed its temporary file, so only the original file remains.
			Assert.Equal(new[] { path }, Directory.GetFiles(folder));
		}

		[Fact]
		public void XmlRoundTrips_ThroughStringBytesGZipAndClone()
		{
			var point = new Point { X = 5, Name = "five" };
			var xml = Memento.ToXmlString(point, false, true);
			// This argument combination writes no XML declaration.
			Assert.StartsWith("<Point>", xml);
			Assert.Equal("five", Memento.FromXmlString<Point>(xml).Name);
			// Unparsable text gives an object with X 0, not null, since .X is read from it.
			Assert.Equal(0, Memento.FromXmlString<Point>("<bad").X);
			// With the declaration too, no leading U+FEFF is left to break the reader.
			Assert.Equal(5, Memento.FromXmlString<Point>(Memento.ToXmlString(point)).X);

			var stream = new MemoryStream();
			Memento.SetXml(point, stream);
			Assert.Equal(5, Memento.GetXml<Point>(stream.ToArray()).X);
			// Unreadable bytes give null.
			Assert.Null(Memento.GetXml<Point>(new byte[] { 1, 2 }));

			var gz = Path.Combine(folder, "p.gz");
			Memento.SetGZipXml(point, gz);
			Assert.Equal("five", Memento.GetGZipXml<Point>(gz).Name);
			// A plain XML file is read by the gzip reader too.
			var plain = Path.Combine(folder, "plain.xml");
			Memento.SetXml(point, plain);
			Assert.Equal(5, Memento.GetGZipXml<Point>(plain).X);

			var clone = Memento.Clone(point);
			Assert.NotSame(point, clone);
			// DeepCompare compares content: the clone matches until one field changes.
			Assert.True(Memento.DeepCompare(point, clone));
			clone.X = 6;
			Assert.False(Memento.DeepCompare(point, clone));
		}

		[Fact]
		public void SectionsOfSettingsFile_AreKeptSeparately()
		{
			var path = Path.Combine(folder, "settings.xml");
			Memento.SetXml(new Point { X = 1 }, path, "First");
			Memento.SetXml(new Point { X = 2 }, path, "Second");
			// Rewriting First leaves Second untouched. A missing section gives an object with X 0.
			Memento.SetXml(new Point { X = 3 }, path, "First");
			Assert.Equal(3, Memento.GetXml<Point>(path, "First").X);
			Assert.Equal(2, Memento.GetXml<Point>(path, "Second").X);
			Assert.Equal(0, Memento.GetXml<Point>(path, "Missing").X);
			// A new section goes into the Settings root, also behind an XML declaration.
			File.WriteAllText(path, "<?xml version=\"1.0\"?><Settings />");
			Memento.SetXml(new Point { X = 5 }, path, "Third");
			Assert.Equal(5, Memento.GetXml<Point>(path, "Third").X);

			// A corrupt file is started afresh.
			File.WriteAllText(path, "<Settings><First>");
			// The corrupt file reads as a fresh object, and the next write rebuilds it.
			Assert.Equal(0, Memento.GetXml<Point>(path, "First").X);
			Memento.SetXml(new Point { X = 4 }, path, "First");
			Assert.Equal(4, Memento.GetXml<Point>(path, "First").X);
		}

		[Fact]
		public void GetXml_WrongRootTypeIsRejected()
		{
			var path = Path.Combine(folder, "other.xml");
			File.WriteAllText(path, "<Other />");
			var error = Assert.Throws<CorruptXMLException>(() => Memento.GetXml<Point>(path));
			// The error carries the file's path. A missing file gives null, not an error.
			Assert.Equal(path, error.Filename);
			Assert.Null(Memento.GetXml<Point>(Path.Combine(folder, "none.xml")));
		}

		[Fact]
		public void KeyedStore_KeepsValueAcrossSaveAndReload()
		{
			Memento.Set(typeof(MementoTests), "k", new Point { X = 7, Name = "seven" });
			Assert.Equal("seven", Memento.Get<Point>(typeof(MementoTests), "k").Name);

			var settings = (PtxUtilsDataSettings)DataSettings<IPtxUtilsSettings>.Default;
			settings.SafeSave();
			// The value survives a save and a reload of the settings.
			settings.Reload();
			Assert.Equal(7, Memento.Get<Point>(typeof(MementoTests), "k").X);

			Memento.Set<Point>(typeof(MementoTests), "k", null);
			// Setting null clears the key, so Get gives a new object with X 0.
			Assert.Equal(0, Memento.Get<Point>(typeof(MementoTests), "k").X);
		}
	
		private class FailingSettings : ApplicationSettingsBase
		{
			public int Saves;
			public Exception Error;
			/// <summary>
			/// Every Save is counted and throws the chosen error.
			/// </summary>
			public override void Save() { Saves++; throw Error; }
		}

		[Fact]
		public void SafeSave_RetriesConfigurationErrorsButNotLockedFiles()
		{
			var settings = new FailingSettings { Error = new ConfigurationErrorsException("busy") };
			settings.SafeSave();
			// A ConfigurationErrorsException is retried, three attempts in all, and then no error
			// escapes. An IOException stops after one attempt without escaping, while an
			// UnauthorizedAccessException is thrown on.
			Assert.Equal(3, settings.Saves);
			settings = new FailingSettings { Error = new IOException("locked") };
			settings.SafeSave();
			Assert.Equal(1, settings.Saves);
			settings = new FailingSettings { Error = new UnauthorizedAccessException() };
			Assert.Throws<UnauthorizedAccessException>(() => settings.SafeSave());
		}
	}
}
