namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>A smartphone user's right on a kind of supply.</summary>
    public enum Right
    {
        NONE,
        READ,
        READ_WRITE
    }
}
