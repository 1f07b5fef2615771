using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Printing.Report
{
    /// <summary>
    /// Contrat du service SyncReportStreamingService
    /// </summary>
    public interface ISyncReportStreamingService : ISyncService
    {
    }
}
