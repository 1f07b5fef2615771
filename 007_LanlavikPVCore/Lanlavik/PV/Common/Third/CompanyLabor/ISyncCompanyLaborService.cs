using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>
    /// Contrat du service de synchro offline SyncCompanyLaborService
    /// </summary>
    public interface ISyncCompanyLaborService : ISyncService
    {
    }
}
