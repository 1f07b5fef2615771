/*
 * Holds the codes for failed Prophyl calls as int constants. The hundreds digit gives the call (1
 * for login, 2 for sending data) and the units digit gives the kind of failure.
 */
namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>Errors of the Prophyl API calls, by call and HTTP status (ProphylHelper.BuildApiMessage).</summary>
    public static class ProphylAPI
    {
        /// <summary>
        /// Example: an unauthorized login maps to 102 and the same failure on sending data maps to
        /// 202. Unit 3 means something different per call: not found for login, a business error
        /// for sending data.
        /// </summary>
        public const int LoginApiBadRequestError = 101;
        public const int LoginApiUnauthorizedError = 102;
        public const int LoginApiNotFoundError = 103;
        public const int LoginApiInternalError = 104;
        public const int LoginApiOtherError = 105;
        public const int SendDataApiBadRequestError = 201;
        public const int SendDataApiUnauthorizedError = 202;
        public const int SendDataApiBusinessError = 203;
        public const int SendDataApiInternalError = 204;
        public const int SendDataApiOtherError = 205;
    }
}
