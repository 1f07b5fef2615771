namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>What a mobile device needs to reach the synchronisation service, and the QR code text built from it.</summary>
    public class DeviceSync
    {
        public string ServiceComputerName { get; set; }

        public string ServiceAddress { get; set; }

        public string ServicePort { get; set; }

        public string RadicalApplication { get; set; }

        public string TechnicalVersion { get; set; }

        /// <summary>The version of the mobile synchronisation the application speaks.</summary>
        public string MobileSyncVersion { get; set; }

        /// <summary>The synchronisation settings shown and saved with the device's connection.</summary>
        public Lanlavik.PV.Common.Settings.SyncSettings SyncSettings { get; set; }

        public string QrCodeText { get; set; }
    }
}
