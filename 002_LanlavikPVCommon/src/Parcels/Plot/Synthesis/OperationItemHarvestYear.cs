using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The operation synthesis of a harvest year: its crops, their varieties, operation kinds and operations.</summary>
    public class OperationItemHarvestYear
    {
        public Guid HarvestYearId { get; set; }

        public int YearId { get; set; }

        public List<OperationItemCrop> OperationItemCrops { get; set; }
    }
}
