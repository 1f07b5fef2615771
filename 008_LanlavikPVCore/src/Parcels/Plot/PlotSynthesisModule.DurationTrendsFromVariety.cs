/*
 * Compares one variety's operation figures on the current plot across harvest years N, N-1 and
 * N-2, reading them from the current item's operation data. GetOperationDurationTrends chooses the
 * variety, crop or plain duration computation from the type of the dictionary's first key. The
 * variety path collects, for each year, a sum over the matching operation kind's sub-kinds along
 * with the variety's quantity and surface. It then passes year N and the combined earlier years to
 * OperationItemHelper.ComputeTrend once per AmountKind. The cost readers do the same lookup but
 * sum Cost instead of Duration, and every reader takes the variety id from the dictionary's first
 * value only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IW = Lanlavik.Windows;
using ID = Lanlavik.Data;
using IDI = Lanlavik.Data.Internal;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.UIEntityForm;
using System.Windows;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Common.Map;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotSynthesisModule
        : UIItemModule<Cockpit, CockpitView>, IPVModule, IMapModule, IBusinessModule
    {
        /// <summary>
        /// Reads the N-1 cost figures for one variety and operation kind; the result is 0 wherever
        /// nothing matches.
        /// </summary>
        private void GetVarietyCostsFromHarvestYearNMinusOne(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalCostOperationKindNMinusOne, out decimal totalQuantityOperationKindNMinusOne, out decimal totalSurfaceOperationKindNMinusOne)
        {
            // Flattens the varieties of all crops and keeps those whose VarietyId equals the first
            // Guid in the dictionary. It then takes the first operation kind with the requested id
            // among those varieties' kinds, in crop and variety order.
            var operationItemKind1 = this.CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault())
                .SelectMany(item => item.OperationItemKinds)
                ?.FirstOrDefault(oik => oik.OperationKindId == operationKindId);
            // Falls back to 0 when no kind matched or its sub-kind list is null; an empty list
            // also sums to 0.
            totalCostOperationKindNMinusOne = operationItemKind1?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            // Quantity and surface come from the first matching variety entry only and are not
            // summed across duplicates. They are read separately from the cost lookup above.
            totalQuantityOperationKindNMinusOne = this.CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault();
            totalSurfaceOperationKindNMinusOne = this.CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault();
        }

        /// <summary>
        /// Mirrors the N-1 cost reader, but reads harvest year N.
        /// </summary>
        private void GetVarietyCostsFromHarvestYearN(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalCostOperationKindN, out decimal totalQuantityOperationKindN, out decimal totalSurfaceOperationKindN)
        {
            var operationItemKind1 = this.CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault())
                .SelectMany(item => item.OperationItemKinds)
                ?.FirstOrDefault(oik => oik.OperationKindId == operationKindId);
            totalCostOperationKindN = operationItemKind1?.OperationItemSubKinds?.Sum(oisk => oisk.Cost) ?? 0;
            totalQuantityOperationKindN = this.CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault();
            totalSurfaceOperationKindN = this.CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault();
        }

        /// <summary>
        /// Only the first key is type-tested, so a dictionary mixing variety and crop views follows
        /// whichever kind comes first.
        /// </summary>
        private Dictionary<AmountKind, int?> GetOperationDurationTrends(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds)
        {
            if (operationKindViewAndIds.IsNotNullOrEmpty() && operationKindViewAndIds.Keys.FirstOrDefault() is OperationItemVarietyView)
            {
                return ComputeDurationTrendsFromVariety(operationKindId, operationKindViewAndIds);
            }
            else if (operationKindViewAndIds.IsNotNullOrEmpty() && operationKindViewAndIds.Keys.FirstOrDefault() is OperationItemCropView)
            {
                return ComputeDurationTrendsFromCrop(operationKindId, operationKindViewAndIds);
            }

            // Reached for a null or empty dictionary, or when the first key is neither view type.
            return ComputeDurationTrends(operationKindId);
        }

        /// <summary>
        /// Builds one trend entry per value returned by Enum.GetValues. The duration getters must
        /// run first because their out values feed every entry.
        /// </summary>
        private Dictionary<AmountKind, int?> ComputeDurationTrendsFromVariety(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds)
        {
            var durationTrends = new Dictionary<AmountKind, int?>();

            GetVarietyDurationFromHarvestYearN(operationKindId, operationKindViewAndIds, out var totalDurationOperationKindN, out var totalQuantityOperationKindN, out var totalSurfaceOperationKindN);
            GetVarietyDurationFromHarvestYearNMinusOne(operationKindId, operationKindViewAndIds, out var totalDurationOperationKindNMinusOne, out var totalQuantityOperationKindNMinusOne, out var totalSurfaceOperationKindNMinusOne);
            GetVarietyDurationFromHarvestYearNMinusTwo(operationKindId, operationKindViewAndIds, out var totalDurationOperationKindNMinusTwo, out var totalQuantityOperationKindNMinusTwo, out var totalSurfaceOperationKindNMinusTwo);

            foreach (AmountKind amountKind in Enum.GetValues(typeof(AmountKind)))
            {
                // The reference values are the sums of N-1 and N-2, not their average. For
                // example, durations N=10, N-1=4 and N-2=6 give ComputeTrend a current value of 10
                // against a reference of 10. Quantities and surfaces are combined the same way.
                durationTrends.Add(amountKind, OperationItemHelper.ComputeTrend(amountKind, totalDurationOperationKindN, totalQuantityOperationKindN, totalSurfaceOperationKindN, totalDurationOperationKindNMinusOne + totalDurationOperationKindNMinusTwo, totalQuantityOperationKindNMinusOne + totalQuantityOperationKindNMinusTwo, totalSurfaceOperationKindNMinusOne + totalSurfaceOperationKindNMinusTwo));
            }

            return durationTrends;
        }

        /// <summary>
        /// Uses the same lookup as the cost readers but for harvest year N-2, and sums Duration
        /// instead of Cost.
        /// </summary>
        private void GetVarietyDurationFromHarvestYearNMinusTwo(int operationKindId, Dictionary<object, Guid> operationKindViewAndIds, out decimal totalDurationOperationKindNMinusTwo, out decimal totalQuantityOperationKindNMinusTwo, out decimal totalSurfaceOperationKindNMinusTwo)
        {
            var operationItemKind1 = this.CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault())
                .SelectMany(item => item.OperationItemKinds)
                ?.FirstOrDefault(oik => oik.OperationKindId == operationKindId);
            // Is 0 when no operation kind matched or its sub-kinds are null.
            totalDurationOperationKindNMinusTwo = operationItemKind1?.OperationItemSubKinds?.Sum(oisk => oisk.Duration) ?? 0;
            // Like the other readers, quantity and surface come from the first matching variety
            // entry, or 0 when none matches.
            totalQuantityOperationKindNMinusTwo = this.CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Quantity).FirstOrDefault();
            totalSurfaceOperationKindNMinusTwo = this.CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops.SelectMany(item => item.Entity.OperationItemVarieties).Where(item => item.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()).Select(item => item.Surface).FirstOrDefault();
        }
    }
}
