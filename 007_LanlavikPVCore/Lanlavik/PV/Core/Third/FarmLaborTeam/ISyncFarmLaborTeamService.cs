using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    /// <summary>
    /// Contrat du service SyncFarmLaborTeamService
    /// </summary>
    public interface ISyncFarmLaborTeamService : ISyncService
    {
    }
}
