/*
 * Runs actions and functions while catching exceptions, logging each ignored one as a Trace
 * warning instead of letting it propagate. Variants filter by exception type or by COM error code,
 * or retry after a pause. The rest writes diagnostic traces: copying an exception's stack into its
 * Data, logging callers and parameters, and LogStackTrace. LogStackTrace keeps a small locked ring
 * of recently seen stack strings, so a repeated stack is logged only by its slot number.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace PtxUtils
{
    public static class ErrorUtils
    {
        public static void IgnoreErrors(string why, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                    Trace.TraceWarning("##" + String.Format("# Ignored error ({0}):\n{1}\n", why, e));
            }
        }

        public static void IgnoreError<T1, T2>(string why, Action action)
            where T1 : Exception
            where T2 : Exception
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Only exceptions of either given type, or of types derived from them, are logged
                // and swallowed; any other is rethrown.
                if (e is T1 || e is T2)
                {
                    Trace.TraceWarning("##" + String.Format("# Ignored error ({0}):\n{1}\n", why, e));
                }
                else
                    throw; // Don't attempt to log the stack trace, it will wipe out the TargetInvocationException wrapping
            }
        }
        /// <summary>
        /// Silently ignores COM exceptions, with optional codes to capture
        /// </summary>
        /// <param name="action"></param>
        /// <param name="errorCode"> 
        /// Error code to look for. Defaults to 0 which catches all errors.
        /// This might be appropriate if the cause of the error is known and totally safe to ignore.
        /// </param>
        public static void IgnoreCOMException(Action action, int errorCode=0)
        {
            try
            {
                action();
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // An errorCode of 0 swallows every COMException; otherwise only the matching
                // HRESULT is swallowed and the rest are rethrown. Non-COM exceptions are not
                // caught at all.
                if (errorCode != 0 && e.ErrorCode != errorCode)
                {
                   throw;
                }
            }
        }

        public static bool IgnoreErrorsWithRetry(string why, Action action, int maxRetries, int pause)
        {
            // A maxRetries of zero or less returns false without calling the action. After each
            // failure, including the last, the thread sleeps for pause milliseconds.
            for (int i = 0; i < maxRetries; ++i)
            {
                try
                {
                    action();
                    return true;
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("##" + String.Format("# Ignored error ({0}):\n{1}\n", why, e));
                }
                System.Threading.Thread.Sleep(pause);
            }
            return false;
        }

        public static T IgnoreErrors<T>(string why, Func<T> function, bool logWarning=true)
        {
            try 
            {
                return function();
            }
            catch (Exception e)
            {
                if (logWarning)
                    Trace.TraceWarning("##" + String.Format("# Ignored error ({0}):\n{1}\n", why, e));
            }
            // Reached only after an exception, so a caller cannot tell a failure from a function
            // that returned default(T).
            return default(T);
        }

        public static void SaveStackTrace(Exception ex)
        {
            if (!ex.Data.IsReadOnly)
            {
                if (!ex.Data.Contains("Stacktrace"))
                    ex.Data["Stacktrace"] = "";
                // Each call appends the current trace to what is already stored, so calling this
                // twice on one exception keeps both traces.
                ex.Data["Stacktrace"] += ex.StackTrace;
            }
        }

        public static void LogStackTrace(string comment)
        {
            lock (memoryLock)
            {
                // The test reads the count before incrementing, so the remembered stacks are
                // cleared on every 252nd call and each stack is then printed in full again;
                // memorySlot is not reset.
                if (memoryStaleCount++ > 250)
                {
                    memoryStaleCount = 0;
                    memoryStacks = new string[memoryCount];
                }
                string thisTrace = GetStackTrace();
                // Stacks are matched by their full text; a repeat only logs the slot where it was
                // first printed.
                int i = Array.FindIndex(memoryStacks, s => s == thisTrace);
                if (i < 0)
                {
                    memoryStacks[memorySlot] = thisTrace;
                    Trace.TraceInformation("{0}=====>{1}\r\n{2}", comment, "Stack #" + memorySlot, GetStackTrace());
                    // With 15 slots, the oldest remembered stack is overwritten once the ring is
                    // full.
                    memorySlot = (memorySlot + 1) % memoryCount;
                }
                else
                {
                    Trace.TraceInformation("{0}=====>{1}", comment, "Stack #" + i);
                }
            }
        }

        public static string GetStackTrace()
        {
            string str = "";
            foreach (var sf in new StackTrace(true).GetFrames())
            {
                string framestr = sf.ToString();
                // Skips frames that lack file information and the frames of the tracing helpers
                // themselves.
                if (framestr.Contains("filename unknown") || framestr.Contains("PrintStackTrace") || framestr.Contains("GetStackTrace"))
                    continue;
                str += "     " + framestr;
            }
            return str;
        }

        public static string FormatStackFrame(StackFrame sf)
        {
            string className = sf.GetMethod().DeclaringType.FullName;
            string methodName = sf.GetMethod().Name;
            if (className.Contains("+<>") && methodName.Contains(">"))
            {
                // Anonymous function - better to substitute the real class, we know it
                // These cases occur for c# anonymous delegates
                className = className.Substring(0, className.IndexOf("+<>"));
                // For example, class "Ns.Outer+<>c" with method "<Run>b__0" becomes
                // "Ns.Outer.Run": the name is taken from index 1 up to the first '>'.
                methodName = methodName.Substring(1, methodName.IndexOf(">") - 1);
            }
            else if (className.Contains("+_") && methodName.Contains("Lambda$"))
            {
                // Displaying without context, but unless you know what class it came from it
                // actually doesn't tell us anything interesting anyway since it will be arbitrary
                // The cases where this will occur are the java 8 lambdas.
                className = className.Substring(0, className.IndexOf("+_"));
                methodName = "Lambda";
            }
            return className + "." + methodName;
        }
        
        private const int memoryCount = 15;
        private static int memoryStaleCount = 0;
        private static int memorySlot;
        private static string[] memoryStacks = new string[memoryCount];
        private static readonly object memoryLock = new object();

        public static void LogException(Exception e)
        {
            // Skipping one frame makes frame 0 the caller of LogException.
            Trace.TraceInformation("##{0} {1}", "# Exception reported on line: ", new StackTrace(1, true).GetFrame(0));
            Trace.TraceInformation("##{0} {1}", "# ", e.ToString());
        }
        public static void LogException(Exception e, string message)
        {
            Trace.TraceInformation("##{0} {1}", "# Exception reported on line: ", new StackTrace(1, true).GetFrame(0));
            Trace.TraceInformation("##{0} {1}", "# ", message);
            Trace.TraceInformation("##{0} {1}", "# ", e.ToString());
        }
        public static void LogParameters(params Object[] list)
        {
            Trace.TraceInformation("{0} {1}", "%%% Parameters reported on line: ", new StackTrace(1, true).GetFrame(0).ToString().Trim());
            // Each argument is quoted and followed by a comma and space, with null shown unquoted,
            // so arguments 1 and null log as "1", (null), with a trailing separator.
            Trace.TraceInformation("{0} {1}", "%%%", list.Aggregate("", (current, o) => current + (o == null ? "(null), " : "\"" + o + "\", ")));
        }
    }
}
