using System;
using System.Collections.Generic;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>Filter of the farms a lookup list offers: by ids, groups, companies, cities, identifiers, specifications, or
    /// what the user typed.</summary>
    public class LookupFarmFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LookupFarmFilter()
        {
        }

        /// <summary>A filter of the farms whose ids are given (the farms of the spreading units, print zones or causes
        /// a map legend or tool shows).</summary>
        public LookupFarmFilter(IEnumerable<Guid> farmIds)
        {
            IdsToLoad = new HashSet<Guid>(farmIds);
        }

        public HashSet<Guid> IdsToLoad { get; set; }

        public HashSet<Guid> SelectedKeys { get; set; }

        /// <summary>The kinds of data of the farms asked for.</summary>
        public DataKinds DataKinds { get; set; }

        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        /// <summary>Groups of the synchronisation basket the farms are taken from.</summary>
        public HashSet<Guid> SyncBasketFarmGroupIds { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public List<Guid> CompanyLaborIds { get; set; }

        public List<string> CityIds { get; set; }

        public List<Guid> SpecificationIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public string Name { get; set; }

        public string FarmGroupName { get; set; }

        public string NationalIdentification { get; set; }

        public string PACIdentification { get; set; }

        public string Code { get; set; }

        public bool? ShowFilter { get; set; }

        public RightType? CompanyOverrideRightType { get; set; }

        public bool RespectThreshold { get; set; }

        /// <summary>A farm the list leaves out (the farm being edited).</summary>
        public Guid? ExcludedFarmId { get; set; }
    

        /// <summary>Most items the lookup's extended selection may hold; null for no limit.</summary>
        public int? FilterExtendedSelectionCountMax { get; set; }
    }
}
