/*
 * Always returns a new HTTPTransportPlatformClient typed as HTTPTransportClientBase, so callers
 * obtain the HTTP client without referencing the platform type.
 */
namespace Lanlavik.PV.Common.Import
{
    using Platform;

    /// <summary>
    /// Create HTTP Transport client
    /// </summary>
    public static class HTTPTransportClientFactory
    {
        /// <summary>
        /// Create the HTTP transport client class
        /// </summary>
        /// <returns>HTTP transport client class</returns>
        public static HTTPTransportClientBase GetHTTPTransportClient()
        {           
            return new HTTPTransportPlatformClient();
        }
    }
}
