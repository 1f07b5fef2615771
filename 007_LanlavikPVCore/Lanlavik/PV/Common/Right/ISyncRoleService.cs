using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Contrat du service de synchro offline SyncRoleService
    /// </summary>
    public interface ISyncRoleService : ISyncService
    {
    }
}
