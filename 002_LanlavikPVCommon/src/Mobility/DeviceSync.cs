namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>What a mobile device needs to reach the synchronisation service, and the QR code text built from it.</summary>
    public class DeviceSync
    {
        public string ServiceComputerName { get; set; }

        public string ServiceAddress { get; set; }

        public int ServicePort { get; set; }

        public string RadicalApplication { get; set; }

        public string TechnicalVersion { get; set; }

        public string QrCodeText { get; set; }
    }
}
