/*
 * A plain pair of an EconomicItemId and a display Name, with no logic.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class LookupOtherCreditCostKind
    {
        public Guid EconomicItemId { get; set; }

        public string Name { get; set; }
    }
}
