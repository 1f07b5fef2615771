namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>The kind of device a synchronisation is made with.</summary>
    public enum DeviceSyncKind
    {
        Undefined = 0,
        Smartphone = 1,
        Json = 2,
        JsonOut = 3,

        /// <summary>A synchronisation through an exchange file (PC format); the server records every device synchronisation as one.</summary>
        File = 4,

        /// <summary>The Mobility Intrant application: a smartphone, whose synchronisation serializer it takes.</summary>
        MobilityIntrant = Smartphone,
        /// <summary>The PC format sync test's spelling.</summary>
        SmartPhone = Smartphone,

        /// <summary>A Bellatro 360 device synchronising fully (what its database holds is merged with the server's) or one way.</summary>
        Full = 5,
        OneWay = 6,
        /// <summary>The SIEX and Bellatro 360 exchanges; numbers chosen.</summary>
        Siex = 7,
        Bellatro360 = 8,
        /// <summary>A device's folder sent to the data server (number chosen).</summary>
        Exchange = 9,
        /// <summary>A Cyclofarm device (number chosen).</summary>
        Cyclofarm = 10,
        DataExchange = 11,
        SmartMobility = 12,
        SmartSynchro = 13
    }
}
