/*
 * Extends FilterBase with what a harvest query reads: the info levels to load, filter settings,
 * and switches for custom-only and used-only harvests.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Filter of the harvests (products harvested).</summary>
    public class HarvestFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public HarvestInfoLevels InfoLevels { get; set; }

        public HarvestFilterSettings HarvestFilterSettings { get; set; }

        public bool DisplayOnlyCustomHarvest { get; set; }

        public bool OnlyLoadUsed { get; set; }
    }
}
