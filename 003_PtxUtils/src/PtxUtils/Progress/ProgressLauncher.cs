/*
 * Runs a delegate on a worker, either a dedicated thread or an asynchronous delegate call, and
 * lets callers wait for it, cancel it or abort it. ProgressLauncher.Start blocks until the worker
 * publishes its thread-local Progress manager. Wait and Completed then detect the end and rethrow
 * any captured failure. Abort kills the thread and resets that manager. BackgroundExecution is the
 * public handle, and it keeps completion and abortion in two manual-reset events, so each state
 * stays set once set.
 */
using System;
using System.Diagnostics;
using System.Threading;

// ReSharper disable VariableHidesOuterVariable

namespace PtxUtils.Progress
{
	[StableAPI]
	public class BackgroundExecution : IDisposable
	{
		private readonly ProgressLauncher launcher;
		private readonly ManualResetEvent completedEvent = new ManualResetEvent( false );
		private readonly ManualResetEvent abortedEvent = new ManualResetEvent( false );
		internal BackgroundExecution( ProgressLauncher launcher )
		{
			this.launcher = launcher;
		}

		internal void MarkCompleted()
		{
			// The events are closed by Dispose, so setting one afterwards is skipped.
			if( IsDisposed ) return;
			completedEvent.Set();
		}

		[StableAPI]
		public void Cancel()
		{
			if( !completedEvent.WaitOne( 0, false ) )
				launcher.Manager.Cancel();
		}

		[StableAPI]
		public void Abort()
		{
			// Runs at most once and never after completion; the aborted flag is set before the
			// launcher is killed.
			if( abortedEvent.WaitOne( 0, false ) || completedEvent.WaitOne( 0, false ) ) return;
			abortedEvent.Set();
			launcher.Abort();
			MarkCompleted();
		}

		volatile bool disposed = false;

		[StableAPI]
		public bool Aborted => abortedEvent.WaitOne( 0, false );

		[StableAPI]
		public bool Wait( int milliseconds ) => completedEvent.WaitOne( milliseconds, false );

		[StableAPI]
		public bool IsDisposed => disposed;

		[StableAPI]
		public void Dispose()
		{
			abortedEvent.Close();
			completedEvent.Close();
			disposed = true;
		}
	}

	internal class ProgressLauncher : IDisposable
	{
		internal static bool DisableAsyncDelegates { get; set; }
		/// <summary>
		/// Read once per instance at construction, so changing DisableAsyncDelegates only affects
		/// launchers created later.
		/// </summary>
		private readonly bool useAsyncDelegates = !Debugger.IsAttached && !Platform.IsLinux && !DisableAsyncDelegates;		// Debugging support
		private readonly ManualResetEvent actionStartedEvent = new ManualResetEvent( false );
		private readonly ManualResetEvent actionCompletedEvent = new ManualResetEvent( false );

		public ProgressLauncher( ThreadStart action, CancelModes cancelMode )
		{
			this.action = action;
			this.cancelMode = cancelMode;
		}

		public Progress Manager => mgr;

		public void Start()
		{
			dlgt = RunAction;
			if( useAsyncDelegates )
				ar = dlgt.BeginInvoke( null, null );
			else
			{
				thread = new Thread( dlgt ) { Name = "Progress Launcher Task" };
				thread.Start();
			}
			// Start returns only after RunAction sets mgr. It waits 10 seconds, then up to eight
			// more times (cnt 10 to 80), about 90 seconds in all, and stops early once the worker
			// records an exception.
			actionStartedEvent.WaitOne( TimeSpan.FromSeconds( 10 ), false );
			int cnt = 10;
			while( mgr == null && exception == null && cnt <= 80 )
			{
				Trace.TraceInformation( "### Waited {0} seconds.  Still waiting for the thread to start.", cnt );
				cnt += 10;
				Trace.Flush();
				actionStartedEvent.WaitOne( TimeSpan.FromSeconds( 10 ), false );
			}
			if( mgr == null )
			{
				if ( exception != null ) ErrorUtils.LogException( exception );
				throw new InvalidOperationException( "Worker thread died unexpectedly" );
			}
		}

		volatile Progress mgr;
		readonly CancelModes cancelMode;

