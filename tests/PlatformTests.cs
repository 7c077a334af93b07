/*
 * Checks platform helpers on a Mono Linux machine: platform flags, package lookup through dpkg,
 * creating framework types by name, running system commands, the supporter check, parsing a mounts
 * file, a lock-file mutex, error-ignoring helpers and a size-capped log listener. Many results
 * depend on the machine itself, such as installed packages, a working network and the uname,
 * lsb_release and seq commands. ErrorAndLogTests inherits TempFolderTests, so each of its tests
 * gets a fresh folder that is deleted on Dispose. The supporter test sets process environment
 * variables, and these stay set for later tests in the same process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace PtxUtils.Tests
{
	public class PlatformTests
	{
		/// <summary>
		/// Every assertion assumes Mono on Linux with a network connection, so this test fails on
		/// other machines by design.
		/// </summary>
		[Fact]
		public void Platform_OnMonoLinux()
		{
			Assert.True(Platform.IsLinux);
			Assert.True(Platform.IsMono);
			Assert.False(Platform.IsWindows);
			Assert.Equal("-Linux", Platform.ShortLinuxVersionString);
			Assert.True(InternetConnection.InternetConnectionActive());
			Assert.Equal(Environment.MachineName, Platform.ComputerName);
			Assert.Equal(Environment.OSVersion.VersionString, Platform.RealVersionString);
			// On this platform no graphics card name is found, and the result is an empty string
			// rather than null.
			Assert.Equal("", Platform.GetSystemGraphicsCard());
		}

		[Fact]
		public void FindInstalledPackages_MatchesWholeNamesOfInstalledPackages()
		{
			// Assert.Single proves that "dpkg" matches exactly one installed package, and the
			// pair's Value is the version that dpkg-query prints with the ${Version} format.
			var dpkg = Assert.Single(DebianPackageUtils.FindInstalledPackages("dpkg"));
			Assert.Equal(SystemCommandHelper.RunCommand("dpkg-query", "-W -f=${Version} dpkg"), dpkg.Value);
			// "dpk" finds nothing even though "dpkg" is installed, so names must match whole and
			// not as prefixes.
			Assert.Empty(DebianPackageUtils.FindInstalledPackages("dpk"));
			Assert.Empty(DebianPackageUtils.FindInstalledPackages("no-such-package"));
			// The name is used as a pattern here, so this needs mono-devel to be installed on the
			// machine.
			Assert.Contains(DebianPackageUtils.FindInstalledPackages("mono-.*"), p => p.Key == "mono-devel");
			// No matching package: the long version string is the short one alone.
			Assert.Equal("-Linux ", Platform.LongLinuxVersionString);
			Assert.Equal("", Platform.PackageName);
		}

		[Fact]
		public void CreateObjectFromSystemLib_CreatesFrameworkTypes()
		{
			// The assembly is given by its full display name, and the empty argument array selects
			// the parameterless constructor.
			var list = ReflectionHelperLite.CreateObjectFromSystemLib(
				"System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089",
				"System.Collections.Specialized.StringCollection", new object[0]);
			Assert.Equal("StringCollection", list.GetType().Name);
			Assert.Equal("System.Management.ManagementObjectSearcher",
				ManagementObjectSearcher.Create("Select * from Win32_OperatingSystem").GetType().FullName);
		}

		[Fact]
		public void SystemCommands_GiveOutputOrNull()
		{
			// The command's standard output comes back as it was, trailing newline included.
			Assert.Equal("Linux\n", SystemCommandHelper.RunCommand("uname", "-s"));
			// A non-zero exit code and an executable that can't be found both give null instead of
			// throwing.
			Assert.Null(SystemCommandHelper.RunCommand("false", ""));
			Assert.Null(SystemCommandHelper.RunCommand("/no/such/command", ""));
			// Output larger than the pipe holds is read while the command runs.
			var big = System.Threading.Tasks.Task.Run(() => SystemCommandHelper.RunCommand("seq", "100000"));
			Assert.True(big.Wait(30000));
			Assert.EndsWith("\n100000\n", big.Result);
			// Compared untrimmed, so Machine keeps the newline that uname prints.
			Assert.Equal(SystemCommandHelper.RunCommand("uname", "-m"), UnameUtil.Machine);
			var release = SystemCommandHelper.RunCommand("lsb_release", "-s -r");
			// If lsb_release is missing, RunCommand gives null, the ?. keeps it null, and Release
			// must then be null as well.
			Assert.Equal(release?.Trim(), LsbReleaseUtil.Release);
			Assert.Equal("", DConfUtils.Read("/no/such/key").Trim());
		}

		[Fact]
		public void PADeveloper_WrongTokenIsNoSupporter()
		{
			// Fixing these variables makes the result independent of the user, machine and
			// settings the tests run on.
			Environment.SetEnvironmentVariable("PaDev", null);
			Environment.SetEnvironmentVariable("USERNAME", "someone");
			Environment.SetEnvironmentVariable("COMPUTERNAME", "somewhere");
			// Not a hex digit, so no hash can ever match it.
			Environment.SetEnvironmentVariable("PaSupporter", "ZZZZ");
			Assert.False(PADeveloper.IsSupporter);
			Assert.False(PADeveloper.IsDeveloper);
			Assert.False(PADeveloper.IsTull);
			// A length of 0 gives the whole hash, which the asserts expect to be upper-case and at
			// least 18 characters long.
			var hash = StringUtils.FindHashHex("text", 0);
			Assert.Equal(hash.ToUpperInvariant(), hash);
			Assert.True(hash.Length >= 18);
			// A positive length gives just that many leading characters of the same hash.
			Assert.Equal(hash.Substring(0, 6), StringUtils.FindHashHex("text", 6));
			Assert.NotEqual(hash, StringUtils.FindHashHex("texts", 0));
		}

		[Fact]
		public void ProcMountsParser_FindsSdCardsAndUsbDrives()
		{
			// The parser reads the file in its constructor, which is why the file can be deleted
			// before any of the asserts.
			var path = Path.GetTempFileName();
			File.WriteAllLines(path, new[] {
				"/dev/block/vold/1 /mnt/media_rw/sdcard1 vfat rw,nosuid 0 0",
				"/dev/fuse /storage/sdcard1 fuse rw 0 0",
				"/dev/block/vold/2 /mnt/media_rw/sdcard2 sdfat rw 0 0",
				"/dev/block/vold/3 /mnt/media_rw/ABCD-1234 vfat rw 0 0",
				"/dev/block/vold/4 /mnt/media_rw/EFGH-5678 vfat ro 0 0",
				"/dev/block/vold/5 /mnt/media_rw/usb2 tmpfs rw 0 0",
				"short line",
			});
			var parser = new ProcMountsParser(path);
			File.Delete(path);
			// Seven lines go in, and the one with too few fields is dropped, leaving 6.
			Assert.Equal(6, parser.All.Count());
			// Of the SD card lines only sdcard2 counts, even though sdcard1 is also vfat and rw.
			Assert.Equal(new[] { "/mnt/media_rw/sdcard2" }, parser.WriteableSDCards.Select(l => l.MountPoint));
			// Only ABCD-1234 is expected; the read-only EFGH-5678 line and the tmpfs usb2 line are
			// left out.
			Assert.Equal(new[] { "/mnt/media_rw/ABCD-1234" }, parser.WriteableUsbDrives.Select(l => l.MountPoint));
			// The options field is split on commas.
			Assert.Equal(new[] { "rw", "nosuid" }, parser.All.First().Options);
		}

		[Fact]
		public void CrossPlatformMutex_LocksFileInHomeFolder()
		{
			// A fresh GUID in the name keeps parallel or leftover runs from sharing a lock file.
			var name = "ptxutils-test-" + Guid.NewGuid().ToString("N");
			// The path the test expects the mutex to use: a hidden file in the home folder named
			// after the mutex, with "lockfile" appended.
			var lockFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "." + name + "lockfile");
			try
			{
				var mutex = new CrossPlatformMutex(false, name);
				Assert.True(mutex.WaitOne(0));
				Assert.True(File.Exists(lockFile));
				// While the mutex is held, the file is open without sharing, so a second exclusive
				// open fails with IOException.
				Assert.Throws<IOException>(() => new FileStream(lockFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());
				// The same instance can wait again, so it counts its acquisitions, and both
				// ReleaseMutex calls are needed before the file is free.
				Assert.True(mutex.WaitOne(0));
				mutex.ReleaseMutex();
				mutex.ReleaseMutex();
				// Released: the file can be opened, and the lock taken again.
				new FileStream(lockFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
				var other = new CrossPlatformMutex(false, name);
				Assert.True(other.WaitOne(0));
				other.ReleaseMutex();
				// Creating the mutex as initially owned isn't supported.
				Assert.Throws<NotImplementedException>(() => new CrossPlatformMutex(true, name));
			}
			finally
			{
				// Deleted even when an assert fails, so the home folder isn't left with a stale
				// lock file.
				File.Delete(lockFile);
			}
		}
	}

	public class ErrorAndLogTests : TempFolderTests
	{
		[Fact]
		public void ErrorUtils_IgnoreAndRetryRules()
		{
			// The exception is swallowed, so the test only proves that nothing escapes.
			ErrorUtils.IgnoreErrors("test", () => throw new IOException());
			// With false, a swallowed error gives default(string), which is null.
			Assert.Null(ErrorUtils.IgnoreErrors<string>("test", () => throw new IOException(), false));
			Assert.Equal("ok", ErrorUtils.IgnoreErrors("test", () => "ok"));
			// Exceptions of either listed type are swallowed, and any other type propagates to the
			// caller.
			ErrorUtils.IgnoreError<IOException, FormatException>("test", () => throw new FormatException());
			Assert.Throws<InvalidOperationException>(() =>
				ErrorUtils.IgnoreError<IOException, FormatException>("test", () => throw new InvalidOperationException()));

			var tries = 0;
			// With up to 5 tries, the action fails twice and succeeds on the third, so the result
			// is true after exactly 3 runs.
			Assert.True(ErrorUtils.IgnoreErrorsWithRetry("test", () => { if (++tries < 3) throw new IOException(); }, 5, 1));
			Assert.Equal(3, tries);
			tries = 0;
			// Both allowed tries throw, so the result is false, and the action is never run a
			// third time.
			Assert.False(ErrorUtils.IgnoreErrorsWithRetry("test", () => { tries++; throw new IOException(); }, 2, 1));
			Assert.Equal(2, tries);

			// With no error code every COMException is ignored, and with a code only a matching
			// ErrorCode is ignored; 6 against 5 rethrows.
			ErrorUtils.IgnoreCOMException(() => throw new COMException("x", 5));
			ErrorUtils.IgnoreCOMException(() => throw new COMException("x", 5), 5);
			Assert.Throws<COMException>(() => ErrorUtils.IgnoreCOMException(() => throw new COMException("x", 5), 6));

			var ex = new Exception();
			// The stack trace is stored in the exception's Data under the key "Stacktrace".
			ErrorUtils.SaveStackTrace(ex);
			Assert.True(ex.Data.Contains("Stacktrace"));
		}

		[Fact]
		public void LogTraceListener_WritesAndTrimsByAFifth()
		{
			var path = Path.Combine(folder, "logs", "log.txt"); // a folder the listener makes
			// The log holds at most 100 characters.
			var listener = new LogTraceListener(path, 100);
			try
			{
				// Each line is 40 characters plus a newline, so 41; two lines make 82 and fit
				// under the limit.
				var line = new string('x', 39);
				listener.WriteLine("1" + line);
				listener.WriteLine("2" + line);
				Assert.Equal("1" + line + "\n2" + line + "\n", listener.LogData);
				// A third line makes 123 characters, and the listener then drops the first fifth,
				// 123 / 5 = 24 characters, leaving 99.
				listener.WriteLine("3" + line);
				var full = "1" + line + "\n2" + line + "\n3" + line + "\n";
				Assert.Equal(full.Substring(full.Length / 5), listener.LogData);
				// The format arguments are applied, and the entry ends with the event type and the
				// message after a bracketed prefix.
				listener.TraceEvent(null, "src", TraceEventType.Warning, 1, "value {0}", 7);
				Assert.EndsWith("] - Warning: value 7\n", listener.LogData);
			}
			finally
			{
				// Closing in finally releases the log file before the base class deletes the
				// temporary folder.
				listener.Close();
			}
		}
	}
}
