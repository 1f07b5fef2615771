namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>
    /// How to reach the Prophyl API (read from the key vault): its address, the token and send-data endpoints, the
    /// account, and the token once signed in. The whole object is the body of the sign-in call.
    /// </summary>
    public class ProphylApiInfos
    {
        public string BaseUrl { get; set; }

        public string EndpointGetToken { get; set; }

        public string EndpointSendData { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>The bearer token of the calls; null until signed in.</summary>
        public string Token { get; set; }
    }
}
