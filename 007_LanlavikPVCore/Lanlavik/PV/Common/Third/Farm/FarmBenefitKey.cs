/*
 * Composite key of a farm benefit made from a farm Guid, an int benefit kind and a harvest year
 * Guid.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class FarmBenefitKey
    {
        public Guid FarmId { get; set; }

        public int BenefitKindId { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}
