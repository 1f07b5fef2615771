using System;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>Filter of the operation cost kind lookup (the list is loaded whole).</summary>
    public class LookupOperationCostKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
