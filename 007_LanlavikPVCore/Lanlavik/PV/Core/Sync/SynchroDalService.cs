using Lanlavik.Data;
using Lanlavik.PV.Common.Database;

namespace Lanlavik.PV.Core.Sync
{
    /// <summary>
    /// Accès aux données de la synchro
    /// </summary>
    public class SynchroDalService
    {
        /// <summary>
        /// Version "sync" courante de la base (version du suivi des modifications)
        /// </summary>
        public BusinessResult<int> GetCurrentVersion()
        {
            BusinessResult<int> result = new BusinessResult<int>();
            result.Value = (int)DatabaseDalService.GetCurrentVersion(null, result);
            return result;
        }
    }
}
