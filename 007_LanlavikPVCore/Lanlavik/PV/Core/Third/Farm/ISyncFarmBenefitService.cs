using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Contrat du service SyncFarmBenefitService
    /// </summary>
    public interface ISyncFarmBenefitService : ISyncService
    {
    }
}
