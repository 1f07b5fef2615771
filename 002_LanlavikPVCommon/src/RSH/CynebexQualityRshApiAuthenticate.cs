namespace Lanlavik.PV.Common.RSH
{
    /// <summary>Where and as whom the Cynebex quality RSH API is called: its address, login and password.</summary>
    public class CynebexQualityRshApiAuthenticate
    {
        public string Url { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
