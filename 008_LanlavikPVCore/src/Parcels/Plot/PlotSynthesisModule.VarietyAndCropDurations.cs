/*
 * Gathers per-harvest-year operation figures for the module's current item and turns them into
 * trend values, one per AmountKind. ComputeDurationTrendsFromCrop calls the crop-level getters for
 * years N, N-1 and N-2. Each getter filters its year's crops by the first Guid the dictionary's
 * values yield, sums the sub-kind durations of the requested operation kind, and reads the crop's
 * quantity and surface. The year N figures and the summed N-1 plus N-2 figures then go to
 * OperationItemHelper.ComputeTrend. The variety-level getters run the same lookup on the varieties
 * inside every crop, but ComputeDurationTrendsFromCrop does not call them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotSynthesisModule : UIItemModule<Lanlavik.PV.Common.Parcels.Plot.Synthesis.Cockpit, Synthesis.CockpitView>,
        Lanlavik.PV.Core.UIEntityForm.IPVModule,
        Lanlavik.PV.Core.Map.UIMapForm.IMapModule,
        Lanlavik.PV.Core.Map.UIMapForm.IDistanceProvider,
        Lanlavik.PV.Core.Map.UIMapForm.ISurfaceProvider,
        Lanlavik.PV.Core.UIEntityForm.IBusinessModule
    {
		/// <summary>
		/// Searches the varieties of every crop in the N-1 harvest year for those whose VarietyId
		/// equals the first dictionary value; the dictionary keys are never read. Each out value
		/// falls back to zero when nothing matches.
		/// </summary>
		private void GetVarietyDurationFromHarvestYearNMinusOne(
            int operationKindId, 
            Dictionary<object, System.Guid> operationKindViewAndIds, 
            out decimal totalDurationOperationKindNMinusOne,
            out decimal totalQuantityOperationKindNMinusOne,
			out decimal totalSurfaceOperationKindNMinusOne)
		{
			// Flattens the operation kinds of all matching varieties in order, so if two varieties
			// share the id, the first one holding the operation kind wins in the next step.
			var _operationItem=
				from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.SelectMany(item=>item.Entity.OperationItemVarieties)
				where v.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()
				from oik in v.OperationItemKinds
				select oik;
			// Sums sub-kind durations of only the first operation kind with a matching id.
			// Example: durations 1.5 and 2 give 3.5, while no matching kind or null
			// OperationItemSubKinds gives 0.
			totalDurationOperationKindNMinusOne=_operationItem?
				.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?
				.OperationItemSubKinds?
				.Sum(oisk => oisk.Duration) ?? 0m;
			// Takes the quantity of the first matching variety rather than a sum across matches,
			// and 0 when none match.
			totalQuantityOperationKindNMinusOne=(
			from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.SelectMany(item=>item.Entity.OperationItemVarieties)
			where v.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()
			 select v.Quantity ).FirstOrDefault();
			 // Surface is read the same way, from the first matching variety only.
			 totalSurfaceOperationKindNMinusOne=(
			from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops.SelectMany(item=>item.Entity.OperationItemVarieties)
			where v.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()
			 select v.Surface ).FirstOrDefault();
		}

		/// <summary>
		/// Same lookup as the N-1 variety version, run over the year N harvest data.
		/// </summary>
		private void GetVarietyDurationFromHarvestYearN(
            int operationKindId, 
            Dictionary<object, System.Guid> operationKindViewAndIds, 
            out decimal totalDurationOperationKindN, 
            out decimal totalQuantityOperationKindN,
            out decimal totalSurfaceOperationKindN
        )
		{
			var _operationItem=
				from v in CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.SelectMany(item=>item.Entity.OperationItemVarieties)
				where v.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()
				from oik in v.OperationItemKinds
				select oik;
			// As in the N-1 version, only the first matching operation kind is summed.
			totalDurationOperationKindN=_operationItem?
				.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?
				.OperationItemSubKinds?
				.Sum(oisk => oisk.Duration) ?? 0m;
			totalQuantityOperationKindN=(
			from v in CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.SelectMany(item=>item.Entity.OperationItemVarieties)
			where v.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()
			 select v.Quantity ).FirstOrDefault();
			 totalSurfaceOperationKindN=(
			from v in CurrentItem.OperationItem.OperationItemHarvestYearN.OperationItemCrops.SelectMany(item=>item.Entity.OperationItemVarieties)
			where v.VarietyId == operationKindViewAndIds.Values.FirstOrDefault()
			 select v.Surface ).FirstOrDefault();
		}

        /// <summary>
        /// Compares year N against the two previous years combined and returns one trend value for
        /// each AmountKind.
        /// </summary>
        private Dictionary<Lanlavik.PV.Common.Parcels.Plot.Synthesis.AmountKind, int?> ComputeDurationTrendsFromCrop(int operationKindId, Dictionary<object, System.Guid> operationKindViewAndIds)
		{
			var durationTrend= new Dictionary<Lanlavik.PV.Common.Parcels.Plot.Synthesis.AmountKind, int?>();
			decimal totalDurationOperationKindN = 0m;
			decimal durationOperationKindTotalN = 0m;
			decimal surfaceOperationKindTotalN = 0m;
			decimal totalDurationOperationKindNMinusOne = 0m;
			decimal totalDurationOperationKindNMinusTwo = 0m;
			decimal durationOperationKindTotalNMinusOne = 0m;
			decimal surfaceOperationKindTotalNMinusOne = 0m;
			decimal durationOperationKindTotalNMinusTwo = 0m;
			decimal surfaceOperationKindTotalNMinusTwo = 0m;
			// These calls only read CurrentItem, so their order does not change the results. The
			// zero initial values above are always overwritten by the out parameters.
			GetCropDurationFromHarvestYearN(operationKindId, operationKindViewAndIds, out totalDurationOperationKindN, out durationOperationKindTotalN, out surfaceOperationKindTotalN);
			GetCropDurationFromHarvestYearNMinusOne(operationKindId, operationKindViewAndIds, out totalDurationOperationKindNMinusOne, out durationOperationKindTotalNMinusOne, out surfaceOperationKindTotalNMinusOne);
			GetCropDurationFromHarvestYearNMinusTwo(operationKindId, operationKindViewAndIds, out totalDurationOperationKindNMinusTwo, out durationOperationKindTotalNMinusTwo, out surfaceOperationKindTotalNMinusTwo);
			
            // Enum.GetValues yields each defined value, giving one dictionary entry per
            // AmountKind; Add throws if a key repeats.
            foreach (Lanlavik.PV.Common.Parcels.Plot.Synthesis.AmountKind value in Enum.GetValues(typeof(Lanlavik.PV.Common.Parcels.Plot.Synthesis.AmountKind)))
			{
				
				// The earlier years are merged by addition. Example: durations 4 and 6, quantities
				// 10 and 0, and surfaces 2 and 3 reach ComputeTrend as 10, 10 and 5, alongside
				// year N's own three values.
				durationTrend.Add(value,
					Lanlavik.PV.Core.Parcels.Plot.Synthesis.OperationItemHelper.ComputeTrend(value, totalDurationOperationKindN, durationOperationKindTotalN, 
																	surfaceOperationKindTotalN, totalDurationOperationKindNMinusOne + totalDurationOperationKindNMinusTwo, 
																	durationOperationKindTotalNMinusOne + durationOperationKindTotalNMinusTwo, 
																	surfaceOperationKindTotalNMinusOne + surfaceOperationKindTotalNMinusTwo));

			}
			return durationTrend;
		}

		/// <summary>
		/// Crop-level lookup for year N-2. It matches OperationItemCrops directly by CropId against
		/// the first dictionary value, instead of going through varieties.
		/// </summary>
		private void GetCropDurationFromHarvestYearNMinusTwo(
            int operationKindId,
            Dictionary<object, System.Guid> operationKindViewAndIds,
            out decimal totalDurationOperationKindNMinusTwo,
            out decimal totalQuantityOperationKindNMinusTwo,
			out decimal totalSurfaceOperationKindNMinusTwo)
		{
			
			var _operationItem=
				from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops
				where v.CropId == operationKindViewAndIds.Values.FirstOrDefault() 
				from oik in v.OperationItemKinds
				select oik;
			// Sums sub-kind durations of the first matching operation kind only, and 0 when no
			// crop or kind matches.
			totalDurationOperationKindNMinusTwo=_operationItem?
				.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?
				.OperationItemSubKinds?
				.Sum(oisk => oisk.Duration) ?? 0m;
			// Quantity is nullable here, so a null quantity on the first matching crop and a
			// missing crop both give 0.
			totalQuantityOperationKindNMinusTwo=(
				from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops
				where v.CropId == operationKindViewAndIds.Values.FirstOrDefault() 
				 select v.Quantity
				 ).FirstOrDefault()??0; 
				 // Surface follows the same rule: 0 for a null value or no match.
				 totalSurfaceOperationKindNMinusTwo=(
				from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusTwo.OperationItemCrops
				where v.CropId == operationKindViewAndIds.Values.FirstOrDefault() 
				 select v.Surface
				 ).FirstOrDefault()??0;
		}

		/// <summary>
		/// Same as the N-2 crop version, run over the N-1 harvest year.
		/// </summary>
		private void GetCropDurationFromHarvestYearNMinusOne(
            int operationKindId, 
            Dictionary<object, System.Guid> operationKindViewAndIds, 
            out decimal totalDurationOperationKindNMinusOne,
            out decimal totalQuantityOperationKindNMinusOne,
			out decimal totalSurfaceOperationKindNMinusOne)
		{
			var _operationItem=
				from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops
				where v.CropId == operationKindViewAndIds.Values.FirstOrDefault()
				from oik in v.OperationItemKinds
				select oik;
			totalDurationOperationKindNMinusOne=_operationItem?
				.FirstOrDefault(oik => oik.OperationKindId == operationKindId)?
				.OperationItemSubKinds?
				.Sum(oisk => oisk.Duration) ?? 0m;
			// Reads the first matching crop's quantity, and 0 if it is null or no crop matches.
			totalQuantityOperationKindNMinusOne=(
			from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops
			where v.CropId == operationKindViewAndIds.Values.FirstOrDefault()
			 select v.Quantity
			 ).FirstOrDefault()??0; 
			 // Reads the first matching crop's surface, with the same zero fallback.
			 totalSurfaceOperationKindNMinusOne=(
			from v in CurrentItem.OperationItem.OperationItemHarvestYearNMinusOne.OperationItemCrops
			where v.CropId == operationKindViewAndIds.Values.FirstOrDefault()
			 select v.Surface
			 ).FirstOrDefault()??0;
		}
    }
}
