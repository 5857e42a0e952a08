using System;

namespace RBackup
{
    /// <summary>
    /// The program's own exception, carrying the source and message of the failure it wraps.
    /// </summary>
    public class LZException : Exception
    {
        public LZException(string source, string message)
            : base(message)
        {
            Source = source;
        }
    }
}
