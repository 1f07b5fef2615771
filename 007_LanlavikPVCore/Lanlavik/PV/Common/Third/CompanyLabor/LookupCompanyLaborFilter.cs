using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    public class LookupCompanyLaborFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public List<Guid> CompanyIds { get; set; }

        public bool IsAssociatedToFertiAdviceClosed { get; set; }

        public Guid HarvestYearId { get; set; }

        public object UsersOnly { get; set; }

        public object OrganizationIncluded { get; set; }

        public bool DisplayOnlyVisibleInList { get; set; }
    }
}
