using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.TextFormatting;
using Lanlavik.Common;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Crop;
using static Lanlavik.PV.Common.Parcels.ParcelType;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

	/// <summary>
	/// Provides <see cref="InputPlot"/> module.
	/// </summary>
	public partial class InputPlotModule : PVModule<Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Plot, PlotView>
	{
		#region Service Events
		/// <summary>
		/// Handles the Changed event of the PlotCrop.CropId property.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs"/> instance containing the event data.</param>
		private void CropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, Guid?> e)
		{
			((PlotCropView)e.EntityView).BeginEdit();
			
			PlotView inputPlotView = (PlotView)e.EntityView.ParentView;
			inputPlotView.PlotDescription.BeginEdit();
			
			// A cleared crop id skips the crop-specific reset. The fertilization, drainage and
			// scheme updates below still run in both cases.
			if (e.CurrentValue.HasValue)
			{
				CropIdChanged(e);
			}
			else
			{
				ResetCropInformations(e.EntityView);
			}
			
			CalcFertiMethods(inputPlotView);
			ChangeIsDrainedProperty(inputPlotView);
			UpdatePERCrops(inputPlotView);
			
			// The plot lists are not refreshed while navigation is frozen, an undersown plot is
			// being deleted, or plots are being merged.
			if (!FreezeDetailsNavigation && !IsUndersownPlotDeleting && !IsMerging)
			{
				CurrentPlots.Refresh();
				CurrentMainAndSecondaryPlots.Refresh();
			}
		}
		
		#endregion
		
		#region Private Methods
		
		/// <summary>
		/// Changes the value of the IsDrained property.
		/// </summary>
		/// <param name="currentPlotView">The current plot view.</param>
		private static void ChangeIsDrainedProperty(PlotView currentPlotView)
		{
			// The IsDrained flag is cleared only on a normal plot that has a description, and only
			// when the lime formula is not F_X_CaO. This call must come after CalcFertiMethods,
			// because that method sets the formula being tested here.
			if(currentPlotView.UpdatingEntity.PlotCrop.PVPlotKindId == ((short)PVPlotKinds.Normal))
			{
				if(currentPlotView.UpdatingEntity.PlotDescription != null)
				{
					if(currentPlotView.UpdatingEntity.PlotDescription.PlotCaOResult.MainFormulaCode != FertiMainFormulaCode.F_X_CaO)
					{
						currentPlotView.PlotDescription.IsDrained = false;
					}
				}				
			}
		}
		
		/// <summary>
		/// Updates the PER crops data.
		/// </summary>
		/// <param name="currentPlotView">The plot view.</param>
		private void UpdatePERCrops(PlotView currentPlotView)
		{
			// Environmental-scheme crop references are updated only when function "275" grants
			// some right, and only when both PlotCrop and PlotPER exist.
			if (FunctionManager.Instance.GetFunction("275").RightType != RightType.None)
			{
				if (currentPlotView.PlotCrop != null && currentPlotView.PlotPER != null)
				{
					currentPlotView.PlotPER.BeginEdit();
					// Recherche de la culture
					LookupCrop crop = null;
					if (currentPlotView.PlotCrop.CropId != null)
					{
						crop = LookupCropDataProvider.GetEntity(currentPlotView.PlotCrop.CropId.Value);
					}
					
					// The custom yield is reset on every crop change, including when the crop is
					// cleared.
					currentPlotView.PlotPER.CustomYield = null;
					
					if (crop != null)
					{
						if (crop.OFAGCropId != null)
						{
							// On contrôle que la culture OFAG est bien présente en base.
							// Si ce n'est pas le cas, on la récupère
							if (InstanceFor<LookupOFAGCropDataProvider>(LookupOFAGCropDataProvider.Description).GetEntity(crop.OFAGCropId.Value) == null)
							{
								currentPlotView.PlotPER.CheckBusinessResult(InstanceFor<LookupOFAGCropDataProvider>(LookupOFAGCropDataProvider.Description).GetEntities(new LookupOFAGCropFilter { IdsToLoad = crop.OFAGCropId.Value.Yield().ToHashSet(), LoadingLevel = LoadingLevel.ImladisNormAndOFAGOptions }));
							}
						}
						if (crop.NormCropId != null)
						{
							// On contrôle que la culture Norme est bien présente en base.
							// Si ce n'est pas le cas, on la récupère
							if (InstanceFor<LookupNormCropDataProvider>(LookupNormCropDataProvider.Description).GetEntity(crop.NormCropId.Value) == null)
							{
								currentPlotView.PlotPER.CheckBusinessResult(InstanceFor<LookupNormCropDataProvider>(LookupNormCropDataProvider.Description).GetEntities(new LookupNormCropFilter { IdsToLoad = crop.NormCropId.Value.Yield().ToHashSet(), LoadingLevel = LoadingLevel.ImladisNormAndOFAGOptions }));
							}
						}
						// The OFAG crop is kept only on normal plots. The Norm crop applies to
						// every plot kind.
						currentPlotView.PlotPER.OFAGCropId = currentPlotView.PlotCrop.PVPlotKind == PVPlotKinds.Normal ? crop.OFAGCropId : null;
						currentPlotView.PlotPER.NormCropId = crop.NormCropId;
					}
					else
					{
						currentPlotView.PlotPER.OFAGCropId = null;
						currentPlotView.PlotPER.NormCropId = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Calculates fertilization methods for plot.
		/// </summary>
		/// <param name="plotView">The plot view.</param>
		private void CalcFertiMethods(PlotView plotView)
		{
			// Nitrogen and lime methods are recalculated only for normal or intermediate plots.
			// Other kinds keep their previous formula and method codes.
			if (plotView.PlotCrop != null && (plotView.PlotCrop.PVPlotKind == PVPlotKinds.Normal || plotView.PlotCrop.PVPlotKind == PVPlotKinds.Intermediate))
			{
				// Each service call returns the main formula code as the key and the method code
				// as the value.
				KeyValuePair<string, string> nFormulaCodes = this.InstanceOf<IInputPlotService>().GetFertiMainFormulaCodeMethodCode(FertiElements.N, plotView.PlotCrop.FertiCropId, plotView.PlotDescription.SoilKindId, plotView.PlotDescription.CityId);
				KeyValuePair<string, string> cao = this.InstanceOf<IInputPlotService>().GetFertiMainFormulaCodeMethodCode(FertiElements.CaO, plotView.PlotCrop.FertiCropId, plotView.PlotDescription.SoilKindId, plotView.PlotDescription.CityId);
				plotView.PlotDescription.PlotNResult.BeginEdit();
				plotView.PlotDescription.PlotNResult.MainFormulaCode = nFormulaCodes.Key;
				plotView.PlotDescription.PlotNResult.MethodCode = nFormulaCodes.Value;
				plotView.PlotDescription.PlotCaOResult.BeginEdit();
				plotView.PlotDescription.PlotCaOResult.MainFormulaCode = cao.Key;
				plotView.PlotDescription.PlotCaOResult.MethodCode = cao.Value;
			}
		}
		
		/// <summary>
		/// Crops the id changed.
		/// </summary>
		/// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs"/> instance containing the event data.</param>
		private void CropIdChanged(UpdatablePropertyChangedEventArgs<PlotCrop, PlotCropView, Guid?> e)
		{
			LookupCrop oldCrop = null;			
			PlotView currentPlotView;
			
			// With no previous crop id, oldCrop stays null. Every null-oldCrop branch below then
			// resets yields and dates unconditionally.
			if (!e.OldValue.IsNullOrEmpty())
			{
				oldCrop = LookupCropDataProvider.GetEntity(e.OldValue.Value);
			}
			
			CurrentCrop = LookupCropDataProvider.GetEntity(e.CurrentValue.Value);
			currentPlotView = (PlotView)e.EntityView.ParentView;
			
			InitializePlotCrop(currentPlotView, e.CurrentValue.Value);
			
			// The date work runs on a deep copy carrying the new crop id. The view fields are
			// filled from the copy only after ResetPlot and PlotDateCalculator have run.
			Plot tmpPlot = ((PlotView)e.EntityView.ParentView).UpdatingEntity.DeepCopy();
			tmpPlot.PlotCrop.CropId = e.CurrentValue;
			
			// Modification des dates de la culture (pb venant de MANTIS 12276)
			ResetPlotCropDates(oldCrop, tmpPlot);
			
			// The objective yield is cleared when no old crop is known, when the old crop had no
			// default, or when the value and unit still equal the old crop's defaults. A value the
			// user typed over the default is kept.
			if (oldCrop == null || oldCrop.ObjectiveYield == null || (oldCrop.ObjectiveYield == e.EntityView.ObjectiveYield && e.EntityView.YieldUnitId == oldCrop.YieldUnitId))
			{
				e.EntityView.ObjectiveYield = null;
				e.EntityView.YieldUnitId = Guid.Empty;
			}
			
			// The realized yield survives a crop change only while it is locked.
			if (e.EntityView.IsRealizedYieldLocked == 0)
			{
				e.EntityView.RealizedYield = null;
			}
			
			// The residue yield follows the same rule as the objective yield, using the old crop's
			// residue defaults.
			if (oldCrop == null || oldCrop.ResidueYield == null || (oldCrop.ResidueYield == e.EntityView.ResidueYield && e.EntityView.ResidueYieldUnitId == oldCrop.ResidueYieldUnitId))
			{
				e.EntityView.ResidueYield = null;
				e.EntityView.ResidueYieldUnitId = Guid.Empty;
			}

			// Ticket #19419 - en effet, il existe sur le terrain des exemples où la destruction a lieu avant le semis
			// Anciennement, quand il y avait destruction, on effaçait la date de semis alors qu'on peut avoir besoin de les démarrer en même temps sur une FAD.
			// Par conséquent, le fait qu'il y ait ou non une destruction ne doit pas avoir impact sur la date de semis.
			// En revanche, lorsqu'une culture est changée, certains champs doivent être effacés (pour éviter qu'on ait un objectif de rendement de 100t de maïs avec une variété d'orge !)
			ResetPlot(e, oldCrop, currentPlotView);

			new PlotDateCalculator(this).Execute(tmpPlot);
			
			// IsDatesToTest is turned off while the computed dates are copied into the view,
			// whenever any actual date is still set. It is set back to 1 after UpdatePlotCropData.
			if (e.EntityView.SowingDate != null || e.EntityView.HarvestingDate != null || e.EntityView.DestructionDate != null)
			{
				currentPlotView.IsDatesToTest = 0;
			}
			UpdateIsActionsNeedRefresh(currentPlotView);
			
			e.EntityView.EstimatedSowingDate = tmpPlot.PlotCrop.EstimatedSowingDate;
			e.EntityView.EstimatedHarvestingDate = tmpPlot.PlotCrop.EstimatedHarvestingDate;
			e.EntityView.EstimatedDestructionDate = tmpPlot.PlotCrop.EstimatedDestructionDate;
			e.EntityView.SowingDate = tmpPlot.PlotCrop.SowingDate;
			e.EntityView.HarvestingDate = tmpPlot.PlotCrop.HarvestingDate;
			e.EntityView.DestructionDate = tmpPlot.PlotCrop.DestructionDate;
			
			UpdatePlotCropData(e, CurrentCrop, currentPlotView);

			currentPlotView.IsDatesToTest = 1;
			InitPACCrop((PlotView)e.EntityView.ParentView, CurrentCrop);

			// For an intermediate, destructed or undersown crop, the first normal plot in
			// CurrentPlots stops being attached "like main crop". Only that first normal plot is
			// changed.
			if ((currentPlotView.PlotCrop.PVPlotKind == PVPlotKinds.Intermediate || currentPlotView.PlotCrop.PVPlotKind == PVPlotKinds.Destructed || currentPlotView.PlotCrop.PVPlotKind == PVPlotKinds.Undersown))
			{
				List<PlotView> mainPlots =  CurrentPlots.Cast<PlotView>().Where(p => p.PlotCrop.PVPlotKind == PVPlotKinds.Normal).ToList();
				if (mainPlots.Any())
				{
					PlotView mainPlot = mainPlots.First();
					if (mainPlot.PlotCrop.AttachmentKind == AttachmentKind.LikeMainCrop)
					{
						mainPlot.PlotCrop.BeginEdit();
						mainPlot.PlotCrop.AttachmentKind = AttachmentKind.Nothing;
					}
				}
			}
		}

		/// <summary>
		/// Resets the plot crop dates when there is no old crop, or when the plot crop dates match the estimated dates of the old crop.
		/// </summary>
		/// <param name="oldCrop">The old seleted crop.</param>
		/// <param name="plot">The plot to set the dates.</param>
		private static void ResetPlotCropDates(LookupCrop oldCrop, Plot plot)
		{
			// Dates are cleared when there is no previous crop, or when the sowing day and month
			// still equal the old crop's estimated sowing date and either the harvest or the
			// destruction day and month equal the old crop's estimated harvest date. The year is
			// ignored, so a plot sown 15 March 2023 matches an estimate of 15 March in any year.
			if (oldCrop == null
				|| (plot.PlotCrop.SowingDate != null && oldCrop.EstimatedSowingDate != null && plot.PlotCrop.SowingDate.Value.Day == oldCrop.EstimatedSowingDate.Value.Day && plot.PlotCrop.SowingDate.Value.Month == oldCrop.EstimatedSowingDate.Value.Month
					&& ((plot.PlotCrop.HarvestingDate != null && oldCrop.EstimatedHarvestDate != null && plot.PlotCrop.HarvestingDate.Value.Day == oldCrop.EstimatedHarvestDate.Value.Day && plot.PlotCrop.HarvestingDate.Value.Month == oldCrop.EstimatedHarvestDate.Value.Month)
						|| (plot.PlotCrop.DestructionDate != null && oldCrop.EstimatedHarvestDate != null && plot.PlotCrop.DestructionDate.Value.Day == oldCrop.EstimatedHarvestDate.Value.Day && plot.PlotCrop.DestructionDate.Value.Month == oldCrop.EstimatedHarvestDate.Value.Month))))
			{
				// Sowing and harvesting dates are cleared only when neither is locked, so a lock
				// on either one keeps both. The destruction date has no lock check and is always
				// cleared once the outer condition holds.
				if (plot.PlotCrop.IsSowingDateLocked == 0 && plot.PlotCrop.IsHarvestingDateLocked == 0)
				{
					plot.PlotCrop.SowingDate = null;
					plot.PlotCrop.HarvestingDate = null;
				}

				plot.PlotCrop.DestructionDate = null;
			}
		}
		#endregion
	}
}
