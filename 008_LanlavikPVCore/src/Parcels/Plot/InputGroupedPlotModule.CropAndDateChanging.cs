/*
 * Reacts to edits of a grouped plot and of its PER entries, and saves the grouped plot onto the
 * selected plots. A crop change can ask the user to confirm before switching between permanent
 * grass and planted grape. When the botanical species changes, the variety is cleared and the
 * destination is dropped if it does not suit the new species. Sowing, harvesting and destruction
 * dates get a warning when they fall outside MinDate..MaxDate. A norm crop change copies yield, N,
 * P and unit labels, and a custom yield change recomputes N through IInputPlotService. Saving runs
 * only when at least one CanUpdatePlot* flag is set, with the hourglass shown for the whole call.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, GroupedPlotView>
    {
        /// <summary>
        /// Runs before CropId takes a new value; it can cancel the change, and it adjusts VarietyId
        /// and DestinationId only when the botanical species actually differs between the old crop
        /// and the new one.
        /// </summary>
        private void CropIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<GroupedPlot, GroupedPlotView, Guid?> e)
        {
            LookupCrop newLookupCrop = null;
            LookupCrop oldLookupCrop = null;

            if (e.CurrentValue != null)
            {
                var lookupCrop = InstanceFor<LookupCropDataProvider>();
                oldLookupCrop = lookupCrop.GetEntity((Guid)e.CurrentValue);
            }
            // A current id that is null or not found is replaced by a blank LookupCrop, so the
            // species comparison further down never reads from null.
            if (oldLookupCrop == null)
            {
                oldLookupCrop = new LookupCrop();
            }

            if (e.ProposedValue != null)
            {
                var lookupCrop = InstanceFor<LookupCropDataProvider>();
                newLookupCrop = lookupCrop.GetEntity((Guid)e.ProposedValue);
            }
            else
            {
                // Clearing the crop is marked handled and returns at once, so the variety,
                // destination and confirmation steps are all skipped and keep their values.
                e.Handled = true;
                return;
            }

            // Confirmation applies only at the Crop info level and only when the new crop exists.
            // Anything other than OK sets CancelValue and returns before the view is touched, so
            // the old crop stays.
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Crop && newLookupCrop != null)
            {
                if (e.EntityView.AttachmentKind == AttachmentKind.PermanentGrass && newLookupCrop.AttachmentKind == AttachmentKind.PlantedGrape)
                {
                    var result = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.Message.PlantedGrapeGroupedDataLossWarning", newLookupCrop.Name));
                    if (result != System.Windows.MessageBoxResult.OK)
                    {
                        e.CancelValue = true;
                        return;
                    }
                }
                if (e.EntityView.AttachmentKind == AttachmentKind.PlantedGrape && newLookupCrop.AttachmentKind == AttachmentKind.PermanentGrass)
                {
                    var result = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.OtherCropGroupedDataLossWarning", newLookupCrop.Name));
                    if (result != System.Windows.MessageBoxResult.OK)
                    {
                        e.CancelValue = true;
                        return;
                    }
                }
            }


            // A proposed id that is not found becomes a blank crop, whose species is compared with
            // the old crop's species.
            if (newLookupCrop == null)
            {
                newLookupCrop = new LookupCrop();
            }

            // Two crops with the same BotanicalSpeciesId leave variety and destination as they
            // are, and no edit is opened.
            if (oldLookupCrop.BotanicalSpeciesId == newLookupCrop.BotanicalSpeciesId)
            {
                return;
            }

            // Once the species differs, the variety is always cleared, even if loading
            // destinations fails below.
            e.EntityView.BeginEdit();
            e.EntityView.VarietyId = null;

            var dataProvider = InstanceFor<LookupCropDestinationDataProvider>();
            // Loads every destination for the new species at the InfoComplete level. If the load
            // has violations, they are reported and the handler returns with DestinationId
            // unchanged.
            LookupCropDestinationFilter filter = new LookupCropDestinationFilter { LoadingLevel = LoadingLevel.InfoComplete, BotanicalSpeciesId = newLookupCrop.BotanicalSpeciesId };
            BusinessResult filterBusResult;
            var lstDest = dataProvider.GetEntities(filter, out filterBusResult).ToList();
            if (filterBusResult.HasViolations())
            {
                CheckBusinessResult(filterBusResult);
                return;
            }

            // The current destination survives only if it is in the loaded list and lists the new
            // species. A destination that is null or not found is set to null.
            if (!lstDest.Any(item => item.Id == e.EntityView.DestinationId && item.BotanicalSpeciesIds.Contains(newLookupCrop.BotanicalSpeciesId)))
            {
                e.EntityView.DestinationId = null;
            }
        }

        /// <summary>
        /// When a PER view is initialised, only the N and P unit labels are derived from its norm
        /// crop; yield, N and P are not overwritten. Nothing happens if there is no norm crop id or
        /// the crop is not found.
        /// </summary>
        private void PlotPERViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<PlotPER, InputPlot.PlotPERView> e)
        {
            if (e.EntityView.NormCropId != null)
            {
                var newLookupCrop = InstanceFor<LookupNormCropDataProvider>().GetEntity((Guid)e.EntityView.NormCropId);

                if (newLookupCrop != null)
                {
                    // NType equal to "AREA" gives the area unit label; any other value, null
                    // included, gives the weight unit label. PType below follows the same rule.
                    e.EntityView.NTypeUnitLabel = (newLookupCrop.NType == "AREA") ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
                    e.EntityView.PTypeUnitLabel = (newLookupCrop.PType == "AREA") ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
                }
            }
        }

        /// <summary>
        /// Runs after NormCropId changes. A found crop supplies StandardYield, N, P and both
        /// labels. A cleared id nulls the three values but keeps the old labels. An id that is not
        /// found changes none of them.
        /// </summary>
        private void NormCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPER, InputPlot.PlotPERView, Guid?> e)
        {
            e.EntityView.BeginEdit();
            if (e.EntityView.NormCropId != null)
            {
                var newLookupCrop = InstanceFor<LookupNormCropDataProvider>().GetEntity((Guid)e.EntityView.NormCropId);

                if (newLookupCrop != null)
                {
                    e.EntityView.StandardYield = newLookupCrop.StandardYield;
                    e.EntityView.N = newLookupCrop.N;
                    e.EntityView.P = newLookupCrop.P;
                    e.EntityView.NTypeUnitLabel = (newLookupCrop.NType == "AREA") ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
                    e.EntityView.PTypeUnitLabel = (newLookupCrop.PType == "AREA") ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
                }
            }
            else
            {
                e.EntityView.StandardYield = null;
                e.EntityView.N = null;
                e.EntityView.P = null;
            }

            // Runs in every branch, so any norm crop change starts with no custom yield and with N
            // flagged as not calculated.
            e.EntityView.CustomYield = null;
            e.EntityView.IsNCalculated = false;
        }

        /// <summary>
        /// Recomputes N whenever the custom yield changes while a norm crop is set. The norm crop
        /// is fetched again, and it may be null if the id is not found.
        /// </summary>
        private void CustomYieldProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPER, InputPlot.PlotPERView, decimal?> e)
        {
            if (e.EntityView.NormCropId != null)
            {
                var newLookupCrop = InstanceFor<LookupNormCropDataProvider>().GetEntity((Guid)e.EntityView.NormCropId);
                // The service returns a tuple of the computed N (Item1) and whether it was
                // calculated (Item2).
                BusinessResult<(decimal?, bool)> result = ServiceProviderHelper<IInputPlotService>.Instance.CalculateNNeeds(e.EntityView.UpdatingEntity, newLookupCrop);

                // The result is reported on the view first, but its Value is still applied to
                // IsNCalculated and N afterwards.
                e.EntityView.CheckBusinessResult(result);
                e.EntityView.IsNCalculated = result.Value.Item2;
                e.EntityView.N = result.Value.Item1;
            }
        }

        /// <summary>
        /// Clears earlier violations on all three date properties of CurrentItem, then checks the
        /// changed date against the other two. The pairs are always passed in sowing, harvesting,
        /// destruction order. For example, a HarvestingDate change checks sowing→harvesting and
        /// harvesting→destruction. An unknown property name only clears violations and leaves
        /// businessResult empty.
        /// </summary>
        private void DateConsistencyVerifications(string changedProperty, DateTime? changedDate, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            GroupedPlotView.SowingDateProperty.ClearViolations(CurrentItem);
            GroupedPlotView.HarvestingDateProperty.ClearViolations(CurrentItem);
            GroupedPlotView.DestructionDateProperty.ClearViolations(CurrentItem);

            switch (changedProperty)
            {
                case "SowingDate":
                    ConsistencyRule.CheckNullableDateConsistency(changedDate, CurrentItem.HarvestingDate, CurrentItem.Entity, "SowingDate", "HarvestingDate", "Core.Parcels.Plot.%Activity%.Message.SowingAndHarvestingDateConsistencyError", businessResult);
                    ConsistencyRule.CheckNullableDateConsistency(changedDate, CurrentItem.DestructionDate, CurrentItem.Entity, "SowingDate", "DestructionDate", "Core.Parcels.Plot.Message.SowingAndDestructionDateConsistencyError", businessResult);
                    break;

                case "HarvestingDate":
                    ConsistencyRule.CheckNullableDateConsistency(CurrentItem.SowingDate, changedDate, CurrentItem.Entity, "SowingDate", "HarvestingDate", "Core.Parcels.Plot.%Activity%.Message.SowingAndHarvestingDateConsistencyError", businessResult);
                    ConsistencyRule.CheckNullableDateConsistency(changedDate, CurrentItem.DestructionDate, CurrentItem.Entity, "HarvestingDate", "DestructionDate", "Core.Parcels.Plot.%Activity%.Message.HarvestingAndDestructionDateConsistencyError", businessResult);
                    break;

                case "DestructionDate":
                    ConsistencyRule.CheckNullableDateConsistency(CurrentItem.SowingDate, changedDate, CurrentItem.Entity, "SowingDate", "DestructionDate", "Core.Parcels.Plot.Message.SowingAndDestructionDateConsistencyError", businessResult);
                    ConsistencyRule.CheckNullableDateConsistency(CurrentItem.HarvestingDate, changedDate, CurrentItem.Entity, "HarvestingDate", "DestructionDate", "Core.Parcels.Plot.%Activity%.Message.HarvestingAndDestructionDateConsistencyError", businessResult);
                    break;
            }
        }

        private void DestructionDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<GroupedPlot, GroupedPlotView, System.DateTime?> e)
        {
            // Resets the view's business result before checking, so a warning from an earlier
            // attempt does not carry over. The range check compares the date part only.
            e.EntityView.ClearBusinessResult();

            // On verifie que la date est comprise dans la saison courante.
            if (DateHelper.IsLessThan(e.ProposedValue, MinDate, DateComparisonType.DateOnly) || DateHelper.IsGreaterThan(e.ProposedValue, MaxDate, DateComparisonType.DateOnly))
            {
                // The range warning gets MinDate then MaxDate, each formatted as a short date. It
                // is added at Warning level to e.BusinessResult, and the value itself is not
                // cancelled here.
                var param = new object[] { MinDate.ToShortDateString(), MaxDate.ToShortDateString() };
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["DestructionDate"].Violations
                    .Add((int)BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Warning, "Core.Parcels.Plot.Message.DateRangeError", param);
            }
        }

        private void HarvestingDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<GroupedPlot, GroupedPlotView, System.DateTime?> e)
        {
            // Same range check as DestructionDate, but the warning is recorded under
            // HarvestingDate.
            e.EntityView.ClearBusinessResult();

            // On verifie que la date est comprise dans la saison courante.
            if (DateHelper.IsLessThan(e.ProposedValue, MinDate, DateComparisonType.DateOnly) || DateHelper.IsGreaterThan(e.ProposedValue, MaxDate, DateComparisonType.DateOnly))
            {
                var param = new object[] { MinDate.ToShortDateString(), MaxDate.ToShortDateString() };
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["HarvestingDate"].Violations
                    .Add((int)BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Warning, "Core.Parcels.Plot.Message.DateRangeError", param);
            }
        }

        private void SowingDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<GroupedPlot, GroupedPlotView, System.DateTime?> e)
        {
            // Same range check as DestructionDate, but the warning is recorded under SowingDate.
            e.EntityView.ClearBusinessResult();

            // On verifie que la date est comprise dans la saison courante.
            if (DateHelper.IsLessThan(e.ProposedValue, MinDate, DateComparisonType.DateOnly) || DateHelper.IsGreaterThan(e.ProposedValue, MaxDate, DateComparisonType.DateOnly))
            {
                var param = new object[] { MinDate.ToShortDateString(), MaxDate.ToShortDateString() };
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["SowingDate"].Violations
                    .Add((int)BusinessErrorKindsPV.EntityRef.EntityRefBase, BusinessViolationLevel.Warning, "Core.Parcels.Plot.Message.DateRangeError", param);
            }
        }

        /// <summary>
        /// The finally block stops the hourglass even if the update throws. When no update flag is
        /// set, nothing is sent and e.Success is left as it was.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            Hourglass.StartWait();
            try
            {
                if (CanUpdatePlots())
                {
                    BusinessResult res;
                    // The crop data is written onto the entity before it is sent, so the service
                    // receives it.
                    UpdateEntityWithCrop();
                    // Applies CurrentItem.Entity to every selected plot id at the current info
                    // level. AddedPlotsIds is assigned even when res carries violations.
                    AddedPlotsIds = ServiceProviderHelper<IInputPlotService>.Instance.UpdatePlotsWithGroupedPlot(GroupedPlotFilter.SelectedIds, CurrentItem.Entity, GroupedPlotFilter.InfoLevel, out res);
                    if (res.HasViolations())
                        CheckErrors(res);

                    // Save succeeds only when the service reported no violations.
                    e.Success = !res.HasViolations();
                }
            }
            finally
            {
                Hourglass.StopWait();
            }
        }

        private bool CanUpdatePlots()
        {
            // True when any of the twelve section flags allows an update; only when all twelve are
            // false does saving skip the service call.
            if (CanUpdatePlotDescription ||
                CanUpdatePlotSoil ||
                CanUpdatePlotMainOrSecundaryCrop ||
                CanUpdatePlotUndersownCrop ||
                CanUpdatePlotCuadernoDeCampo ||
                CanUpdatePlotPAC ||
                CanUpdatePlotPER ||
                CanUpdatePlotSpecification ||
                CanUpdatePlotAdditionalInfo ||
                CanUpdatePlotFarmBook ||
                CanUpdatePlotZNTInfo ||
                CanUpdatePlotMileos)
                return true;

            return false;
        }
    }
}
