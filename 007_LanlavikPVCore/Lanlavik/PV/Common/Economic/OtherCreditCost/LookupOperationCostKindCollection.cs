/*
 * An empty subclass of List<LookupOperationCostKind> that adds no members.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class LookupOperationCostKindCollection : List<LookupOperationCostKind>
    {
    }
}
