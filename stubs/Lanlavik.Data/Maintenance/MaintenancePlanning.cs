// Stand-in for the maker's framework class Lanlavik.Data.Maintenance.MaintenancePlanning: a planned maintenance of the database.
using System;

namespace Lanlavik.Data.Maintenance
{
    public class MaintenancePlanning
    {
        public Guid Id { get; set; }

        public DateTime PlannedBegin { get; set; }

        public MaintenanceState State { get; set; }
    }
}
