/*
 * Computes yearly nitrogen and phosphorus needs for a plot's norm crops and fodders, and derives a
 * surface ratio and an internal transfer amount from them. GetTotalNormCrops runs the steps in
 * order: fodder quantities are converted to dry matter, then the meadow-type crops in
 * ExceptionCodes get quantities, with one balanced code taking up whatever fodder still has to be
 * produced. The needs of those crops and of all other crops are then computed from the quantities.
 * Quantities, needs and IsMeadowYieldPositive are written back onto the shared NormCrops and
 * Fodders lists, so later callers such as GetInternalTransferValue read the values left by that
 * run.
 */
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Fertilizing.Fodder;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    internal class NormCropCalculator
    {
        /// <summary>
        /// Per-surface quantity of the balanced code; CalculateMeadow keeps it at zero or below.
        /// </summary>
        public decimal BalancedMeadowYield { get; set; } = 0.0m;
        public decimal TemporaryMeadowSurface { get; set; } = 0.0m;
        public decimal FodderToProduce { get; set; }
        public List<PERSynthesisNormCrop> NormCrops { get; set; } = [];
        public List<PERSynthesisFodder> Fodders { get; set; } = [];
        public NormCropCode BalancedMeadowCode { get; set; } = NormCropCode.DesertedMeadow;
        /// <summary>
        /// Set by CalculatePreviousCrops or CalculateMeadow when produced yields exceed
        /// FodderToProduce. Once true, the calculator itself never resets it.
        /// </summary>
        public bool IsMeadowYieldPositive { get; set; }

        /// <summary>
        /// Order is a ranking: a code is yield-based only while some later code has surface. The
        /// last entry, DesertedMeadow, is always the fallback balanced code.
        /// </summary>
        private static readonly NormCropCode[] ExceptionCodes = [NormCropCode.TemporaryCrop, NormCropCode.Temporaryage, NormCropCode.Upland, NormCropCode.AlpinePasture, NormCropCode.Montagneule, NormCropCode.Pacage, NormCropCode.DesertedMeadow];
        /// <summary>
        /// Crops whose yields count as fodder already produced when CalculatePreviousCrops computes
        /// the remaining need.
        /// </summary>
        private static readonly NormCropCode[] PreviousCodes = [NormCropCode.Vegetable, NormCropCode.SaleFlowering, NormCropCode.SaleNursery, NormCropCode.MixedVegetableFlower, NormCropCode.MarareVegetable, NormCropCode.Marare, NormCropCode.Pea, NormCropCode.Csm, NormCropCode.Cmp];
        private static readonly NormCropCode[] OtherNormCropsToExclude = [NormCropCode.Idle, NormCropCode.OtherVegetable, NormCropCode.OtherFlower, NormCropCode.OtherNursery];

        public void CalculateMeadow()
        {
            Dictionary<NormCropCode, bool> decisions = DecideCalculationMethods();
            List<decimal> neededQuantities = [];
            TemporaryMeadowSurface = NormCrops.Where(nc => nc.Code == BalancedMeadowCode).Sum(nc => nc.Surface);
            // Stops before DesertedMeadow; that code only gets quantities through the balanced
            // block below.
            for (int i = 0; i < ExceptionCodes.Length - 1; i++)
            {
                NormCropCode code = ExceptionCodes[i];
                // Because every code decided true precedes the first false one, neededQuantities
                // is complete by the time a false code is reached.
                List<PERSynthesisNormCrop> normCrops = [.. NormCrops.Where(nc => nc.Code == code)];
                decimal totalSurface = NormCrops.Where(nc => nc.Code == code).Sum(x => x.Surface);
                foreach (PERSynthesisNormCrop normCrop in normCrops)
                {
                    // For example, with 50 still needed and one yield-based crop of -20 already
                    // recorded, a false code gets -(50 + -20) = -30, which is then shared by
                    // surface.
                    decimal yield = decisions[code] ? CalculateYield(normCrop) : -(CalculatePreviousCrops() + neededQuantities.Sum());
                    if (decisions[code] == false)
                        normCrop.Quantity = totalSurface == 0 ? 0 : yield / totalSurface * normCrop.Surface;
                    else
                    {
                        normCrop.Quantity = yield;
                        neededQuantities.Add(yield);
                    }
                }
            }

            // Leaves any positive yield from an earlier run at zero when no balanced surface
            // exists this time.
            BalancedMeadowYield = Math.Min(0.0m, BalancedMeadowYield);

            if (TemporaryMeadowSurface > 0)
            {
                // Recomputed here because CalculatePreviousCrops may also set
                // IsMeadowYieldPositive.
                decimal needs = (-(CalculatePreviousCrops() + neededQuantities.Sum()));
                if (!IsMeadowYieldPositive)
                    IsMeadowYieldPositive = needs > 0;
                // A positive need means demand exceeds supply. It is recorded in the flag above,
                // but the balanced crops are never given a positive quantity.
                needs = Math.Min(0, needs);
                // Example: needs -30 over 3 surface units gives -10 per unit, and a crop of
                // surface 3 gets -30.
                BalancedMeadowYield = needs / TemporaryMeadowSurface;
                foreach (PERSynthesisNormCrop crop in NormCrops.Where(nc => nc.Code == BalancedMeadowCode))
                {
                    crop.Quantity = needs / TemporaryMeadowSurface * crop.Surface;
                }
            }
        }

        /// <summary>
        /// A code maps to true when any later code in ExceptionCodes has positive surface. The
        /// first false entry becomes BalancedMeadowCode. Example: with surface only under
        /// TemporaryCrop and Upland, TemporaryCrop and Temporaryage are true and Upland is false,
        /// so Upland balances. With no surface at all, TemporaryCrop balances.
        /// </summary>
        internal Dictionary<NormCropCode, bool> DecideCalculationMethods()
        {
            Dictionary<NormCropCode, bool> dictionary = [];

            for (int i = 0; i < ExceptionCodes.Length - 1; i++)
            {
                NormCropCode code = ExceptionCodes[i];
                bool decision = false;
                for (int j = i + 1; j < ExceptionCodes.Length; j++)
                {
                    NormCropCode belowCode = ExceptionCodes[j];
                    if (NormCrops.Any(crop => crop.Code == belowCode && crop.Surface > 0))
                    {
                        decision = true;
                        break;
                    }
                }
                dictionary[code] = decision;
            }

            // Guarantees at least one false entry, so First below cannot throw.
            dictionary[NormCropCode.DesertedMeadow] = false;
            BalancedMeadowCode = dictionary.First(v => !v.Value).Key;

            return dictionary;
        }

        /// <summary>
        /// Negative sign marks produced quantity. A custom yield wins over the standard one, and
        /// missing yields count as 0.
        /// </summary>
        internal static decimal CalculateYield(PERSynthesisNormCrop crop)
        {
            decimal yield = crop.CustomYield ?? crop.StandardYield ?? 0;
            return -(crop.Surface * yield);
        }

        /// <summary>
        /// Returns fodder still to produce: FodderToProduce minus yields of PreviousCodes crops and
        /// minus dry-matter quantities of Fodder and FodderPermanentMeadow. Example: 100 to
        /// produce, a vegetable of surface 2 with yield 10 and fodder of 30 gives 100 - 20 - 30 =
        /// 50. The result is never negative.
        /// </summary>
        internal decimal CalculatePreviousCrops()
        {
            decimal previousCropsTotal = 0;

            foreach (NormCropCode code in PreviousCodes)
            {
                foreach (PERSynthesisNormCrop crop in NormCrops.Where(nc => nc.Code == code))
                {
                    decimal yield = crop.CustomYield ?? crop.StandardYield ?? 0;
                    previousCropsTotal += crop.Surface * yield * -1;
                }
            }

            // Relies on CalculateFodderNeeds having already converted these quantities to dry
            // matter.
            decimal totalFodders = Fodders.Where(f => f.Kind is FodderKindCode.Fodder or FodderKindCode.FodderPermanentMeadow).Sum(f => f.Quantity);
            previousCropsTotal -= totalFodders;

            decimal needs = FodderToProduce + previousCropsTotal;
            if (needs < 0)
                IsMeadowYieldPositive = true;

            needs = Math.Max(0, needs);
            return needs;
        }

        internal void CalculateNeedsMeadow()
        {
            foreach (NormCropCode code in ExceptionCodes)
            {
                foreach (PERSynthesisNormCrop normCrop in NormCrops.Where(nc => nc.Code == code))
                {
                    // Quantities are negative for produced yield, so Abs turns the rounded product
                    // into a positive need.
                    normCrop.AnnualNNeeds = System.Math.Abs(Math.Round(Math.RoundKind.Standard, normCrop.Quantity * normCrop.PlotN, 2));
                    normCrop.AnnualPNeeds = System.Math.Abs(Math.Round(Math.RoundKind.Standard, normCrop.Quantity * normCrop.PlotP, 2));
                }
            }
        }

        /// <summary>
        /// When NormCrops is null or empty it returns 0 even if meadow fodders have surface.
        /// </summary>
        public decimal GetNormCropsSurface()
        {
            if (NormCrops == null || NormCrops.Count == 0) return 0.0m;

            decimal total = NormCrops.Where(x => x.Code != NormCropCode.ArtichokePlanting && x.PVPlotKind == PVPlotKinds.Pv).Sum(x => x.Surface);
            decimal fodders = Fodders.Where(x => x.Kind == FodderKindCode.PermanentMeadow || x.Kind == FodderKindCode.TemporaryMeadow).Sum(x => x.Surface);

            return total + fodders;
        }

        public void ComputeNormCrops()
        {
            // ExceptionCodes crops are skipped because CalculateNeedsMeadow already set their
            // needs from meadow quantities.
            foreach (PERSynthesisNormCrop normCrop in NormCrops.Where(x => !ExceptionCodes.Contains(x.Code)))
            {
                (decimal nNeeds, decimal pneeds) = CalculateNeeds(normCrop);
                normCrop.AnnualNNeeds = nNeeds;
                normCrop.AnnualPNeeds = pneeds;
            }
        }

        /// <summary>
        /// Crops that are neither vegetable-like nor field or special crops get zero needs.
        /// </summary>
        internal static (decimal NNeeds, decimal PNeeds) CalculateNeeds(PERSynthesisNormCrop normCrop)
        {
            if (IsVegetableOrEligibleOther(normCrop))
                return CalculateVegetableNeeds(normCrop);
            else if (IsFieldCropOrSpecialCrop(normCrop))
                return CalculateFieldCropNeeds(normCrop);
            else
                return new(0, 0);
        }

        internal static bool IsVegetableOrEligibleOther(PERSynthesisNormCrop normCrop)
        {
            return normCrop.NormCropKind == NormCropKinds.Vegetable
                || (normCrop.NormCropKind == NormCropKinds.Other && !OtherNormCropsToExclude.Contains(normCrop.Code));
        }

        internal static bool IsFieldCropOrSpecialCrop(PERSynthesisNormCrop normCrop)
        {
            // Csm is eligible here but does not get the yield-scaled N formula in IsSpecialNCrop.
            NormCropCode[] specialCodes = [NormCropCode.Pea, NormCropCode.Marare, NormCropCode.Cmp, NormCropCode.Csm];
            return normCrop.NormCropKind == NormCropKinds.Grain || specialCodes.Contains(normCrop.Code);
        }

        internal static (decimal NNeeds, decimal PNeeds) CalculateVegetableNeeds(PERSynthesisNormCrop normCrop)
        {
            // Pumpkin uses a fixed 40 P per surface unit and no N. Artichoke planting skips the P
            // correction and leaves Quantity unchanged.
            if (normCrop.Code == NormCropCode.Pumpkin)
                return new (0, normCrop.Surface * 40);
            else if (normCrop.Code == NormCropCode.ArtichokePlanting)
                return new (normCrop.Surface * normCrop.PlotN, normCrop.Surface * normCrop.PlotP);
            else
            {
                decimal nNeeds = normCrop.Surface * normCrop.PlotN;
                decimal pCorrection = normCrop.PCorrection ?? 1;
                // Example: surface 2, PlotN 5, PlotP 3 and PCorrection 0.5 give N 10 and P 3. A
                // missing correction counts as 1.
                decimal pNeeds = normCrop.Surface * normCrop.PlotP * pCorrection;
                normCrop.Quantity = normCrop.Surface * (normCrop.CustomYield ?? normCrop.StandardYield ?? 0) * -1;
                return new (nNeeds, pNeeds);
            }
        }

        internal static (decimal NNeeds, decimal PNeeds) CalculateFieldCropNeeds(PERSynthesisNormCrop normCrop)
        {
            // The cast makes the chain fall back to StandardYieldNormCrop when both nullable
            // yields are missing.
            decimal yieldToUse = normCrop.CustomYield ?? (decimal?)normCrop.StandardYield ?? normCrop.StandardYieldNormCrop;
            // Only Marare, Cmp and Pea scale N by yield. Other crops use surface times PlotN.
            decimal nNeeds = IsSpecialNCrop(normCrop) ? (normCrop.Surface * normCrop.PlotN * yieldToUse) : (normCrop.Surface * normCrop.PlotN);
            decimal pNeeds = CalculateFieldCropPNeeds(normCrop, yieldToUse);
            normCrop.Quantity = yieldToUse * normCrop.Surface * -1;
            return (nNeeds, pNeeds);
        }

        internal static bool IsSpecialNCrop(PERSynthesisNormCrop normCrop) => normCrop.Code is NormCropCode.Marare or NormCropCode.Cmp or NormCropCode.Pea;

        internal static decimal CalculateFieldCropPNeeds(PERSynthesisNormCrop normCrop, decimal yieldToUse)
        {
            // Pastures need no P, and sunflower and flower fields use P per surface. Each branch's
            // Quantity matches the value set by the caller afterwards.
            if (normCrop.Code is NormCropCode.WallowPasture or NormCropCode.Pasture)
            {
                normCrop.Quantity = yieldToUse * normCrop.Surface * -1;
                return 0;
            }
            else if (normCrop.Code is NormCropCode.Sunflower or NormCropCode.FlowerFields)
            {
                normCrop.Quantity = yieldToUse * normCrop.Surface * -1;
                return normCrop.Surface * normCrop.PlotP;
            }
            else
            {
                return normCrop.Surface * yieldToUse * normCrop.PlotP;
            }
        }

        /// <summary>
        /// Replaces each Fodder or FodderPermanentMeadow Quantity with its dry-matter amount, where
        /// DryMatter is a percentage. Running it again on the same list would scale those
        /// quantities again.
        /// </summary>
        internal void CalculateFodderNeeds()
        {
            foreach (PERSynthesisFodder fodder in Fodders)
            {
                decimal quantity = fodder.Quantity;
                if (fodder.Kind == FodderKindCode.FodderPermanentMeadow || fodder.Kind == FodderKindCode.Fodder)
                    quantity = quantity * fodder.DryMatter / 100;
                fodder.AnnualNNeeds = quantity * fodder.N;
                fodder.AnnualPNeeds = quantity * fodder.P;
                fodder.Quantity = quantity;
            }
        }

        /// <summary>
        /// The order matters: dry-matter conversion feeds CalculateMeadow, and meadow quantities
        /// feed CalculateNeedsMeadow. ComputeNormCrops also sets Quantity on the remaining crops.
        /// </summary>
        public (decimal NNeeds, decimal PNeeds) GetTotalNormCrops()
        {
            CalculateFodderNeeds();
            CalculateMeadow();
            CalculateNeedsMeadow();
            ComputeNormCrops();
            decimal totalFodderN = Fodders.Sum(f => f.AnnualNNeeds);
            decimal totalFodderP = Fodders.Sum(f => f.AnnualPNeeds);
            decimal totalCropN = NormCrops.Sum(x => x.AnnualNNeeds);
            decimal totalCropP = NormCrops.Sum(x => x.AnnualPNeeds);
            return (totalCropN + totalFodderN, totalCropP + totalFodderP);
        }

        /// <summary>
        /// Share of qualifying Pv surface (grain except the excluded codes, all vegetables, and the
        /// listed other codes) in GetNormCropsSurface. Example: 6 grain plus 2 vegetable over 20
        /// gives 0.4. A zero denominator returns 0.
        /// </summary>
        public decimal ComputeTOFromNormCrops()
        {
            NormCropCode[] codesToExcludeFromTO = [NormCropCode.Cmp, NormCropCode.Csm, NormCropCode.MarareVegetable];
            NormCropCode[] codesOthersToInclude = [NormCropCode.Pumpkin, NormCropCode.Idle, NormCropCode.OtherVegetable, NormCropCode.OtherNursery, NormCropCode.OtherFlower];

            decimal total = NormCrops.
                            Where(x => !codesToExcludeFromTO.Contains(x.Code) && x.NormCropKind == NormCropKinds.Grain && x.PVPlotKind == PVPlotKinds.Pv).
                            Sum(x => x.Surface);

            total += NormCrops.
                     Where(x => x.NormCropKind == NormCropKinds.Vegetable && x.PVPlotKind == PVPlotKinds.Pv).
                     Sum(x => x.Surface);

            total += NormCrops.
                     Where(x => x.NormCropKind == NormCropKinds.Other && codesOthersToInclude.Contains(x.Code) && x.PVPlotKind == PVPlotKinds.Pv).
                     Sum(x => x.Surface);

            decimal normCropSurface = GetNormCropsSurface();
            decimal result = 0;

            if (normCropSurface > 0)
                result = total / normCropSurface;

            return result;
        }

        /// <summary>
        /// Reads Quantity values left by CalculateMeadow, which are negative for produced yield, so
        /// the sum is negated. Example: FodderToProduce 400, quantities -150 and -50 and 20
        /// firewood give min(100, 180) = 100.
        /// </summary>
        public decimal GetInternalTransferValue()
        {
            decimal validatedValue = 0;

            decimal totalReception = NormCrops.Where(x => x.Code == NormCropCode.Temporaryage).Sum(x => x.Quantity);
            decimal totalInformationOnly = NormCrops.Where(x => x.Code == NormCropCode.TemporaryCrop).Sum(x => x.Quantity);
            decimal totalFirewood = Fodders.Where(x => x.Kind == FodderKindCode.Firewood && x.Code == FodderCode.FuelChip).Sum(x => x.Quantity);
            decimal balance = Math.Min(FodderToProduce / 4, (totalReception + totalInformationOnly) * -1 - totalFirewood);

            // A balance of zero or below yields 0.
            if (balance > 0)
                validatedValue = balance > FodderToProduce ? FodderToProduce : balance;

            return validatedValue;
        }
    }
}
