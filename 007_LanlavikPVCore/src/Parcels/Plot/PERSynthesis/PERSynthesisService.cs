/*
 * Builds a farm's PER cockpit for one harvest year and farm. Every input set is loaded through the
 * data-access service, then turned into an OFAG crop synthesis, a SuissBilanz nutrient balance and
 * a PLVH fodder balance, with each step's messages merged into one BusinessResult. Static helpers
 * compute per-animal fodder consumption and N/P production, nitrogen stocks, deductions, and
 * effluent, methanation and fertilizer totals. FinalEvaluation and ComputePLVHFinalEvaluation turn
 * totals already stored on a synthesis into rounded, labelled rows and percentages. Several
 * helpers write results back onto the objects they receive (annual production, N stocks, IsSFE),
 * so later steps depend on earlier ones having run first.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = Lanlavik.Math;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    public partial class PERSynthesisService : ServiceBase, IPERSynthesisService
    {
        /// <summary>
        /// Every loader call in LoadAllData goes through this field; it is set once in the
        /// constructor.
        /// </summary>
        private readonly IPERSynthesisDalService _perSynthesisDalService;
        /// <summary>
        /// The parameterless constructor builds the concrete PERSynthesisDalService; the other
        /// constructor accepts any IPERSynthesisDalService implementation instead.
        /// </summary>
        public PERSynthesisService() : this(new PERSynthesisDalService())
        {
        }

        /// <summary>
        /// The service is stored as given; no null check is made here.
        /// </summary>
        public PERSynthesisService(IPERSynthesisDalService perSynthesisDalService)
        {
            _perSynthesisDalService = perSynthesisDalService;
        }


        /// <summary>
        /// Loads every data set, then builds the three syntheses and combines them into one
        /// CockpitPER. The Value is set only when loading and all three computations succeed;
        /// otherwise the caller gets the merged messages with no value.
        /// </summary>
        public BusinessResult<CockpitPER> ComputeCockpitPER(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<CockpitPER> output = new BusinessResult<CockpitPER>();

            //LOAD DATA
            BusinessResult<PERSynthesisDataSet> resultData = LoadAllData(harvestYearId, farmId);
            // Merging first means load errors and warnings reach the caller even when the method
            // stops right after.
            output.Merge(resultData);

            // Returns early so that no synthesis is computed from a partially loaded data set.
            if (!resultData.IsSuccess)
            {
                return output;
            }

            var data = resultData.Value;

            // All three syntheses are computed before success is checked, so one call reports the
            // messages from every failing part.
            BusinessResult<OFAGCropSynthesis> resultCrops = GetOFAGCropSynthesis(data.OFAGData.OFAGCropSynthesisItems, data.OFAGData.VegetableFamilyNumber, data.OFAGData.FruitTreeNumber);
            output.Merge(resultCrops);

            BusinessResult<SuissBilanzSynthesis> resultSuissBilanz = GetSuissBilanzSynthesis(data);
            output.Merge(resultSuissBilanz);

            BusinessResult<PLVHSynthesis> resultPLVH = GetPLVHSynthesis(data);
            output.Merge(resultPLVH);

            // If any of the three results failed, the cockpit is not assembled and only the merged
            // messages are returned.
            if (!output.IsSuccess)
            {
                return output;
            }

            output.Value = new CockpitPER
            {
                OFAGCropSynthesis = resultCrops.Value,
                SuissBilanzSynthesis = resultSuissBilanz.Value,
                PLVHSynthesis = resultPLVH.Value
            };

            return output;
        }

        /// <summary>
        /// Calls each loader in turn and merges each result. A failing load does not stop the later
        /// loads. The returned Value is always a data set, and a property may be null or default
        /// when its own load failed.
        /// </summary>
        public BusinessResult<PERSynthesisDataSet> LoadAllData(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<PERSynthesisDataSet> businessResult = new BusinessResult<PERSynthesisDataSet>();
            PERSynthesisDataSet resultData = new PERSynthesisDataSet();

            BusinessResult<OFAGCropSynthesis> resultOFAG = _perSynthesisDalService.LoadOFAGData(harvestYearId, farmId);
            businessResult.Merge(resultOFAG);
            resultData.OFAGData = resultOFAG.Value;

            BusinessResult<int> resultFruitTree = _perSynthesisDalService.LoadFruitTreeNumber(harvestYearId, farmId);
            businessResult.Merge(resultFruitTree);

            // The fruit tree count is stored on the OFAG data, so it is dropped when the OFAG load
            // returned no value.
            if (resultData.OFAGData != null)
                resultData.OFAGData.FruitTreeNumber = resultFruitTree.Value;

            BusinessResult<List<PERSynthesisAnimalItem>> resultAnimal =  _perSynthesisDalService.LoadAnimalData(harvestYearId, farmId);
            businessResult.Merge(resultAnimal);
            resultData.AnimalData = resultAnimal.Value;

            BusinessResult<List<PERSynthesisEffluentStock>> resultEffl = _perSynthesisDalService.LoadEffluentStocks(harvestYearId, farmId);
            businessResult.Merge(resultEffl);
            resultData.Effluents = resultEffl.Value;

            BusinessResult<List<PERSynthesisNormCrop>> resultNormCrops = _perSynthesisDalService.LoadNormCrops(harvestYearId, farmId);
            businessResult.Merge(resultNormCrops);
            resultData.NormCrops = resultNormCrops.Value;

            BusinessResult<List<PERSynthesisFodder>> resultFodder =  _perSynthesisDalService.LoadFodder(harvestYearId, farmId);
            businessResult.Merge(resultFodder);
            resultData.FodderData = resultFodder.Value;

            BusinessResult<List<PERSynthesisFertilizer>> resultFert =  _perSynthesisDalService.LoadFertilizer(harvestYearId, farmId);
            businessResult.Merge(resultFert);
            resultData.Fertilizers = resultFert.Value;

            BusinessResult<PERSynthesisTechEpand> resultTech =  _perSynthesisDalService.LoadTechEpand(harvestYearId, farmId);
            businessResult.Merge(resultTech);
            resultData.TechEpandData = resultTech.Value;

            BusinessResult<PERSynthesisFarmPER> resultFarm =  _perSynthesisDalService.LoadFarmPER(harvestYearId, farmId);
            businessResult.Merge(resultFarm);
            resultData.FarmPER = resultFarm.Value;

            BusinessResult<List<PERSynthesisMethanation>> resultMetha =  _perSynthesisDalService.LoadMethanation(harvestYearId, farmId);
            businessResult.Merge(resultMetha);
            resultData.Methanation = resultMetha.Value;

            // The data set is attached even when some merges carried errors, so callers must check
            // IsSuccess before using it.
            businessResult.Value = resultData;
            return businessResult;
        }

        /// <summary>
        /// Builds the crop synthesis from the per-plot rows. With null or empty rows, an empty
        /// OFAGCropSynthesis with default totals and indicators is returned. The indicators are
        /// computed from the raw rows before those rows are collapsed per crop name.
        /// </summary>
        public BusinessResult<OFAGCropSynthesis> GetOFAGCropSynthesis(List<OFAGCropSynthesisItem> data, int vegetableFamilyNumber, int fruitTreeNumber)
        {
            var output = new BusinessResult<OFAGCropSynthesis>();
            OFAGCropSynthesis value = new OFAGCropSynthesis();

            if (data != null && data.Count > 0)
            {
                // The histogram, SPB, TO and realized-crop indicators all read the unmerged rows,
                // so one crop name can contribute through several plots.
                value.Histogram = GetOFAGGroupingHistogram(data);
                (decimal spbRequired, decimal spbRealized) = ComputeSPBIndicators(data, fruitTreeNumber);
                value.SPBRequiredSurface = spbRequired;
                value.SPBRealizedSurface = spbRealized;

                var (objectiveTO, realizedTO) = ComputeTOTillage(data);
                value.ObjectiveTOTillageIndicator = objectiveTO;
                value.RealizedTOTillageIndicator = realizedTO;
                value.NotValidTOIndicator = ComputeNotValidTOSurface(data);

                value.RealizedCropsIndicator = PERSynthesisService.GetOFAGRealizedCropsIndicator(data, vegetableFamilyNumber);

                // Collapses rows per crop name. Surface counts each MainPlotId once by taking its
                // first row, while MinSPESurface adds up every row. Example: rows (plot1, 2),
                // (plot1, 2), (plot2, 3) for one name give Surface 5.
                var synthesis = data
                    .GroupBy(p => p.Name)
                    .Select(g => new OFAGCropSynthesisItem
                    {
                        Name = g.Key,
                        Code = g.First().Code,
                        Surface = g.GroupBy(x => x.MainPlotId).Sum(plotGroup => plotGroup.First().Surface),
                        IsSAU = g.First().IsSAU,
                        IsTO = g.First().IsTO,
                        IsSPB = g.First().IsSPB,
                        IsSFE = g.First().IsSFE,
                        IsTA = g.First().IsTA,
                        MinSPESurface = g.Sum(p => p.MinSPESurface),
                        UseCategory = g.First().UseCategory,
                        Grouping = g.First().Grouping
                    })
                    .OrderBy(x => x.Code)
                    .ToList();

                value.OFAGCropSynthesisItems = synthesis;

                // Each total sums the merged items whose flag is set, so a crop counts in several
                // totals when several flags are true.
                value.TotalSurface = value.OFAGCropSynthesisItems.Sum(x => x.Surface);
                value.TotalSAU = value.OFAGCropSynthesisItems.Where(x => x.IsSAU).Sum(x => x.Surface);
                value.TotalTO = value.OFAGCropSynthesisItems.Where(x => x.IsTO).Sum(x => x.Surface);
                value.TotalTA = value.OFAGCropSynthesisItems.Where(x => x.IsTA).Sum(x => x.Surface);
                value.TotalSPB = value.OFAGCropSynthesisItems.Where(x => x.IsSPB).Sum(x => x.Surface);
                // Computed last because ComputeSFEValue clears IsSFE on some of the merged items
                // it receives.
                value.TotalSFE = ComputeSFEValue(value.OFAGCropSynthesisItems);
            }

            output.Value = value;
            return output;
        }

        /// <summary>
        /// Returns the total Surface minus MinSPESurface over items whose IsSFE is true, with null
        /// treated as false. It then sets IsSFE to null on every counted item with a positive
        /// MinSPESurface, which changes the caller's list. Example: Surface 10 and MinSPESurface 2
        /// add 8, and that item's IsSFE becomes null.
        /// </summary>
        public static decimal ComputeSFEValue(List<OFAGCropSynthesisItem> items)
        {
            // Compute total SFE
            decimal totalSFE = items
                .Where(item => item.IsSFE.GetValueOrDefault())
                .Sum(item => item.Surface - item.MinSPESurface);

            // Clear the IsSFE property for items that meet the criteria
            items
                .Where(b => b.MinSPESurface > 0 && b.IsSFE.GetValueOrDefault())
                .ToList()
                .ForEach(item => item.IsSFE = null);

            // The total is taken before the flags are cleared, so items cleared in this call are
            // still counted once.
            return totalSFE;
        }

        /// <summary>
        /// Counts realized crops from arable (IsTA) rows. Each grouping's share of the arable
        /// surface, in percent, counts 1 when it rounds to 10 or more. Smaller shares are pooled
        /// into a complementary share that counts 1 per full 10. The excluded groupings and market
        /// gardening are handled separately.
        /// </summary>
        public static int GetOFAGRealizedCropsIndicator(List<OFAGCropSynthesisItem> data, int vegetableFamilyNumber)
        {
            // Validate the input
            if (data == null || data.Count == 0)
                return 0;

            // Initialize the count to 0
            int count = 0;

            // Define the list of groupings counted apart
            var groupingToExclude = new HashSet<OFAGGroupings>
            {
                OFAGGroupings.Fallow,
                OFAGGroupings.LegumeForeCropsAndGreenManure,
                OFAGGroupings.IndustrialCrops
            };

            // Group the data by grouping, ignoring undefined groupings
            var synthesis = data
                .Where(x => x.IsTA && x.Grouping != 0)
                .GroupBy(p => p.Grouping)
                .Select(g => new OFAGCropSynthesisItem
                {
                    Grouping = g.Key,
                    Surface = g.Sum(x => x.Surface),
                    UseCategory = g.First().UseCategory,
                    IsTA = g.First().IsTA,
                })
                .ToList();

            // Rows whose Grouping is Undefined are appended one by one, so each is tested as its
            // own crop rather than merged with the others.
            synthesis.AddRange(data.Where(x => x.IsTA && x.Grouping == OFAGGroupings.Undefined));

            // The percentages use the surface of the grouped and appended items only.
            decimal totalSurface = synthesis.Sum(x => x.Surface);

            // Without a positive surface no ratio can be formed, so the indicator is 0.
            if (totalSurface <= 0.0M)
                return 0;

            decimal legumineuseSurface = 0;
            decimal maraichageSurface = 0;
            decimal complementaire = 0.0M;
            foreach (OFAGCropSynthesisItem item in synthesis)
            {
                // Share of the arable surface in percent. Example: 30 out of 200 gives 15.
                decimal ratio = item.Surface / totalSurface * 100;

                // Market gardening is only accumulated here and evaluated after the loop, because
                // its count depends on vegetableFamilyNumber.
                if (item.Grouping == OFAGGroupings.MarketGardening)
                {
                    maraichageSurface += ratio;
                    continue;
                }

                // The three groupings in groupingToExclude are pooled together into
                // legumineuseSurface and evaluated after the loop.
                if (groupingToExclude.Contains(item.Grouping))
                {
                    legumineuseSurface += ratio;
                    continue;
                }

                // The threshold is tested on the ratio rounded to 2 decimals, and the rounded
                // value is what gets pooled when it falls below 10.
                var roundedRatio = Math.Round(Math.RoundKind.Standard, ratio, 2);
                if (roundedRatio >= 10)
                {
                    count += 1;
                    continue;
                }

                complementaire += roundedRatio;
            }

            // A pooled share below 10 counts nothing on its own and is moved into the
            // complementary pool.
            if (legumineuseSurface < 10)
            {
                complementaire += Math.Round(Math.RoundKind.Standard, legumineuseSurface, 2);
                legumineuseSurface = 0;
            }

            if (maraichageSurface < 10)
            {
                complementaire += Math.Round(Math.RoundKind.Standard, maraichageSurface, 2);
                maraichageSurface = 0;
            }

            // The cast applies before the division, so this is integer division: a complementary
            // pool of 25.4 gives 25 / 10 = 2.
            count += (int)complementaire / 10;
            // The pooled excluded groupings give 1 per full 10 percent, capped at 3. Example: 34
            // percent gives 3.
            count += Math.Min(3, (int)(legumineuseSurface / 10));

            // With two or more vegetable families, market gardening counts 1 per full 10 percent,
            // capped at 3; otherwise it counts at most 1. Trace with 50, 30, 5 (fallow) and 15
            // (market gardening): 1 + 1, fallow 5 goes to the pool (0), market gardening with 2
            // families gives 1, so the result is 3.
            count += vegetableFamilyNumber >= 2 ? Math.Min(3, (int)(maraichageSurface / 10)) : 
                Math.Round(Math.RoundKind.Standard, maraichageSurface, 2) >= 10 ? 1 : 0;

            return count;
        }

        /// <summary>
        /// Returns the surface of TO plots, each MainPlotId counted once by its first row, minus
        /// the surface of those plots where at least one row passes IsValidTOItem. The result is
        /// never negative. Null or empty input gives 0.
        /// </summary>
        public static decimal ComputeNotValidTOSurface(List<OFAGCropSynthesisItem> items)
        {
            if (items == null || items.Count <= 0)
            {
                return 0;
            }

            // Grouping by MainPlotId keeps a plot with several rows from adding its surface more
            // than once.
            IEnumerable<IGrouping<Guid, OFAGCropSynthesisItem>> resultGroup = items.Where((OFAGCropSynthesisItem x) => x.IsTO).GroupBy((OFAGCropSynthesisItem x) => x.MainPlotId);
            decimal totalTOToDate = resultGroup.Sum((IGrouping<Guid, OFAGCropSynthesisItem> g) => g.First().Surface);
            // A plot is subtracted as soon as any one of its rows passes IsValidTOItem.
            decimal notValidTOToDate = resultGroup.Where((IGrouping<Guid, OFAGCropSynthesisItem> g) => g.Any((OFAGCropSynthesisItem item) => IsValidTOItem(item))).Sum((IGrouping<Guid, OFAGCropSynthesisItem> g) => g.First().Surface);
            return Math.Max(0, totalTOToDate - notValidTOToDate);
        }

        /// <summary>
        /// Decides from the previous-year harvest date and the sowing dates whether a row passes.
        /// Both reference points come from the harvest's own calendar year: 31 August at midnight
        /// UTC and 31 December at 23:59:59 UTC. A row without a previous-year harvest date never
        /// passes.
        /// </summary>
        private static bool IsValidTOItem(OFAGCropSynthesisItem item)
        {
            if (!item.HarvestingDatePreviousYear.HasValue)
            {
                return false;
            }

            int year = item.HarvestingDatePreviousYear.Value.Year;
            DateTime dateTime = new DateTime(year, 8, 31, 0, 0, 0, DateTimeKind.Utc);
            DateTime dateTime2 = new DateTime(year, 12, 31, 23, 59, 59, DateTimeKind.Utc);
            // A harvest later than the 31 August reference passes without looking at any sowing
            // date.
            if (DateHelper.IsGreaterThan(item.HarvestingDatePreviousYear.Value, dateTime))
            {
                return true;
            }

            // For a harvest on or before 31 August, any one of the following sowing patterns is
            // enough.
            if (DateHelper.IsLessThanOrEqualTo(item.HarvestingDatePreviousYear.Value, dateTime))
            {
                // The main crop was sown before the end of that calendar year.
                if (item.SowingDate.HasValue && DateHelper.IsLessThan(item.SowingDate.Value, dateTime2))
                {
                    return true;
                }

                // The main sowing fell after the year-end reference, but a CIP was sown before it.
                if (item.SowingDate.HasValue && DateHelper.IsGreaterThan(item.SowingDate.Value, dateTime2) && item.HasCIP && item.CIPSowingDate.HasValue && DateHelper.IsLessThan(item.CIPSowingDate.Value, dateTime2))
                {
                    return true;
                }

                // A secondary crop sown before 31 August and harvested after it covers the
                // reference date.
                if (item.SecondarySowingDate.HasValue && item.SecondaryHarvestingDate.HasValue && DateHelper.IsLessThan(item.SecondarySowingDate.Value, dateTime) && DateHelper.IsGreaterThan(item.SecondaryHarvestingDate.Value, dateTime))
                {
                    return true;
                }

                // A secondary crop sown after 31 August passes whatever its harvest date.
                if (item.SecondarySowingDate.HasValue && DateHelper.IsGreaterThan(item.SecondarySowingDate.Value, dateTime))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the dry matter to produce: ration consumption plus the conservation-loss and
        /// margin-of-error percentages of that ration. Purchased and self-consumed fodder come back
        /// negative from their helpers, so they reduce the ration, while sold fodder raises it.
        /// </summary>
        public static decimal GetFodderToProduce(List<PERSynthesisFodder> fodderData, PERSynthesisFarmPER farmPERData, decimal totalFodderConsumption)
        {
            if (fodderData == null || farmPERData == null)
                return 0;

            decimal sold = GetSoldFodder(fodderData);
            decimal purchasedFodder = GetPurchasedFodder(fodderData);
            decimal sf = GetSFFodder(fodderData);
            // Example: consumption 100, purchased 20 (−20), sold 10, self-consumption 0 gives 90.
            // With 10 % loss and 5 % margin this becomes 90 + 9 + 4.5 = 103.5.
            decimal rationConso = totalFodderConsumption + purchasedFodder + sold + sf;
            decimal conservationLoss = rationConso * farmPERData.ConservationLoss / 100;
            decimal errorMargin = rationConso * farmPERData.DryMatterBalanceMarginError / 100;
            decimal fodderToProduce = rationConso + conservationLoss + errorMargin;
            return fodderToProduce;
        }

        /// <summary>
        /// Quantities are weighted by DryMatter as a percentage. Example: Quantity 200 at DryMatter
        /// 85 gives 170.
        /// </summary>
        public static decimal GetSoldFodder(List<PERSynthesisFodder> fodders)
        {
            return fodders.Where(x => x.Code == FodderCode.SoldFodder).Sum(x => x.Quantity * x.DryMatter / 100);
        }

        public static decimal GetPurchasedFodder(List<PERSynthesisFodder> fodders)
        {
            // Negated so that purchases subtract when GetFodderToProduce adds this value; the
            // self-consumption helper below works the same way.
            return fodders.Where(x => x.Code == FodderCode.PurchasedFodder).Sum(x => x.Quantity * x.DryMatter / 100) * -1;
        }

        public static decimal GetSFFodder(List<PERSynthesisFodder> fodders)
        {
            return fodders.Where(x => x.Code == FodderCode.SelfConsumption).Sum(x => x.Quantity * x.DryMatter / 100) * -1;
        }

        /// <summary>
        /// Runs the animal N/P chain and writes the intermediate totals onto animalSynthesis. The
        /// order is required: GetTotalAnnualProduction sets each animal's NAnnualProduction, and
        /// ComputeNStocks reads that value and then sets the per-animal stocks it uses for the
        /// stall term.
        /// </summary>
        public static (decimal, decimal) GetAnimalResult(SuissBilanzAnimalSynthesis animalSynthesis)
        {
            // STEP 1 - Compute Total Fodder Consumption
            animalSynthesis.TotalFodderConso = GetTotalFodderConso(animalSynthesis.Animals);

            // STEP 2 - Check if free stalls
            bool cowFreeStall = GetFreeStallState(animalSynthesis.Animals, true);
            // The second call passes false, giving the flag used for free-stall cattle rows; the
            // first call's flag is used for milk-cow and free-stall-cow rows.
            bool cattleFreeStall = GetFreeStallState(animalSynthesis.Animals, false);

            // STEP 3 - Compute Annual Productions
            var (totalNProduction, totalPProduction) = GetTotalAnnualProduction(animalSynthesis.Animals, cowFreeStall, cattleFreeStall);
            // Stored on the synthesis before the stock step; the final step reads these stored
            // totals.
            animalSynthesis.TotalAnnualNProduction = totalNProduction;
            animalSynthesis.TotalAnnualPProduction = totalPProduction;

            // STEP 4 - Compute Stocks (Coursing, Meadow, Stall without manure)
            var (nCoursing, nMeadow, nStallWithoutManure) = ComputeNStocks(animalSynthesis.Animals);
            // Coursing and meadow stocks feed the coursing deduction below; the
            // stall-without-manure total is only stored.
            animalSynthesis.TotalNStockCoursing = nCoursing;
            animalSynthesis.TotalNStockMeadow = nMeadow;
            animalSynthesis.TotalNStockStallWithoutManure = nStallWithoutManure;

            // STEP 5 - Compute Fodder and Coursing Deductions
            var (fodderN, fodderP) = ComputeFodderDeductions(animalSynthesis.NormCrops, animalSynthesis.Fodders, animalSynthesis.TotalFodderConso);
            // The coursing deduction is applied to N only, in GetFinalAnimalProduction.
            decimal coursingDeduction = ComputeCoursingDeductions(animalSynthesis.TotalNStockCoursing, animalSynthesis.TotalNStockMeadow);

            // STEP 6 - Compute Final Results
            var (totalN, totalP) = GetFinalAnimalProduction(fodderN, fodderP, coursingDeduction, animalSynthesis.TotalAnnualNProduction, animalSynthesis.TotalAnnualPProduction);


            return (totalN, totalP);
        }

        /// <summary>
        /// Returns, as a percentage rounded to 1 decimal, the manure production plus
        /// stall-without-manure N over effluent N plus annual N production. A non-positive
        /// denominator gives 0. Example: (30 + 10) / (80 + 120) × 100 = 20.0.
        /// </summary>
        public static decimal GetNStockManureAndStall(decimal effluentN, decimal annualNProduction, decimal fertilizerProductionTotal, decimal totalNStockStallWithoutManure)
        {
            decimal total = 0;
            // Both the denominator and the final percentage are clamped at 0, so negative effluent
            // totals cannot produce a negative share.
            var denominator = Math.Max(0, effluentN + annualNProduction);
            var numerator = fertilizerProductionTotal + totalNStockStallWithoutManure;

            total = denominator > 0
                ? Math.Max(0, numerator / denominator * 100)
                : 0;

            return Math.Round(Math.RoundKind.Standard, total, 1);
        }

        /// <summary>
        /// Sums each animal's fodder consumption using the formula for its livestock type and
        /// rounds the sum to 2 decimals. Null or empty input gives 0.
        /// </summary>
        public static decimal GetTotalFodderConso(List<PERSynthesisAnimalItem> animalData)
        {
            if (animalData == null || animalData.Count == 0)
                return 0.0M;

            decimal totalConso = 0.0M;

            foreach (var animal in animalData)
            {
                // Types without a case, including the free-stall types, fall through to
                // YearConsommation × CorrectedQuantity.
                switch (animal.Type)
                {
                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.MilkCow:
                        totalConso += GetFodderConsoByMilkCow(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.FatteningCattle:
                        totalConso += GetFodderConsoByFatteningCattle(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.Pigs:
                        totalConso += GetFodderConsoByPigs(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.MilkGoat:
                        totalConso += GetFodderConsoByMilkGoats(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.Sheep:
                        totalConso += GetFodderConsoByMilkSheeps(animal);
                        break;

                    default:
                        totalConso += GetFodderConsoByDefault(animal);
                        break;
                }

            }
            // The per-type helpers already round to 2 decimals, except the pig helper, so this
            // final rounding mainly settles pig amounts.
            return Math.Round(Math.RoundKind.Standard, totalConso, 2);
        }

        /// <summary>
        /// Consumption per head times CorrectedQuantity, rounded to 2 decimals.
        /// </summary>
        public static decimal GetFodderConsoByDefault(PERSynthesisAnimalItem animalData)
        {
            decimal result = animalData.YearConsommation * animalData.CorrectedQuantity;
            return Math.Round(Math.RoundKind.Standard, result, 2);
        }

        /// <summary>
        /// Returns 0 for null input or a non-milk-cow row. Otherwise it uses a base of 56, adjusted
        /// by a quadratic term on milk production relative to 7500 and by a ration term, all
        /// multiplied by CorrectedQuantity.
        /// </summary>
        public static decimal GetFodderConsoByMilkCow(PERSynthesisAnimalItem animalData)
        {
            decimal output = 0.0M;
            if (animalData == null || animalData.Type != AverageLivestockPERType.MilkCow)
                return output;

            // MilkProduction is integral here, so the division truncates toward zero before the
            // sign flip. Example: 8550 gives (7500 − 8550) / 100 = −10, flipped to 10.
            decimal milkVar = (7500 - animalData.MilkProduction) / 100 * -1;
            // With milkVar 10: 0.14 × 10 − 0.003 × 100 = 1.1.
            decimal msVar = 0.14M * milkVar - 0.003M * (decimal)System.Math.Pow((double)milkVar, 2);
            decimal rations = 0;
            // The Quantity check avoids dividing the concentrate by zero heads; the ration term
            // stays 0 in that case.
            if (animalData.Quantity != 0)
                rations = ((-80) + 0.025M * animalData.MilkProduction) * animalData.MilkProduction / 1000 - animalData.TotalConcentrate * 100 / animalData.Quantity;

            // Example: milkVar 10 with a ration term of 0 gives (56 + 1.1) × CorrectedQuantity.
            output = (56 + msVar + rations * 0.012M) * animalData.CorrectedQuantity;

            return Math.Round(Math.RoundKind.Standard, output, 2);
        }

        /// <summary>
        /// Adds corrections for daily gain and live weight to YearConsommation, then multiplies by
        /// CorrectedQuantity. Daily gain is clamped to 850..1500 and weight to 400..580 first.
        /// </summary>
        public static decimal GetFodderConsoByFatteningCattle(PERSynthesisAnimalItem animalData)
        {
            decimal output = 0.0M;
            if (animalData == null || animalData.Type != AverageLivestockPERType.FatteningCattle)
                return output;
            // Example: gain 1200 gives (1200 − 1400) / 100 × −0.43 = +0.86. Weight 580 gives (580
            // − 530) / 20 × 0.58 = +1.45.
            output = animalData.YearConsommation + ((Math.Min(Math.Max((decimal)animalData.AverageDailyGain, 850), 1500) - 1400) / 100 * -0.43M) + ((Math.Min(Math.Max((decimal)animalData.LiveWeight, 400), 580) - 530) / 20 * 0.58M);
            output *= animalData.CorrectedQuantity;
            return Math.Round(Math.RoundKind.Standard, output, 2);
        }

        /// <summary>
        /// Uses 0.34 per head when no custom consumption is set, else the custom value, times
        /// CorrectedQuantity. Unlike the other types, the result is not rounded here.
        /// </summary>
        public static decimal GetFodderConsoByPigs(PERSynthesisAnimalItem animalData)
        {
            decimal output = 0.0M;
            if (animalData == null || animalData.Type != AverageLivestockPERType.Pigs)
                return output;

            // A custom consumption of 0 is still used as given; only a missing value selects 0.34.
            if (!animalData.CustomFodderConsumption.HasValue)
            {
                return 0.34M * animalData.CorrectedQuantity;
            }

            return animalData.CustomFodderConsumption.Value * animalData.CorrectedQuantity;
        }

        /// <summary>
        /// Adds 0.03 per whole step of 25 milk above 550 to YearConsommation, multiplies by
        /// CorrectedQuantity and rounds to 2 decimals.
        /// </summary>
        public static decimal GetFodderConsoByMilkGoats(PERSynthesisAnimalItem animalData)
        {
            decimal output = 0.0M;
            if (animalData == null || animalData.Type != AverageLivestockPERType.MilkGoat)
                return output;

            // The int cast truncates toward zero. Example: milk 620 gives 70 / 25 = 2.8, so 2
            // steps and +0.06 per head.
            return Math.Round(Math.RoundKind.Standard, (animalData.YearConsommation + (int)((animalData.MilkProduction - 550M) / 25) * 0.03M) * animalData.CorrectedQuantity, 2);
        }

        /// <summary>
        /// Same shape as the goat formula, but starting at 500 milk and adding 0.2 per whole step
        /// of 25. Example: milk 560 gives 2 steps, so +0.4 per head.
        /// </summary>
        public static decimal GetFodderConsoByMilkSheeps(PERSynthesisAnimalItem animalData)
        {
            decimal output = 0.0M;
            if (animalData == null || animalData.Type != AverageLivestockPERType.Sheep)
                return output;

            return Math.Round(Math.RoundKind.Standard, (animalData.YearConsommation + (int)((animalData.MilkProduction - 500M) / 25) * 0.2M) * animalData.CorrectedQuantity, 2);
        }

        /// <summary>
        /// Sets NAnnualProduction and PAnnualProduction on every animal using its type's formula,
        /// then returns their CorrectedQuantity-weighted sums rounded to 2 decimals. Null or empty
        /// input gives (0, 0).
        /// </summary>
        public static (decimal, decimal) GetTotalAnnualProduction(List<PERSynthesisAnimalItem> animalData, bool cowFreeStall, bool cattleFreeStall)
        {
            decimal n = 0.0M;
            decimal p = 0.0M;

            decimal value = n;
            decimal result = p;

            if (animalData == null || animalData.Count == 0)
                return (value, result);

            foreach (var animal in animalData)
            {
                decimal resultN = 0.0M;
                decimal resultP = 0.0M;

                switch (animal.Type)
                {
                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.MilkCow: // MilkCow
                        (resultN, resultP) = GetAnnualProductionByMilkCow(animal, cowFreeStall);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.FatteningCattle: // FatteningCattle
                        (resultN, resultP) = GetAnnualProductionByFatteningCattle(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.MilkGoat: // Milk Goats
                        (resultN, resultP) = GetAnnualProductionByMilkGoats(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.Sheep: // Milk Sheeps
                        (resultN, resultP) = GetAnnualProductionByMilkSheeps(animal);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.FreeStallCow: // FreeStallCow
                        (resultN, resultP) = GetAnnualProductionByFreeStallCattleOrFreeStallCow(animal, cowFreeStall);
                        break;

                    case Common.Parcels.Plot.PERSynthesis.AverageLivestockPERType.FreeStallCattle: // FreeStallCattle
                        (resultN, resultP) = GetAnnualProductionByFreeStallCattleOrFreeStallCow(animal, cattleFreeStall);
                        break;

                    default:
                        // Types without a specific formula keep their stored per-head N and P
                        // production.
                        resultN = animal.NProduction;
                        resultP = animal.PProduction;
                        break;
                }

                // These per-animal values are read later by the N stock helpers, so this method
                // must run before ComputeNStocks.
                animal.NAnnualProduction = resultN;
                animal.PAnnualProduction = resultP;
            }

            // The sums are nullable; an empty sequence yields 0, so .Value does not fail here.
            value = Math.Round(Math.RoundKind.Standard, animalData.Sum(x => x.NAnnualProduction * x.CorrectedQuantity).Value, 2);
            result = Math.Round(Math.RoundKind.Standard, animalData.Sum(x => x.PAnnualProduction * x.CorrectedQuantity).Value, 2);

            return (value, result);
        }

        /// <summary>
        /// Corrects per-head N and P production for clamped daily gain (0.01 steps from 1400) and
        /// live weight (20-unit steps from 530). Example: gain 1200 and weight 580 give steps −2
        /// and 2.5, so N changes by −2.816 + 1.86 = −0.956.
        /// </summary>
        public static (decimal, decimal) GetAnnualProductionByFatteningCattle(PERSynthesisAnimalItem animalData)
        {
            decimal n = 0.0M;
            decimal p = 0.0M;

            if (animalData == null || animalData.Type != AverageLivestockPERType.FatteningCattle)
                return (n, p);

            // Uses the same clamping ranges as the fattening-cattle fodder formula.
            decimal dailyGain = Math.Min(Math.Max((decimal)animalData.AverageDailyGain, 850), 1500);
            decimal weight = Math.Min(Math.Max((decimal)animalData.LiveWeight, 400), 580);

            var averageDailyGaint = (dailyGain - 1400) / 100;
            var liveWeight = (weight - 530) / 20;

            n = animalData.NProduction + 1.408M * averageDailyGaint + 0.744M * liveWeight;
            p = animalData.PProduction + 0.66M * averageDailyGaint + 0.32M * liveWeight;

            return (n, p);
        }

        /// <summary>
        /// P adds 0.27 per 100 milk above 7500. N adds 0.48 per 100, or with a free stall scales
        /// the base by 0.8 / 0.85 and adds 0.4517 per 100. Example: milk 8500 without a free stall
        /// gives N + 4.8 and P + 2.7.
        /// </summary>
        public static (decimal, decimal) GetAnnualProductionByMilkCow(PERSynthesisAnimalItem animalData, bool cowFreeStall)
        {
            decimal n = 0.0M;
            decimal p = 0.0M;

            if (animalData == null || animalData.Type != AverageLivestockPERType.MilkCow)
                return (n, p);

            n = cowFreeStall ? animalData.NProduction * 0.8M / 0.85M + 0.4517M * (animalData.MilkProduction - 7500M) / 100 : animalData.NProduction + 0.48M * (animalData.MilkProduction - 7500M) / 100;
            p = animalData.PProduction + 0.27M * (animalData.MilkProduction - 7500M) / 100;

            return (n, p);
        }

        /// <summary>
        /// Passes P through unchanged and multiplies N by 0.8 / 0.85 only when the given free-stall
        /// flag is true. Other types return (0, 0).
        /// </summary>
        public static (decimal, decimal) GetAnnualProductionByFreeStallCattleOrFreeStallCow(PERSynthesisAnimalItem animalData, bool freeStall)
        {
            decimal n = 0.0M;
            decimal p = 0.0M;

            if (animalData == null || (animalData.Type != AverageLivestockPERType.FreeStallCattle && animalData.Type != AverageLivestockPERType.FreeStallCow))
                return (n, p);

            n = freeStall ? animalData.NProduction * 0.8M / 0.85M : animalData.NProduction;
            p = animalData.PProduction;

            return (n, p);
        }

        /// <summary>
        /// Adjusts production per 25 milk away from 550.
        /// </summary>
        public static (decimal, decimal) GetAnnualProductionByMilkGoats(PERSynthesisAnimalItem animalData)
        {
            decimal n = 0.0M;
            decimal p = 0.0M;

            if (animalData == null || animalData.Type != AverageLivestockPERType.MilkGoat)
                return (n, p);

            decimal milkProductionVar = (animalData.MilkProduction - 550M) / 25;

            // N uses whole steps and P uses the exact fraction. Example: milk 620 gives N + 0.09 ×
            // 2 = 0.18 and P + 0.03 × 2.8 = 0.084.
            n = animalData.NProduction + 0.09M * (int)milkProductionVar;
            p = animalData.PProduction + 0.03M * milkProductionVar;

            return (n, p);
        }

        /// <summary>
        /// Same pattern as for goats, from 500 milk, with 0.5 N per whole step and 0.16 P per exact
        /// step.
        /// </summary>
        public static (decimal, decimal) GetAnnualProductionByMilkSheeps(PERSynthesisAnimalItem animalData)
        {
            decimal n = 0.0M;
            decimal p = 0.0M;

            if (animalData == null || animalData.Type != AverageLivestockPERType.Sheep)
                return (n, p);

            decimal milkProductionVar = (animalData.MilkProduction - 500M) / 25;

            n = animalData.NProduction + 0.5M * (int)milkProductionVar;
            p = animalData.PProduction + 0.16M * milkProductionVar;

            return (n, p);
        }

        /// <summary>
        /// Per-head annual N times course days times course count, scaled by 0.1 and spread over
        /// 365 days. NAnnualProduction must already be set, because .Value throws when it is null.
        /// </summary>
        public static decimal GetNStockCoursingAnimal(PERSynthesisAnimalItem animal)
        {
            return animal.NAnnualProduction.Value * animal.CourseTimeDay * animal.CourseTimeNumber * 0.1M / 365;
        }

        /// <summary>
        /// Share of annual N deposited on meadow: days × hours × count divided by 8760, which is
        /// 365 × 24 hours. NAnnualProduction must be set first.
        /// </summary>
        public static decimal GetNStockMeadowAnimal(PERSynthesisAnimalItem animal)
        {
            return animal.NAnnualProduction.Value * animal.MeadowPresenceDay * animal.MeadowPresenceHour * animal.MeadowPresenceNumber / 8760;
        }

        /// <summary>
        /// Returns, for production kinds 2 and 3, herd N (per-head annual N × CorrectedQuantity)
        /// minus the animal's coursing and meadow stocks; kind 2 takes half of it. Any other kind
        /// gives 0. Those stocks must already be set on the animal.
        /// </summary>
        public static decimal GetNStockStallWithoutManure(PERSynthesisAnimalItem animal)
        {
            switch (animal.FertilizerProductionKindId)
            {
                case 2:
                    return ((animal.NAnnualProduction.GetValueOrDefault() * animal.CorrectedQuantity) - animal.NStockCoursing - animal.NStockMeadow) / 2;

                case 3:
                    return (animal.NAnnualProduction.GetValueOrDefault() * animal.CorrectedQuantity) - animal.NStockCoursing - animal.NStockMeadow;

                default:
                    return 0.0M;
            }
        }

        /// <summary>
        /// Writes NStockCoursing and NStockMeadow on each animal, then sums them. Null or empty
        /// input gives three zeros.
        /// </summary>
        public static (decimal, decimal, decimal) ComputeNStocks(List<PERSynthesisAnimalItem> animalData)
        {
            if (animalData == null || animalData.Count == 0)
                return (0.0M, 0.0M, 0.0M);

            decimal stockWithoutManureStall = 0.0M;
            foreach (var animal in animalData)
            {
                // Both stocks are set before GetNStockStallWithoutManure, which subtracts them.
                animal.NStockCoursing = GetNStockCoursingAnimal(animal);
                animal.NStockMeadow = GetNStockMeadowAnimal(animal);
                stockWithoutManureStall += GetNStockStallWithoutManure(animal);
            }

            decimal coursing = animalData.Sum(x => x.NStockCoursing);
            decimal meadow = animalData.Sum(x => x.NStockMeadow);

            return (coursing, meadow, stockWithoutManureStall);
        }

        /// <summary>
        /// Counts only sold fodder of the Soil kind, dry-matter weighted and rounded to 2 decimals.
        /// The value is positive, unlike GetSoldFodder, which includes every kind.
        /// </summary>
        public static decimal GetSoldFodderForAnimals(List<PERSynthesisFodder> fodderAnimals)
        {
            if (fodderAnimals == null || fodderAnimals.Count == 0)
                return 0.0M;

            decimal result = fodderAnimals.Where(f => f.Code == FodderCode.SoldFodder && f.Kind == FodderKindCode.Soil).Sum(f => f.Quantity * f.DryMatter / 100);

            return Math.Round(Math.RoundKind.Standard, result, 2);
        }

        /// <summary>
        /// Includes purchased fodder of the FertilizerBook or Soil kind, dry-matter weighted, as a
        /// positive value.
        /// </summary>
        public static decimal GetPurchasedFodderForAnimals(List<PERSynthesisFodder> fodderAnimals)
        {
            if (fodderAnimals == null || fodderAnimals.Count == 0)
                return 0.0M;

            decimal result = fodderAnimals.Where(f => (f.Kind == FodderKindCode.FertilizerBook || f.Kind == FodderKindCode.Soil)).Where(f => f.Code == FodderCode.PurchasedFodder).Sum(f => f.Quantity * f.DryMatter / 100);

            return Math.Round(Math.RoundKind.Standard, result, 2);
        }

        /// <summary>
        /// Returns the given quantity plus the total crop yield: each norm crop's Surface × yield,
        /// taking CustomYield when set, else StandardYield, else 0. With null or empty norm crops
        /// it returns 0 without adding the quantity.
        /// </summary>
        public static decimal GetPoorNutrientFodder(List<PERSynthesisNormCrop> normCrops, decimal paceexafQuantity)
        {
            if (normCrops == null || normCrops.Count == 0)
                return 0.0M;

            decimal cropYield = normCrops.Sum(nc => nc.Surface * (nc.CustomYield ?? (decimal)nc.StandardYield.GetValueOrDefault()));

            return paceexafQuantity + cropYield;
        }

        /// <summary>
        /// Caps poor-nutrient plus purchased minus sold fodder at the total fodder consumption,
        /// then derives deductions that are never positive. Example: 50 + 20 − 10 = 60, capped at
        /// 40, gives N −24 and P −4.
        /// </summary>
        public static (decimal, decimal) ComputeFodderDeductions(List<PERSynthesisNormCrop> normCropAnimalData, List<PERSynthesisFodder> fodderAnimalData, decimal totalFodderConso)
        {
            decimal poorNutrientFodder = GetPoorNutrientFodder(normCropAnimalData, fodderAnimalData.FirstOrDefault(x => x.Kind == FodderKindCode.PoorNutrientFodder)?.Quantity ?? 0.0M);
            decimal purchasedFodder = PERSynthesisService.GetPurchasedFodderForAnimals(fodderAnimalData);
            decimal soldFodder = PERSynthesisService.GetSoldFodderForAnimals(fodderAnimalData);
            decimal fodderVar = poorNutrientFodder + purchasedFodder - soldFodder;
            // The cap applies to the net fodder, and rounding to 2 decimals happens before the
            // factors are applied.
            decimal fodderVarMin = Math.Round(Math.RoundKind.Standard, Math.Min(fodderVar, totalFodderConso), 2);
            // The absolute value makes the deduction negative even when the net fodder is
            // negative.
            decimal fodderDeductionN = -System.Math.Abs(fodderVarMin * 0.6M);
            decimal fodderDeductionP = -System.Math.Abs(fodderVarMin * 0.1M);

            return (fodderDeductionN, fodderDeductionP);
        }

        /// <summary>
        /// Returns −|0.5 × coursing + 0.7 × meadow| rounded to 2 decimals. Example: 10 and 20 give
        /// −19.
        /// </summary>
        public static decimal ComputeCoursingDeductions(decimal totalNStockCoursing, decimal totalNStockMeadow)
        {
            return Math.Round(Math.RoundKind.Standard, -System.Math.Abs(totalNStockCoursing * 0.5M + totalNStockMeadow * 0.7M), 2);
        }

        /// <summary>
        /// Adds the fodder deductions to the annual totals, and the coursing deduction to N only.
        /// Both results are floored at 0 and rounded to 2 decimals.
        /// </summary>
        public static (decimal, decimal) GetFinalAnimalProduction(decimal fodderDeductionN, decimal fodderDeductionP, decimal coursingDeduction, decimal totalAnnualNProduction, decimal totalAnnualPProduction)
        {
            var value = Math.Max(totalAnnualNProduction + fodderDeductionN + coursingDeduction, 0);
            var result = Math.Max(totalAnnualPProduction + fodderDeductionP, 0);

            return (Math.Round(Math.RoundKind.Standard, value, 2), Math.Round(Math.RoundKind.Standard, result, 2));
        }

        /// <summary>
        /// Returns net N, net P and net solid-only N, each as imported minus exported quantity
        /// times the nutrient level. Null or empty input gives three zeros.
        /// </summary>
        public static (decimal, decimal, decimal) GetEffluentStockTotal(List<PERSynthesisEffluentStock> effluentStocks)
        {
            if (effluentStocks == null || effluentStocks.Count == 0)
                return (decimal.Zero, decimal.Zero, decimal.Zero);

            decimal n = effluentStocks.Sum(x => x.ImportedQuantity * x.NLevel - x.ExportedQuantity * x.NLevel);
            decimal p = effluentStocks.Sum(x => x.ImportedQuantity * x.PLevel - x.ExportedQuantity * x.PLevel);
            // Only the Solid01 and Solid02 production kinds count toward the third value.
            decimal nSolid = effluentStocks.Where(x => x.FertilizerProductionKind == Common.Fertilizing.FertilizerProductionKind.Solid01 || x.FertilizerProductionKind == Common.Fertilizing.FertilizerProductionKind.Solid02).Sum(x => x.ImportedQuantity * x.NLevel - x.ExportedQuantity * x.NLevel);

            return (n, p, nSolid);
        }

        /// <summary>
        /// For Liquid02 only, N is N × Quantity scaled by nDispPart percent, and P is P × Quantity.
        /// Each falls back to the farm default when its product is 0.
        /// </summary>
        public static(decimal,decimal) GetLiquidMethanisedManure(PERSynthesisMethanation metha, PERSynthesisFarmPER farmPERData, decimal nDispPart)
        {
            if (metha.Kind != PERMethanationKind.Liquid02)
                return (0, 0);

            decimal n = (metha.N * metha.Quantity);
            // The fallback replaces the product before the nDispPart scaling, so the farm default
            // is scaled as well.
            if (n == 0)
                n = farmPERData.LiquidProductNMethanisation;

            decimal p = (metha.P * metha.Quantity);
            if (p == 0)
                p = farmPERData.LiquidProductPMethanisation;

            // Example: n 100 with nDispPart 59 gives 59; P is not scaled.
            return (n * nDispPart / 100, p);
        }

        /// <summary>
        /// For Solid02 only, N counts 0.2 of N × Quantity. The farm solid defaults are used when a
        /// product is 0, and neither value is scaled by nDispPart.
        /// </summary>
        public static (decimal, decimal) GetSolidMethanisedManureValues(PERSynthesisMethanation metha, PERSynthesisFarmPER farmPERData)
        {
            if (metha.Kind != PERMethanationKind.Solid02)
                return (0, 0);

            decimal n = (metha.N * metha.Quantity * (decimal)0.2);
            if (n == 0)
                n = farmPERData.SolidProductNMethanisation;

            decimal p = (metha.P * metha.Quantity);
            if (p == 0)
                p = farmPERData.SolidProductPMethanisation;

            return (n, p);
        }

        /// <summary>
        /// For Liquid only, returns N × Quantity and P × Quantity, with no fallback and no scaling.
        /// </summary>
        public static (decimal, decimal) GetLiquidDigestate(PERSynthesisMethanation metha)
        {
            if (metha.Kind != PERMethanationKind.Liquid)
                return (0, 0);

            decimal n = (metha.N * metha.Quantity);
            decimal p = (metha.P * metha.Quantity);

            return (n, p);
        }

        /// <summary>
        /// For Solid only, N counts 0.2 of N × Quantity and P counts in full.
        /// </summary>
        public static (decimal, decimal) GetSolidDigestate(PERSynthesisMethanation metha)
        {
            if (metha.Kind != PERMethanationKind.Solid)
                return (0, 0);

            decimal n = (metha.N * metha.Quantity * (decimal)0.2);
            decimal p = (metha.P * metha.Quantity);

            return (n, p);
        }

        /// <summary>
        /// For VegetableWaste only, uses the farm default quantity when Quantity is not positive. N
        /// is scaled by nDispPart percent; P is not.
        /// </summary>
        public static (decimal, decimal) GetVegetableResidue(PERSynthesisMethanation metha, PERSynthesisFarmPER farmPERData, decimal nDispPart)
        {
            if (metha.Kind != PERMethanationKind.VegetableWaste)
                return (0, 0);

            decimal zz = metha.Quantity > 0 ? metha.Quantity : farmPERData.VegetablesWasteMethanisation;

            decimal n = zz * metha.N * nDispPart / 100;
            decimal p = zz * metha.P;

            return (n, p);
        }

        /// <summary>
        /// Sums the methanation N and P over every entry. Vegetable waste is subtracted; kinds with
        /// no case add nothing. Null or empty data, or missing farm data, gives (0, 0).
        /// </summary>
        public static(decimal,decimal) GetMethanationTotal(List<PERSynthesisMethanation> data, PERSynthesisFarmPER farmPERData, decimal toRatio)
        {
            if (data == null || data.Count == 0 || farmPERData == null)
                return (decimal.Zero, decimal.Zero);

            // The nitrogen availability percent falls 15 points per unit of toRatio. Example:
            // toRatio 0.4 gives 65 − 6 = 59.
            decimal nd = 65 - toRatio * 15.0M;
            decimal n = 0;
            decimal p = 0;

            foreach (var metha in data)
            {
                decimal returnN = 0;
                decimal returnP = 0;

                switch (metha.Kind)
                {
                    case PERMethanationKind.Liquid:
                        (returnN, returnP) = PERSynthesisService.GetLiquidDigestate(metha);
                        break;

                    case PERMethanationKind.Solid:
                        (returnN, returnP) = PERSynthesisService.GetSolidDigestate(metha);
                        break;

                    case PERMethanationKind.Liquid02:
                        (returnN, returnP) = PERSynthesisService.GetLiquidMethanisedManure(metha, farmPERData, nd);
                        break;

                    case PERMethanationKind.Solid02:
                        (returnN, returnP) = PERSynthesisService.GetSolidMethanisedManureValues(metha, farmPERData);
                        break;

                    case PERMethanationKind.VegetableWaste:
                        (var vegetableN, var vegetableP) = PERSynthesisService.GetVegetableResidue(metha, farmPERData, nd);

                        // Vegetable residue enters the total with its sign flipped, so it lowers
                        // both N and P.
                        returnN = -vegetableN;
                        returnP = -vegetableP;
                        break;
                }

                n += returnN;
                p += returnP;
            }

            return (n, p);
        }

        /// <summary>
        /// Adds TotalQty × N and TotalQty × P, each divided by 1,000,000, over rows where TotalQty
        /// / Conversion is positive. Conversion only decides inclusion. Example: TotalQty 500000
        /// and N 270 give 135.
        /// </summary>
        public static (decimal, decimal) GetTotalFertilizerConsumptionN(List<PERSynthesisFertilizer> data)
        {
            decimal nAgro = data.Sum(d => (d.TotalQty / d.Conversion) > 0 ? d.TotalQty * d.N / 1000000 : 0);
            decimal pAgro = data.Sum(d => (d.TotalQty / d.Conversion) > 0 ? d.TotalQty * d.P / 1000000 : 0);

            return (nAgro, pAgro);
        }

        /// <summary>
        /// Returns Surface × 6 / 10000 for a positive surface and 0 otherwise. Example: 20000 gives
        /// 12.
        /// </summary>
        public static decimal GetTechEpand(PERSynthesisTechEpand data)
        {
            decimal tempVar = 0;
            if (data.Surface > 0)
            {
                tempVar = data.Surface * 6 / 10000;
            }

            return tempVar;
        }

        /// <summary>
        /// Starts from the fertilizer N and P and applies fodder corrections to P only.
        /// </summary>
        public static (decimal, decimal) GetFertilizerTotal(List<PERSynthesisFertilizer> data, List<PERSynthesisFodder> fodders)
        {
            var (n, p) = PERSynthesisService.GetTotalFertilizerConsumptionN(data);

            decimal resultN = n;
            decimal resultP = p;

            // Adds 0.19 per unit of PersonalFodder, subtracts PaysageFodder quantities and adds
            // SaleFodder quantities, without dry-matter weighting.
            resultP += fodders.Where(f => f.Kind == FodderKindCode.PersonalFodder).Sum(f => f.Quantity * 0.19M);
            resultP -= fodders.Where(f => f.Kind == FodderKindCode.PaysageFodder).Sum(f => f.Quantity);
            resultP += fodders.Where(f => f.Kind == FodderKindCode.SaleFodder).Sum(f => f.Quantity);

            return (resultN, resultP);
        }

        /// <summary>
        /// Appends the SuissBilanz rows in a fixed order: needs, effluent, animal, internal
        /// transfer, fertilizers, low-emission spreading, methanation, an empty row, the total and
        /// the percentages. It also stores NPercent and PPercent. Rows are appended to any existing
        /// list, so a second call adds a second set.
        /// </summary>
        public static void FinalEvaluation(SuissBilanzSynthesis synthesis)
        {
            // ToRatio is scaled to a percentage and then weighted by 0.15. Example: 0.4 gives 6.
            decimal factor15Increment = synthesis.ToRatio * 100 * 0.15M;
            decimal emissionFactorCompletionNeeds = synthesis.NStockManureWithoutSlurry * 0.12M;
            // Example: with 6 from above and a manure stock of 25 (25 × 0.12 = 3), (60 − 6 − 3) /
            // 100 = 0.51. This factor scales effluent N and animal N; P is not scaled.
            decimal adjustedFactorPercentage = (60 - factor15Increment - emissionFactorCompletionNeeds) / 100;
            decimal adjustedEffluentValue = synthesis.InternalTransfer * 0.4M;

            AddSuissBilanzSynthesisItem(synthesis, synthesis.TotalNormCropNeeds.Item1, synthesis.TotalNormCropNeeds.Item2, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisNormCropNeedsLabel");

            (decimal adjustedEffluentN, decimal adjustedEffluentP) = (synthesis.TotalEffluent.Item1 * adjustedFactorPercentage, synthesis.TotalEffluent.Item2);
            // The effluent row shows N after that factor is applied and P unchanged.
            AddSuissBilanzSynthesisItem(synthesis, adjustedEffluentN, adjustedEffluentP, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisEffluentStockLabel");

            (decimal animalN, decimal animalP) = (synthesis.NutrientElement.Item1 * adjustedFactorPercentage, synthesis.NutrientElement.Item2);
            AddSuissBilanzSynthesisItem(synthesis, animalN, animalP, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisAnimalLabel");

            // Internal transfer is 0.4 of InternalTransfer, has no N value, and is subtracted from
            // the P total below.
            AddSuissBilanzSynthesisItem(synthesis, null, adjustedEffluentValue, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisInternalTransferLabel");

            AddSuissBilanzSynthesisItem(synthesis, synthesis.TotalFertilizer.Item1, synthesis.TotalFertilizer.Item2, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisFertilizersLabel");

            AddSuissBilanzSynthesisItem(synthesis, synthesis.LowEmissionSpreading, null, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisLowEmissionSpreadingLabel");

            AddSuissBilanzSynthesisItem(synthesis, synthesis.TotalMethanation.Item1, synthesis.TotalMethanation.Item2, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisMethanationLabel");

            // Crop needs are subtracted and every supply item is added, so a positive total means
            // supply exceeds needs.
            decimal totalN = animalN - synthesis.TotalNormCropNeeds.Item1 + adjustedEffluentN + synthesis.TotalFertilizer.Item1 + synthesis.LowEmissionSpreading + synthesis.TotalMethanation.Item1;
            decimal totalP = animalP - synthesis.TotalNormCropNeeds.Item2 + adjustedEffluentP + synthesis.TotalFertilizer.Item2 + synthesis.TotalMethanation.Item2 - adjustedEffluentValue;

            // Row with null N and P placed between the breakdown and the total.
            AddSuissBilanzSynthesisItem(synthesis, null, null, "");

            AddSuissBilanzSynthesisItem(synthesis, totalN, totalP, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisTotalLabel");

            decimal nPercent = 0;
            // Supply as a percentage of the absolute needs; when the needs are 0, the percentage
            // stays 0 instead of dividing.
            if (synthesis.TotalNormCropNeeds.Item1 != 0)
            {
                nPercent = (animalN + adjustedEffluentN + synthesis.TotalFertilizer.Item1 + synthesis.LowEmissionSpreading + synthesis.TotalMethanation.Item1) / System.Math.Abs(synthesis.TotalNormCropNeeds.Item1) * 100;
            }

            decimal pPercent = 0;
            if (synthesis.TotalNormCropNeeds.Item2 != 0)
            {
                pPercent = (animalP + adjustedEffluentP + synthesis.TotalFertilizer.Item2 + synthesis.TotalMethanation.Item2 - System.Math.Abs(adjustedEffluentValue)) / System.Math.Abs(synthesis.TotalNormCropNeeds.Item2) * 100;
            }

            synthesis.NPercent = nPercent;
            synthesis.PPercent = pPercent;

            AddSuissBilanzSynthesisItem(synthesis, nPercent, pPercent, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PercentLabel");
        }

        /// <summary>
        /// Looks up the label and rounds each value to a whole number. A null value stays null, so
        /// that cell stays empty.
        /// </summary>
        private static void AddSuissBilanzSynthesisItem(SuissBilanzSynthesis synthesis, decimal? nValue, decimal? pValue, string resource)
        {
            SuissBilanzSynthesisItem suissBilanzSynthesisItem = new SuissBilanzSynthesisItem()
            {
                Label = ApplicationResources.Instance.GetString(resource),
                NValue = nValue.HasValue ? (int?)Math.Round(Math.RoundKind.Standard, nValue.Value, 0) : null,
                PValue = pValue.HasValue ? (int?)Math.Round(Math.RoundKind.Standard, pValue.Value, 0) : null
            };

            // Creates the list on first use, then appends to it.
            synthesis.Items ??= new List<SuissBilanzSynthesisItem>();
            synthesis.Items.Add(suissBilanzSynthesisItem);
        }

        /// <summary>
        /// Consumption of every animal that is not equine, not an ostrich category and not flagged
        /// IsOstrich. GetPLVHBasicFodderConso takes exactly the complement, so each animal falls
        /// into one of the two.
        /// </summary>
        public static decimal GetPLVHCoarseFodderConso(List<PERSynthesisAnimalItem> animals)
        {
            return PERSynthesisService.GetTotalFodderConso(animals.Where(x => x.AnimalCategory != AnimalCategoryKinds.Equine && x.AnimalCategory != AnimalCategoryKinds.Ostrich && !x.IsOstrich).ToList());
        }

        public static decimal GetPLVHBasicFodderConso(List<PERSynthesisAnimalItem> animals)
        {
            return PERSynthesisService.GetTotalFodderConso(animals.Where(x => x.AnimalCategory == AnimalCategoryKinds.Equine || x.AnimalCategory == AnimalCategoryKinds.Ostrich || x.IsOstrich).ToList());
        }

        /// <summary>
        /// Grass is summed for the equine and ostrich animals, while concentrate, below, is summed
        /// for all others.
        /// </summary>
        public static decimal GetGrassConso(List<PERSynthesisAnimalItem> animals)
        {
            return animals.Where(x => x.AnimalCategory == AnimalCategoryKinds.Equine || x.AnimalCategory == AnimalCategoryKinds.Ostrich || x.IsOstrich).ToList().Sum(x => x.GrassConsumption);
        }

        public static decimal GetConcentrateConso(List<PERSynthesisAnimalItem> animals)
        {
            return animals.Where(x => x.AnimalCategory != AnimalCategoryKinds.Equine && x.AnimalCategory != AnimalCategoryKinds.Ostrich && !x.IsOstrich).ToList().Sum(x => x.TotalConcentrate);
        }

        /// <summary>
        /// Summering consumption for non-equine, non-ostrich animals. Each animal's yearly per-head
        /// amount is multiplied by its summered fraction of a year, and the total is not rounded.
        /// </summary>
        public static decimal GetSummeringFodderConso(List<PERSynthesisAnimalItem> animals)
        {
            var animalsToUse = animals.Where(x => x.AnimalCategory != AnimalCategoryKinds.Equine && x.AnimalCategory != AnimalCategoryKinds.Ostrich && !x.IsOstrich).ToList();
            decimal total = 0;
            foreach (PERSynthesisAnimalItem animal in animalsToUse)
            {
                // Example: 100 days × 1 period gives 100 / 365 ≈ 0.274.
                decimal timeCount = animal.SummeringDay * animal.SummeringNumber / (decimal)365;

                if (animal.Type == AverageLivestockPERType.MilkCow)
                {
                    // Integer arithmetic, as in GetFodderConsoByMilkCow. Milk 8550 gives 10, so 56
                    // + 1.4 − 0.3 = 57.1 per year, and no ration term is used.
                    int msVar = -((7500 - animal.MilkProduction) / 100);
                    total += (56 + (0.14M * msVar - 0.003M * (decimal)System.Math.Pow(msVar, 2))) * timeCount;
                }
                else if (animal.Type == AverageLivestockPERType.Sheep)
                {
                    // The summering helpers return a per-head amount without CorrectedQuantity; no
                    // herd size enters this total.
                    total += GetSummeringFodderConsoByMilkSheeps(animal) * timeCount;
                }
                else if (animal.Type == AverageLivestockPERType.MilkGoat)
                {
                    total += GetSummeringFodderConsoByMilkGoats(animal) * timeCount;
                }
                else
                {
                    total += animal.YearConsommation * timeCount;
                }
            }
            return total;
        }

        /// <summary>
        /// Per-head sheep consumption with 0.2 per whole step of 25 milk above 500, rounded to 2
        /// decimals. Other types return 0.
        /// </summary>
        public static decimal GetSummeringFodderConsoByMilkSheeps(PERSynthesisAnimalItem animal)
        {
            decimal output = 0.0M;
            if (animal == null || animal.Type != AverageLivestockPERType.Sheep)
                return output;

            return Math.Round(Math.RoundKind.Standard, animal.YearConsommation + (int)((animal.MilkProduction - 500) / 25) * 0.2M, 2);
        }

        public static decimal GetSummeringFodderConsoByMilkGoats(PERSynthesisAnimalItem animal)
        {
            decimal output = 0.0M;
            if (animal == null || animal.Type != AverageLivestockPERType.MilkGoat)
                return output;

            return Math.Round(Math.RoundKind.Standard, animal.YearConsommation + (int)((animal.MilkProduction - 550) / 25) * 0.03M, 2);
        }

        public static decimal GetSummeringConcentrateConso(List<PERSynthesisAnimalItem> animals)
        {
            return animals.Where(x => x.AnimalCategory != AnimalCategoryKinds.Equine && x.AnimalCategory != AnimalCategoryKinds.Ostrich && !x.IsOstrich).ToList().Sum(x => x.SummeringConcentrate);
        }

        /// <summary>
        /// Scales the combined coarse and basic consumption by one plus both percentages. Example:
        /// 110 with 10 % loss and 5 % margin gives 126.5.
        /// </summary>
        public static decimal GetPreComputeFodderConso(PERSynthesisFarmPER farmPER, decimal coarseFodder, decimal basicFodder)
        {
            decimal foodderConso = coarseFodder + basicFodder;

            return foodderConso + foodderConso * farmPER.ConservationLoss / 100 + foodderConso * farmPER.DryMatterBalanceMarginError / 100;
        }

        /// <summary>
        /// Sums the Quantity of norm crops with the listed meadow codes.
        /// </summary>
        internal static decimal GetMeadowFodderProduction(NormCropCalculator calculator)
        {
            NormCropCode[] codesToInclude =
            [
                NormCropCode.PreDairNaturalMeadow,
                NormCropCode.PreDairCommunalMeadow,
                NormCropCode.FiveYearsTrefoilPure,
                NormCropCode.SixYearsTrefoilGrassPure,
                NormCropCode.PreDairTreeLine,
                NormCropCode.PreDairRerybGrassPure,
                NormCropCode.PreDairMixedPreRairie,
                NormCropCode.PreDairExcellentLocality,
                NormCropCode.PreDairClover,
                NormCropCode.FiveYearsClover,
                NormCropCode.MeadowGrassAndEphemeral
            ];

            // The absolute value is taken of the sum, so positive and negative quantities offset
            // each other first.
            return System.Math.Abs(calculator.NormCrops.Where(x => codesToInclude.Contains(x.Code)).Sum(x => x.Quantity));
        }

        /// <summary>
        /// Production from the listed fodder crop codes plus poor-nutrient and dairy fodders.
        /// </summary>
        internal static decimal GetOtherFodderProduction(NormCropCalculator calculator)
        {
            NormCropCode[] codesToInclude =
               [
                NormCropCode.FodderMaize,
                NormCropCode.AnnualRerybGrassAlone,
                NormCropCode.AnnualRerybSorghoAlone,
                NormCropCode.RerybGrassAlone,
                NormCropCode.MeiliureDeoched
               ];

            // Unlike the meadow total, each quantity is made positive before adding, so signs
            // never offset.
            return calculator.NormCrops.Where(x => codesToInclude.Contains(x.Code)).Sum(x => System.Math.Abs(x.Quantity)) +
                calculator.Fodders.Where(x => x.Kind is FodderKindCode.PoorNutrientFodder or FodderKindCode.DairyFodder).Sum(x => System.Math.Abs(x.Quantity));

        }

        /// <summary>
        /// Returns the dry-matter-weighted quantity for one code. A null kind takes every category;
        /// FertilizerBook also includes Soil rows.
        /// </summary>
        public static decimal GetTotalFodderByKindAndCode(List<PERSynthesisFodder> fodders, FodderCategory? kind, FodderCode code)
        {
            decimal total;

            if (kind != null)
            {
                total = fodders.Where(x => x.FodderCategory == kind && x.Code == code).Sum(x => x.Quantity * x.DryMatter / 100);

                if (kind == FodderCategory.FertilizerBook)
                {
                    total += fodders.Where(x => x.FodderCategory == FodderCategory.Soil && x.Code == code).Sum(x => x.Quantity * x.DryMatter / 100);
                }
            }
            else
            {
                total = fodders.Where(x => x.Code == code).Sum(x => x.Quantity * x.DryMatter / 100);
            }

            return total;
        }

        /// <summary>
        /// Returns the meadow share objective for the farm's region: 75 for PMPE, 85 for MO, and 0
        /// for other regions or a null farm.
        /// </summary>
        public static int GetMeadowPercentObjective(PERSynthesisFarmPER farmPER)
        {
            if (farmPER == null)
                return 0;

            int percObjective;
            switch (farmPER.RegionKind)
            {
                //PMPE
                case RegionKind.PMPE:
                    percObjective = 75; break;
                //MO
                case RegionKind.MO:
                    percObjective = 85; break;
                default:
                    percObjective = 0; break;
            }

            return percObjective;
        }

        /// <summary>
        /// Rebuilds the PLVH need and contribution rows from totals already on the synthesis. When
        /// the needs are non-zero, it also stores the meadow, sub-product and concentrate
        /// percentages and the compliance flag.
        /// </summary>
        public static void ComputePLVHFinalEvaluation(PLVHSynthesis synthesis)
        {
            // Replacing the lists means repeated calls do not duplicate rows; both row helpers
            // rely on these lists existing.
            synthesis.PLVHSynthesisNeedsItems = new List<PLVHSynthesisNeedsItem>();
            // Total need is coarse consumption, summering fodder and concentrate, conservation
            // loss and the margin of error.
            decimal needValue = synthesis.TotalCoarseConso + synthesis.SummeringFodderConso + synthesis.SummeringConcentrateConso + synthesis.ConservationLossFodder + synthesis.DryMatterMarginErrorFodder;

            AddPLVHSynthesisNeedsItem(synthesis, synthesis.TotalCoarseConso, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisTotalConsumptionLabel");
            AddPLVHSynthesisNeedsItem(synthesis, synthesis.DryMatterMarginErrorFodder + synthesis.ConservationLossFodder, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisLossAndMarginErroLabel");
            AddPLVHSynthesisNeedsItem(synthesis, synthesis.SummeringFodderConso + synthesis.SummeringConcentrateConso, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisSummeringConsumption");
            AddPLVHSynthesisNeedsItem(synthesis, needValue, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisTotalLabel");

            synthesis.PLVHSynthesisContributionsItem = new List<PLVHSynthesisContributionsItem>();
            // Meadow supply counts its own production plus summering, minus purchased and sold
            // meadow fodder and grass eaten by the equine and ostrich group.
            decimal meadowValue = synthesis.MeadowFodderProduction + synthesis.SummeringFodderConso - synthesis.PurchasedMeadowFodder - synthesis.SoldMeadowFodder - synthesis.GrassConso;
            decimal foddersValue = synthesis.OtherFodderProduction - synthesis.PurchasedOtherFodder - synthesis.SoldOtherFodder - synthesis.OutForageAreaFodder - synthesis.FodderConso + synthesis.CoarseFodderConso + synthesis.GrassConso;
            decimal subProductsValue = System.Math.Abs(synthesis.PurchasedAgroFodder);
            // Only 0.88 of the concentrate consumption counts toward the concentrate supply.
            decimal concentrateConso = synthesis.ConcentrateConso * 0.88M;
            decimal concentrateValue = concentrateConso + synthesis.SummeringConcentrateConso;


            AddPLVHSynthesisContributionsItem(synthesis, synthesis.MeadowFodderProduction, synthesis.OtherFodderProduction, null, null, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisProductionLabel");
            AddPLVHSynthesisContributionsItem(synthesis, System.Math.Abs(synthesis.PurchasedMeadowFodder), System.Math.Abs(synthesis.PurchasedOtherFodder + synthesis.OutForageAreaFodder), System.Math.Abs(synthesis.PurchasedAgroFodder), concentrateConso, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisPurchasesLabel");
            AddPLVHSynthesisContributionsItem(synthesis, synthesis.SummeringFodderConso, null, null, synthesis.SummeringConcentrateConso, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisSummeringFodderLabel");
            AddPLVHSynthesisContributionsItem(synthesis, synthesis.SoldMeadowFodder, synthesis.SoldOtherFodder, null, null, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisSalesLabel");
            AddPLVHSynthesisContributionsItem(synthesis, synthesis.GrassConso, System.Math.Abs(synthesis.FodderConso - synthesis.CoarseFodderConso - synthesis.GrassConso), null, null, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PLVHSynthesisOtherAnimalsFoddersLabel");
            AddPLVHSynthesisContributionsItem(synthesis, meadowValue, foddersValue, subProductsValue, concentrateValue, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.SuissBilanzSynthesisTotalLabel");

            decimal meadowPercent = 0;
            decimal fodderPercent = 0;
            decimal subProductsPercent = 0;
            decimal concentratePercent = 0;

            // With zero need, every percentage row shows 0, and the stored percentages and
            // compliance flag keep their previous values.
            if (needValue != 0)
            {
                // A region without an objective gets a meadow share of 0.
                meadowPercent = synthesis.MeadowPercentObjective == 0 ? 0 : meadowValue / needValue * 100;
                fodderPercent = foddersValue / needValue * 100;
                subProductsPercent = subProductsValue / needValue * 100;
                concentratePercent = concentrateValue / needValue * 100;

                synthesis.MeadowPercent = meadowPercent;
                synthesis.SubProductsPercent = subProductsPercent;
                synthesis.ConcentratePercent = concentratePercent;
                // Example: need 1000, meadow 800, sub-products 100 and concentrate 90 give 80, 10
                // and 9 percent. With objective 75 the farm is compliant.
                synthesis.IsPLVHCompliant = synthesis.MeadowPercentObjective > 0 && meadowPercent >= synthesis.MeadowPercentObjective && subProductsPercent <= 15 && concentratePercent <= (decimal)10;
            }

            AddPLVHSynthesisContributionsItem(synthesis, meadowPercent, fodderPercent, subProductsPercent, concentratePercent, "Core.Parcels.Plot.PERSynthesis.PERSynthesisForm.PercentLabel");
        }

        /// <summary>
        /// Rounds the value to a whole number; PLVHSynthesisNeedsItems must already exist.
        /// </summary>
        private static void AddPLVHSynthesisNeedsItem(PLVHSynthesis synthesis, decimal value, string resource)
        {
            PLVHSynthesisNeedsItem plvhSynthesisNeedsItem = new PLVHSynthesisNeedsItem()
            {
                Label = ApplicationResources.Instance.GetString(resource),
                Value = (int)Math.Round(Math.RoundKind.Standard, value, 0)
            };
            synthesis.PLVHSynthesisNeedsItems.Add(plvhSynthesisNeedsItem);
        }

        /// <summary>
        /// Each null argument leaves its cell empty; PLVHSynthesisContributionsItem must already
        /// exist.
        /// </summary>
        private static void AddPLVHSynthesisContributionsItem(PLVHSynthesis synthesis, decimal? meadowValue, decimal? foddersValue, decimal? subProductsValue, decimal? concentrateValue, string resource)
        {
            PLVHSynthesisContributionsItem plvhSynthesisContributionItem = new PLVHSynthesisContributionsItem()
            {
                Label = ApplicationResources.Instance.GetString(resource),
                MeadowsValue = meadowValue.HasValue ? (int?)Math.Round(Math.RoundKind.Standard, meadowValue.Value, 0) : null,
                FoddersValue = foddersValue.HasValue ? (int?)Math.Round(Math.RoundKind.Standard, foddersValue.Value, 0) : null,
                SubProductsValue = subProductsValue.HasValue ? (int?)Math.Round(Math.RoundKind.Standard, subProductsValue.Value, 0) : null,
                ConcentrateValue = concentrateValue.HasValue ? (int?)Math.Round(Math.RoundKind.Standard, concentrateValue.Value, 0) : null,
            };
            synthesis.PLVHSynthesisContributionsItem.Add(plvhSynthesisContributionItem);
        }
    }
}
