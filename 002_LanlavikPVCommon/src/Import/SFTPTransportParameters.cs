namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of the SFTP transport; the password is kept encrypted.</summary>
    public class SFTPTransportParameters : TransportParametersBase, ISFTPSettings
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string RemotePath { get; set; }

        public bool IsArchiveDisabled { get; set; }
    }
}
