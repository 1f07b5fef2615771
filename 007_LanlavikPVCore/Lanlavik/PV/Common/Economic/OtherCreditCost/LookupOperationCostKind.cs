/*
 * A plain pair of a display Name and a Guid Id, with no logic.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    public class LookupOperationCostKind
    {
        public string Name { get; set; }

        public Guid Id { get; set; }
    }
}
