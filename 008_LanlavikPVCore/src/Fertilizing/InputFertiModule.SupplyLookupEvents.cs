/*
 * Prepares the filter parameters that each lookup control on the fertilizing plot form receives
 * before it loads data. The lookups cover fertilizer groups, units, supplies, soil analysis
 * methods and decision-support varieties, and there is one footer callback for crops. Most
 * handlers follow the same split: typed search criteria switch the lookup to static loading with
 * the criteria text as its filter value, and gaining focus without criteria switches it to custom
 * loading from the data source. Many handlers read the plot in CurrentItems.CurrentItem to
 * preselect its stored key. The unit handlers raise instance "opening" flags, and
 * CropAddedByFooter reads the crop opening flags to decide which crop field receives a newly
 * created crop.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Initialize Lookup Fertilizer Group


        /// <summary>
        /// The four group handlers differ only in the FertiGroupKind they pass, so each lookup
        /// property is tied to exactly one group kind.
        /// </summary>
        private void Initialize_LookupFertiGroup_PastureAgeGroupId(object sender, InitializeLookupModuleEventArgs<LookupFertiGroupFilter> e)
        {
            Initialize_LookupFertiGroup(e, FertiGroupKind.GroupGrazing);
        }
        private void Initialize_LookupFertiGroup_PreviousPastureAgeGroupId(object sender, InitializeLookupModuleEventArgs<LookupFertiGroupFilter> e)
        {
            Initialize_LookupFertiGroup(e, FertiGroupKind.PreviousCropGroupGrazing);
        }
        private void Initialize_LookupFertiGroup_PenultimatePastureAgeGroupId(object sender, InitializeLookupModuleEventArgs<LookupFertiGroupFilter> e)
        {
            Initialize_LookupFertiGroup(e, FertiGroupKind.PenultimateCropGroupGrazing);
        }
        private void Initialize_LookupFertiGroup_LammasShootStopGroupId(object sender, InitializeLookupModuleEventArgs<LookupFertiGroupFilter> e)
        {
            Initialize_LookupFertiGroup(e, FertiGroupKind.GroupCut);
        }

        /// <summary>
        /// With criteria present, the lookup loads statically from the filter, limited to the
        /// single given kind. On focus without criteria, it loads custom from the data source with
        /// the same kind. Any other trigger leaves Params unchanged, including its group kinds.
        /// </summary>
        private static void Initialize_LookupFertiGroup(
            InitializeLookupModuleEventArgs<LookupFertiGroupFilter> e, FertiGroupKind fertiGroupKinds)
        {
            if (e.FilterParams is not null)
            {
                e.Params.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // Assigning a new one-element collection replaces whatever kind set Params held
                // before.
                e.Params.FertiGroupKinds = new() { fertiGroupKinds };
            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                e.Params.LoadingLevel = LoadingLevel.CustomFromDataSource;
                e.Params.FertiGroupKinds = new() { fertiGroupKinds };
            }
        }
        #endregion
        #region Initialize Lookup Unit

        /// <summary>
        /// Clears all four yield-unit opening flags, so at most one of them is true after a unit
        /// lookup has initialized.
        /// </summary>
        private void ResetIsYieldUnitLookupOpeningProperties()
        {
            _isYieldUnitLookupOpening = false;
            _isPreviousYieldUnitLookupOpening = false;
            _isPenultimateYieldUnitLookupOpening = false;
            _isResidueYieldUnitLookupOpening = false;
        }
        /// <summary>
        /// Returns before touching Params unless there are typed criteria or the trigger is
        /// GotFocus. The usage, visibility and footer settings below are applied even when no plot
        /// is current.
        /// </summary>
        private void Initialize_LookupUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            if (e.FilterParams == null && e.CurrentTrigger != InitializeTrigger.GotFocus)
                return;

            LookupUnitFilter cFilter = e.Params;
            cFilter.UnitUsageKinds = UnitUsageKinds.Crops;
            cFilter.UnitVisibility = UnitVisibilityKind.Used;

            // Notifier contextuel
            cFilter.HasFooterNotifier = true;

            // With no current plot, the filter keeps only the base settings above: no
            // preselection, no unit kinds and no change to the loading level.
            if ((CurrentItems.CurrentItem == null))
                return;

            Guid? cropId;
            Guid? unitId = null;

            // Resetting before the switch clears a flag left from an earlier lookup, for example
            // the residue one. An unknown property name therefore leaves every flag false.
            ResetIsYieldUnitLookupOpeningProperties();
            // The null-coalescing to an empty string sends a null property name to the default
            // branch instead of failing in the switch.
            switch ((e.SourceProperty.Name ?? ""))
            {
                case ("YieldUnitId"):
                    {
                        cropId = CurrentItems.CurrentItem.FertiPlotDescription.CropId;
                        unitId = CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId;
                        _isYieldUnitLookupOpening = true;
                        break;
                    }

                case ("PreviousYieldUnitId"):
                    {
                        cropId = CurrentItems.CurrentItem.FertiPlotDescription.PreviousCropId;
                        unitId = CurrentItems.CurrentItem.FertiPlotDescription.PreviousYieldUnitId;
                        _isPreviousYieldUnitLookupOpening = true;
                        break;
                    }

                case ("PenultimateYieldUnitId"):
                    {
                        cropId = CurrentItems.CurrentItem.FertiPlotDescription.PenultimateCropId;
                        unitId = CurrentItems.CurrentItem.FertiPlotDescription.PenultimateYieldUnitId;
                        _isPenultimateYieldUnitLookupOpening = true;
                        break;
                    }

                default:
                    {
                        // A null crop id forces the early return below, and unitId stays null.
                        cropId = new Guid?();
                        break;
                    }
            }

            // Without a crop, the method stops after setting the opening flag. UnitKinds and the
            // loading level are then left as they were.
            if (GuidHelper.IsNullOrEmpty(cropId))
                return;

            // Starts with no kinds so that the OR operations below build up the allowed set.
            UnitKinds unitKinds = 0;

            LookupCrop lookupCrop = LookupCropDataProvider.GetEntity(cropId.Value);
            if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FertiPlotDescription.YieldUnitId))
            {
                // When the unit of the edited property is null, Guid.Empty becomes the only
                // selected key.
                var selectedKey = unitId.HasValue ? unitId.Value : Guid.Empty;
                e.Params.SelectedKeys = new HashSet<Guid>() { selectedKey };
            }

            // A crop with a non-zero botanical species takes its allowed kinds from that species'
            // unit. For example, a species unit of kind Yield gives UnitKinds = Yield. If the unit
            // is not found, unitKinds stays 0. An unknown crop, or one with species 0, allows both
            // Harvest and Yield.
            if (lookupCrop is not null && lookupCrop.BotanicalSpeciesId != 0)
            {
                LookupBotanicalSpecies lookupBotanicalSpecies = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity(lookupCrop.BotanicalSpeciesId);
                LookupUnit lookupUnit = LookupUnitDataProvider.GetEntity(lookupBotanicalSpecies.UnitId);
                if (lookupUnit is not null)
                    unitKinds = unitKinds | lookupUnit.UnitKinds;
            }
            else
            {
                unitKinds = unitKinds | UnitKinds.Harvest | UnitKinds.Yield;
            }

            cFilter.UnitKinds = unitKinds;

            if (e.FilterParams is not null)
            {
                cFilter.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                cFilter.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                cFilter.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }
        }

        /// <summary>
        /// Unlike Initialize_LookupUnit, this handler checks neither the trigger nor the crop. It
        /// always raises only the residue flag, and the allowed unit kind is fixed to Yield.
        /// </summary>
        private void Initialize_LookupResidueUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            ResetIsYieldUnitLookupOpeningProperties();
            _isResidueYieldUnitLookupOpening = true;

            UnitKinds unitKinds = UnitKinds.Yield;

            LookupUnitFilter cFilter = e.Params;
            cFilter.UnitUsageKinds = UnitUsageKinds.Crops;
            cFilter.UnitVisibility = UnitVisibilityKind.Used;

            cFilter.HasFooterNotifier = true;

            // The residue yield unit is preselected only when a plot is current and its stored
            // unit is neither null nor empty.
            if (CurrentItems.CurrentItem is not null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FertiPlotDescription.ResidueYieldUnitId))
                e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.FertiPlotDescription.ResidueYieldUnitId.Value };


            cFilter.UnitKinds = unitKinds;

            if (e.FilterParams is not null)
            {
                cFilter.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                cFilter.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                cFilter.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }
        }
        #endregion
        #region Initialize Lookup Supply

        /// <summary>
        /// Requires a current plot. It limits the lookup to fertilizer/pesticide and adjuvant
        /// supplies, and scopes it to the harvest year and farm groups of the default plot filter
        /// settings. FarmGroupId takes the first farm group, or the type's default value when there
        /// are none.
        /// </summary>
        private void Initialize_LookupSupply_FertilizerId(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            // FertiPlot in CurrentItems
            if ((CurrentItems.CurrentItem == null))
                return;
         
            LookupSupplyFilter cFilter = e.Params;
            cFilter.SupplyKinds = SupplyKinds.FertilizerPesticide | SupplyKinds.Adjuvant;
            cFilter.CurrentHarvestYearId = FertiPlotFilter.DefaultFilterSettings.HarvestYearId;
            cFilter.FarmGroupIds = FertiPlotFilter.DefaultFilterSettings.FarmGroupIds.ToList();
            cFilter.FarmGroupId = FertiPlotFilter.DefaultFilterSettings.FarmGroupIds.FirstOrDefault();

            // Selection data is built only when previous input rows exist and are not empty.
            // SelectedKeys holds just the current row's fertilizer, while AffectedSupplyIds
            // gathers every non-empty fertilizer id. For example, rows A, empty and B, with B
            // current, give SelectedKeys {B} and AffectedSupplyIds [A, B].
            if ((CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers != null))
            {
                if (CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Any())
                {
                    cFilter.SelectedKeys = new HashSet<Guid>();
                    if (CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem is not null)
                    {
                        if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.FertilizerId))
                            cFilter.SelectedKeys.Add(CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.CurrentItem.FertilizerId);
                    }
                    cFilter.AffectedSupplyIds = new List<Guid>();
                    foreach (PreviousInputFertilizerView previousInputFertilizer in CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers)  
                    {
                        if (!GuidHelper.IsNullOrEmpty(previousInputFertilizer.FertilizerId))
                            cFilter.AffectedSupplyIds.Add(previousInputFertilizer.FertilizerId);
                    }
                }
            }
           
            if (e.FilterParams is not null)
            {
                // A creation or add-from-referential right on any of the codes "41", "42" or "43"
                // lets a criteria search show referential as well as user data and create user
                // data from referential items. Without any of these rights, only user data is
                // searched.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "43"))
                {
                    cFilter.DataKinds = DataKinds.Referential | DataKinds.User;
                    cFilter.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    cFilter.DataKinds = DataKinds.User;
                    cFilter.CanCreateUserDataFromReferential = false;
                }

                cFilter.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                cFilter.FilterValue = e.FilterParams.Criteria.ToString();

            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                // The focus path always restricts to user data and leaves
                // CanCreateUserDataFromReferential untouched.
                cFilter.DataKinds = DataKinds.User;
                cFilter.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }

            // Envoi des liste avec un utilisation non nulle triée d'abord sur les liste avec un utilisation non nulle
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
                cFilter.IsUsedSorted = true;

        }

        /// <summary>
        /// Fixes the soil analysis data to the P2O5 entry, cast from the enum to int, and passes
        /// the solution country code. The loading level is not set here.
        /// </summary>
        private void Initialize_LookupSoilAnalysisDataMethod_P2O5AnalysisKindId(object sender, InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter> e)
        {
            e.Params.SoilAnalysisDataId = (int)(ElementsAnalysisDatas.P2O5Soil);
            e.Params.CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
        }
        #endregion
        /// <summary>
        /// The source property name chooses both the plot's stored content unit and the analysis
        /// data id. That id is the enum's string value, converted to int with the invariant
        /// culture.
        /// </summary>
        private void Initialize_LookupUnit_ContentUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            if (CurrentItems?.CurrentItem is null)
                return;

            Guid? GuidId;
            string analysisDataId = string.Empty;

            switch (e.SourceProperty.Name)
            {
                case ("P2O5SoilContentUnitId"):
                    {
                        GuidId = CurrentItems.CurrentItem.FertiPlotDescription.P2O5SoilContentUnitId;
                        analysisDataId = EnumHelperPV.StringValueOf(ElementsAnalysisDatas.P2O5Soil);
                        break;
                    }

                case ("K2OSoilContentUnitId"):
                    {
                        GuidId = CurrentItems.CurrentItem.FertiPlotDescription.K2OSoilContentUnitId;
                        analysisDataId = EnumHelperPV.StringValueOf(ElementsAnalysisDatas.K2OSoil);
                        break;
                    }

                case ("MgOSoilContentUnitId"):
                    {
                        GuidId = CurrentItems.CurrentItem.FertiPlotDescription.MgOSoilContentUnitId;
                        analysisDataId = EnumHelperPV.StringValueOf(ElementsAnalysisDatas.MgOSoil);
                        break;
                    }

                default:
                    {
                        // The default branch leaves nothing to preselect, because GuidId is null.
                        GuidId = new Guid?();
                        break;
                    }
            }

            var cFilter = e.Params;
            cFilter.AnalysisDataId = Convert.ToInt32(analysisDataId, CultureInfo.InvariantCulture);
            cFilter.UnitUsageKinds = UnitUsageKinds.Analysis;
            // Unlike the crop unit lookups, the kinds here are fixed to per-hectare content units
            // for analysis use, and no footer notifier is shown.
            cFilter.UnitKinds = UnitKinds.ContentHectare;
            cFilter.HasFooterNotifier = false;

            if (!GuidHelper.IsNullOrEmpty(GuidId))
            {
                cFilter.SelectedKeys = new HashSet<Guid>() { GuidId.Value };
            }

            //chargement selon le mode
            if (e.FilterParams is not null)
            {
                cFilter.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                cFilter.FilterValue = e.FilterParams.Criteria.ToString();
                // Of the handlers in this file, only this one sets a minimum filter length, here
                // one character of criteria.
                cFilter.FilterValueMinLength = 1;
            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                cFilter.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }
        }
        /// <summary>
        /// Unlike the other handlers, any trigger without criteria selects custom loading, not only
        /// GotFocus.
        /// </summary>
        private void Initialize_LookupOADFertilizing_OADFertilizingId(object sender, InitializeLookupModuleEventArgs<LookupOADFertilizingFilter> e)
        {

            if (e.FilterParams is not null)
            {
                e.Params.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }
        }

        /// <summary>
        /// When the plot has a Farmstar variety, outlets are limited to that variety. The stored
        /// outlet is preselected by its int key. With no current plot, only the loading level is
        /// set.
        /// </summary>
        private void Initialize_LookupOADFertilizing_OADVarietyOutletId(object sender, InitializeLookupModuleEventArgs<LookupVarietyOutletFilter> e)
        {
            if (!(CurrentItems.CurrentItem == null))
            {
                if (CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety.HasValue)
                {
                    e.Params.FarmstarVarietyId = CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety.Value;
                }
            }
            // Gestion des différents chargement
            if (e.FilterParams is not null)
            {
                e.Params.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                e.Params.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }
            if (!(CurrentItems.CurrentItem == null))
            {
                if (CurrentItems.CurrentItem.OADDescription.OADVarietyOutletId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.OADDescription.OADVarietyOutletId.Value };
                }
            }
        }

        /// <summary>
        /// Narrows varieties to the botanical species of the plot's crop when the crop is set and
        /// found. The plot's stored Farmstar variety is then preselected by its int key.
        /// </summary>
        private void Initialize_LookupOADFertilizing_OADFarmstarVarietyId(object sender, InitializeLookupModuleEventArgs<LookupFarmstarVarietyFilter> e)
        {
            if (!(CurrentItems.CurrentItem == null)  && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FertiPlotDescription.CropId))
            {
                LookupCrop lookupCrop = LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value);
                if (lookupCrop is not null)
                {
                    e.Params.BotanicalSpeciesId = lookupCrop.BotanicalSpeciesId;
                }
            }
            // Gestion des différents chargement
            if (e.FilterParams is not null)
            {
                e.Params.LoadingLevel = LoadingLevel.StaticDataFromFilter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.GotFocus)
            {
                e.Params.LoadingLevel = LoadingLevel.CustomFromDataSource;
            }
            if (!(CurrentItems.CurrentItem == null))
            {
                if (CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety.Value };
                }
            }
        }
        /// <summary>
        /// The modal supply lookup always loads custom from the data source, whatever the trigger.
        /// Unlike Initialize_LookupSupply_FertilizerId, its rights check covers only the codes "41"
        /// and "42", and it sets display kinds and categories separately from the query kinds.
        /// </summary>
        private void InitializeLookupSupplyModal(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {

            if (CurrentItems.CurrentItem is null)
                return;

            var cFilter = e.Params;
            cFilter.SupplyCategoriesToDisplay = SupplyCategories.Fertilizer;
            cFilter.SupplyKinds = SupplyKinds.FertilizerPesticide | SupplyKinds.Adjuvant;
            cFilter.SupplyKindsToDisplay = SupplyKinds.FertilizerPesticide | SupplyKinds.Adjuvant;
            cFilter.DataKinds = DataKinds.User;
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41") || FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42"))
            {
                cFilter.DataKindsToDisplay = DataKinds.Referential | DataKinds.User;
                cFilter.CanCreateUserDataFromReferential = true;
            }
            else { cFilter.DataKindsToDisplay = DataKinds.User; cFilter.CanCreateUserDataFromReferential = false; }

            cFilter.FarmGroupIds = FertiPlotFilter.DefaultFilterSettings.FarmGroupIds.ToList();
            cFilter.FarmGroupId = FertiPlotFilter.DefaultFilterSettings.FarmGroupIds.FirstOrDefault();
            cFilter.CurrentHarvestYearId = FertiPlotFilter.DefaultFilterSettings.HarvestYearId;
            cFilter.LoadingLevel = LoadingLevel.CustomFromDataSource;
            // Preselects the fertilizer of every previous input row. Repeated ids collapse into
            // one key in the HashSet.
            cFilter.SelectedKeys= new HashSet<Guid>(CurrentItems.CurrentItem.PreviousInputDescription.PreviousInputFertilizers.Select(item => item.FertilizerId));
        }
        #region CallBack
        /// <summary>
        /// A null argument or level None is ignored. Management reports through CanExecute whether
        /// the user has the creation right "91". ItemAdded assigns the new crop and passes the load
        /// result to CheckBusinessResult. Any other level does nothing.
        /// </summary>
        private void FooterNotified_Crop(object sender, CropFooterNotifierEventArgs e)
        {
            if (e is null || e.NotifierLevel == FooterNotifierLevel.None)
                return;

            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.Management:
                    e.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91");
                    break;

                case FooterNotifierLevel.ItemAdded:
                    CheckBusinessResult(CropAddedByFooter(e.AddedEntityId));
                    break;
            }
        }

        /// <summary>
        /// Invalidates the crop cache, then reloads only the new crop, as user data with general
        /// and technical info. The new id is written to the first crop field whose opening flag is
        /// set, checked in the order crop, undersown, previous, penultimate, next and post-next.
        /// </summary>
        private BusinessResult CropAddedByFooter(Guid cropId)
        {
            LookupCropDataProvider.Invalidate();
            LookupCropDataProvider.GetEntities(new LookupCropFilter
            {
                // Chargement des données techniques pour les utiliser
                IdsToLoad = new HashSet<Guid>() { cropId },
                LoadingLevel = LoadingLevel.CustomFromIdsToLoad,
                DataKinds = DataKinds.User,
                CropInfoLevels = LookupCropInfoLevels.General | LookupCropInfoLevels.Technical
            }, out BusinessResult result);

            // Editing is begun on both the plot and its description before the assignment, and
            // this method does not end or cancel that edit.
            CurrentItems.CurrentItem.BeginEdit();
            CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();

            // If no crop opening flag is set, no field is assigned, but the edit begun above stays
            // open.
            if ((_isCropLookupOpening))
            {
                CurrentItems.CurrentItem.FertiPlotDescription.CropId = cropId;
            }

            else if ((_isUndersownCropLookupOpening))
            {
                CurrentItems.CurrentItem.FertiPlotDescription.UndersownCropId = cropId;
            }

            else if ((_isPreviousCropLookupOpening))
            {
                CurrentItems.CurrentItem.FertiPlotDescription.PreviousCropId = cropId;
            }

            else if ((_isPenultimateCropLookupOpening))
            {
                CurrentItems.CurrentItem.FertiPlotDescription.PenultimateCropId = cropId;
            }

            else if ((_isNextCropLookupOpening))
            {
                CurrentItems.CurrentItem.FertiPlotDescription.NextCropId = cropId;
            }
            else if ((_isPostNextCropLookupOpening))
            {
                CurrentItems.CurrentItem.FertiPlotDescription.PostNextCropId = cropId;
            }

            // Returns the result of the reload. The crop field is assigned whatever that result
            // reports.
            return result;
        }


        #endregion

    }
}
