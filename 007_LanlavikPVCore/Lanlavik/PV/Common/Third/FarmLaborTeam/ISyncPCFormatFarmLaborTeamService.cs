using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>
    /// Contrat du service de synchro offline SyncPCFormatFarmLaborTeamService
    /// </summary>
    public interface ISyncPCFormatFarmLaborTeamService : ISyncService
    {
    }
}
