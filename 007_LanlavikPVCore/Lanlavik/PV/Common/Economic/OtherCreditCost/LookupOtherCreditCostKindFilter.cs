/*
 * A LookupFilterBase<Guid> that adds one criterion, the OtherCreditCostCategoryKind to filter by.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class LookupOtherCreditCostKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public OtherCreditCostCategoryKind OtherCreditCostCategoryKind { get; set; }
    }
}
