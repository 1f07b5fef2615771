using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The members of the synthesis screen's module that its other parts use and declare nowhere: the duration trends
    /// of the operation legend for the whole year and the crop totals of year N, as their cost and N-1/N-2 counterparts
    /// do.
    /// </summary>
    public partial class PlotSynthesisModule
    {
        /// <summary>
        /// Duration trends against N-1 and N-2 for the global total (no alternative, variety or crop selected), one per
        /// <see cref="AmountKind"/>: year N against the sum of N-1 and N-2, as <see cref="ComputeCostTrends"/> does for the costs.
        /// </summary>
        private Dictionary<AmountKind, int?> ComputeDurationTrends(int operationKindId)
        {
            Dictionary<AmountKind, int?> result = new Dictionary<AmountKind, int?>();
            decimal totalDurationOperationKindN = CurrentItem.OperationItem.OperationItemHarvestYearN?.OperationItemKinds?.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Duration) ?? 0;
            decimal totalDurationOperationKindNMinusOne = CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne?.OperationItemKinds?.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Duration) ?? 0;
            decimal totalDurationOperationKindNMinusTwo = CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo?.OperationItemKinds?.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?.OperationItemSubKinds?.Sum(oisk => oisk.Duration) ?? 0;
            GetCostsFromHarvestYearN(operationKindId, out _, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN);
            GetCostsFromHarvestYearNMinusOne(operationKindId, out _, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne);
            GetCostsFromHarvestYearMinusTwo(operationKindId, out _, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo);
            foreach (AmountKind amountKind in Enum.GetValues(typeof(AmountKind)))
            {
                result.Add(amountKind, OperationItemHelper.ComputeTrend(amountKind, totalDurationOperationKindN, totalQuantityOperationKindN, totalSurfaceOperationKindN, totalDurationOperationKindNMinusOne + totalDurationOperationKindNMinusTwo, totalQuantityOperationKindNMinusOne + totalQuantityOperationKindNMinusTwo, totalSurfaceOperationKindNMinusOne + totalSurfaceOperationKindNMinusTwo));
            }
            return result;
        }

        /// <summary>
        /// Crop-level totals for year N (the N-1 and N-2 methods read the other years): the summed sub-kind duration of
        /// the first matching operation kind, the crop's quantity and its surface; a crop missing from the year gives zeros.
        /// </summary>
        private void GetCropDurationFromHarvestYearN(
            int operationKindId,
            Dictionary<object, System.Guid> operationKindViewAndIds,
            out decimal totalDurationOperationKindN,
            out decimal totalQuantityOperationKindN,
            out decimal totalSurfaceOperationKindN)
        {
            var operationItemCrops = CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.Where(v => v.CropId == operationKindViewAndIds.Values.FirstOrDefault());
            totalDurationOperationKindN = operationItemCrops.SelectMany(v => v.OperationItemKinds)
                .FirstOrDefault(oik => oik.OperationKindId == operationKindId)?
                .OperationItemSubKinds?
                .Sum(oisk => oisk.Duration) ?? 0m;
            totalQuantityOperationKindN = operationItemCrops.Select(v => v.Quantity).FirstOrDefault() ?? 0;
            totalSurfaceOperationKindN = operationItemCrops.Select(v => v.Surface).FirstOrDefault() ?? 0;
        }
    }
}
