using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PtxUtils
{
    /// <summary>
    /// On linux a local flock is used, essentially to simulate a mutex.
    /// NOTE: Only use exactly as win32 mutex is used currently. So does not support multiple locks etc.
    /// </summary>
    public class CrossPlatformMutex
    {
        Mutex _windowsMutex;
        FileStream _linuxLockFile;
        private object _lock = new object();
        private readonly string _linuxLockFileName;
        private int _lockCount;
        private static readonly List<string> linuxHaveLock = new List<string>();

        /// <summary>
        /// Callers must pass false; the Linux path never takes ownership at construction.
        /// </summary>
        public CrossPlatformMutex(bool initallyOwned, string name)
        {
            if (initallyOwned)
                throw new NotImplementedException(string.Format(" {0} == true not yet implemented on Linux - so if used want to know about it.", nameof(initallyOwned)));

            if (Platform.IsDotNet)
            {
                _windowsMutex = new Mutex(initallyOwned, name);
            }
            else
            {
                // The lock file lives in the user's home folder, so the lock is per user, not per
                // machine.
                _linuxLockFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $".{name}lockfile");
            }
        }

        public void ReleaseMutex()
        {
            if (Platform.IsDotNet)
            {
                _windowsMutex.ReleaseMutex();
            }
            else
            {
                // _lock is per instance, but linuxHaveLock is static, so instances sharing a name
                // share one entry.
                lock (_lock)
                {
                    // OK to get this far even if we haven't got a lock on this particular file if some other thread has a lock.
                    // A repeat wait is undone by its own release; the last release frees the file.
                    if (_lockCount > 1)
                    {
                        _lockCount--;
                        return;
                    }
                    if (_lockCount != 1)
                        return;

                    // Remove this thread's lock and release lock file if it's the only one left.
                    linuxHaveLock.Remove(_linuxLockFileName);

                    // Disposing the stream drops the flock, letting another process take the lock.
                    if (_linuxLockFile != null)
                        _linuxLockFile.Dispose();
                    _lockCount = 0;
                }
            }
        }

        /// <summary>
        /// On Linux the timeout and exitContext are ignored: the attempt fails at once instead of
        /// waiting.
        /// </summary>
        public virtual bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            if (Platform.IsDotNet)
            {
                return _windowsMutex.WaitOne(millisecondsTimeout, exitContext);
            }
            else
            {
                // NOTE: Ignoring millisecondsTimeout etc. Just want to establish an initial basic working test case.
                // Don't really plan to support anything else here, if it's ever required we're in trouble.

                // Ensure only one thread in PT instance attempts to lock at once is existing lockfile.
                lock (_lock)
                {
                    // We already have a lock...
                    if (linuxHaveLock.Contains(_linuxLockFileName))
                    {
                        // A repeat wait while the lock is held only bumps the count; each
                        // ReleaseMutex takes one off, and the last one frees the lock.
                        _lockCount++;
                        return true; // On Windows it's OK to return success if we already have a mutex.
                    }


                    try
                    {
                        // Ensure lockfile is there, will have no effect if there already.
                        if (!File.Exists(_linuxLockFileName))
                            File.WriteAllText(_linuxLockFileName, "This is a lock file used by Paratext to prevent multiple copies of itself. This file existing does NOT necessary mean PT is holding a lock.");

                        // FileShare.None plus the lock make a second process's open or lock fail,
                        // which is reported as not acquired.
                        _linuxLockFile = new FileStream(_linuxLockFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        _linuxLockFile.Lock(0, 0); // Lock from 0 to length, effectively all of it.
                    }
                    catch (Exception)
                    {
                        // A stream opened before Lock failed is closed again.
                        _linuxLockFile?.Dispose();
                        return false;
                    }

                    // Record the name only after the lock succeeds, so a failed attempt leaves no
                    // entry.
                    linuxHaveLock.Add(_linuxLockFileName);
                    _lockCount = 1;
                    // If successful the file lock will be release when app quits, and next time app starts lock file will be recreated.
                    return true;
                }
            }
        }

        public virtual bool WaitOne(int millisecondsTimeout)
        {
            // This checks IsWindows while the constructor checks IsDotNet; if they differ,
            // _windowsMutex may be null here.
            if (!Platform.IsWindows)
                return WaitOne(millisecondsTimeout, false);
            return _windowsMutex.WaitOne(millisecondsTimeout);
        }
    }
}
