namespace Lanlavik.PV.Common.Sync
{
    /// <summary>How a device's synchronisation request ended, as its log message says (the member's name).</summary>
    public enum SyncTaskResultKind
    {
        UnexpectedError,
        UserNotFound,
        LicenseError,
        SyncInProgress,
        ExistingSynchronisation,
        TooMuchLogSynchronistaion
    }
}
