using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>What a synchronisation loads: the ids asked for and the farm groups.</summary>
    public class SyncFilter
    {
        public List<Guid> IdsToLoad { get; set; } = new List<Guid>();

        public List<Guid> FarmGroupIds { get; set; } = new List<Guid>();

        public bool HaveIdsToLoad
        {
            get { return IdsToLoad != null && IdsToLoad.Count > 0; }
        }

        public bool HaveFarmGroups
        {
            get { return FarmGroupIds != null && FarmGroupIds.Count > 0; }
        }

        public bool HaveHarvestYearIds
        {
            get { return HarvestYearIds != null && HarvestYearIds.Count > 0; }
        }

        public bool HaveLastHarvestYearId
        {
            get { return LastHarvestYearId != Guid.Empty; }
        }

        /// <summary>The map aspects of the entities are loaded too.</summary>
        public bool LoadAspect { get; set; }

        /// <summary>Only the entities visible in the lists are loaded.</summary>
        public bool OnlyVisibleInList { get; set; }

        /// <summary>The companies whose entities are loaded; null for all.</summary>
        public List<Guid> CompanyIds { get; set; }

        /// <summary>The statuses of the actions a synchronisation sends.</summary>
        public Lanlavik.PV.Common.Action.ActionStatuses ActionStatuses { get; set; }

        /// <summary>The company labors whose entities are loaded; null for all.</summary>
        public List<Guid> CompanyLaborIds { get; set; }

        public List<Guid> HarvestYearIds { get; set; }

        public bool LoadOperationEquipments { get; set; }

        public bool LoadOperationThirds { get; set; }

        public Lanlavik.PV.Common.Equipment.EquipmentInfoLevels EquipmentInfoLevels { get; set; }

        public Lanlavik.PV.Common.Third.ThirdKinds ThirdKinds { get; set; }

        /// <summary>The blocks of supply entries a synchronisation writes.</summary>
        public Lanlavik.PV.Common.Economic.Supply.SupplyEntryInfoLevel SupplyEntryInfoLevels { get; set; }

        public Guid LastHarvestYearId { get; set; }

        public bool RecognizeReferentialAssociation { get; set; }

        /// <summary>The trace plots are loaded too.</summary>
        public bool LoadTrace { get; set; }

        /// <summary>A copy of the filter with lists of its own.</summary>
        public SyncFilter Clone()
        {
            var clone = (SyncFilter)MemberwiseClone();
            clone.IdsToLoad = IdsToLoad == null ? null : new List<Guid>(IdsToLoad);
            clone.FarmGroupIds = FarmGroupIds == null ? null : new List<Guid>(FarmGroupIds);
            clone.CompanyIds = CompanyIds == null ? null : new List<Guid>(CompanyIds);
            clone.CompanyLaborIds = CompanyLaborIds == null ? null : new List<Guid>(CompanyLaborIds);
            clone.HarvestYearIds = HarvestYearIds == null ? null : new List<Guid>(HarvestYearIds);
            return clone;
        }
    }
}
