/*
 * Prepares the parameters of every lookup list opened from the grouped-plot editor. Each handler
 * receives InitializeLookupModuleEventArgs and fills e.Params with a loading level, filter text,
 * preselected keys and restrictions. These values come from the edited plot (CurrentItem or a
 * GroupedPlotView sender) and from GroupedPlotFilter, which supplies farm groups, harvest year and
 * selected ids. Most handlers end the same way: typed criteria give LoadingLevel.Filter with the
 * criteria text, and the AfterOpenOneUIModule trigger gives LoadingLevel.Complete. Crop-dependent
 * lookups first resolve the crop through LookupCropDataProvider to obtain its botanical species.
 * The two unit handlers set the shared flags _isYieldUnitLookupOpening and
 * _isResidueYieldUnitLookupOpening so that the rest of the class knows which unit lookup is open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Defines a module for managing <see cref="GroupedPlot"/>s.
    /// </summary>
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, GroupedPlotView>
    {
        #region Implementation of UIModule<TDataEntity>
        /// <summary>
        /// Sets up the crop lookup for the next-crop field. It preselects NextCropId and always
        /// restricts to AttachmentKind.Species, whereas LookupCrop_Initialize skips that
        /// restriction at the DetailPPVE info level.
        /// </summary>
        private void LookupNextCrop_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // Only type-level crop information is requested.
            e.Params.CropInfoLevels = LookupCropInfoLevels.Type;

            // With typed criteria the lookup shows only user-created crops by default. Referential
            // crops are opened up only when right code "91" allows creation or adding from the
            // referential.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.UserCreation;
                e.Params.CanCreateUserDataFromReferential = false;
                // Either right is enough, and both parameters change together: referential crops
                // become visible, and user data may be created from them.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
                {
                    e.Params.DataKinds = DataKinds.ReferentialOrUserCreation;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.DataKinds = DataKinds.UserCreation;
            }

            // Preselection happens only when the sender is a GroupedPlotView; any other sender
            // leaves SelectedKeys untouched.
            if (sender is GroupedPlotView)
            {
                if (((GroupedPlotView)sender).NextCropId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { ((GroupedPlotView)sender).NextCropId.Value };
                }
            }

            // Sorting by use is switched on for every right type on code "217" except None.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }

            e.Params.AttachmentKind = AttachmentKind.Species;
            // The list is copied, so changing the params list does not change
            // GroupedPlotFilter.FarmGroupIds.
            e.Params.FarmGroupIds = new List<Guid>(GroupedPlotFilter.FarmGroupIds);
        }

        /// <summary>
        /// Sets up the crop lookup for the main crop field and preselects CropId. Apart from the
        /// AttachmentKind rule, it follows the same steps as LookupNextCrop_Initialize.
        /// </summary>
        private void LookupCrop_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            e.Params.CropInfoLevels = LookupCropInfoLevels.Type;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.UserCreation;
                e.Params.CanCreateUserDataFromReferential = false;
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
                {
                    e.Params.DataKinds = DataKinds.ReferentialOrUserCreation;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.DataKinds = DataKinds.UserCreation;
            }

            if (sender is GroupedPlotView)
            {
                if (((GroupedPlotView)sender).CropId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { ((GroupedPlotView)sender).CropId.Value };
                }
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }
            
            // At the DetailPPVE info level AttachmentKind is not set, so crops are not limited to
            // species there.
            if (GroupedPlotFilter.InfoLevel != GroupedPlotInfoLevel.DetailPPVE)
            {
                e.Params.AttachmentKind = AttachmentKind.Species;
            }

            e.Params.FarmGroupIds = new List<Guid>(GroupedPlotFilter.FarmGroupIds);
        }

        /// <summary>
        /// Sets up the variety lookup. It first narrows varieties to the current crop and its
        /// botanical species, then applies the filter and rights logic under right code "92".
        /// </summary>
        private void LookupVariety_Initialize(object sender, InitializeLookupModuleEventArgs<LookupVarietyFilter> e)
        {
            // The botanical-species override is always denied. When a crop is found below, only
            // that crop's species and crop are allowed.
            e.Params.BotanicalSpeciesOverrideRightType = RightType.Deny;
            e.Params.AddSeed = true;
            if (sender is GroupedPlotView)
            {
                // A null or empty CropId skips the crop lookup, so varieties are not narrowed by
                // crop.
                if (!((GroupedPlotView)sender).CropId.IsNullOrEmpty())
                {
                    LookupCrop crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(((GroupedPlotView)sender).CropId.Value);
                    // An unknown crop id also leaves BotanicalSpeciesId, CropId and CropRightType
                    // unset.
                    if (crop != null)
                    {
                        e.Params.BotanicalSpeciesId = crop.BotanicalSpeciesId;
                        e.Params.CropId = crop.Id;
                        e.Params.CropRightType = RightType.Allow;
                    }
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.UserCreation;
                e.Params.CanCreateUserDataFromReferential = false;

                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "92"))
                {
                    e.Params.DataKinds = DataKinds.ReferentialOrUserCreation;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.DataKinds = DataKinds.UserCreation;
            }

            // Preselects the plot's current variety so the list opens on it.
            if (sender is GroupedPlotView)
            {
                if (((GroupedPlotView)sender).VarietyId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { ((GroupedPlotView)sender).VarietyId.Value };
                }
            }

            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }

            e.Params.FarmGroupIds = new List<Guid>(GroupedPlotFilter.FarmGroupIds);
        }

        /// <summary>
        /// Sets up the yield-unit lookup. The allowed unit kinds come from the crop: crop, then its
        /// botanical species, then that species' unit, then the unit's UnitKinds.
        /// </summary>
        private void LookupUnit_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // The flags are set before the early return, so they mark the yield lookup as open
            // even when no crop is chosen.
            _isYieldUnitLookupOpening = true;
            _isResidueYieldUnitLookupOpening = false;
            UnitKinds unitKinds = UnitKinds.None;

            e.Params.UnitUsageKinds = UnitUsageKinds.Yield;
            e.Params.UnitVisibility = UnitVisibilityKind.PrincipalAndHidden;
            e.Params.HasFooterNotifier = true;

            // Without a current item or crop, the handler stops here. UnitKinds, SelectedKeys and
            // LoadingLevel stay at their previous values, and the filter branch below is not
            // reached either.
            if (CurrentItem == null || CurrentItem.CropId.IsNullOrEmpty())
            {
                return;
            }

            LookupCrop crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(CurrentItem.CropId.Value);
            // Preselects the stored yield unit whenever one exists, even if the crop itself is not
            // found.
            if (!CurrentItem.YieldUnitId.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItem.YieldUnitId };
            }

            // A missing crop or species id 0 falls back to the cereal and forage kinds. Example: a
            // crop with species 7, whose unit has kind Mass, gives UnitKinds = Mass. If the
            // species or its unit is not found, unitKinds stays None.
            if (crop != null && crop.BotanicalSpeciesId != 0)
            {
                LookupBotanicalSpecies botalSpecies = InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity(crop.BotanicalSpeciesId);
                LookupUnit yieldUnit = null;
                if (botalSpecies != null)
                {
                    yieldUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(botalSpecies.UnitId);
                }

                if (yieldUnit != null)
                {
                    // OR-ing onto None makes the result exactly the unit's own kinds.
                    unitKinds |= yieldUnit.UnitKinds;
                }
            }
            else
            {
                // Used when no species is known: cereal and forage units are both allowed.
                unitKinds |= (UnitKinds.Cereal | UnitKinds.Forage);
            }

            e.Params.UnitKinds = unitKinds;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
        }

        /// <summary>
        /// Sets up the residue-yield-unit lookup. It always allows Mass units, does not depend on
        /// the crop and has no early return, so LoadingLevel is always considered.
        /// </summary>
        private void LookupResidueYieldUnit_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // The flags are flipped opposite to LookupUnit_Initialize so that the two unit lookups
            // can be told apart.
            _isYieldUnitLookupOpening = false;
            _isResidueYieldUnitLookupOpening = true;
            UnitKinds unitKinds = UnitKinds.Mass;

            e.Params.UnitUsageKinds = UnitUsageKinds.Yield;
            e.Params.UnitVisibility = UnitVisibilityKind.PrincipalAndHidden;
            e.Params.HasFooterNotifier = true;

            // Preselects the stored residue unit when a current item has one.
            if (CurrentItem != null && !CurrentItem.ResidueYieldUnitId.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItem.ResidueYieldUnitId };
            }

            e.Params.UnitKinds = unitKinds;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
        }

        /// <summary>
        /// Sets up the crop-destination lookup, filtered by the current crop's botanical species.
        /// Species id 0 is passed when there is no crop.
        /// </summary>
        private void LookupCropDestination_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropDestinationFilter> e)
        {
            if (CurrentItem != null && !CurrentItem.CropId.IsNullOrEmpty())
            {
                LookupCrop crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(CurrentItem.CropId.Value);
                e.Params.BotanicalSpeciesId = crop.BotanicalSpeciesId;
            }
            else
            {
                e.Params.BotanicalSpeciesId = 0;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                // The current destination is preselected only on the open trigger, and its keys
                // are int, unlike the Guid keys of the crop lookups.
                e.Params.LoadingLevel = LoadingLevel.Complete;
                if (CurrentItem.DestinationId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<int> { CurrentItem.DestinationId.Value };
                }
            }
        }

        /// <summary>
        /// No parameters are set; the residues lookup keeps the params as received.
        /// </summary>
        private void LookupResidues_Initialize(object sender, InitializeLookupModuleEventArgs<LookupResiduesFilter> e)
        {
        }

        /// <summary>
        /// No parameters are set; the regrowth lookup keeps the params as received.
        /// </summary>
        private void LookupRegrowth_Initialize(object sender, InitializeLookupModuleEventArgs<LookupRegrowthFilter> e)
        {
        }

        /// <summary>
        /// No parameters are set; this lookup's params type, LookupParamsEmpty, carries none.
        /// </summary>
        private void LookupDestructionMode_Initialize(object sender, InitializeLookupModuleEventArgs<LookupParamsEmpty> e)
        {
        }

        /// <summary>
        /// Sets up the PAC crop lookup that serves the main, secondary and interplanting PAC crop
        /// fields. It sets harvest year and species, then dispatches on the source property name,
        /// then handles preselection and loading level.
        /// </summary>
        private void LookupPacCrop_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            LookupCrop crop = null;
            if (CurrentItem != null)
            {
                if (CurrentItem.CropId.HasValue)
                {
                    crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(CurrentItem.CropId.Value);
                }
            }
            // PAC crops are always limited to the filter's harvest year.
            e.Params.HarvestYearId = GroupedPlotFilter.HarvestYearId;

            if (crop != null)
            {
                e.Params.BotanicalSpeciesId = crop.BotanicalSpeciesId;
            }
            else
            {
                e.Params.BotanicalSpeciesId = 0;
            }

            if (CurrentItem != null)
            {
                // A case-sensitive prefix test matches InterplantingPACCrop1Id, 2Id and 3Id, and
                // these go to the interplanting helper. Only the exact name SecondaryPACCropId
                // goes to the secondary helper.
                if (e.SourceProperty.Name.StartsWith("InterplantingPACCrop", false, CultureInfo.InvariantCulture))
                    InterplantingPACCropLookupPACCropInitialize(e);
                else if (e.SourceProperty.Name == "SecondaryPACCropId")
                    SecondaryPACCropLookupPACCropInitialize(e);
            }

            // This runs after the helpers. SecondaryPACCropId is excluded so the main PACCropId
            // does not overwrite the secondary preselection. Interplanting fields receive the main
            // PAC crop as their preselection.
            if ((CurrentItem != null) && (CurrentItem.PlotPAC != null))
            {
                if (CurrentItem.PlotPAC.PACCropId.HasValue && (e.SourceProperty.Name != "SecondaryPACCropId"))
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItem.PlotPAC.PACCropId.Value };
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
        }

        /// <summary>
        /// Limits the list to secondary PAC crops and preselects the current secondary value.
        /// With no PlotPAC, nothing is preselected.
        /// </summary>
        private void SecondaryPACCropLookupPACCropInitialize(InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            e.Params.SecondaryPACCropOnly = true;

            // The null-conditional test with == true treats a null PlotPAC the same as an unset
            // secondary crop.
            if (CurrentItem.PlotPAC?.SecondaryPACCropId.HasValue == true)
            {
                e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItem.PlotPAC.SecondaryPACCropId.Value };
            }
        }

        /// <summary>
        /// Limits the list to interplanting crops and excludes the values held in the other
        /// interplanting slots, so the same PAC crop cannot fill two slots. The slot being edited
        /// keeps its own value listed. Example: editing slot 2 with slot 1 = A, slot 2 = B and slot
        /// 3 empty excludes only A.
        /// </summary>
        private void InterplantingPACCropLookupPACCropInitialize(InitializeLookupModuleEventArgs<LookupPACCropFilter> e)
        {
            // A new list is built each time, so exclusions from an earlier opening do not carry
            // over.
            e.Params.ExcludedPACCropIds = new List<Guid>();

            if (CurrentItem.PlotPAC?.InterplantingPACCrop1Id.HasValue == true && (e.SourceProperty.Name != "InterplantingPACCrop1Id"))
                e.Params.ExcludedPACCropIds.Add(CurrentItem.PlotPAC.InterplantingPACCrop1Id.Value);
            if (CurrentItem.PlotPAC?.InterplantingPACCrop2Id.HasValue == true && (e.SourceProperty.Name != "InterplantingPACCrop2Id"))
                e.Params.ExcludedPACCropIds.Add(CurrentItem.PlotPAC.InterplantingPACCrop2Id.Value);
            if (CurrentItem.PlotPAC?.InterplantingPACCrop3Id.HasValue == true && (e.SourceProperty.Name != "InterplantingPACCrop3Id"))
                e.Params.ExcludedPACCropIds.Add(CurrentItem.PlotPAC.InterplantingPACCrop3Id.Value);

            e.Params.InterPlantingCropOnly = true;
        }
    
        /// <summary>
        /// Limits orchard planting dates to the filter's harvest year.
        /// </summary>
        private void LookupOrchardPlantingDateInitialize(object sender, InitializeLookupModuleEventArgs<LookupOrchardPlantingDateFilter> e)
        {
            e.Params.HarvestYearId = GroupedPlotFilter.HarvestYearId;
        }

        /// <summary>
        /// Limits hemp cultivation destinations to the filter's harvest year.
        /// </summary>
        private void LookupHempCultivationDestinationInitialize(object sender, InitializeLookupModuleEventArgs<LookupHempCultivationDestinationFilter> e)
        {
            e.Params.HarvestYearId = GroupedPlotFilter.HarvestYearId;
        }

        /// <summary>
        /// Limits interplanting covers to the filter's harvest year.
        /// </summary>
        private void LookupInterplantingCover_Initialize(object sender, InitializeLookupModuleEventArgs<LookupInterplantingCoverFilter> e)
        {
            e.Params.HarvestYearId = GroupedPlotFilter.HarvestYearId;
        }
    
        /// <summary>
        /// Limits ploughing periods to the filter's harvest year.
        /// </summary>
        private void LookupPloughingPeriod_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPloughingPeriodFilter> e)
        {
            e.Params.HarvestYearId = GroupedPlotFilter.HarvestYearId;
        }

        /// <summary>
        /// Sets up the IAE kind lookup for the grouped-plot sheet. Unlike the other handlers, it
        /// has a third loading case that loads only the stored IAE kind.
        /// </summary>
        private void LookupIaeKind_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIAEKindFilter> e)
        {
            e.Params.SIEKindSheet = SIEKindSheet.GroupeParcelle;
            //Affichage uniquement des IAE visibles
            e.Params.ShowVisible = true;
            //Ne pas afficher les IAE masquées
            e.Params.ShowHidden = false;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
            else
            {
                // With neither criteria nor the open trigger, only the plot's current IAE kind id
                // is loaded, by id. Without a PlotPAC or an id, LoadingLevel stays unchanged.
                if ((CurrentItem != null) && (CurrentItem.PlotPAC != null))
                {
                    if (CurrentItem.PlotPAC.IAEKindId.HasValue)
                    {
                        e.Params.LoadingLevel = LoadingLevel.Ids;
                        e.Params.IdsToLoad = new HashSet<int> { CurrentItem.PlotPAC.IAEKindId.Value };

                    }
                }
            }
        }

        /// <summary>
        /// Sets up the PAC specification lookup. It filters by the year value of the filter's
        /// harvest year and, when the plot has a PAC crop, by that crop's specification category
        /// and kind.
        /// </summary>
        private void LookupPacSpecification_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACSpecificationFilter> e)
        {
            LookupPACCrop pacCrop = null;
            // GroupedPlotFilter holds a harvest-year id, but the params need YearId, so the id is
            // resolved through the harvest-year provider.
            LookupHarvestYear havestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                                                        .GetEntity(GroupedPlotFilter.HarvestYearId);
            e.Params.HarvestYear = havestYear.YearId;

            if ((CurrentItem != null) && (CurrentItem.PlotPAC != null))
            {
                if (CurrentItem.PlotPAC.PACCropId.HasValue)
                {
                    pacCrop = InstanceFor<LookupPACCropDataProvider>(LookupPACCropDataProvider.Description).GetEntity(CurrentItem.PlotPAC.PACCropId.Value);
                }
            }

            // Without a PAC crop, the category and kind filters are left as they were, so
            // specifications are not narrowed by crop.
            if (pacCrop != null)
            {
                e.Params.PACSpecificationCategory = pacCrop.PACSpecificationCategory;
                e.Params.PACSpecificationKindId = pacCrop.PACSpecificationKindId;
            }

            // Preselects the plot's current PAC specification when it has one.
            if ((CurrentItem != null) && (CurrentItem.PlotPAC != null))
            {
                if (CurrentItem.PlotPAC.PACSpecificationId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItem.PlotPAC.PACSpecificationId.Value };
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
        }

        /// <summary>
        /// Sets up the associated-plot lookup. It excludes the filter's selected plot ids and
        /// narrows the list to the current plot's islet when one is set.
        /// </summary>
        private void LookupPACAssociatedPlotSpecification_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPACAssociatedPlotSpecificationFilter> e)
        {
            if (CurrentItem != null)
            {
                // on exclut les parcelles déja dans le groupe des parcelles associées à la parcelle sur laquelle on est
                e.Params.ExcludedPlotIds = GroupedPlotFilter.SelectedIds;

                // Without an islet id, IsletId is left as it was and plots are not narrowed by
                // islet.
                if (CurrentItem.IsletId.HasValue)
                {
                    e.Params.IsletId = CurrentItem.IsletId.Value;
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.AfterOpenOneUIModule)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
        }
        #endregion
    }
}
