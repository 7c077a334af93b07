using System.IO;

namespace PtxUtils
{
    /// <summary>
    /// Class FileWriteException.
    /// </summary>
    [System.Serializable]
    public class FileWriteException : IOException
    {
        /// <summary>
        /// The filename where the exception occurred.
        /// </summary>
        public readonly string Filename;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWriteException"/> class.
        /// </summary>
        /// <param name="filename">The filename where the exception occurred.</param>
        /// <param name="innerException">The inner exception.</param>
        public FileWriteException(string filename, System.Exception innerException) : base(string.Format("Error writing to file '{0}'", filename), innerException)
        {
            // The message is built by the base constructor, so Filename is kept separately for
            // callers.
            this.Filename = filename;
        }
    }
}
