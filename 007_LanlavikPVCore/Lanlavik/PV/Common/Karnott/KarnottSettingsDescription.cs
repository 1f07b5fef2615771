namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>The addresses and sign-in of the Karnott exchange: its sign-in service, and the FTP site with its output, input and error folders.</summary>
    public class KarnottSettingsDescription
    {
        public string AuthenticateAddress { get; set; }

        public string AuthenticateLogin { get; set; }

        public string AuthenticatePassword { get; set; }

        public string FTPAddress { get; set; }

        public string FTPLogin { get; set; }

        public string FTPPassword { get; set; }

        public string OutputDirectoryName { get; set; }

        public string InputDirectoryName { get; set; }

        public string ErrorDirectoryName { get; set; }
    }
}
