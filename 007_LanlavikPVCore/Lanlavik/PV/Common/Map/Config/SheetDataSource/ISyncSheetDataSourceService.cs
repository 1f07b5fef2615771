using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common.Map.Config.SheetDataSource
{
    /// <summary>
    /// Contrat du service SyncSheetDataSourceService
    /// </summary>
    public interface ISyncSheetDataSourceService : ISyncService
    {
    }
}
