/*
 * Tracks nested progress for one thread. Progress.Mgr lazily gives each thread its own manager.
 * Each session from StartTask or StartIndefiniteTask pushes a Context through Begin and pops it
 * through End when first disposed. Each nested context maps its own min..max range onto a slice of
 * its parent's absolute fraction, so the display receives a single fraction from 0 to 1, or -1
 * while indefinite, plus the current text. Cancellation is a flag that callers poll; when abort is
 * allowed, Cancel also aborts the manager's thread. The flag clears when the last context ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;

namespace PtxUtils.Progress
{
  [StableAPI]
  [Serializable]
  public class ProgressCancelledException : Exception
  {
    public ProgressCancelledException()
    {
    }
  }

  public class Progress
  {
    private sealed class Context
    {
      public readonly int Min;
      public readonly int Max;
      public int Value;
      public string Text;
      public bool AllowAbort;
      /// <summary>
      /// The abort setting inherited from the parent; a level may turn abort off but cannot turn it
      /// back on past this.
      /// </summary>
      public readonly bool ParentAllowAbort;
      readonly double start;		// starting abs val
      readonly double scale;		// abs range

      public Context( int min, int max, string text, bool allowAbort )
      {
        Min = min;
        Max = max;
        Value = min;
        start = 0;
        scale = 1;
        Text = text;
        AllowAbort = allowAbort;
        ParentAllowAbort = allowAbort;
      }

      public Context( int min, int max, string text, Context parentContext )
        : this( min, max, text ?? parentContext.Text, parentContext.AllowAbort )
      {
        // Under an indefinite parent (-1, -1) the child keeps start 0 and scale 1, acting as a
        // root.
        if( parentContext.Max != -1 && parentContext.Min != -1 )
        {
          start = parentContext.AbsVal;
          // One parent step spans scale/(Max-Min). A root 0..4 at value 1 has AbsVal 0.25, so its
          // child gets start 0.25 and scale 0.25. That child's 0..10 at 5 then yields
          // 0.25*0.5+0.25 = 0.375.
          scale = parentContext.scale / ( parentContext.Max - parentContext.Min );		// % of parent.
        }
      }

      public double AbsVal
      {
        get
        {
          // Both bounds -1 mark an indefinite task, reported as -1.
          if( Min == -1 && Max == -1 ) return -1;
          double d;
          // An empty or inverted range counts as 0 done; the result is clamped to 0..1 because
          // Value can be set outside Min..Max.
          if( Max > Min )
            d = ( Value - Min ) / (double)( Max - Min );
          else
            d = 0;
          d = scale * d + start;
          if( d > 1 ) d = 1;
          if( d < 0 ) d = 0;
          return d;
        }
      }
    }

    /// <summary>
    /// One manager per thread, created on first use of Mgr on that thread.
    /// </summary>
    [ThreadStatic]
    private static Progress instance;

    protected Progress( Thread thread )
    {
      this.thread = thread;
      contexts = new Stack<Context>();
    }

    public static ProgressCreator ProgressCreationMethod { get; set; }

    public static Progress Mgr
    {
      get
      {
        Progress result = instance;
        if( result == null )
        {
  	      // A host may install ProgressCreationMethod to supply its own manager; otherwise the
  	      // manager is bound to the calling thread, which Cancel aborts.
  	      result =
  		      ProgressCreationMethod == null
  			      ? new Progress( Thread.CurrentThread )
  			      : ProgressCreationMethod();
          instance = result;
        }
        return result;
      }
    }

    public bool Cancelled
    {
      get
      {
        if ( ExhaustiveDebugging ) ErrorUtils.LogStackTrace( "cancelled = " + cancelled + "; allowAbort = " + allowAbort );
        return cancelled;
      }
    }

    public Thread Thread
    {
      get
      {
        return thread;
      }
    }

    public double AbsValue
    {
      get
      {
        lock( lockObject )
        {
          // Returns -1 when no task is open, the same value an indefinite task reports.
          if( contexts.Count == 0 ) return -1;
          return contexts.Peek().AbsVal;
        }
      }
    }

    public bool AllowAbort
    {
      private get
      {
        lock( lockObject )
        {
          // With no open task the root setting applies, and it is what the next root context
          // inherits.
          if( contexts.Count == 0 ) return allowAbort;
          return contexts.Peek().AllowAbort;
        }
      }
      set
      {
        lock( lockObject )
        {
          if( contexts.Count == 0 )
          {
            allowAbort = value;
            return;
          }
          Context context = contexts.Peek();
          // ANDed with the inherited setting, so a nested task cannot allow abort where its parent
          // forbade it.
          context.AllowAbort = context.ParentAllowAbort & value;
        }
      }
    }

    private int Value
    {
      get
      {
        lock( lockObject )
        {
          if( contexts.Count == 0 )
            throw new InvalidOperationException( "Call Begin before getting value" );
          return contexts.Peek().Value;
        }
      }
      set
      {
        lock( lockObject )
        {
          if( contexts.Count == 0 )
            throw new InvalidOperationException( "Call Begin before setting value" );
          Context context = contexts.Peek();
          context.Value = value;
          // Unlike Incr, this stores the value unclamped; AbsVal clamps what the display sees.
          display?.SetProgressValue( context.AbsVal );
        }
      }
    }

    public string Text
    {
      get
      {
        lock( lockObject )
        {
          return contexts.Count > 0 ? contexts.Peek().Text : text;
        }
      }
      private set
      {
        lock( lockObject )
        {
          if( contexts.Count > 0 )
          {
            Context context = contexts.Peek();
            context.Text = value;
          }
          else
            text = value;
          // The display is told the new text whichever level stored it.
          display?.SetProgressText( value );
        }
      }
    }

    /// <summary>
    /// Don't forget to
    /// call result.Dispose,
    /// f.e with the Microsoft-recommended <code>using()</code> construct!
    /// </summary>
    [NotNull]
    public IIndefiniteProgressSession StartIndefiniteTask( string progressText = null )
    {
      return new IndefiniteProgressSession( this, progressText );
    }

    /// <summary>
    /// Don't forget to
    /// call result.Dispose,
    /// f.e with the Microsoft-recommended <code>using()</code> construct!
    /// </summary>
    [NotNull]
    public virtual IProgressSession StartTask( int min, int max, string progressText = null )
    {
      return new ProgressSession( this, min, max, progressText );
    }

    public void ForEach<T>( IEnumerable<T> collection, Action<T> action,
      string progressText = null )
    {
      ForEach( collection, t =>
          {
            action( t );
            return true;
          }, progressText );
    }

    public void ForEach<T>( IEnumerable<T> collection,
      Action<IProgressSession, T> action, string progressText = null )
    {
      ForEach( collection, ( s, t ) =>
          {
            action( s, t );
            return true;
          }, progressText );
    }
    public void ForEach<T>( IEnumerable<T> collection,
      Func<T, bool> function, string progressText = null )
    {
      ForEach( collection, ( s, t ) => function( t ), progressText );
    }

    /// <summary>
    /// Executes an operation that has foreseeable steps,
    /// updating the progress bar with each execution step.
    /// </summary>
    /// <typeparam name="T">Type of collection elements.</typeparam>
    public void ForEach<T>(IEnumerable<T> collection, Func<IProgressSession, T, bool> function, string progressText = null)
    {
      // Materialised unless already a list, so Count gives the range and a lazy source is
      // enumerated only once.
      var list = collection as IList<T> ?? collection.ToList();

      using (var session = StartTask(0, list.Count, progressText))
      {
        foreach (T item in list)
        {
          // A false result stops the loop, but disposing the session still sets it to Max, so the
          // bar fills for the skipped items too. An empty collection opens and closes a 0..0 task.
          if (!function(session, item)) break;
          session.Incr(1);
        }
      }
    }


    // Called a the beginning of a progress operation in order to start over and clear any previous state
    public void Reset()
    {
      lock( lockObject )
      {
        contexts.Clear();
        allowAbort = true;
        cancelled = false;
        if ( ExhaustiveDebugging ) ErrorUtils.LogStackTrace( "cancelled = " + cancelled + "; allowAbort = " + allowAbort );
        // Text is cleared while the old display is still attached, so that display is told the
        // empty text before it is detached.
        Text = "";
        display = null;
      }
    }

    // Called a the beginning of a progress operation to tell us how to update the user interface
    public void SetDisplay( ProgressDisplay newDisplay )
    {
      lock( lockObject )
      {
        display = newDisplay;
      }
    }

    // Called by client code to request cancellation of the current progress operation
    public void Cancel()
    {
      cancelled = true;
      if ( ExhaustiveDebugging ) ErrorUtils.LogStackTrace( "cancelled = " + cancelled + "; allowAbort = " + allowAbort );
      // Aborts the thread this manager was created for, which need not be the caller, so another
      // thread can stop a worker; otherwise the worker must poll Cancelled or
      // EndProgressIfCancelled.
      if( AllowAbort )
        thread.Abort();
    }

    // Called by client code to test whether execution has been cancelled, and if so terminate the operation
    public void EndProgressIfCancelled()
    {
      // Cooperative check that throws only when abort is allowed at the current level; otherwise
      // the caller must test Cancelled itself.
      if( Cancelled && AllowAbort )
        throw new ProgressCancelledException();
    }

    #region Private methods
    private void Begin( int min, int max, string progressText = null )
    {
      lock( lockObject )
      {
        Context context;
        if( contexts.Count == 0 )
          context = new Context( min, max, progressText ?? text, allowAbort );
        else
          context = new Context( min, max, progressText, contexts.Peek() );
        contexts.Push( context );
        // Assigning through the Value setter pushes the starting fraction to the display.
        Value = context.Value;
      }
    }

    private void End()
    {
      lock( lockObject )
      {
        // Pops the top whichever session ends, so sessions must be disposed in reverse order of
        // creation; with no open task Peek throws InvalidOperationException.
        Context context = contexts.Peek();
        // The level is filled to Max before popping, so the parent's bar reaches the end of that
        // level's slice.
        Value = context.Max;
        contexts.Pop();
        if ( contexts.Count == 0 )
        {
          // A cancel lasts only until the outermost task ends.
          cancelled = false;
          if ( ExhaustiveDebugging ) ErrorUtils.LogStackTrace( "cancelled = " + cancelled + "; allowAbort = " + allowAbort );
        }
        Text = Text;	// Ugly hack to tell the display the text is new or void
      }
    }

    private void Incr( int val )
    {
      lock( lockObject )
      {
        if( contexts.Count == 0 )
          throw new InvalidOperationException( "Call Begin before incrementing value" );
        Context context = contexts.Peek();
        // Clamped to Min..Max: at 0..10 with Value 9, Incr(5) gives 10 and Incr(-20) gives 0.
        context.Value = Math.Max( context.Min, Math.Min(context.Max, context.Value + val ) );
        // Monitor locks are re-entrant, so AbsValue can take the same lock here.
        display?.SetProgressValue( AbsValue );
      }
    }

    private void Incr()
    {
      lock( lockObject )
      {
        // For an indefinite top level AbsValue is -1; this just resends the current fraction to
        // the display.
        display?.SetProgressValue( AbsValue );
      }
    }

    public static bool ExhaustiveDebugging; // Set to true to enable expensive debugging info

    private readonly object lockObject = new object();

    protected volatile bool cancelled;
    private bool allowAbort;
    private string text;

    #endregion Private methods

    private sealed class IndefiniteProgressSession : ProgressSessionBase, IIndefiniteProgressSession
    {
      public IndefiniteProgressSession( Progress progress,
        string text )
        : base( progress )
      {
        _progress.Begin( -1, -1, text );
      }

      public override void Dispose()
      {
        if ( !_disposed ) _progress.End();
        base.Dispose();
      }

      public void Incr()
      {
        IfDisposedThrowException();
        _progress.Incr();
      }
    }

    private sealed class ProgressSession : ProgressSessionBase, IProgressSession
    {
      public ProgressSession( Progress progress,
        int min, int max, string text )
        : base( progress )
      {
        _progress.Begin( min, max, text );
      }

      public override void Dispose()
      {
        if ( !_disposed ) _progress.End();
        base.Dispose();
      }

      public int Value
      {
        get
        {
          IfDisposedThrowException();
          return _progress.Value;
        }
        set
        {
          IfDisposedThrowException();
          _progress.Value = value;
        }
      }

      public void Incr( int val )
      {
        IfDisposedThrowException();
        _progress.Incr( val );
      }
    }

    private abstract class ProgressSessionBase : IProgressSessionBase
    {
      protected readonly Progress _progress;
      protected bool _disposed;

      protected ProgressSessionBase( Progress progress )
      {
        _progress = progress;
      }

      public string Text
      {
        get
        {
          IfDisposedThrowException();
          return _progress.Text;
        }
        set
        {
          IfDisposedThrowException();
          _progress.Text = value;
        }
      }

      public bool AllowAbort
      {
        get
        {
          IfDisposedThrowException();
          return _progress.AllowAbort;
        }
        set
        {
          IfDisposedThrowException();
          _progress.AllowAbort = value;
        }
      }

      public bool Cancelled
      {
        get
        {
          IfDisposedThrowException();
          if ( Progress.ExhaustiveDebugging ) ErrorUtils.LogStackTrace( "cancelled = " + _progress.cancelled + "; allowAbort = " + _progress.allowAbort );
          return _progress.cancelled;
        }
      }

      public virtual void Dispose()
      {
        // The sessions end their level only on the first Dispose, so a repeated one pops nothing.
        _disposed = true;
        GC.SuppressFinalize(this);
      }

      protected void IfDisposedThrowException()
      {
        // Every session member except Dispose checks this, so a disposed session throws
        // ObjectDisposedException.
        if (_disposed)
          throw new ObjectDisposedException("ProgressSession");
      }

      ~ProgressSessionBase()
      {
      }
    }

    private readonly Stack<Context> contexts;
    private ProgressDisplay display;

    public delegate Progress ProgressCreator();

    private readonly Thread thread;
  }
}
