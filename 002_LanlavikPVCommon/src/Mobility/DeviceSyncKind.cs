namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>The kind of device a synchronisation is made with.</summary>
    public enum DeviceSyncKind
    {
        Undefined = 0,
        Smartphone = 1,
        Json = 2,
        JsonOut = 3
    }
}
