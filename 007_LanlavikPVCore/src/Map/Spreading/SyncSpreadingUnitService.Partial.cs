/*
 * Supplies the SQL used to sync spreading units: a join from PV.SpreadingUnit to PV.Farm on both
 * farm and domain ids, and per-sync-version filter queries built against PV.Farm.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
	/// SyncSpreadingUnitService
    /// </summary>
    public partial class SyncSpreadingUnitService 
    {
        #region Methods
        public static string AddJoinCTTable(SyncContext syncContext)
        {
            return @"
INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.SpreadingUnit.FarmId AND PV.Farm.DomainId = PV.SpreadingUnit.DomainId)";
        }

        public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
        {
            return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
        }
        #endregion
    }
}
