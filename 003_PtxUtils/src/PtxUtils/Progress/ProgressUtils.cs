/*
 * Static entry points for running work with progress and for marshalling calls to the UI thread,
 * each forwarding to the replaceable Implementation instance whose protected abstract members a
 * host overrides. Until a host assigns Implementation, or after ResetImplementation,
 * DoNothingProgressUtils answers. It claims every thread is the UI thread and runs Execute and
 * ExecuteOnSameThread actions inline on the caller's thread. It drops UI invocations and
 * background executions, returning null where a value is expected. The shorter Execute and
 * ExecuteInBackground overloads only fill in defaults before reaching the full forms.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;

namespace PtxUtils.Progress
{
	[StableAPI]
	public abstract class ProgressUtils
	{
		/// <summary>
		/// Delegates to the current Implementation, so the answer depends on which host is
		/// installed; the default reports true.
		/// </summary>
		[StableAPI]
		public static bool OnMainUiThread => Implementation.OnMainUiThreadInternal;

		[StableAPI]
		protected abstract bool OnMainUiThreadInternal { get; }

		private sealed class  DoNothingProgressUtils : ProgressUtils
		{
			protected override bool OnMainUiThreadInternal => true;
			/// <summary>
			/// Does not run the action, so code that relies on it running does nothing without a
			/// host implementation.
			/// </summary>
			protected override void InvokeOnUIThreadInternal( ThreadStart action, bool exclusively )
			{
			}
			protected override void InvokeLaterOnUIThreadInternal( ThreadStart action )
			{
			}
			protected override void InvokeLaterOnUIThreadAllowingReEntryInternal( ThreadStart action )
			{
			}
			protected override EventHandler InvokeLaterOnIdleInternal( ThreadStart action, EventHandler cancelIdleEvent )
			{
				return null;
			}
			protected override void CancelInvokeLaterOnIdleInternal( EventHandler idleEvent )
			{
			}
			protected override void InvokeLaterOnIdleInternal( ThreadStart action )
			{
			}
			/// <summary>
			/// Runs synchronously on the calling thread and ignores title, cancel mode and topMost,
			/// so no separate worker or progress window is involved and exceptions reach the caller
			/// directly.
			/// </summary>
			protected override void ExecuteInternal( string title, CancelModes cancelMode, ThreadStart action, bool topMost )
			{
				action();
			}
			protected override void ExecuteOnSameThreadInternal( string title, CancelModes cancelMode, ThreadStart action )
			{
				action();
			}
			protected override BackgroundExecution CurrentExecutingBackgroundSingleAsyncInternal( BackgroundExecutionAction action )
			{
				return null;
			}
			protected override void ExecuteInBackgroundSingleAsyncInternal( IComponent parentControl, string title, CancelModes cancelMode, BackgroundExecutionAction action,
				ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler )
			{
			}

			/// <summary>
			/// Returns null without running the action, so callers of ExecuteInBackground get no
			/// BackgroundExecution handle under the default.
			/// </summary>
			protected override BackgroundExecution ExecuteInBackgroundInternal( IComponent parentControl, string title, CancelModes cancelMode, System.Action<IProgressControl> action, ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler, ProgressBarOptions options = null )
			{
				return null;
			}
		}
		[StableAPI]
		public static ProgressUtils Implementation = new DoNothingProgressUtils();

		public static void ResetImplementation()
		{
			// A fresh default instance, discarding whatever host was installed.
			Implementation = new DoNothingProgressUtils();
		}

		[StableAPI]
		public static void AssertOnMainUiThread()
		{
			// Trace.Assert reports through the trace listeners when the check fails; with the
			// default implementation it never fails.
			Trace.Assert( OnMainUiThread, "This thread is not the main UI thread (but should be!)." );
		}

		[StableAPI]
		public static void InvokeOnUIThread( ThreadStart action )
		{
			Implementation.InvokeOnUIThreadInternal( action, false );
		}

		[StableAPI]
		public static void InvokeExclusivelyOnUIThread( ThreadStart action )
		{
			// Same call as InvokeOnUIThread but with exclusively set to true; the installed
			// implementation decides what that changes.
			Implementation.InvokeOnUIThreadInternal( action, true );
		}

		[StableAPI]
		public static void InvokeLaterOnUIThread( ThreadStart action )
		{
			Implementation.InvokeLaterOnUIThreadInternal( action );
		}

		public static void InvokeLaterOnUIThreadAllowingReEntry( ThreadStart action )
		{
			Implementation.InvokeLaterOnUIThreadAllowingReEntryInternal( action );
		}

		[StableAPI]
		public static EventHandler InvokeLaterOnIdle( ThreadStart action, EventHandler cancelIdleEvent )
		{
			// Under the default the result is null.
			return Implementation.InvokeLaterOnIdleInternal( action, cancelIdleEvent );
		}

		[StableAPI]
		public static void CancelInvokeLaterOnIdle( EventHandler idleEvent )
		{
			Implementation.CancelInvokeLaterOnIdleInternal( idleEvent );
		}

		[StableAPI]
		public static void InvokeLaterOnIdle( ThreadStart action )
		{
			Implementation.InvokeLaterOnIdleInternal( action );
		}

		[StableAPI]
		protected abstract void InvokeOnUIThreadInternal( ThreadStart action, bool exclusively );
		[StableAPI]
		protected abstract void InvokeLaterOnUIThreadInternal( ThreadStart action );
		protected abstract void InvokeLaterOnUIThreadAllowingReEntryInternal( ThreadStart action );
		[StableAPI]
		protected abstract EventHandler InvokeLaterOnIdleInternal( ThreadStart action, EventHandler cancelIdleEvent );
		[StableAPI]
		protected abstract void CancelInvokeLaterOnIdleInternal( EventHandler idleEvent );
		[StableAPI]
		protected abstract void InvokeLaterOnIdleInternal( ThreadStart action );

		[StableAPI]
		public delegate void BackgroundExecutionAction( BackgroundExecution backgroundExecution );

		[StableAPI]
		public static void Execute( string title, CancelModes cancelMode, ThreadStart action, bool topMost = false )
		{
			Implementation.ExecuteInternal( title, cancelMode, action, topMost );
		}

		[StableAPI]
		public static void Execute( string title, ThreadStart action )
		{
			// Defaults to NonCancelable; the title-less overload below also passes an empty title.
			Execute( title, CancelModes.NonCancelable, action );
		}

		[StableAPI]
		public static void Execute( ThreadStart action )
		{
			Execute( "", CancelModes.NonCancelable, action );
		}

		[StableAPI]
		public static void ExecuteOnSameThread( string title, CancelModes cancelMode, ThreadStart action )
		{
			Implementation.ExecuteOnSameThreadInternal( title, cancelMode, action );
		}

		[PublicAPI]
		public static BackgroundExecution CurrentExecutingBackgroundSingleAsync( BackgroundExecutionAction action )
		{
			// Null under the default implementation.
			return Implementation.CurrentExecutingBackgroundSingleAsyncInternal( action );
		}

		[StableAPI]
		public delegate void ExceptionHandlerDelegate( Exception exception );

		[StableAPI]
		public static void ExecuteInBackgroundSingleAsync( IComponent parentControl, string title, CancelModes cancelMode,
		                                                   BackgroundExecutionAction action,
		                                                   ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler )
		{
			// BackgroundExecutionAction takes a BackgroundExecution; under the default no action
			// runs and nothing is returned.
			Implementation.ExecuteInBackgroundSingleAsyncInternal( parentControl, title, cancelMode, action, cancelAction, exceptionHandler );
		}

		[StableAPI]
		public static BackgroundExecution ExecuteInBackground( IComponent parentControl, string title, CancelModes cancelMode,
			ThreadStart action, ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler, ProgressBarOptions options = null )
		{
			// Wraps the parameterless action in one that ignores the IProgressControl, so both
			// overloads reach the same implementation method.
			return ExecuteInBackground( parentControl, title, cancelMode, control => action(), cancelAction, exceptionHandler, options );
		}

		[StableAPI]
		public static BackgroundExecution ExecuteInBackground( IComponent parentControl, string title, CancelModes cancelMode,
			System.Action<IProgressControl> action, ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler, ProgressBarOptions options = null )
		{
			// Returns whatever the installed implementation gives back, null under the default, so
			// the result should be checked before use.
			return Implementation.ExecuteInBackgroundInternal( parentControl, title, cancelMode, action, cancelAction, exceptionHandler, options );
		}

		[StableAPI]
		protected abstract void ExecuteInternal( string title, CancelModes cancelMode, ThreadStart action, bool topMost );
		[StableAPI]
		protected abstract void ExecuteOnSameThreadInternal( string title, CancelModes cancelMode, ThreadStart action );
		protected abstract BackgroundExecution CurrentExecutingBackgroundSingleAsyncInternal( BackgroundExecutionAction action );
		[StableAPI]
		protected abstract void ExecuteInBackgroundSingleAsyncInternal( IComponent parentControl, string title, CancelModes cancelMode, BackgroundExecutionAction action,
			ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler );

		[StableAPI]
		protected abstract BackgroundExecution ExecuteInBackgroundInternal( IComponent parentControl, string title, CancelModes cancelMode, System.Action<IProgressControl> action,
			ThreadStart cancelAction, ExceptionHandlerDelegate exceptionHandler, ProgressBarOptions options = null );
	}
}
