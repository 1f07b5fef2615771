namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Direction of a mobility synchronisation. The code names each of the two directions in many ways:
    /// every name that speaks of data coming from the device to the desktop/server is In (read on the
    /// device history Source side), every name that speaks of data going to the device is Out (written
    /// per concept, on the Destination side). Names that give no such direction keep values of their own.
    /// </summary>
    public enum SyncMobilityDirection
    {
        Undefined = 0,

        /// <summary>From the device to the desktop.</summary>
        In = 1,
        MobilityToDesktop = In,
        MobilityToPCFormat = In,
        MobilityToPc = In,
        MobileToPC = In,
        MobileToDb = In,
        DeviceToServer = In,
        DeviceToPC = In,
        DeviceRequest = In,
        DeviceWcg = In,
        ClientToServer = In,
        IdentityToServer = In,
        HandHeldToDesktop = In,
        PocketToWeb = In,
        SmartphoneInsert = In,
        FromDevice = In,
        ToPC = In,
        ToSync = In,
        Up = In,
        Import = In,
        Server = In,

        /// <summary>From the desktop to the device.</summary>
        Out = 2,
        DesktopToMobility = Out,
        PCFormatToMobility = Out,
        PcToMobility = Out,
        PcToDevice = Out,
        PCToDevice = Out,
        PCToHandheld = Out,
        CleverToMobility = Out,
        PowerVisionToSyncFoundation = Out,
        ServerToDevice = Out,
        WebToPocket = Out,
        WcgDevice = Out,
        DeviceResponse = Out,
        ToMobile = Out,
        ToMobility = Out,
        ToDevice = Out,
        FromPC = Out,
        Outgoing = Out,
        Down = Out,
        Download = Out,
        DownSynchronization = Out,
        Send = Out,
        Export = Out,
        Mobility = Out,

        /// <summary>Both directions.</summary>
        Bidirectional = 3,

        /// <summary>The inbound file as first received, before it is read.</summary>
        Preview = 4,

        /// <summary>A device's keep-alive message.</summary>
        DeviceTick = 5,

        Create = 6,
        Host = 7,
        PC = 8,
        Local = 9,
        Pda = 10
    }
}
