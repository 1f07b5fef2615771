namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>The addresses of the WelmeTo exchange: its sign-in and account services, and the FTP site with its output, input and error folders.</summary>
    public class WelmeToSettingsDescription
    {
        public string AuthenticateAddress { get; set; }

        public string AccountAddress { get; set; }

        public string FTPAddress { get; set; }

        public string FTPLogin { get; set; }

        public string FTPPassword { get; set; }

        public string OutputDirectoryName { get; set; }

        public string InputDirectoryName { get; set; }

        public string ErrorDirectoryName { get; set; }
    }
}
