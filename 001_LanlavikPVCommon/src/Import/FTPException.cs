/*
 * Exception type the FTP client throws for failures that carry no reply code; the constructors
 * offer the usual message and inner-exception forms.
 */
using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A failure of the FTP client.</summary>
    public class FTPException : Exception
    {
        public FTPException()
        {
        }

        public FTPException(string message) : base(message)
        {
        }

        public FTPException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
