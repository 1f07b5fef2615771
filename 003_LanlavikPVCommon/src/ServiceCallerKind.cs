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
        Synchronize
    }
}
