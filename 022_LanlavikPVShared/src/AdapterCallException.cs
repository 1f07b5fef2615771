/*
 * Signals a failed adapter call, carrying either a wrapped cause or a status code.
 */
namespace Lanlavik.PV.Shared;

public class AdapterCallException : Exception
{
    public string StatusCode { get; }

    /// <summary>
    /// StatusCode stays null on this path.
    /// </summary>
    public AdapterCallException(string message, Exception innerException) : base(message, innerException)
    {

    }

    public AdapterCallException(string message, string statusCode) : base(message)
    {
        StatusCode = statusCode;
    }
}
