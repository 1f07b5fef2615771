using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatExternalThirdService
    /// </summary>
    public interface ISyncPCFormatExternalThirdService : ISyncService
    {
    }
}
