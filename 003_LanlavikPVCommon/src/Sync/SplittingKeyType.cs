namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The key a synchronization pages its rows by.
    /// </summary>
    public enum SplittingKeyType
    {
        ByGuid,
        ByDateStamp,
        ByGuidAndDateStamp
    }
}
