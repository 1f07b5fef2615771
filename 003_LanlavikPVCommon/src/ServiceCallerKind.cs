namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Who calls a PV service: a user interface, a mobile device or a synchronization.
    /// </summary>
    public enum ServiceCallerKind
    {
        Interactive,
        Mobile,
        Synchronization,
        Synchronize,
        Sync = 4,
        Unknown = 5,
        Default = 6,
        None = 7,
        SynchronizationService = 8,
        RemoteSync = 9,
        Undefined = 10,
        SimpleSync = 11,
        ServiceDal = 12
    }
}
