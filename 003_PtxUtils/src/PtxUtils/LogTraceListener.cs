/*
 * Writes trace output to an append-mode UTF-8 log file, with every use of the writer held under
 * one lock object. The constructor creates the folder and opens the file, falling back to a name
 * suffixed with the process id when that open fails. Write and WriteLine add to a running size,
 * and CheckLength cuts the oldest fifth of the text once that size passes maxLen, then reopens the
 * file for appending. After Close the writer is null and later writes are dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace PtxUtils
{
    public class LogTraceListener : TraceListener
    {
        /// <summary>
        /// Specify a BooleanSwitch with the name "LogTraceListenerFlush" to flush every write
        /// </summary>
        private static readonly BooleanSwitch flushSwitch = new BooleanSwitch("LogTraceListenerFlush", "Autoflush toggle");

        private readonly string _logFilePath;
        protected TextWriter logWriter;

        private readonly int maxLen;
        private long size;
        private readonly object syncHandle = new object();

        public LogTraceListener(string logFilePath, int maxLen)
            : base()
        {
            _logFilePath = logFilePath;
            this.maxLen = maxLen;

            // GetDirectoryName returns null for a root and "" for a bare name: no folder to create.
            string folder = Path.GetDirectoryName(logFilePath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // Only an IOException inside OpenLogFile leads to the second name, such as
            // "app.log.1234"; if that fails too, the constructor throws.
            if (!OpenLogFile(logFilePath)) {
                _logFilePath = logFilePath + "." + Process.GetCurrentProcess().Id;
                if (!OpenLogFile(_logFilePath))
                    throw new ApplicationException("Cannot create log file: " + _logFilePath);
            }
        }

        private bool OpenLogFile(string logFilePath)
        {
            size = 0;
            try {
                // size starts at the existing file length in bytes, while later writes add message
                // characters, so the count mixes units.
                if (File.Exists(logFilePath))
                    size = new FileInfo(logFilePath).Length;

                // FileShare.Read lets other readers open the file while it is held for writing.
                var fs = File.Open(logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                logWriter = new StreamWriter(fs, Encoding.UTF8);
            }
            catch (IOException) {
                // Something went wrong. Return false and allow caller to select alternate log file.
                return false;
            }

            return true;
        }

        public string LogFilePath
        {
            get { return _logFilePath; }
        }

        public string LogData
        {
            get
            {
                lock (this.syncHandle)
                {
                    if (logWriter == null)
                        return "";
                    // The writer is closed to push buffered text to disk and release the file
                    // before it is read whole; a new append writer is then opened.
                    logWriter.Close();

                    string logText = File.ReadAllText(_logFilePath, Encoding.UTF8);

                    logWriter = new StreamWriter(_logFilePath, true, Encoding.UTF8);
                    return logText;
                }
            }
        }

        public override void Close()
        {
            base.Close();
            lock (this.syncHandle)
            {
                if (logWriter == null)
                    return;
                this.logWriter.Close();
                this.logWriter = null;
            }
        }

        public override void Flush()
        {
            base.Flush();
            lock (this.syncHandle)
            {
                if (logWriter == null)
                    return;
                this.logWriter.Flush();
            }
        }

        public override void Write(string message)
        {
            lock (this.syncHandle)
            {
                if (logWriter == null)
                    return;

                this.logWriter.Write(message);

                size += message.Length;
                this.CheckLength();
                // Flush takes the same lock again, which the reentrant C# lock allows on the same
                // thread.
                if (flushSwitch.Enabled)
                    Flush();
            }
        }

        public override void WriteLine(string message)
        {
            lock (this.syncHandle)
            {
                // Don't receive messages after the stream has been closed
                if (logWriter == null)
                    return;

                // Under Mono, lines carrying these level markers get a timestamp and thread
                // prefix; the prefix is not added to size.
                if (Platform.IsMono && (message.Contains("Information :") || message.Contains("Warning :") || message.Contains("Error :")))
                    this.logWriter.Write(string.Format("[{0}{1}] - ", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszz"), ThreadInfo()));

                this.logWriter.WriteLine(message);

                // Two is added for the line break written by WriteLine, also when the message is
                // null.
                size += message != null ? (message.Length + 2) : 2;
                this.CheckLength();
                if (flushSwitch.Enabled)
                    Flush();
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // The header and the message go through two separate locked calls, giving lines like
            // "[timestamp, Thread=5] - Error: text".
            Write(string.Format("[{0}{1}] - {2}: ", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszz"), ThreadInfo(), eventType));
            WriteLine(string.Format(format, args));
        }

        private void CheckLength()
        {
            lock (syncHandle)
            {
                if (logWriter == null) {
                    return;
                }
                if (size > maxLen) {
                    logWriter.Close();
                    var sb = new StringBuilder(File.ReadAllText(_logFilePath, Encoding.UTF8));
                    // Example: maxLen 1000 and a 1010-character file drop the first 202
                    // characters, leaving size at 808; the cut can fall mid-line.
                    sb.Remove(0, sb.Length / 5);
                    File.WriteAllText(_logFilePath, sb.ToString(), Encoding.UTF8);
                    size = sb.Length;
                    logWriter = new StreamWriter(_logFilePath, true, Encoding.UTF8);
                }
            }
        }

        private static string ThreadInfo()
        {
            string name;
            if (Thread.CurrentThread.Name == null) {
                // another way to get a name for the thread
                name = $"{Thread.CurrentThread.ManagedThreadId}";
            } else {
                name =
                    $"{Thread.CurrentThread.Name}({Thread.CurrentThread.ManagedThreadId})";
            }
            // Gives ", Thread=5" for an unnamed thread and ", Thread=Worker(5)" for one named
            // Worker.
            return string.Format(", Thread={0}", name);
        }
    }
}
