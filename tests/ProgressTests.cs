/*
 * Checks the progress manager: nested tasks mapped onto a 0 to 1 range, the values and texts a
 * display receives, cancellation and abort rules, background execution in each cancel mode, and
 * the do-nothing ProgressUtils. Progress.Progress.Mgr is one shared manager, so each test first
 * calls FreshManager, which resets it and attaches a RecordingDisplay. Tests that expect an
 * exception from the manager run on their own thread through RunOnThread, which captures the
 * exception and returns it for the assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PtxUtils.Progress;
using Xunit;

namespace PtxUtils.Tests
{
	public class ProgressTests
	{
		/// <summary>
		/// Records every value and text pushed to the display, in call order, so a test can compare
		/// the whole sequence.
		/// </summary>
		private class RecordingDisplay : ProgressDisplay
		{
			public readonly List<double> Values = new List<double>();
			public readonly List<string> Texts = new List<string>();
			public void SetProgressText(string text) { Texts.Add(text); }
			public void SetProgressValue(double val) { Values.Add(val); }
		}

		private static RecordingDisplay FreshManager()
		{
			// The reset comes before the display is attached, so no task or flag left by an
			// earlier test carries over.
			Progress.Progress.Mgr.Reset();
			var display = new RecordingDisplay();
			Progress.Progress.Mgr.SetDisplay(display);
			return display;
		}

		[Fact]
		public void NestedTasks_ScaleOntoZeroToOneAndReachTheDisplay()
		{
			var display = FreshManager();
			var mgr = Progress.Progress.Mgr;
			using (var outer = mgr.StartTask(0, 4, "outer"))
			{
				outer.Incr(1);
				using (var inner = mgr.StartTask(0, 2))
				{
					Assert.Equal("outer", inner.Text);
					inner.Text = "inner";
					inner.Incr(1);
					// Outer stands at 1 of 4, which is 0.25, and inner spans the next quarter;
					// inner at 1 of 2 adds 0.5 × 0.25, giving 0.375.
					Assert.Equal(0.375, mgr.AbsValue);
				}
				Assert.Equal("outer", mgr.Text);
				// Incr clamps to the task's range: +10 stops at the maximum of 4, and −10 stops at
				// 0.
				outer.Incr(10);
				Assert.Equal(4, outer.Value);
				outer.Incr(-10);
				Assert.Equal(0, outer.Value);
				// Setting Value also clamps: 8 becomes 4, and 4 of 4 maps to 1.0.
				outer.Value = 8;
				Assert.Equal(1.0, mgr.AbsValue);
			}
			// One entry per change: start 0, Incr 0.25, inner start 0.25, inner Incr 0.375, inner
			// end 0.5, +10 gives 1, −10 gives 0, Value 8 gives 1, and the outer end gives 1.
			Assert.Equal(new[] { 0, 0.25, 0.25, 0.375, 0.5, 1, 0, 1, 1 }, display.Values);
			Assert.Contains("inner", display.Texts);
			// With no task running, AbsValue reports −1.
			Assert.Equal(-1, mgr.AbsValue);
		}

		[Fact]
		public void IndefiniteTaskAndForEach()
		{
			var display = FreshManager();
			var mgr = Progress.Progress.Mgr;
			using (var session = mgr.StartIndefiniteTask("wait"))
			{
				// An indefinite task has no position, so it also reports −1, and a definite child
				// inside it starts at 0.
				Assert.Equal(-1, mgr.AbsValue);
				using (mgr.StartTask(0, 2))
					Assert.Equal(0, mgr.AbsValue);
				session.Incr();
			}
			var seen = new List<int>();
			// ForEach stops as soon as the callback returns false; item 2 returns false, so item 3
			// is never seen, and the display still ends at 1.0.
			mgr.ForEach(new[] { 1, 2, 3 }, (s, i) => { seen.Add(i); return i < 2; });
			Assert.Equal(new[] { 1, 2 }, seen);
			Assert.Equal(1.0, display.Values.Last());
			var disposed = mgr.StartTask(0, 1);
			disposed.Dispose();
			// A disposed task rejects further use with ObjectDisposedException.
			Assert.Throws<ObjectDisposedException>(() => disposed.Incr(1));
		}

		[Fact]
		public void Cancel_WithoutAbortOnlyRaisesTheFlag()
		{
			FreshManager();
			var mgr = Progress.Progress.Mgr;
			mgr.AllowAbort = false;
			using (var session = mgr.StartTask(0, 1))
			{
				// A child can't allow abort where its parent forbade it.
				session.AllowAbort = true;
				Assert.False(session.AllowAbort);
				// Cancel raises the flag, and with abort forbidden EndProgressIfCancelled returns
				// without throwing.
				mgr.Cancel();
				Assert.True(session.Cancelled);
				mgr.EndProgressIfCancelled();
			}
			// The flag clears when the outermost task ends.
			Assert.False(mgr.Cancelled);
		}

		[Fact]
		public void EndProgressIfCancelled_ThrowsWhenAbortAllowed()
		{
			var error = RunOnThread(() =>
			{
				FreshManager();
				var mgr = Progress.Progress.Mgr;
				using (mgr.StartTask(0, 1))
				{
					// The cancel happens while abort is forbidden, and abort is allowed only
					// afterwards; the earlier cancel still makes EndProgressIfCancelled throw.
					mgr.AllowAbort = false;
					mgr.Cancel();
					mgr.AllowAbort = true;
					mgr.EndProgressIfCancelled();
				}
			});
			Assert.IsType<ProgressCancelledException>(error);
		}

		private static Exception RunOnThread(ThreadStart action)
		{
			Exception error = null;
			// The exception is caught inside the thread, because one left unhandled on another
			// thread would never reach the test's assertion.
			var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
			thread.Start();
			thread.Join();
			return error;
		}

		[Fact]
		public void BackgroundExecution_CancelAbortsAnAbortableTask()
		{
			// The loop never checks the flag, so with Abortable only Cancel can stop it; Wait then
			// rethrows ProgressCancelledException, and the launcher reports Completed.
			var launcher = new ProgressLauncher(() => { while (true) Thread.Sleep(5); }, CancelModes.Abortable);
			launcher.Start();
			var execution = new BackgroundExecution(launcher);
			execution.Cancel();
			Assert.Throws<ProgressCancelledException>(() => launcher.Wait(5000));
			Assert.True(launcher.Completed);
		}

		[Fact]
		public void BackgroundExecution_CancelableTaskPollsTheFlag()
		{
			// In Cancelable mode the task ends only by polling Mgr.Cancelled, so Wait returns true
			// once the loop sees the flag.
			var launcher = new ProgressLauncher(() => { while (!Progress.Progress.Mgr.Cancelled) Thread.Sleep(5); }, CancelModes.Cancelable);
			launcher.Start();
			var execution = new BackgroundExecution(launcher);
			execution.Cancel();
			Assert.True(launcher.Wait(5000));
		}

		[Fact]
		public void BackgroundExecution_AbortStopsTheTask()
		{
			// NonCancelable ignores the flag: Wait(0) stays false while the loop runs, Abort stops
			// it anyway, and Wait(0) is true right after.
			var launcher = new ProgressLauncher(() => { while (true) Thread.Sleep(5); }, CancelModes.NonCancelable);
			launcher.Start();
			using (var execution = new BackgroundExecution(launcher))
			{
				Assert.False(execution.Wait(0));
				execution.Abort();
				Assert.True(execution.Aborted);
				Assert.True(execution.Wait(0));
				Assert.True(launcher.Completed);
			}
		}

		[Fact]
		public void ProgressLauncher_RethrowsTheTaskError()
		{
			var launcher = new ProgressLauncher(() => throw new FormatException(), CancelModes.NonCancelable);
			launcher.Start();
			// An exception thrown by the task is rethrown by Wait on the caller's thread.
			Assert.Throws<FormatException>(() => launcher.Wait(5000));
		}

		[Fact]
		public void DoNothingProgressUtils_RunsExecuteInline()
		{
			// After the reset, the do-nothing implementation runs Execute inline on the calling
			// thread, reports the caller as the UI thread, drops InvokeOnUIThread actions, and
			// returns null from ExecuteInBackground.
			ProgressUtils.ResetImplementation();
			var thread = -1;
			ProgressUtils.Execute("title", () => thread = Thread.CurrentThread.ManagedThreadId);
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
			Assert.True(ProgressUtils.OnMainUiThread);
			var ran = false;
			ProgressUtils.InvokeOnUIThread(() => ran = true);
			Assert.False(ran);
			Assert.Null(ProgressUtils.ExecuteInBackground(null, "t", CancelModes.Cancelable, () => { }, null, null));
		}
	}
}
