using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Service de synchro offline d'une entité
    /// </summary>
    public interface ISyncService : ISyncServiceBase, IServiceBase
    {
    }
}
