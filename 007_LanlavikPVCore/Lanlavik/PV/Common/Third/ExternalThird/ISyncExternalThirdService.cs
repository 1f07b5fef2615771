using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>
    /// Contrat du service de synchro offline SyncExternalThirdService
    /// </summary>
    public interface ISyncExternalThirdService : ISyncService
    {
    }
}
