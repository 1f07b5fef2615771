using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Contrat du service SyncPrintingZoneService
    /// </summary>
    public interface ISyncPrintingZoneService : ISyncService
    {
    }
}
