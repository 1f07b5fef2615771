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
        File = 4
    }
}
