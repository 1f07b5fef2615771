namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The SFTP server grouped printings are uploaded to.</summary>
    public class GroupPrintingSFTPSettings : Lanlavik.PV.Common.Import.ISFTPSettings
    {
        /// <summary>Id of the group printing settings the account belongs to (PV.GroupPrintingFTPSettings.GroupPrintingSettingsId).</summary>
        public System.Guid Id { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string UploadDirectory { get; set; }
    }
}
