namespace Lanlavik.PV.Common.Platform
{
    /// <summary>The address and client credentials of the FieldView consent API.</summary>
    public class FieldViewConsentAPIParameters
    {
        public string BaseUrl { get; set; }

        public OAuth2Settings OAuth2Settings { get; set; }
    }
}
