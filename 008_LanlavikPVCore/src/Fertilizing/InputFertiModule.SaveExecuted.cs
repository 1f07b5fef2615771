/*
 * Runs the save flow for fertilization input on plots and sets which advice actions are shown.
 * InitializeAdviceDependencies derives the advice right types from the "130" function right and
 * whether the current and previous advice are closed. In grouped input state, BeforeSaveExecuted
 * copies the edited plot's soil analysis and previous irrigation onto every grouped plot and
 * merges the edit into GroupedFertiPlots. It then fills OAD codes, derives formula-specific values
 * and gathers every check into one BusinessResult that gates the base save. Manager_SaveExecuted
 * then calculates and saves a single plot, notifies business filters and refreshes the map, while
 * LogManagerSaveExecutedEvent traces any null value met on the way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Weather;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Advice;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule:PVModule<FertiPlot, FertiPlotView>,IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        internal void InitializeAdviceDependencies()
        {

            // The advice actions are only usable when the helper does not report the consultation
            // right type for function "130" and there is a current advice; otherwise every close
            // and unclose action is hidden and the advice is read-only.
            if (!FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "130") && CurrentAdvice != null)
            {
                // An IsClosed of 0 means the advice is open, so it can be edited and closed but
                // not reopened.
                if (CurrentAdvice.IsClosed == 0)
                {
                    CloseCurrentAdviceRightType = RightType.Visible;
                    UncloseCurrentAdviceRightType = RightType.Hidden;
                    AdviceRightType = RightType.Visible;
                    // Closing the previous advice is offered only when one exists and is itself
                    // still open.
                    if (_previousAdvice != null && _previousAdvice.IsClosed == 0)
                    {
                        ClosePreviousAdviceRightType = RightType.Visible;
                    }
                    else
                    {
                        ClosePreviousAdviceRightType = RightType.Hidden;
                    }

                }
                else
                {
                    // A closed advice can only be reopened; it stays read-only and no action on
                    // the previous advice is offered.
                    CloseCurrentAdviceRightType = RightType.Hidden;
                    UncloseCurrentAdviceRightType = RightType.Visible;
                    AdviceRightType = RightType.ReadOnly;
                    ClosePreviousAdviceRightType = RightType.Hidden;
                }
            }
            else
            {
                CloseCurrentAdviceRightType = RightType.Hidden;
                UncloseCurrentAdviceRightType = RightType.Hidden;
                AdviceRightType = RightType.ReadOnly;
                ClosePreviousAdviceRightType = RightType.Hidden;
            }
            // These two updates use the right types set above, so they must run after all four
            // assignments.
            UpdateCalculateCurrentAdviceRightType();
            UpdateDataAllTabsExceptWeatherRightType();
        }

        protected override bool BeforeSaveExecuted()
        {
            // Outside grouped input state, the save is only checked by the base class; all the
            // grouped work below is skipped.
            if (!States.IsActive(CommonStates.GroupedInputState))
            {
                return base.BeforeSaveExecuted();
            }
            BusinessResult businessResult = new BusinessResult();
            // Only the ferti crops referenced by some crop are loaded. For example, three crops of
            // which two carry a non-empty FertiCropId give an IdsToLoad of at most two ids.
            var crops = LookupCropDataProvider.GetEntities().ToList();
            var fertiCropFilter = new LookupFertiCropFilter(LoadingLevel.Light, DataKinds.None)
            {
                IdsToLoad = new HashSet<Guid>(crops.Where(item => !GuidHelper.IsNullOrEmpty(item.FertiCropId)).Select(item => item.FertiCropId)) //On ne charge que les cultures de fertilisation des cultures
            };
            var fertiCropsResult = LookupFertiCropDataProvider.GetEntities(fertiCropFilter);
            businessResult.Merge(fertiCropsResult);
            // A failed load yields an empty list, but its failure stays merged into
            // businessResult, so CheckBusinessResult still sees it at the end.
            var fertiCrops = fertiCropsResult.IsSuccess ? fertiCropsResult.Value.ToList() : new List<LookupFertiCrop>();

            // Unless the source is OldSoilAnalysis, the edited plot's soil analysis source and id
            // are pushed to every grouped plot before the groups are merged below.
            if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.SoilAnalysisDataSourceKind != FertiDataSourceKind.OldSoilAnalysis)
            {
                businessResult.Merge(UpdateGroupedFertiPlotsSoilAnalysisData(CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.SoilAnalysisDataSourceKind, CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.SoilAnalysisId));
            }

            // This runs before UpdateGroupedFertiPlots, so the merge works on plots whose
            // dependent values were already recomputed by the service.
            businessResult.Merge(UpdatePreviousMineralizedNitrogen(CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.IsIrrigatedPrevious));

            List<Guid> fertiPlotIdsWithCropChanged;
            // The rule returns a new grouped collection and, through the out list, the ids of the
            // plots whose crop changed; those ids are kept in FertiPlotIdsWithCropChanged.
            GroupedFertiPlots = FertilizingRule.UpdateGroupedFertiPlots(GroupedFertiPlots, CurrentItems.CurrentItem.UpdatingEntity, DataCropRightType, OADDataRightType, crops, fertiCrops, out fertiPlotIdsWithCropChanged);
            FertiPlotIdsWithCropChanged = fertiPlotIdsWithCropChanged;

            BusinessResult result;
            // OAD codes are only set up when more than one plot is grouped and the OAD fertilizing
            // id equals the Guid parsed from the V3 string value.
            if (GroupedFertiPlots.Count > 1 && CurrentItems.CurrentItem.UpdatingEntity.OADDescription != null && (CurrentItems.CurrentItem.UpdatingEntity.OADDescription.OADFertilizingId == new System.Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.V3))))
            {
                foreach (FertiPlot plot in GroupedFertiPlots)
                {
                    // Only plots without an OAD code get one, built from their harvest year; when
                    // the service call fails, the code stays empty.
                    if (string.IsNullOrEmpty(plot.OADDescription.OADCode))
                    {
                        var codeOADResult = ServiceModel.ServiceProviderHelper<IFertiService>.Instance.InitCodeOAD(plot.FertiPlotDescription.HarvestYearId);
                        if (codeOADResult.IsSuccess)
                        {
                            plot.OADDescription.OADCode = codeOADResult.Value;
                        }
                        // The test reads the edited entity's Farmstar variety, not each plot's;
                        // when it has no value, each plot's whole OADDescription is replaced by
                        // the service's one for its plot id.
                        if (!CurrentItems.CurrentItem.UpdatingEntity.OADDescription.OADFarmstarVariety.HasValue)
                        {
                            plot.OADDescription = ServiceModel.ServiceProviderHelper<IFertiService>.Instance.InitVarietyFarmstar(plot.OADDescription, plot.FertiPlotDescription.PlotId).Value;
                        }
                    }
                }
            }

            //Group plot prepare for saving
            if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW)
            {
                // For this formula, the March crop state of each grouped plot is derived from its
                // wheat-on-wheat flag, health status, soil structure and waterlogging.
                foreach (FertiPlot plot in GroupedFertiPlots)
                {
                    plot.FertiPlotDescription.MarchCropStateId = GetMarchCropStateId(plot.FertiPlotDescription.IsWheatOnWheat, plot.FertiPlotDescription.HealthStatusId, plot.FertiPlotDescription.SoilStructureId, plot.FertiPlotDescription.WaterloggingId);
                }
            }
            else if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
            {
                // Meadow yields are spread only when a yield unit is chosen; with no unit,
                // CheckYieldDatasToGroupedFertiPlots reports the missing unit instead.
                if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.YieldUnitId != null)
                {
                    LookupUnit unitApplyToAll = LookupUnitDataProvider.GetEntity(CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.YieldUnitId.Value);
                    var fertiListDataApplyToAllFilter = new LookupFertiListDataFilter(LoadingLevel.Entity, FertiListInfoLevel.None)
                    {
                        FertiListDataKinds = new List<FertiListDataKind>() { FertiListDataKind.MeadowFarmingMode }
                    };
                    // Only the meadow farming mode list is loaded, and only the ids whose code is
                    // in PasturedMeadowFarmingModeCodes are passed on with the unit.
                    var lookupFertiListDatasResult = LookupFertiListDataDataProvider.GetEntities(fertiListDataApplyToAllFilter);
                    businessResult.Merge(lookupFertiListDatasResult);

                    GroupedFertiPlots = FertilizingRule.UpdateGroupedMeadowFarmingYield(GroupedFertiPlots, unitApplyToAll, lookupFertiListDatasResult.Value.Where(m => PasturedMeadowFarmingModeCodes.Contains(m.Code)).Select(m => m.Id));
                }
            }



            // Every grouped plot is checked together, and dates are checked only when
            // ShouldCheckDates allows it for the edited description.
            result = new FertilizingRule().CheckFertiPlots(GroupedFertiPlots, FertilizingRule.ShouldCheckDates(CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription));
            if (!result.IsSuccess)
            {
                // Only the first entity reference of the result is read, and for each property
                // only its first violation.
                foreach (var propertyRef in result.EntitiesRef[0].PropertiesRef)
                {
                    var violations = propertyRef.Violations.FirstOrDefault();
                    if (violations != null)
                    {
                        // Les anomalies réglementaires sur les fertilisations précédentes ne bloquent pas l'enregistrement de la fertilisation
                        if (!(violations.ErrorKind == BusinessErrorKindsPV.FieldRef.Consistency && CropDataRightType == RightType.ReadOnly))
                        {
                            // The violation is attached under the current entity's
                            // FertiPlotDescription with the same property name, so it shows on the
                            // edited form rather than on a grouped plot.
                            businessResult.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["FertiPlotDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.FertiPlotDescription].PropertiesRef[violations.PropertyName].Violations.Add(violations);
                        }
                    }
                }
            }

            // The meadow yield check gets the conversion of the edited plot's yield unit, or null
            // when no unit is set.
            businessResult.Merge(FertilizingRule.CheckMeadowFarmingModeYields(CurrentItems.CurrentItem.UpdatingEntity, GetYieldUnitConversion(CurrentItems.CurrentItem)));
            CheckYieldDatasToGroupedFertiPlots(businessResult);
            businessResult.Merge(FertilizingRule.CheckResidueValue(CurrentItems.CurrentItem.UpdatingEntity));

            // The && short-circuits: the base check runs only when CheckBusinessResult returns
            // true.
            return CheckBusinessResult(businessResult) && base.BeforeSaveExecuted();
        }

        /// <summary>
        /// Check yield datas for Pratiques herbagères pour la Nouvelle-Calédonie formula on all grouped fertiplots
        /// </summary>
        /// <param name="businessResult">Current BusinessResult</param>
        private void CheckYieldDatasToGroupedFertiPlots(BusinessResult businessResult)
        {
            //Check for Pratiques herbagères pour la Nouvelle-Calédonie formula
            if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
            {
                //If yield result is empty and we don't have all information to calculate the result
                if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.YieldUnitId == null)
                {
                    // A missing yield unit is an error only when an objective yield or at least
                    // one meadow farming mode is given; with neither, an empty unit passes.
                    if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.ObjectiveYield != null || CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.MeadowFarmingModes.Any())
                    {
                        businessResult.AddError(
                            () => CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId,
                            BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.YieldUnitIdRequiredMessage");
                    }

                }

                // This check is independent of the one above. With modes set and neither a unit
                // nor an objective yield, both errors are added to the same result.
                if (CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.MeadowFarmingModes.Any() && CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.ObjectiveYield == null)
                {
                    businessResult.AddError(
                                 () => CurrentItems.CurrentItem.FertiPlotDescription.ObjectiveYield,
                                 BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.Message.ObjectiveYieldRequiredMessage");
                }
            }
        }

        /// <summary>
        /// Returns the Conversion of the selected yield unit, or null when no unit id is set or the
        /// lookup returns null.
        /// </summary>
        private decimal? GetYieldUnitConversion(FertiPlotView fertiPlotView)
        {
            decimal? yieldUnitConv = null;
            if (fertiPlotView.FertiPlotDescription.YieldUnitId.HasValue)
            {
                var unit = LookupUnitDataProvider.GetEntity(fertiPlotView.FertiPlotDescription.YieldUnitId.Value);
                if (unit != null)
                {
                    yieldUnitConv = unit.Conversion;
                }
            }
            return yieldUnitConv;
        }

    
        /// <summary>
        /// Each grouped plot whose soil analysis source or id differs from the given pair gets both
        /// overwritten, and the service recomputes its dependent values under the "SoilAnalysisId"
        /// key. The plots it returns replace the originals by Id.
        /// </summary>
        private BusinessResult UpdateGroupedFertiPlotsSoilAnalysisData(FertiDataSourceKind soilAnalysisDataSourceKind, Guid? soilAnalysisId)
        {
            BusinessResult businessResult = new BusinessResult();
            bool unused;
            var updatedGroupedFertiPlots = new FertiPlotCollection();
            try
            {
                // The wait indicator is started inside try and stopped in finally, so it is
                // cleared even when a service call throws.
                Hourglass.StartWait();
                // Plots that already match both values are skipped, so they keep their instances
                // and stay in place.
                foreach (var fertiPlot in GroupedFertiPlots.Where(item => item.FertiPlotDescription.SoilAnalysisDataSourceKind != soilAnalysisDataSourceKind || item.FertiPlotDescription.SoilAnalysisId != soilAnalysisId))
                {
                    fertiPlot.FertiPlotDescription.SoilAnalysisDataSourceKind = soilAnalysisDataSourceKind;
                    fertiPlot.FertiPlotDescription.SoilAnalysisId = soilAnalysisId;

                    BusinessResult groupedFertiPlotSoilAnalysisDatasBusinessResult;
                    updatedGroupedFertiPlots.Add(ServiceModel.ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues("SoilAnalysisId", fertiPlot, out unused, out groupedFertiPlotSoilAnalysisDatasBusinessResult));
                    businessResult.Merge(groupedFertiPlotSoilAnalysisDatasBusinessResult);
                }

                // Replacement is remove-by-id then append, so updated plots move to the end of
                // GroupedFertiPlots. For example, with A, B, C and only B updated, the order
                // becomes A, C, B'.
                GroupedFertiPlots.RemoveAll(x => updatedGroupedFertiPlots.Select(y => y.Id).Contains(x.Id));
                GroupedFertiPlots.AddRange(updatedGroupedFertiPlots);
            }
            finally
            {
                Hourglass.StopWait();
            }

            return businessResult;
        }


        /// <summary>
        /// Acts only when the edited plot is irrigated; when it is false, grouped plots keep their
        /// own flag and an empty result comes back.
        /// </summary>
        private BusinessResult UpdatePreviousMineralizedNitrogen(bool isIrrigatedPrevious)
        {
            BusinessResult businessResult = new BusinessResult();
            if (!isIrrigatedPrevious)
            {
                return businessResult;
            }
            try
            {
                Hourglass.StartWait();
                var updatedGroupedFertiPlots = new FertiPlotCollection();

                // Only plots not yet flagged are changed and recomputed by the service under the
                // "IsIrrigatedPrevious" key, then swapped in by Id like the soil analysis update.
                foreach (var fertiPlot in GroupedFertiPlots.Where(item => item.FertiPlotDescription.IsIrrigatedPrevious != isIrrigatedPrevious))
                {
                    fertiPlot.FertiPlotDescription.IsIrrigatedPrevious = isIrrigatedPrevious;

                    BusinessResult groupedFertiPlotBusinessResult;
                    bool unused;
                    updatedGroupedFertiPlots.Add(
                    ServiceModel.ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues("IsIrrigatedPrevious", fertiPlot, out unused, out groupedFertiPlotBusinessResult));
                    businessResult.Merge(groupedFertiPlotBusinessResult);
                }

                GroupedFertiPlots.RemoveAll(x => updatedGroupedFertiPlots.Select(y => y.Id).Contains(x.Id));
                GroupedFertiPlots.AddRange(updatedGroupedFertiPlots);
            }
            finally
            {
                Hourglass.StopWait();
            }
            return businessResult;
        }

        private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
            LogManagerSaveExecutedEvent(States, nameof(States));
            LogManagerSaveExecutedEvent(e, nameof(e));
            // On n'utilise pas ici le filtre "IsGroupedInputState" car à ce stade l'état du filtre n'a pas encore changé (il le sera dans le OnEditCompleted plus loin)
            if (!States.IsActive(CommonStates.GroupedInputState)
                && CurrentItems?.CurrentItem?.UpdatingEntity != null
                && CurrentItems?.CurrentItem?.FertiPlotDescription != null)
            {
                // The save passes the crop-change flag, and its outcome becomes the command's
                // success.
                e.Success = CalcAndSaveAndUpdate(true, CurrentItems.CurrentItem.UpdatingEntity, CurrentItems.CurrentItem.FertiPlotDescription.PlotKindCropChanged);
                // LogManagerSaveExecutedEvent returns true for a null value, so a child is only
                // logged when its parents are not null.
                if (!LogManagerSaveExecutedEvent(CurrentItems, nameof(CurrentItems), "Après CalcAndSaveAndUpdate")
                     && !LogManagerSaveExecutedEvent(CurrentItems.CurrentItem, propertyName: "CurrentItems.CurrentItem", comment: "Après CalcAndSaveAndUpdate"))
                {
                    LogManagerSaveExecutedEvent(CurrentItems.CurrentItem.FertiPlotDescription, propertyName: "CurrentItems.CurrentItem.FertiPlotDescription", comment: "Après CalcAndSaveAndUpdate");
                }
                // A non-zero crop-change flag makes the items refresh, and the flag is then reset
                // to 0 so a later save does not refresh again for the same change.
                if (CurrentItems.CurrentItem.FertiPlotDescription.PlotKindCropChanged != 0)
                {
                    CurrentItems.Refresh();
                    CurrentItems.CurrentItem.FertiPlotDescription.PlotKindCropChanged = 0;
                }
                if (!LogManagerSaveExecutedEvent(CurrentItems, nameof(CurrentItems), "Après Refresh") &&
                    !LogManagerSaveExecutedEvent(CurrentItems.CurrentItem, propertyName: "CurrentItems.CurrentItem", comment: "Après Refresh"))
                {
                    LogManagerSaveExecutedEvent(CurrentItems.CurrentItem.FertiPlotDescription, propertyName: "CurrentItems.CurrentItem.FertiPlotDescription", comment: "Après Refresh");
                }
                LogManagerSaveExecutedEvent(CurrentItems.CurrentItem.UpdatingEntity, propertyName: "CurrentItems.CurrentItem.UpdatingEntity", comment: "");

                // The notification marks crops, varieties, cities and OAD fertilizings as changed
                // for the input action, restricted to the saved entity's id.
                var businessFilterArgs = new FertiPlotBusinessFilterNotifierEventArgs()
                {
                    IsCropsChanged = true,
                    IsVarietiesChanged = true,
                    IsCitiesChanged = true,
                    IsOADFertilizingsChanged = true,
                    Action = StateContextInfoLevel.Input,
                    Ids = new List<Guid>() { CurrentItems.CurrentItem.UpdatingEntity.Id }
                };

                // The notifier comes from InstanceFor with the ferti plot business filter
                // description and is traced before use.
                var notifier = InstanceFor<UINotifier<FertiPlotBusinessFilterNotifierEventArgs>>(FertilizingBusinessFilterNotifierDescriptions.FertiPlotBusinessFilterNotifierDescription);
                LogManagerSaveExecutedEvent(notifier, nameof(notifier));
                notifier.Notify(businessFilterArgs);
            }
            else
            {
                //Le calcul, la sauvegarde et la mise à jour des données calculées des parcelles groupées est une opération qui peut être longue, 
                //on utilise donc la fonction de sauvegarde en tâche de fond pour éviter de bloquer l'utilisateur
                e.Success = true;
            }

            // The map and legend are refreshed after a successful save in both branches, so a
            // grouped save always refreshes them.
            if (e.Success)
            {
                RefreshMapAfterSave();
                RefreshLegend();
            }
        }

        /// <summary>
        /// Emits a trace event carrying the property name and comment when the value is null, and
        /// returns true. Otherwise it returns false, which callers use to decide whether to log
        /// nested values.
        /// </summary>
        private static bool LogManagerSaveExecutedEvent(object o, string propertyName, string comment = "")
        {
            if (o == null)
            {
                var parameters = new TraceEventParameters();
                parameters.SetProperty("PropertyName", propertyName);
                parameters.SetProperty("Comment", comment);
                Trace.TrackEvent($"PV.{nameof(InputFertiModule)}.{nameof(Manager_SaveExecuted)} - Null property", parameters);
                return true;
            }
            return false;
        }
    }
}
