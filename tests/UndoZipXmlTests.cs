/*
 * Checks the undo/redo stack and the item watcher, zip extraction and zip-locking readers, XML
 * helpers, query-string parsing and a set of small helpers. The undo tests build their changes
 * from a Note class that can be cloned and compared, so the watcher can snapshot notes and later
 * find the ones that changed. ZipTests inherits TempFolderTests, so each test writes its archives
 * into a fresh folder that is deleted afterwards. UsageTrackingCallbacks keeps one static handler
 * set by Initialize, and its test sets it back to null before it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Ionic.Zip;
using PtxUtils.Http;
using PtxUtils.UndoRedo;
using PtxUtils.Xml;
using PtxUtils.Zip;
using Xunit;

namespace PtxUtils.Tests
{
	public class UndoRedoTests
	{
		/// <summary>
		/// Clone gives the watcher a snapshot, and DeepEquals lets it tell which items changed.
		/// </summary>
		private class Note : ICloneable, IDeepEquatable<Note>
		{
			public string Text;
			public object Clone() => new Note { Text = Text };
			public bool DeepEquals(Note other) => other.Text == Text;
		}

		/// <summary>
		/// Undo and Redo only set the note's text to the stored before or after value.
		/// </summary>
		private class TextChange : UndoRedoChange
		{
			private readonly Note note;
			private readonly string before, after;
			public TextChange(Note note, string before, string after, string description = "edit")
			{
				this.note = note; this.before = before; this.after = after; Description = description;
			}
			public void Undo() { note.Text = before; }
			public void Redo() { note.Text = after; }
			public string Description { get; }
		}

		/// <summary>
		/// The base class is given the stack, the description "notes" and the list to watch.
		/// </summary>
		private class NoteWatcher : ItemChangeWatcher<Note>
		{
			private readonly IList<Note> notes;
			public NoteWatcher(UndoRedoStack stack, IList<Note> notes) : base(stack, "notes", notes) { this.notes = notes; }
			/// <summary>
			/// The live note is found by its new text, which works only while note texts are
			/// unique.
			/// </summary>
			protected override UndoRedoChange CreateChange(Note originalState, Note newState) =>
				new TextChange(notes.First(n => n.Text == newState.Text), originalState.Text, newState.Text);
		}

		[Fact]
		public void Stack_UndoesAndRedoesInOrderWithEvents()
		{
			var note = new Note { Text = "c" };
			var stack = new UndoRedoStack();
			var events = new List<string>();
			stack.Modified += () => events.Add("modified");
			stack.ChangeUndone += c => events.Add("undone " + c.Description);
			stack.ChangeRedone += c => events.Add("redone " + c.Description);
			var first = new TextChange(note, "a", "b", "first");
			// AddChange records the change without running it, which is why the note already holds
			// "c".
			stack.AddChange(first);
			stack.AddChange(new TextChange(note, "b", "c", "second"));
			Assert.Equal("second", stack.UndoDescription);
			stack.Undo();
			Assert.Equal("b", note.Text);
			stack.Undo();
			Assert.Equal("a", note.Text);
			Assert.False(stack.CanUndo);
			// Undo with nothing left to undo throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => stack.Undo());
			stack.Redo();
			Assert.Equal("b", note.Text);
			Assert.Equal("second", stack.RedoDescription);
			// Adding a change that is already on the stack throws ArgumentException and raises no
			// events.
			Assert.Throws<ArgumentException>(() => stack.AddChange(first));
			// A new change after an undo clears the redo side.
			stack.AddChange(new TextChange(note, "b", "d"));
			Assert.False(stack.CanRedo);
			// Modified fires before ChangeUndone or ChangeRedone: 3 adds and 3 undo or redo steps
			// give six Modified events, plus one undone or redone event for each step.
			Assert.Equal(new[] { "modified", "modified", "modified", "undone second", "modified", "undone first",
				"modified", "redone first", "modified" }, events);
		}

		[Fact]
		public void Watcher_GroupsChangedItemsIntoOneChange()
		{
			var notes = new List<Note> { new Note { Text = "a" }, new Note { Text = "b" }, new Note { Text = "c" } };
			var stack = new UndoRedoStack();
			// Edits made while the watcher is alive become one change, added when the watcher is
			// disposed.
			using (new NoteWatcher(stack, notes))
			{
				notes[0].Text = "A";
				notes[2].Text = "C";
			}
			Assert.Equal("notes", stack.UndoDescription);
			stack.Undo();
			Assert.Equal(new[] { "a", "b", "c" }, notes.Select(n => n.Text));
			stack.Redo();
			Assert.Equal(new[] { "A", "b", "C" }, notes.Select(n => n.Text));
			// A watcher that sees no edits adds nothing, so one Undo still empties the stack.
			using (new NoteWatcher(stack, notes)) { }
			Assert.True(stack.CanUndo);
			stack.Undo();
			Assert.False(stack.CanUndo);
		}
	}

	public class ZipTests : TempFolderTests
	{
		/// <summary>
		/// The archive is saved and read back from disk, so entries come from the stored file; the
		/// caller disposes it.
		/// </summary>
		private ZipFile MakeZip()
		{
			var path = Path.Combine(folder, "test.zip");
			using (var zip = new ZipFile())
			{
				zip.AddEntry("a.txt", "alpha");
				zip.AddEntry("sub/b.txt", "beta");
				zip.AddEntry("c.bin", new byte[] { 1, 2, 3 });
				zip.Save(path);
			}
			return ZipFile.Read(path);
		}

		[Fact]
		public void ExtractAll_ExtractsMatchingEntries()
		{
			using (var zip = MakeZip())
			{
				var target = Path.Combine(folder, "out");
				// ExtractAll keeps subfolder paths, returns true when something was extracted, and
				// returns false when no entry matched the filter.
				Assert.True(zip.ExtractAll(name => name.EndsWith(".txt"), target));
				Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
				Assert.True(File.Exists(Path.Combine(target, "a.txt")));
				Assert.False(File.Exists(Path.Combine(target, "c.bin")));
				Assert.False(zip.ExtractAll(name => false, target));
			}
		}

		/// <summary>
		/// Monitor is re-entrant for the thread that holds it, so the check must run on another
		/// thread; TryEnter without a timeout answers at once, and a lock it takes is released.
		/// </summary>
		private static bool LockedFromOtherThread(object zip)
		{
			var taken = true;
			var thread = new Thread(() => { taken = Monitor.TryEnter(zip); if (taken) Monitor.Exit(zip); });
			thread.Start();
			thread.Join();
			return !taken;
		}

		[Fact]
		public void LockingReaders_LockTheZipWhileOpen()
		{
			using (var zip = MakeZip())
			{
				// Each reader holds the zip's monitor while open and releases it on dispose.
				using (var reader = new LockingStreamReader(zip, zip["a.txt"], Encoding.UTF8))
				{
					Assert.Equal("alpha", reader.ReadToEnd());
					Assert.True(LockedFromOtherThread(zip));
				}
				Assert.False(LockedFromOtherThread(zip));
				using (var reader = new LockingBinaryReader(zip, zip["c.bin"]))
				{
					Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadBytes(3));
					Assert.True(LockedFromOtherThread(zip));
				}
				Assert.False(LockedFromOtherThread(zip));
				// A reader that can't be made leaves the zip unlocked.
				Assert.Throws<ArgumentNullException>(() => new LockingStreamReader(zip, zip["a.txt"], null));
				Assert.False(LockedFromOtherThread(zip));
			}
			var secret = Path.Combine(folder, "secret.zip");
			// The entry is stored with a password, so reading it without one throws a
			// ZipException.
			using (var zip = new ZipFile { Password = "pw" })
			{
				zip.AddEntry("s.txt", "hidden");
				zip.Save(secret);
			}
			using (var zip = ZipFile.Read(secret))
			{
				Assert.ThrowsAny<ZipException>(() => new LockingBinaryReader(zip, zip["s.txt"]));
				Assert.False(LockedFromOtherThread(zip));
			}
		}
	}

	public class XmlAndHttpTests
	{
		[Fact]
		public void XElement_GetAttributeOrDefault()
		{
			var element = XElement.Parse("<e a='1' empty='' />");
			// An attribute that is present but empty gives "" rather than the default; a missing
			// one gives the default, or "" when none is passed.
			Assert.Equal("1", element.GetAttribute("a"));
			Assert.Equal("", element.GetAttribute("empty", "x"));
			Assert.Equal("x", element.GetAttribute("missing", "x"));
			Assert.Equal("", element.GetAttribute("missing"));
		}

		[Fact]
		public void XPathNavigator_DeleteChildrenKeepsText()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<r>text<a/><b><c/></b></r>");
			// Element children are removed and the text node stays.
			doc.CreateNavigator().SelectSingleNode("/r").DeleteChildren();
			Assert.Equal("<r>text</r>", doc.OuterXml);
		}

		[Fact]
		public void ValidationError_GivesXPathOfNode()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<book><chapter n='1'><verse>x</verse></chapter></book>");
			var nav = doc.CreateNavigator();
			// The XPath of an attribute ends in @name, and ToString puts the path before the
			// message.
			var error = new ValidationError("bad number", nav.SelectSingleNode("/book/chapter/@n"));
			Assert.Equal("/book/chapter/@n", error.XPath);
			Assert.Equal("/book/chapter/@n: bad number", error.ToString());
			Assert.Equal("n", error.Node.LocalName); // reading XPath leaves Node where it was
			var same = new ValidationError("bad number", nav.SelectSingleNode("/book/chapter/@n"));
			// Two errors with the same message and node path compare equal.
			Assert.Equal(error, same);
			Assert.NotEqual(error, new ValidationError("other", nav.SelectSingleNode("/book/chapter/verse/text()")));
			// A text node reports the path of its parent element.
			Assert.Equal("/book/chapter/verse", new ValidationError("m", nav.SelectSingleNode("/book/chapter/verse/text()")).XPath);
			// Without a node there is no path, so XPath is null.
			Assert.Null(new ValidationError("m", null).XPath);
		}

		[Fact]
		public void QueryString_ParsesAndFormats()
		{
			// "+" and %20 both decode to a space, the empty pair between && is skipped, repeated
			// keys join with a comma, and a key without "=" gets "".
			var query = HttpUtils.ParseQueryString("?name=John+Smith&&city=New%20York&tag=a&tag=b&flag");
			Assert.Equal("John Smith", query["name"]);
			Assert.Equal("New York", query["city"]);
			Assert.Equal("a,b", query["tag"]);
			Assert.Equal("", query["flag"]);
			// Formatting writes spaces as "+", repeats each value of a key, and gives a bare key a
			// trailing "=".
			Assert.Equal("name=John+Smith&city=New+York&tag=a&tag=b&flag=", query.ToString());
			Assert.Equal("", HttpUtils.ParseQueryString("").ToString());
			Assert.Equal("<a & b>", HttpUtils.HtmlDecode("&lt;a &amp; b&gt;"));
		}
	}

	public class SmallHelperTests
	{
		/// <summary>
		/// Records each callback it receives, so the test can check what reached it and in what
		/// order.
		/// </summary>
		private class Tracker : IUsageTrackingCallbackHandler
		{
			public readonly List<string> Calls = new List<string>();
			public void TrackBeforeNavigate(object sender, string targetLink) { Calls.Add("navigate " + targetLink); }
			public void TrackContextMenu(object owner, object menu) { Calls.Add("menu " + menu); }
		}

		[Fact]
		public void MathUtils_RoundsPercentages()
		{
			// 1 of 1000 is 0.1 % yet gives 1, and 999 of 1000 is 99.9 % yet gives 99, so only none
			// gives 0 and only all gives 100.
			Assert.Equal(1, MathUtils.CalcPercent(1, 1000));
			Assert.Equal(99, MathUtils.CalcPercent(999, 1000));
			Assert.Equal(50, MathUtils.CalcPercent(1, 2));
			// A zero total gives 0 instead of a division by zero.
			Assert.Equal(0, MathUtils.CalcPercent(5, 0));
		}

		[Fact]
		public void RgbColor_PacksChannels()
		{
			var color = new RgbColor(0x12, 0x34, 0x56);
			// Alpha defaults to 0xFF, and the channels pack high to low as A, R, G, B.
			Assert.Equal(unchecked((int)0xFF123456), color.ARGB);
			Assert.Equal(new byte[] { 0xFF, 0x12, 0x34, 0x56 }, new[] { color.A, color.R, color.G, color.B });
			// The single-int constructor takes 0xRRGGBB, with alpha as an optional second
			// argument.
			Assert.Equal(0x80, new RgbColor(0x123456, 0x80).A);
			Assert.Equal(0x56, new RgbColor(0x123456).B);
			// A channel above 255, or a packed value above 0xFFFFFF, throws
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => new RgbColor(256, 0, 0));
			Assert.Throws<ArgumentOutOfRangeException>(() => new RgbColor(0x1000000, 0));
		}

		[Fact]
		public void FallBackParse_ReadsOffsetsOfEitherSign()
		{
			var date = DateTimeOffsetExtensions.FallBackParse("2017-07-15T16:29:14.78848-03:30");
			// 0.78848 seconds is 788.48 ms, so equality means the part below a millisecond is
			// dropped; −03:30 becomes −3 hours and −30 minutes.
			Assert.Equal(new DateTimeOffset(2017, 7, 15, 16, 29, 14, 788, new TimeSpan(-3, -30, 0)), date);
			Assert.Equal(TimeSpan.FromHours(5.5), DateTimeOffsetExtensions.FallBackParse("2017-07-15T16:29:14+05:30").Offset);
			// Text that can't be parsed gives the default DateTimeOffset instead of throwing.
			Assert.Equal(new DateTimeOffset(), DateTimeOffsetExtensions.FallBackParse("garbage"));
		}

		[Fact]
		public void UriHelper_MakesFileUris()
		{
			// The space in the path is escaped as %20 in the file URI.
			Assert.Equal("file:///tmp/a%20b.txt", UriHelper.CreateUri("/tmp/a b.txt").AbsoluteUri);
			Assert.Equal("/docs/x.txt", UriHelper.CreateUri("docs/x.txt").AbsolutePath);
		}

		[Fact]
		public void FlushingStream_WritesFileOnDispose()
		{
			var path = Path.GetTempFileName();
			using (var stream = new FlushingStream(path))
				stream.Write(new byte[] { 7, 8 }, 0, 2);
			// The bytes are on disk once the stream is disposed.
			Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(path));
			File.Delete(path);
		}

		[Fact]
		public void UsageTrackingCallbacks_ReachTheHandedInHandler()
		{
			var tracker = new Tracker();
			UsageTrackingCallbacks.Initialize(tracker);
			UsageTrackingCallbacks.BeforeNavigateUsage(this, "http://localhost/");
			UsageTrackingCallbacks.ContextMenuUsage(this, "menu1");
			Assert.Equal(new[] { "navigate http://localhost/", "menu menu1" }, tracker.Calls);
			// Once the handler is cleared, later calls go nowhere without throwing, and the old
			// tracker still holds only its 2 calls.
			UsageTrackingCallbacks.Initialize(null);
			UsageTrackingCallbacks.ContextMenuUsage(this, "menu2");
			Assert.Equal(2, tracker.Calls.Count);
		}
	}
}
