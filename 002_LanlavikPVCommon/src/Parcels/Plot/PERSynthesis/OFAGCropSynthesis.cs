/*
 * Carries one farm's OFAG crop synthesis as already computed values: per-crop lines, a grouping
 * histogram, surface totals, and indicators beside their objectives. It holds no logic, so nothing
 * checks the totals against the lines.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The OFAG crop synthesis of a farm: its crop lines, histogram, totals and indicators.</summary>
    public class OFAGCropSynthesis
    {
        public int FruitTreeNumber { get; set; }

        public OFAGGroupingHistogram Histogram { get; set; }

        public decimal NotValidTOIndicator { get; set; }

        /// <summary>
        /// Null until assigned, so readers must test for null before iterating.
        /// </summary>
        public List<OFAGCropSynthesisItem> OFAGCropSynthesisItems { get; set; }

        public decimal ObjectiveTOTillageIndicator { get; set; }

        /// <summary>
        /// An int, like RealizedCropsObjective, while the TO tillage indicators are decimals.
        /// </summary>
        public int RealizedCropsIndicator { get; set; }

        public int RealizedCropsObjective { get; set; }

        public decimal RealizedTOTillageIndicator { get; set; }

        public decimal SPBRealizedSurface { get; set; }

        /// <summary>
        /// The class keeps no relation between this value and SPBRealizedSurface.
        /// </summary>
        public decimal SPBRequiredSurface { get; set; }

        public decimal TotalSAU { get; set; }

        public decimal TotalSFE { get; set; }

        public decimal TotalSPB { get; set; }

        public decimal TotalSurface { get; set; }

        public decimal TotalTA { get; set; }

        public decimal TotalTO { get; set; }

        public int VegetableFamilyNumber { get; set; }
    }
}
