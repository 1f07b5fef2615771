/*
 * Carries one farm's PLVH balance as computed figures: fodder consumptions, productions, purchases
 * and sales, percentage shares with an objective, and lists of per-item needs and contributions.
 * All values are plain numbers with no arithmetic here, so nothing ensures that totals match their
 * parts.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The PLVH (grassland and dairy) balance of a farm: consumptions, productions, shares and compliance.</summary>
    public class PLVHSynthesis
    {
        public decimal CoarseFodderConso { get; set; }

        public decimal ConcentrateConso { get; set; }

        public decimal ConcentratePercent { get; set; }

        public decimal ConservationLossFodder { get; set; }

        public decimal DryMatterMarginErrorFodder { get; set; }

        public decimal FodderConso { get; set; }

        public decimal GrassConso { get; set; }

        /// <summary>
        /// Nullable, so a balance can be left without a verdict; null is distinct from false.
        /// </summary>
        public bool? IsPLVHCompliant { get; set; }

        public decimal MeadowFodderProduction { get; set; }

        public decimal MeadowPercent { get; set; }

        /// <summary>
        /// An int, while MeadowPercent is a decimal, so comparing the two mixes types.
        /// </summary>
        public int MeadowPercentObjective { get; set; }

        public decimal OtherFodderProduction { get; set; }

        public decimal OutForageAreaFodder { get; set; }

        /// <summary>
        /// The name is singular although it holds a list, unlike PLVHSynthesisNeedsItems; both
        /// lists stay null until assigned.
        /// </summary>
        public List<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesisContributionsItem> PLVHSynthesisContributionsItem { get; set; }

        public List<Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PLVHSynthesisNeedsItem> PLVHSynthesisNeedsItems { get; set; }

        public decimal PurchasedAgroFodder { get; set; }

        public decimal PurchasedMeadowFodder { get; set; }

        public decimal PurchasedOtherFodder { get; set; }

        public decimal SoldMeadowFodder { get; set; }

        public decimal SoldOtherFodder { get; set; }

        public decimal SubProductsPercent { get; set; }

        public decimal SummeringConcentrateConso { get; set; }

        public decimal SummeringFodderConso { get; set; }

        /// <summary>
        /// Stored as given; the class does not derive it from the individual consumptions.
        /// </summary>
        public decimal TotalCoarseConso { get; set; }

        public decimal TotalFodderProduction { get; set; }
    }
}
