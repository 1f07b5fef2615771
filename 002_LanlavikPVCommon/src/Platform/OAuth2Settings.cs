namespace Lanlavik.PV.Common.Platform
{
    /// <summary>The client credentials of a platform API and the address its tokens are asked of.</summary>
    public class OAuth2Settings
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Scope { get; set; }

        public string AccessTokenUrl { get; set; }
    }
}
