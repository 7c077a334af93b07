/*
 * Defines an InvalidOperationException subtype that is raised for unreadable XML. It carries the
 * offending file's name in the public Filename field.
 */
using System;
using JetBrains.Annotations;

namespace PtxUtils
{
    [Serializable]
    public class CorruptXMLException : InvalidOperationException
    {
        public readonly string Filename;


        public CorruptXMLException(string message, string filename, Exception innerException)
            : base(message, innerException)
        {
            Filename = filename;
        }
    }
}
