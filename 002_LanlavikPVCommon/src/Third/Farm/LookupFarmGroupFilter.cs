using System;
using System.Collections.Generic;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Filter of the farm groups a lookup list offers: by ids, farms, companies, cities, the farms' identifiers, or
    /// what the user typed; groups already chosen elsewhere (AffectedFarmGroupIds) are not offered.</summary>
    public class LookupFarmGroupFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public HashSet<Guid> IdsToLoad { get; set; }

        public HashSet<Guid> SelectedKeys { get; set; }

        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> AffectedFarmGroupIds { get; set; }

        public HashSet<Guid> SyncBasketFarmGroupIds { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public List<Guid> CompanyLaborIds { get; set; }

        public List<string> CityIds { get; set; }

        public string Name { get; set; }

        public string FarmName { get; set; }

        public string FarmCode { get; set; }

        public string FarmNationalIdentification { get; set; }

        public string FarmPACIdentification { get; set; }

        /// <summary>Every group, not only those of the user's farms.</summary>
        public bool GetAllFarmGroups { get; set; }

        public bool RespectThreshold { get; set; }

        /// <summary>Whether choosing groups in the lookup checks the farms' threshold (the number of farms allowed);
        /// on unless the caller turns it off.</summary>
        public bool CanApplyFarmThreshold { get; set; } = true;

        public bool? ShowFilter { get; set; }

        public RightType? CompanyOverrideRightType { get; set; }
    }
}
