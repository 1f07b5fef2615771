namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>Where the certificate of a call goes: into the TLS handshake or into a request header.</summary>
    public enum SIEXAuthentMode
    {
        TLS = 1,
        Header = 2
    }
}
