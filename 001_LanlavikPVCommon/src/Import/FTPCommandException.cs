using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An FTP command answered with an error reply; ErrorCode is the reply code (550: file unavailable...).</summary>
    public class FTPCommandException : FTPException
    {
        public FTPCommandException()
        {
        }

        public FTPCommandException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public FTPCommandException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; set; }
    }
}
