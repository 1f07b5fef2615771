using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Contrat du service SyncFertiDefaultValuesService
    /// </summary>
    public interface ISyncFertiDefaultValuesService : ISyncService
    {
    }
}
