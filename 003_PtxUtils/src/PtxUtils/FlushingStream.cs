/*
 * A FileStream that creates or overwrites the file at path and, on Dispose or Close, calls
 * Flush(true) so buffered data is also flushed through to disk.
 */
using System.IO;

namespace PtxUtils
{
    public class FlushingStream : FileStream
    {
        public FlushingStream(string path)
            : base(path, FileMode.Create)
        {
        }
        bool disposed;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush(true);
            }
            base.Dispose(disposing);
            disposed = true;
        }

        public override void Close()
        {
            if (!disposed)
            {
                Flush(true);
                base.Close();
            }
        }
    }
}
