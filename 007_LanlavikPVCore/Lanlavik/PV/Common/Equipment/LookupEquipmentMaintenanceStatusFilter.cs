using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentMaintenanceStatusFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public object LoadingDomainOffers { get; set; }

        public Guid? FarmGroupId { get; set; }
    }
}
