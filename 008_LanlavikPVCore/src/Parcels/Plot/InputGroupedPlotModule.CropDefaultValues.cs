/*
 * Fills a grouped plot row with the defaults of its chosen crop when the crop selection changes.
 * CropIdProperty_Changed first clears each field that still holds the previous crop's default, so
 * values the user changed are kept. InitVPDSowingHarvestYield then builds sowing, harvest and
 * destruction dates from the crop's estimated dates placed in the filter's harvest year, and
 * passes on to InitializeDefaultValues. Which fields are touched depends on
 * GroupedPlotFilter.InfoLevel: harvest levels work on harvest date, destination, residues and
 * regrowth, while pre-harvest levels work on destruction date and mode.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, InputGroupedPlot.GroupedPlotView>
    {
        /// <summary>
        /// For destination, residues, regrowth, residue yield and its unit, the crop's value is
        /// copied only where the view has none yet, so an existing choice wins over the crop
        /// default.
        /// </summary>
        private void InitializeMainAndSecondaryCropDefaultValues(GroupedPlotView groupedPlotView, LookupCrop lookupCrop)
        {
            if (!groupedPlotView.DestinationId.HasValue) // Si la destination = null on prend la destination de la culture / sinon on garde l'ancienne valeur
            {
                if (lookupCrop.CropDestinationId.HasValue)
                {
                    // The destination is loaded by id and its result goes through
                    // CheckBusinessResult before the id is copied; the loaded entity itself is not
                    // kept.
                    LookupCropDestinationDataProvider cropDestinationDataProvider = InstanceFor<LookupCropDestinationDataProvider>(LookupCropDestinationDataProvider.Description);
                    var lookupCropDestinationFilter = new LookupCropDestinationFilter
                    {
                        LoadingLevel = LoadingLevel.Default,
                        IdsToLoad = new HashSet<int> { lookupCrop.CropDestinationId.Value }
                    };
                    CheckBusinessResult(cropDestinationDataProvider.GetEntities(lookupCropDestinationFilter));
                    groupedPlotView.DestinationId = lookupCrop.CropDestinationId;
                }
            }
            if (!groupedPlotView.ResiduesId.HasValue)
            {
                if (lookupCrop.ResiduesId.HasValue)
                {
                    LookupResiduesDataProvider lookupResiduesDataProvider = InstanceFor<LookupResiduesDataProvider> (LookupResiduesDataProvider.Description);
                    // Unlike the destination, the residues load has no id filter; its result only
                    // goes through CheckBusinessResult before the crop's id is copied.
                    LookupResiduesFilter lookupResiduesFilter = new LookupResiduesFilter();
                    lookupResiduesFilter.LoadingLevel = LoadingLevel.ParentDescription;
                    CheckBusinessResult(lookupResiduesDataProvider.GetEntities(lookupResiduesFilter));
                    groupedPlotView.ResiduesId = lookupCrop.ResiduesId;
                }
            }
            if (!groupedPlotView.RegrowthId.HasValue)
            {
                if (lookupCrop.RegrowthId.HasValue)
                {
                    LookupRegrowthDataProvider lookupRegrowthDataProvider = InstanceFor<LookupRegrowthDataProvider>(LookupRegrowthDataProvider.Description);
                    LookupRegrowthFilter lookupRegrowthFilter = new LookupRegrowthFilter();
                    lookupRegrowthFilter.LoadingLevel = LoadingLevel.ParentDescription;
                    CheckBusinessResult(lookupRegrowthDataProvider.GetEntities(lookupRegrowthFilter));
                    groupedPlotView.RegrowthId = lookupCrop.RegrowthId;
                }
            }
            if (!groupedPlotView.ResidueYield.HasValue)
            {
                if (lookupCrop.ResidueYield.HasValue)
                {
                    groupedPlotView.ResidueYield = lookupCrop.ResidueYield.Value;
                }
            }
            // The Initialize* methods below reset this unit to Guid.Empty, not null, so an empty
            // Guid has to count as unset here too.
            if (GuidHelper.IsNullOrEmpty(groupedPlotView.ResidueYieldUnitId))
            {
                var unitDataProvider = InstanceFor<PV.Core.List.Unit.LookupUnitDataProvider>(PV.Core.List.Unit.LookupUnitDataProvider.ApplicationDescription);
                // The returned unit is not used; only the crop's unit id is copied.
                unitDataProvider.GetEntity(lookupCrop.ResidueYieldUnitId);
				groupedPlotView.ResidueYieldUnitId = lookupCrop.ResidueYieldUnitId;
            }

            // Grape stalks apply only to the species code ZMO. For it, an existing answer is kept
            // and an empty one takes the crop's value; for any other species the flag is cleared.
            bool isZMO = !string.IsNullOrEmpty(lookupCrop.BotanicalSpeciesCode) && lookupCrop.BotanicalSpeciesCode.Equals("ZMO");
            if (isZMO && !groupedPlotView.IsExportedGrapeStalks.HasValue)
            {
                groupedPlotView.IsExportedGrapeStalks = lookupCrop.IsExportedGrapeStalks;
            }
            else if (!isZMO)
            {
                groupedPlotView.IsExportedGrapeStalks = null;
            }
        }
        /// <summary>
        /// Does nothing without a crop id. Dates take the month and day of the crop's estimated
        /// dates in the year of GroupedPlotFilter.HarvestYearId. They are then shifted by whole
        /// years so that sowing comes before the harvest or destruction date.
        /// </summary>
        private void InitVPDSowingHarvestYield(GroupedPlotView groupedPlotView, Guid? currentValue)
        {
            if (!currentValue.HasValue)
                return;

            var lookupCrop = this.InstanceFor<Lanlavik.PV.Core.List.Crop.LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(currentValue.Value);

            Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider lookupHarvestYearDataProvider = InstanceFor<Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider>(Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription);
            Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear lookupHarvestYear = lookupHarvestYearDataProvider.GetEntity(GroupedPlotFilter.HarvestYearId);
            // Date de semis
            if (!groupedPlotView.SowingDate.HasValue)
            {
                if (lookupCrop.EstimatedSowingDate.HasValue)
                {
                    groupedPlotView.SowingDate = PlotRule.ConvertDate(lookupHarvestYear.YearId, lookupCrop.EstimatedSowingDate.Value.Month, lookupCrop.EstimatedSowingDate.Value.Day);
                    // At OverPrevHarvest level the sowing date moves back one year, e.g. 15 Sep
                    // 2024 becomes 15 Sep 2023.
                    if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.OverPrevHarvest) // Avant moisson
                        groupedPlotView.SowingDate = groupedPlotView.SowingDate.Value.AddYears(-1);
                }
            }

            // At harvest levels the harvest date is filled and any destruction date is cleared;
            // the pre-harvest branch does the reverse.
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Harvest || GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PostHarvest) // Moisson
            {
                // Date de récolte
                if (!groupedPlotView.HarvestingDate.HasValue)
                {
                    if (lookupCrop.EstimatedHarvestDate.HasValue)
                    {
                        groupedPlotView.HarvestingDate = new DateTime(lookupHarvestYear.YearId, lookupCrop.EstimatedHarvestDate.Value.Month, lookupCrop.EstimatedHarvestDate.Value.Day);
                    }
                }
                groupedPlotView.DestructionDate = null;
            }
            else if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.OverPrevHarvest || GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PrevHarvest)
            {
                // Date de destruction
                if (!groupedPlotView.DestructionDate.HasValue)
                {
                    // The destruction date reuses the month and day of the crop's estimated
                    // harvest date.
                    if (lookupCrop.EstimatedHarvestDate.HasValue)
                    {
                        groupedPlotView.DestructionDate = new DateTime(lookupHarvestYear.YearId, lookupCrop.EstimatedHarvestDate.Value.Month, lookupCrop.EstimatedHarvestDate.Value.Day);
                        if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.OverPrevHarvest)
                            groupedPlotView.DestructionDate = groupedPlotView.DestructionDate.Value.AddYears(-1);
                    }
                }
                // Pre-harvest levels keep a destruction date and never a harvest date.
                groupedPlotView.HarvestingDate = null;

                // If sowing is on or after destruction, destruction moves forward a year: sowing
                // on 1 Sep 2024 with destruction on 1 Mar 2024 gives destruction on 1 Mar 2025.
                if (DateHelper.IsGreaterThanOrEqualTo(groupedPlotView.SowingDate, groupedPlotView.DestructionDate))
                    groupedPlotView.DestructionDate = groupedPlotView.DestructionDate.Value.AddYears(1);
            }
            // A sowing date later than the harvest date is moved into the previous year: sowing on
            // 15 Oct 2024 against harvest on 20 Jul 2024 becomes 15 Oct 2023.
            if (DateHelper.IsGreaterThan(groupedPlotView.SowingDate, groupedPlotView.HarvestingDate))
                groupedPlotView.SowingDate = groupedPlotView.SowingDate.Value.AddYears(-1);
            // Runs only after the dates are set, with the same crop id.
            InitializeDefaultValues(groupedPlotView, currentValue);
        }
		/// <summary>
		/// Handles a change of crop on a row. Clearing the crop resets the defaults. Otherwise the
		/// previous crop is loaded so the Initialize* steps can tell a default left untouched from
		/// the user's own value, and the new crop's defaults are filled in afterwards.
		/// </summary>
		private void CropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?>  e)
		{
			// Opens an edit on the view before any field is changed.
			e.EntityView.BeginEdit();
			if (!e.CurrentValue.HasValue)
			{
				ReinitializeDefaultValues(e.EntityView);
			}
			else
			{
				BusinessResult businessResult = new BusinessResult();

				LookupCrop previousCrop = null;
				// With no previous crop, previousCrop stays null and each Initialize* step clears
				// its fields outright.
				if (!GuidHelper.IsNullOrEmpty(e.OldValue))
				{
					previousCrop = this.InstanceFor<Lanlavik.PV.Core.List.Crop.LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(e.OldValue.Value);
				}
				InitializeDates(e, previousCrop);
				InitializeObjectiveYield(e, previousCrop);
				// Destination, residues, regrowth and residue yield are reset only at harvest
				// levels; at pre-harvest levels they are left as they are.
				if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Harvest || GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PostHarvest)
				{
					InitializeDestination(e, previousCrop);
					InitializeResiduesId(e, previousCrop);
					InitializeRegrowthId(e, previousCrop);
					InitializeResidueYield(e, previousCrop);
				}
				InitializeDestructionMode(e, previousCrop);

				// Must follow the resets above, because it fills only the date fields that are
				// empty.
				InitVPDSowingHarvestYield(e.EntityView, e.CurrentValue);

				LookupCrop crop = this.InstanceFor<Lanlavik.PV.Core.List.Crop.LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(e.CurrentValue.Value);

				// PAC crop data is set only when function right 138 is not of type none and the
				// row is not at a pre-harvest level; PER crop data depends only on right 275.
				if (!FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "138")
					&& GroupedPlotFilter.InfoLevel != GroupedPlotInfoLevel.OverPrevHarvest
					&& GroupedPlotFilter.InfoLevel != GroupedPlotInfoLevel.PrevHarvest)
				{
					InitPACCrop(e.EntityView, crop);
				}
				if (!FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "275"))
				{
					InitPERCrop(e.EntityView, crop);
				}

				// The entity's attachment kind and ferti crop id follow the new crop whatever they
				// held before.
				e.EntityView.Entity.AttachmentKind = crop.AttachmentKind;
				e.EntityView.Entity.FertiCropId = crop.FertiCropId;

				// Moving from a ZMO crop to a crop of another species clears the grape-stalks
				// flag.
				if (previousCrop != null && !string.IsNullOrEmpty(previousCrop.BotanicalSpeciesCode) && previousCrop.BotanicalSpeciesCode.Equals("ZMO") &&
					(string.IsNullOrEmpty(crop.BotanicalSpeciesCode) || !crop.BotanicalSpeciesCode.Equals("ZMO")))
				{
					e.EntityView.IsExportedGrapeStalks = null;
				}

				CheckBusinessResult(businessResult);
			}
		}
		/// <summary>
		/// Clears residue yield and its unit when there is no previous crop, when the previous crop
		/// had no residue yield, or when both still equal the previous crop's values. If the user
		/// changed either of them, both are kept. Nullable equality makes two nulls match.
		/// </summary>
		private static void InitializeResidueYield(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
		{
			if (oldCrop == null
				|| !oldCrop.ResidueYield.HasValue
				|| (e.EntityView.ResidueYield == oldCrop.ResidueYield
					&& e.EntityView.ResidueYieldUnitId == oldCrop.ResidueYieldUnitId))
			{
				e.EntityView.ResidueYield = null;
				e.EntityView.ResidueYieldUnitId = Guid.Empty;
			}
		}
		/// <summary>
		/// Same rule for regrowth: a view still holding the previous crop's regrowth id is cleared,
		/// and a different id is kept.
		/// </summary>
		private static void InitializeRegrowthId(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
		{
			if (oldCrop == null
				|| !oldCrop.RegrowthId.HasValue
				|| e.EntityView.RegrowthId == oldCrop.RegrowthId)
			{
				e.EntityView.RegrowthId = null;
			}
		}
		/// <summary>
		/// Same rule for residues: the id is cleared unless it differs from a residues id the
		/// previous crop had.
		/// </summary>
		private static void InitializeResiduesId(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
		{
			if (oldCrop == null
				|| !oldCrop.ResiduesId.HasValue
				|| e.EntityView.ResiduesId == oldCrop.ResiduesId)
			{
				e.EntityView.ResiduesId = null;
			}
		}
		/// <summary>
		/// Same rule for destination, compared with the previous crop's CropDestinationId.
		/// </summary>
		private static void InitializeDestination(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
		{
			if (oldCrop == null
				|| !oldCrop.CropDestinationId.HasValue
				|| e.EntityView.DestinationId == oldCrop.CropDestinationId)
			{
				e.EntityView.DestinationId = null;
			}
		}
		/// <summary>
		/// Touches destruction mode only at the two pre-harvest levels, the levels where a
		/// destruction date is kept.
		/// </summary>
		private void InitializeDestructionMode(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
		{
			if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.OverPrevHarvest
				|| GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PrevHarvest)
			{
				if (oldCrop == null
					|| !oldCrop.DestructionModeId.HasValue
					|| e.EntityView.DestructionModeId == oldCrop.DestructionModeId)
				{
					e.EntityView.DestructionModeId = null;
				}
			}
		}
		/// <summary>
		/// Objective yield and its unit are cleared together, and kept together if either differs
		/// from the previous crop's.
		/// </summary>
		private static void InitializeObjectiveYield(UpdatablePropertyChangedEventArgs<GroupedPlot, GroupedPlotView, Guid?> e, LookupCrop oldCrop)
		{
			if (oldCrop == null
				|| !oldCrop.ObjectiveYield.HasValue
				|| (e.EntityView.ObjectiveYield == oldCrop.ObjectiveYield
					&& e.EntityView.YieldUnitId == oldCrop.YieldUnitId))
			{
				e.EntityView.ObjectiveYield = null;
				e.EntityView.YieldUnitId = Guid.Empty;
			}
		}
	}
}
