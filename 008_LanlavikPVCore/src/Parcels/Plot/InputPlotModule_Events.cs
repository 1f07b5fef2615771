/*
 * Keeps several plot selections in step and validates crop date edits. The MoveCurrent methods
 * move the current item between the CurrentPlots, CurrentMainAndSecondaryPlots and CurrentItems
 * collection views, so each selection follows the others. The Changing handlers run before a date
 * is stored and add an error violation when it lies outside MinDate to MaxDate. The SowingDate
 * Changed handler clears the date violations and rechecks sowing against harvesting and
 * destruction. It then moves the estimated dates so they stay consistent with the new sowing date.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;

using IC.Core;

using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using static Lanlavik.PV.Core.Parcels.Plot.PlotRule;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Plot module to display parcel information
	/// </summary>
	public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo
	{
		#region MoveCurrent

		/// <summary>
		/// CurrentPlots moves only when the target differs from its current item. For Crop and
		/// Undersown the target is the current item of CurrentMainAndSecondaryPlots. For
		/// CropPrevious and UndersownNextCrop it is the matching plot, if one is set. Any other
		/// kind leaves the selection unchanged.
		/// </summary>
		public void MoveCurrentToPlot(PVPlotKinds pvPlotKinds)
		{
			if ((pvPlotKinds == PVPlotKinds.Crop 
				|| pvPlotKinds == PVPlotKinds.Undersown)
				&& CurrentMainAndSecondaryPlots.CurrentItem != CurrentPlots.CurrentItem)
			{
				CurrentPlots.MoveCurrentTo(CurrentMainAndSecondaryPlots.CurrentItem as PlotView);
			} 
			else if (pvPlotKinds == PVPlotKinds.CropPrevious
				&& CurrentPreviousUndersownPlot != null
				&& CurrentPreviousUndersownPlot != CurrentPlots.CurrentItem)
			{
				CurrentPlots.MoveCurrentTo(CurrentPreviousUndersownPlot);
			}
			else if (pvPlotKinds == PVPlotKinds.UndersownNextCrop 
				&& CurrentNextUndersownPlot != null
				&& CurrentNextUndersownPlot != CurrentPlots.CurrentItem)
			{
				CurrentPlots.MoveCurrentTo(CurrentNextUndersownPlot);
			}
		}

		public void MoveToMainOrSecondaryPlot()
		{
			// Nothing moves while an error-level property violation exists, so the selection stays
			// on the entry that holds the error.
			if (!HasPropertiesViolation(BusinessViolationLevel.Error))
			{
				PlotView plot = (PlotView)CurrentPlots.CurrentItem;
				if (plot != null)
				{

					// An undersown plot is selected directly in the main and secondary list. For
					// any other kind, the first owned Crop plot in CurrentPlots is selected
					// instead.
					if (plot.PlotCrop.PVPlotKind == PVPlotKinds.Undersown)
					{
						CurrentMainAndSecondaryPlots.MoveCurrentTo(plot);
					}
					else
					{
						// find the crop of any for the current plot
						PlotView cropPlot = CurrentPlots.Cast<PlotView>().FirstOrDefault(ownedPlot => ownedPlot.IsOwned == true && ownedPlot.PlotCrop.PVPlotKind == PVPlotKinds.Crop);

						if (cropPlot != null)
						{
							CurrentMainAndSecondaryPlots.MoveCurrentTo(cropPlot);
							// CurrentItems follows the crop plot only when all of these hold: the
							// module is visual and not cutting, the current plot is hidden in the
							// master but the crop plot is visible, and the selection did not come
							// from the legend.
							if (IsVisual & !IsCutting
								&& (CurrentPlots.CurrentItem as PlotView).IsVisibleInMaster == false
								&& cropPlot.IsVisibleInMaster == true
								&& SelectItemFromLegendOccurs == false)
							{
								CurrentItems.MoveCurrentTo(cropPlot);
							}
						}
					}
				}
			}
		}
		#endregion MoveCurrent

		#region Events

		/// <summary>
		/// Clears the previous business result first. Then, comparing by date only, it flags
		/// SowingDate when the proposed value falls before MinDate or after MaxDate. Both bounds
		/// are passed as short-date message arguments.
		/// </summary>
		private void SowingDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotCrop, PlotCropView, DateTime?> e)
		{
			e.EntityView.ClearBusinessResult();

			if ((DateHelper.IsLessThan(e.ProposedValue, MinDate, DateComparisonType.Date)) || (DateHelper.IsGreaterThan(e.ProposedValue, MaxDate, DateComparisonType.Date)))
			{
				String[] s = new String[] { MinDate.ToShortDateString(), MaxDate.ToShortDateString() };
				e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["SowingDate"].Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Parcels.Plot.Message.DateRangeError", s);
			}
		}

		private void SowingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotCrop, PlotCropView, System.DateTime?> e)
		{
			// A fresh result holds only the consistency violations found for this change, and
			// CheckBusinessResult then reports them.
			BusinessResult result = new BusinessResult();
			// All three date properties are cleared so that errors from an earlier inconsistent
			// sowing date do not remain after it is corrected.
			PlotCropView.SowingDateProperty.ClearViolations(e.EntityView);
			PlotCropView.HarvestingDateProperty.ClearViolations(e.EntityView);
			PlotCropView.DestructionDateProperty.ClearViolations(e.EntityView);
			TimeSpan ts;
			var pv = (Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView)e.EntityView.ParentView;
			// The consistency checks and estimated-date updates run only when the parent plot
			// view's IsDatesToTest equals 1.
			if (pv.IsDatesToTest == 1)
			{
				ConsistencyRule.CheckNullableDateConsistency(e.CurrentValue, e.EntityView.HarvestingDate, e.EntityView.Entity, "SowingDate", "HarvestingDate",
					"Core.Parcels.Plot.%Activity%.Message.SowingAndHarvestingDateConsistencyError", result, DateComparisonType.Default, false);
				ConsistencyRule.CheckNullableDateConsistency(e.CurrentValue, e.EntityView.DestructionDate, e.EntityView.Entity, "SowingDate", "DestructionDate",
					"Core.Parcels.Plot.Message.SowingAndDestructionDateConsistencyError", result, DateComparisonType.Default, false);
				CheckBusinessResult(result);

				// update EstimatedEmergenceDate
				if (!result.HasViolations())
				{
					if (e.CurrentValue.HasValue)
					{
						// EstimatedSowingDate copies the sowing date only when it is strictly
						// before each harvesting and destruction date that is set.
						if (!e.EntityView.HarvestingDate.HasValue || DateHelper.IsLessThan(e.CurrentValue, e.EntityView.HarvestingDate, DateComparisonType.Date))
						{
							if (!e.EntityView.DestructionDate.HasValue || DateHelper.IsLessThan(e.CurrentValue, e.EntityView.DestructionDate, DateComparisonType.Date))
							{
								e.EntityView.EstimatedSowingDate = e.CurrentValue;
							}
						}
					}

					// update EstimatedEmergenceDate, EstimatedHarvestingDate and EstimatedDestructionDate
					if (e.EntityView.HarvestingDate.HasValue == false && e.EntityView.IsCropPerennial == 0 && (pv.PlotCrop.PVPlotKind == PVPlotKinds.Crop || pv.PlotCrop.PVPlotKind == PVPlotKinds.Undersown))
					{
						if (e.CurrentValue.HasValue && e.EntityView.EstimatedHarvestingDate.HasValue
							&& (ts = e.EntityView.EstimatedHarvestingDate.Value - e.CurrentValue.Value).Days < 10)
						{
							e.EntityView.EstimatedHarvestingDate = e.CurrentValue.Value.AddDays(10);
						}
					}
					// Update EstimatedHarvestingDate if required
					else if (e.EntityView.HarvestingDate.HasValue && !DateHelper.IsEqualTo(e.EntityView.HarvestingDate, e.EntityView.EstimatedHarvestingDate, DateComparisonType.Date)
						&& DateHelper.IsGreaterThan(e.EntityView.HarvestingDate, e.CurrentValue, DateComparisonType.Date))
					{
						e.EntityView.EstimatedHarvestingDate = e.EntityView.HarvestingDate;
					}
					else if (e.EntityView.DestructionDate.HasValue == false)
					{
						if (e.CurrentValue.HasValue == true && e.EntityView.EstimatedDestructionDate.HasValue
							&& (ts = e.EntityView.EstimatedDestructionDate.Value - e.CurrentValue.Value).Days < 10)
						{
							e.EntityView.EstimatedDestructionDate = e.CurrentValue.Value.AddDays(10);
						}
					}
					else if (e.EntityView.DestructionDate.HasValue &&
						!DateHelper.IsEqualTo(e.EntityView.DestructionDate, e.EntityView.EstimatedDestructionDate, DateComparisonType.Date) &&
						DateHelper.IsGreaterThan(e.EntityView.DestructionDate, e.CurrentValue, DateComparisonType.Date))
					{
						// Update EstimatedDestructionDate if required
						e.EntityView.EstimatedDestructionDate = e.EntityView.DestructionDate;
					}
				}
			}

			// margin analysing must be actualised when the plot'crop'sowing date is changed only if there are no analyses
			// --> fields are then unavailable
			if (pv.PlotDescription.RemainsAnalysisDate == null)
			{
				UpdateIsActionsNeedRefresh(pv);
			}
		}

		/// <summary>
		/// Applies the same MinDate to MaxDate range check as sowing, recorded against
		/// HarvestingDate.
		/// </summary>
		private void HarvestingDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Parcels.Plot.PlotCrop, PlotCropView, DateTime?> e)
		{
			e.EntityView.ClearBusinessResult();

			if ((DateHelper.IsLessThan(e.ProposedValue, MinDate, DateComparisonType.Date)) || (DateHelper.IsGreaterThan(e.ProposedValue, MaxDate, DateComparisonType.Date)))
			{
				String[] s = new String[] { MinDate.ToShortDateString(), MaxDate.ToShortDateString() };
				e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["HarvestingDate"].Violations.Add(BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Error, "Core.Parcels.Plot.Message.DateRangeError", s);
			}
		}


		#endregion Events
	}
}
