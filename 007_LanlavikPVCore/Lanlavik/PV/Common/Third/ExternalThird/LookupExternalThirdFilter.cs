using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    public class LookupExternalThirdFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public List<Guid> FarmGroupIds { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid CompanyId { get; set; }

        public bool NeedsNoneLabel { get; set; }

        public Lanlavik.PV.Common.Third.ThirdKinds ThirdKinds { get; set; }

        public bool IsUsedSpreadingUnitOnly { get; set; }

        public bool IsCompanyIncluded { get; set; }

        public bool IsFarmIncluded { get; set; }

        /// <summary>The third kinds the farms included (<see cref="IsFarmIncluded"/>) are asked under.</summary>
        public Lanlavik.PV.Common.Third.ThirdKinds FarmThirdKinds { get; set; }

        /// <summary>The external thirds already chosen (kept out of the choices offered).</summary>
        public List<Guid> AffectedIds { get; set; }

        /// <summary>The number of items loaded is limited by the threshold.</summary>
        public bool RespectThreshold { get; set; }
    }
}
