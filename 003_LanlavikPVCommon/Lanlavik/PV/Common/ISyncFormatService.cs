using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Contrat du service de synchronisation des formats
    /// </summary>
    public interface ISyncFormatService : ISyncService
    {
    }
}
