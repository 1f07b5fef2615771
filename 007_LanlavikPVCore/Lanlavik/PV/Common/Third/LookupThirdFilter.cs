using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupThirdFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public ThirdCategories ThirdCategories { get; set; }

        public object FarmerMode { get; set; }

        public Guid CompanyId { get; set; }

        public List<Guid> CompanyIds { get; set; }

        public Guid FarmGroupId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public object UsedActionOnly { get; set; }

        public ThirdKinds ThirdKinds { get; set; }

        public object LoadMobilePhone { get; set; }

        public object UsedInCadastralPlotOnly { get; set; }

        public List<Guid> FarmIds { get; set; }

        public bool IsUsedSpreadingUnitOnly { get; set; }

        public object FarmExternalThird { get; set; }

        public Guid HarvestYearId { get; set; }

        public string NeedsNoneLabel { get; set; }
    }
}
