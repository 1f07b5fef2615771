using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class LookupOtherCreditCostKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public OtherCreditCostCategoryKind OtherCreditCostCategoryKind { get; set; }
    }
}
