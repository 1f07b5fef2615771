using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupThirdFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public ThirdCategories ThirdCategories { get; set; }

        public bool FarmerMode { get; set; }

        public Guid CompanyId { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public Guid FarmGroupId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public bool UsedActionOnly { get; set; }

        public ThirdKinds ThirdKinds { get; set; }

        public bool LoadMobilePhone { get; set; }

        public bool UsedInCadastralPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public bool IsUsedSpreadingUnitOnly { get; set; }

        public bool FarmExternalThird { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool NeedsNoneLabel { get; set; }
    }
}
