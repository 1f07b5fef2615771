using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    /// <summary>
    /// Service entry points that pass a null connection, so the data layer opens its own
    /// connection.
    /// </summary>
    public class MergeFarmGroupService : ServiceBase, IMergeFarmGroupService
    {
        /// <summary>
        /// Charge la liste des changements de groupe effectués depuis la dernière synchronisation.
        /// </summary>
        /// <param name="lastSyncVersion"></param>
        /// <param name="currentSyncVersion"></param>
        /// <returns></returns>
        public BusinessResult<List<MergeFarmGroupHistory>> LoadAddedMergeFarmGroupHistories(long lastSyncVersion, long currentSyncVersion)
        {
            // Returns only merge histories created within the version range, never updated or
            // deleted ones.
            return MergeFarmGroupDal.LoadAddedMergeFarmGroupHistories(lastSyncVersion, currentSyncVersion, null);
        }

        /// <summary>
        /// Ajout d'une liste de changements de troupeaux.
        /// </summary>
        /// <param name="mergeFarmGroupHistories"></param>
        /// <returns></returns>
        public BusinessResult AddMergeFarmGroupHistories(IEnumerable<MergeFarmGroupHistory> mergeFarmGroupHistories)
        {
            return MergeFarmGroupDal.AddMergeFarmGroupHistories(mergeFarmGroupHistories, null);
        }

    }
}
