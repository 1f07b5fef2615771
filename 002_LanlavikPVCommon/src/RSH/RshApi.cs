/*
 * Numbers the outcomes of RSH calls from 1 to 9 as const ints that callers compile into their own
 * code. NoContentWarning is the only one named as a warning rather than an error.
 */
namespace Lanlavik.PV.Common.RSH
{
    /// <summary>Errors of the RSH API calls (RshHelper.FixApiError).</summary>
    public static class RshApi
    {
        public const int NoContentWarning = 1;
        public const int RequestApiError = 2;
        public const int ApiKeyError = 3;
        public const int NotFoundApiError = 4;
        public const int InternalApiError = 5;
        public const int ServiceUnavailableError = 6;
        public const int GatewayTimeoutError = 7;
        public const int IncorrectFormatApiError = 8;
        public const int OtherAPIError = 9;
    }
}
