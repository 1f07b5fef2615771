using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>
    /// Contrat du service de synchro offline SyncVariableAspectService
    /// </summary>
    public interface ISyncVariableAspectService : ISyncService
    {
    }
}
