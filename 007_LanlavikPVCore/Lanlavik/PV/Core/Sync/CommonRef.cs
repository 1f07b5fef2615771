namespace Lanlavik.PV.Core.Sync
{
    /// <summary>The error kinds of the common synchronisation conflicts, as the services reaching them through
    /// Lanlavik.PV.Core.Sync name them (Sync.CommonRef.FarmGroupDeleted): those of Lanlavik.PV.Core.CommonRef.</summary>
    public sealed class CommonRef : Lanlavik.PV.Core.CommonRef
    {
        private CommonRef()
        {
        }
    }
}
