// Stand-in for the .NET Framework class System.Web.HttpException (not in .NET; kept in this stand-in assembly because .NET
// ships a System.Web facade of its own): an HTTP failure with its status code.
namespace System.Web
{
    public class HttpException : Exception
    {
        private readonly int _httpCode;

        public HttpException(int httpCode, string message) : base(message)
        {
            _httpCode = httpCode;
        }

        public HttpException(int httpCode, string message, Exception innerException) : base(message, innerException)
        {
            _httpCode = httpCode;
        }

        public int GetHttpCode() => _httpCode;
    }
}
