/*
 * An empty subclass of List<LookupOtherCreditCostKind> that adds no members.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class LookupOtherCreditCostKindCollection : List<LookupOtherCreditCostKind>
    {
    }
}
