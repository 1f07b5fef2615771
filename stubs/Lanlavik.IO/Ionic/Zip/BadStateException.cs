// Stand-in for the maker's framework exception Lanlavik.IO.Ionic.Zip.BadStateException: the archive could not be written.
using System;

namespace Lanlavik.IO.Ionic.Zip
{
    public class BadStateException : Exception
    {
        public BadStateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
