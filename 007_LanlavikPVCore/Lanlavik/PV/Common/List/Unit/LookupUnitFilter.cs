using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class LookupUnitFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public string CodeToLoad { get; set; }

        public object UnitUsageKinds { get; set; }

        public List<Guid> Ids { get; set; }

        public List<Guid> DefaultFilterSettings { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public bool ShowVisible { get; set; }

        public bool ShowHidden { get; set; }

        public object UnitVisibility { get; set; }

        public object UnitKinds { get; set; }

        public HashSet<Guid> PlotIds { get; set; }

        public List<Guid> IdsToDisplay { get; set; }

        public Guid AnalysisDataId { get; set; }

        public bool HasFooterNotifier { get; set; }

        public object CropInfoLevels { get; set; }

        public bool DisplayAllOnList { get; set; }

        public object SupplyKinds { get; set; }

        public Guid CurrentHarvestYearId { get; set; }

        public Guid FarmGroupId { get; set; }

        public List<Guid> AffectedSupplyIds { get; set; }

        public bool CanCreateUserDataFromReferential { get; set; }

        public bool IsUsedSorted { get; set; }

        public object FilterValueMinLength { get; set; }

        public object SupplyCategoriesToDisplay { get; set; }

        public object SupplyKindsToDisplay { get; set; }

        public object DataKindsToDisplay { get; set; }

        public string InseeCode { get; set; }
    }
}
