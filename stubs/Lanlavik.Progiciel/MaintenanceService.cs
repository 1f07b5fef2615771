// Stand-in for the maker's framework class Lanlavik.MaintenanceService: the planned maintenances of the database, kept in this
// process; no maintenance is planned here.
using System;
using System.Collections.Concurrent;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Maintenance;
using Lanlavik.Progiciel.Data;

namespace Lanlavik
{
    public class MaintenanceService
    {
        private static readonly ConcurrentDictionary<Guid, MaintenancePlanning> _plannings = new ConcurrentDictionary<Guid, MaintenancePlanning>();

        /// <summary>The maintenance not ended yet that begins first; null when there is none.</summary>
        public BusinessResult<MaintenancePlanning> GetActiveMaintenance()
        {
            return new BusinessResult<MaintenancePlanning>
            {
                Value = _plannings.Values.Where(p => p.State != MaintenanceState.Ended).OrderBy(p => p.PlannedBegin).FirstOrDefault()
            };
        }

        public BusinessResult UpdateMaintenanceState(Guid maintenancePlanningId, MaintenanceState state)
        {
            var result = new BusinessResult();
            if (_plannings.TryGetValue(maintenancePlanningId, out MaintenancePlanning planning))
                planning.State = state;
            else
                result.AddError(FrameworkBusinessErrorKinds.TaskRef.MaintenanceNotFound, "Maintenance.NotFound");
            return result;
        }
    }
}