		readonly ThreadStart action;
		Thread thread;
		IAsyncResult ar;
		ThreadStart dlgt;
		public bool Wait( int milliseconds )
		{
			if( cleanedup )
				return true;
			if( !actionCompletedEvent.WaitOne( milliseconds, false ) )
			{
				// This clause deals with cases where the background thread has been aborted and has exited, but its state hasn't been properly set. If we don't
				//        test for this case, calls to .EndInvoke would always hang.
				if( thread != null && !thread.IsAlive )
				{
					actionCompletedEvent.Set();
					// The worker's manager is cleared of its contexts and cancel flag before the
					// captured exception, if any, is rethrown.
					mgr.Reset();
					cleanedup = true;
					if ( exception != null )
						throw exception;
					return true;
				}
				return false;
			}
			try
			{
				// Set before the calls that can throw, so a later Wait returns true at once
				// instead of rethrowing again.
				cleanedup = true;
				if( useAsyncDelegates )
					dlgt.EndInvoke( ar );
				else
				{
					// On a dedicated thread the worker swallows its exception, so it is rethrown
					// here after the thread has fully exited.
					thread.Join();
					if( exception != null )
					{
						ErrorUtils.SaveStackTrace( exception );
						throw exception;
					}
				}
				if( mgr.Cancelled )
				{
					cleanedup = true;
					if( cancelMode == CancelModes.Abortable )
						throw new ProgressCancelledException();
				}
				return true;
			}
			catch( Exception ex )
			{
				// A thread abort anywhere in the inner-exception chain is reported as cancellation
				// instead.
				if( IsThreadAbort( ex ) )
				{
					cleanedup = true;
					throw new ProgressCancelledException();
				}
				throw;
			}
			
		}

		public bool Aborting => thread is { IsAlive: true } && cancelMode == CancelModes.Abortable && mgr.Cancelled;

		public bool Completed
		{
			get
			{
				if( cleanedup )
					return true;
				if( actionCompletedEvent.WaitOne( 0, false ) )
					return true;
				// This clause deals with cases where the background thread has been aborted and has exited, but its state hasn't been properly set. If we don't
				//        test for this case, calls to .EndInvoke would always hang.
				if( thread != null && !thread.IsAlive )
				{
					actionCompletedEvent.Set();
					return true;
				}
				return false;
			}	
		}

		public void Abort()
		{
			if( cleanedup || actionCompletedEvent.WaitOne( 0, false ) ) return;
			cleanedup = true;
			if( thread != null && thread.IsAlive )
			{
				thread.Abort();
				// Allows up to 20 sleeps of 25 ms, about half a second, for the thread to exit;
				// the manager is reset and completion signalled either way.
				for( int i = 0; thread.IsAlive && i++ < 20; )			// Wait for the thread to exit
					Thread.Sleep( 25 );
			}
			
			mgr.Reset();
			actionCompletedEvent.Set();
		}

		void RunAction()
		{
			try
			{
				// With asynchronous delegates this records the pool thread running the action, so
				// Abort and the dead-thread checks in Wait and Completed have a thread to inspect.
				thread ??= Thread.CurrentThread;		// Under debugging, this gets called on the same thread
				// Progress.Mgr is per thread, so this configures and captures the worker's own
				// manager, not the caller's.
				Progress.Mgr.AllowAbort = ( cancelMode == CancelModes.Abortable );
				mgr = Progress.Mgr;
				actionStartedEvent.Set();
				action();
			}
			catch ( Exception ex )
			{
				exception = ex;
				if( IsThreadAbort( ex ) )
				{
					Trace.TraceInformation( "### {0}", "The following ThreadAbortException probably happened because the thread was cancelled. The stack trace is helpful because it shows where the execution was interrupted." );
				}
				ErrorUtils.LogException( ex );
				// Only the asynchronous-delegate path rethrows, for EndInvoke; the thread path
				// keeps the exception in the field for Wait.
				if( useAsyncDelegates )
					throw;
			}
			finally
			{
				actionCompletedEvent.Set();
			}
		}

		static bool IsThreadAbort( Exception ex )
		{
			do
			{
				if( ex is ThreadAbortException )
					return true;
				ex = ex.InnerException;
			} while ( ex != null );
			return false;
		}

		volatile Exception exception;
		bool cleanedup;
		public void Dispose()
		{
			actionStartedEvent.Close();
			actionCompletedEvent.Close();
		}
	}
}
