/*
 * Gathers cost, quantity and surface totals for one operation kind across three harvest years of
 * the current item's operation data, for either a variety or a crop, and turns them into trends.
 * Each year getter reads only the first value of the supplied dictionary as the id to match and
 * ignores the keys. It sums the sub-kind costs of the first kind whose id equals the operation
 * kind id, and reads quantity and surface from the first matching entry.
 * ComputeCostTrendsFromVariety runs the three variety getters, then compares year N with the two
 * earlier years combined, once per AmountKind. A year with no matching entry contributes zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotSynthesisModule : UIItemModule<Cockpit, CockpitView>, IPVModule, IMapModule, IDistanceProvider, ISurfaceProvider, IBusinessModule
    {
        #region Variety Costs

        /// <summary>
        /// Searches the varieties of every crop in year N-2, so a variety grown under several crops
        /// is matched wherever it first appears.
        /// </summary>
        private void GetVarietyCostsFromHarvestYearNMinusTwo(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalCostOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo)
        {
            // Only the first matching kind is summed, even if several matching varieties carry
            // that kind; for example sub-kind costs of 120 and 80 give 200, and no matching kind
            // gives 0 through the null-conditional chain and ?? 0.
            totalCostOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).SelectMany(item => item.OperationItemKinds)
                                                                               .FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            // Quantity and surface are read with no ?? 0 here, so when nothing matches they fall
            // back to the default of their type, which is 0 for a decimal.
            totalQuantityOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault();
            totalSurfaceOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault();
        }

        /// <summary>
        /// Builds one trend per AmountKind, using the variety id held in the first value of
        /// operationKindViewAndIds.
        /// </summary>
        private Dictionary<AmountKind, int?> ComputeCostTrendsFromVariety(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds)
        {
            Dictionary<AmountKind, int?> costTrends = new Dictionary<AmountKind, int?>();
            // Each of the three getters fills its outputs through out parameters, and each output
            // is read in the loop below.
            GetVarietyCostsFromHarvestYearN(operationKindId, operationKindViewAndIds, out decimal totalCostOperationKindN, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN);
            GetVarietyCostsFromHarvestYearNMinusOne(operationKindId, operationKindViewAndIds, out decimal totalCostOperationKindNMinusOne, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne);
            GetVarietyCostsFromHarvestYearNMinusTwo(operationKindId, operationKindViewAndIds, out decimal totalCostOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo);

            // The loop walks every value the enum defines, so the returned dictionary has one
            // entry for each AmountKind.
            foreach (AmountKind amountKind in Enum.GetValues(typeof(AmountKind)))
            {
                // Year N is compared with the sum of N-1 and N-2 rather than their average; for
                // example costs of 300 in N-1 and 200 in N-2 reach ComputeTrend as 500.
                costTrends.Add(amountKind,
                    OperationItemHelper.ComputeTrend(amountKind,
                        totalCostOperationKindN, totalQuantityOperationKindN, totalSurfaceOperationKindN,
                        totalCostOperationKindNMinusOne + totalCostOperationKindNMinusTwo,
                        totalQuantityOperationKindNMinusOne + totalQuantityOperationKindNMinusTwo,
                        totalSurfaceOperationKindNMinusOne + totalSurfaceOperationKindNMinusTwo)
                    );
            }

            // The returned trends are nullable ints, so a trend can come back as null.
            return costTrends;
        }

        #endregion Variety Costs
        #region Crop Costs

        /// <summary>
        /// Matches crops directly by CropId instead of going through their varieties, so the totals
        /// cover the whole crop.
        /// </summary>
        private void GetCropCostsFromHarvestYearNMinusTwo(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalCostOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo)
        {
            // Sums the sub-kind costs of the first matching operation kind only; a missing kind or
            // sub-kind list yields 0.
            totalCostOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).SelectMany(item => item.OperationItemKinds)
                                                            .Where(oik => oik.OperationKindId == operationKindId).FirstOrDefault()?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            // Quantity and Surface are nullable on crop entries, so ?? 0 turns both a missing crop
            // and a stored null into zero.
            totalQuantityOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault() ?? 0;
            totalSurfaceOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault() ?? 0;
        }
        /// <summary>
        /// Follows the same steps as the N-2 getter, applied to the previous harvest year.
        /// </summary>
        private void GetCropCostsFromHarvestYearNMinusOne(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalCostOperationKindNMinusOne, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne)
        {
            totalCostOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).SelectMany(item => item.OperationItemKinds)
                                                        .Where(oik => oik.OperationKindId == operationKindId).FirstOrDefault()?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            totalQuantityOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault() ?? 0;
            totalSurfaceOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault() ?? 0;
        }
        /// <summary>
        /// Follows the same steps for the current harvest year, which becomes the year N side of a
        /// trend.
        /// </summary>
        private void GetCropCostsFromHarvestYearN(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalCostOperationKindN, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN)
        {
            totalCostOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).SelectMany(item => item.OperationItemKinds)
                                                .Where(oik => oik.OperationKindId == operationKindId).FirstOrDefault()?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            totalQuantityOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault() ?? 0;
            totalSurfaceOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.Where(item => item.CropId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault() ?? 0;
        }

        #endregion Crop Costs
    }
}
