namespace Lanlavik.PV.Common.RSH
{
    /// <summary>The sign-in sent to the Cynebex quality API (api/login).</summary>
    public class CynebexQualityLoginInput
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
