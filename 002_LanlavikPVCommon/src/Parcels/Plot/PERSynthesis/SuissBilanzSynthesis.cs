/*
 * Carries one farm's Suisse-Bilanz balance as computed values, with no logic of its own. Totals
 * for two nutrients are unnamed (decimal, decimal) tuples read through Item1 and Item2, so a
 * reader must know which slot holds which element; swapping them would still compile.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The Suisse-Bilanz nutrient balance of a farm (nitrogen and phosphorus as pairs).</summary>
    public class SuissBilanzSynthesis
    {
        /// <summary>
        /// A text label kept beside the numeric meadow yield figures.
        /// </summary>
        public string BalancedMeadowYieldLabel { get; set; }

        public decimal InternalTransfer { get; set; }

        /// <summary>
        /// Nullable, so a yield that has not been assessed reads null rather than false.
        /// </summary>
        public bool? IsMeadowYieldPositive { get; set; }

        public List<SuissBilanzSynthesisItem> Items { get; set; }

        public decimal LowEmissionSpreading { get; set; }

        public decimal NPercent { get; set; }

        public decimal NStockManureWithoutSlurry { get; set; }

        public (decimal, decimal) NutrientElement { get; set; }

        public decimal PPercent { get; set; }

        public decimal TemporaryMeadowMinimumObjective { get; set; }

        public decimal TemporaryMeadowYield { get; set; }

        public decimal TemporaryMeadowYieldObjective { get; set; }

        public decimal ToRatio { get; set; }

        public (decimal, decimal) TotalEffluent { get; set; }

        public (decimal, decimal) TotalFertilizer { get; set; }

        public decimal TotalFodderConsumption { get; set; }

        public (decimal, decimal) TotalMethanation { get; set; }

        public (decimal, decimal) TotalNormCropNeeds { get; set; }
    }
}
