using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Parcels.Plot.OAD
{
    /// <summary>Filter of the crop-protection advice validations: the advice tool, the harvest year and the farms.</summary>
    public class OADPhytoValidatingFilter : FilterBase
    {
        public List<Guid> FarmIds { get; set; }

        /// <summary>The harvest year; none for every year.</summary>
        public Guid? HarvestYearId { get; set; }

        public OADPhytoKind? OADPhytoKind { get; set; }
    }
}
