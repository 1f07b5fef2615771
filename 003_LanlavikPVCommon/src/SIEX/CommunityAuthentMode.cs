namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>How a community authenticates the calls: the certificate to sign with, the mode (a SIEXAuthentMode) and the request header that carries the certificate.</summary>
    public class CommunityAuthentMode
    {
        public string CertificateName { get; set; }

        public short AuthentMode { get; set; }

        public string RequestHeaderName { get; set; }
    }
}
