namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of the FTP/FTPS transport.</summary>
    public class FTPTransportParameters : TransportParametersBase
    {
        public string ServerAdress { get; set; }

        /// <summary>0 means the default port 21.</summary>
        public int Port { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool IsArchiveDisabled { get; set; }
    }
}
