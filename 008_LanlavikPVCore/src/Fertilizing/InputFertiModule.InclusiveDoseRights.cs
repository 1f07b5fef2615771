/*
 * Computes the RightType values that the plot fertilization form reads to decide whether each
 * field, tab, table or action is Required, Modifiable or NotAvailable. Each getter recomputes its
 * value on every read from the current item's FertiPlotDescription and OADDescription, crop
 * lookups, FunctionManager function rights, PlotSettings and the grouped-input state; nothing is
 * cached here. The DependOn attributes name the property paths each value is tied to. Some
 * properties build on others: PreviousUndersownCropRightType gates two undersown-crop properties,
 * PreviousNIntakeOverrideRightType feeds MineralIntakeGroupBoxOverrideRightType, and several share
 * HasFarmStarAndNForGRENGCOrHNormandieNOColza.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Core.Action;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// This class provides the behavior for input fertilization for plot form.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo,
        IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Public properties.

        /// <summary>
        /// Required only when all of these hold: the OAD fertilizing id equals the kind
        /// OADValidateFertilizingKindFertiHiver, the current crop resolves to a lookup crop that
        /// has a ferti crop id, and that ferti crop's Code is "COLZH". Any break in the chain, such
        /// as no crop, no lookup entity or another code, gives NotAvailable.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADOrganicInputFrequencyNResult
        {
            get
            {
                // The comparison Guid is built on each read from the enum's string value through
                // EnumHelperPV.StringValueOf, so a matching plot needs that exact id.
                if (CurrentItems.CurrentItem.OADDescription.OADFertilizingId.HasValue && CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(EnumHelperPV.StringValueOf(OADValidateFertilizingKind.OADValidateFertilizingKindFertiHiver)))
                {
                    if (CurrentItems.CurrentItem.FertiPlotDescription.CropId.HasValue)
                    {
                        LookupCrop loopupCrop = LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value);
                        // A lookup crop with an empty ferti crop id skips the code check and gives
                        // NotAvailable.
                        if (loopupCrop != null && !GuidHelper.IsNullOrEmpty(loopupCrop.FertiCropId))
                        {
                            LookupFertiCrop LookupFertiCrop = GetLookupFertiCrop(loopupCrop);
                            if (LookupFertiCrop != null && LookupFertiCrop.Code == "COLZH")
                            {
                                return RightType.Required;
                            }
                        }
                    }
                }
                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// The reverse of the "COLZH" test: NotAvailable only when the crop's ferti crop has Code
        /// "COLZH", and Required in every other case, including no crop, a failed query or an empty
        /// result.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADPlowingRightType
        {
            get
            {
                LookupCrop loopupCrop = null;
                if (CurrentItems.CurrentItem.FertiPlotDescription.CropId.HasValue)
                {
                    // The lookup only runs when a crop id is set; otherwise loopupCrop stays null
                    // and the getter falls through to Required.
                    loopupCrop = LookupCropDataProvider.GetEntity(
                        CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value);
                }
                if (loopupCrop != null && !GuidHelper.IsNullOrEmpty(loopupCrop.FertiCropId))
                {
                    LookupFertiCropDataProvider dataProvider = LookupFertiCropDataProvider;

                    // Asks for compact reference data limited to the single ferti crop id, so the
                    // query returns at most the one entity needed for its Code.
                    LookupFertiCropFilter filter = new LookupFertiCropFilter
                    {
                        LoadingLevel = LoadingLevel.Compact,
                        DataKinds = DataKinds.Reference,
                        IdsToLoad = new HashSet<Guid>
                        {
                            loopupCrop.FertiCropId
                        }
                    };

                    BusinessResult<IEnumerable<LookupFertiCrop>> result = dataProvider.GetEntities(filter);
                    // A business result that fails CheckBusinessResult does not stop the getter;
                    // it ends on Required.
                    if (CheckBusinessResult(result))
                    {
                        // Supposed there will always be one result.
                        if (result.Value.Any())
                        {
                            // Only the first entity is inspected; an empty result set also ends on
                            // Required.
                            LookupFertiCrop LookupFertiCrop = result.Value.First();
                            if (LookupFertiCrop != null)
                            {
                                if (LookupFertiCrop.Code == "COLZH")
                                {
                                    return RightType.NotAvailable;
                                }
                            }
                        }
                    }
                }
                return RightType.Required;
            }
        }

        /// <summary>
        /// Required when the shared FarmStar/GRENGC test passes or when the N main formula code is
        /// F_X_CAUCAPSW, F_X_CAUMSW or F_X_PCN; NotAvailable otherwise, including when there is no
        /// current item. Its result gates the growth level and destruction date properties below.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        public RightType PreviousUndersownCropRightType
        {
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    // The shared helper runs first; it returns false when the plot has no OAD
                    // fertilizing id, so in that case only the three formula codes decide.
                    if (HasFarmStarAndNForGRENGCOrHNormandieNOColza() || (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW) ||
                        (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW) ||
                        (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN))
                    {
                        return RightType.Required;
                    }
                }
                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Three states: NotAvailable whenever PreviousUndersownCropRightType is NotAvailable;
        /// Required once a previous undersown crop id is set; Modifiable while the section is shown
        /// but no crop is picked yet. Example: formula F_X_PCN with no undersown crop gives
        /// Modifiable, then choosing a crop turns it to Required.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.PreviousUndersownCropId"),
        DependOn("PreviousUndersownCropRightType")]
        public RightType PreviousUndersownCropGrowthLevelRightType
        {
            get
            {
                // The parent check comes first, so a chosen undersown crop does not make this
                // field Required when the whole section is hidden.
                if (PreviousUndersownCropRightType == RightType.NotAvailable)
                {
                    return RightType.NotAvailable;
                }
                else if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FertiPlotDescription.PreviousUndersownCropId))
                {
                    return RightType.Required;
                }
                return RightType.Modifiable;
            }
        }

        /// <summary>
        /// Uses the same three-state rule as the growth level: hidden with its parent, Required
        /// once an undersown crop id is set, and Modifiable before that.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.PreviousUndersownCropId"),
        DependOn("PreviousUndersownCropRightType")]
        public RightType PrevUndersownCropDestructDateRightType
        {
            get
            {
                if (PreviousUndersownCropRightType == RightType.NotAvailable)
                {
                    return RightType.NotAvailable;
                }
                else if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.FertiPlotDescription.PreviousUndersownCropId))
                {
                    return RightType.Required;
                }
                return RightType.Modifiable;                
            }
        }

        /// <summary>
        /// Gets the right type for calculated tab "Eléments utiles à inclure dans le calcul de la fumure".
        /// </summary>
        /// <remarks>
        /// All the element rigth types must be in the rigth state to show the tab.
        /// </remarks>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.KnownMethodRightType"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotPResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotKResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotSResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode")]
        public RightType InclusiveDoseBeforeIntakeCropTabRightType
        {
            // In grouped input the tab is decided over all GroupedFertiPlots. For a single plot
            // both conditions must hold, and because of the && order the rule is not called at all
            // when KnownMethodRightType is not Required. Every other case gives NotAvailable.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCropTab(GroupedFertiPlots))
                    {
                        return RightType.Required;
                    }
                }
                else if (CurrentItems.CurrentItem.FertiPlotDescription.KnownMethodRightType == RightType.Required && FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCropTab(CurrentItems.CurrentItem.UpdatingEntity))
                {
                    return RightType.Required;
                }
                return RightType.NotAvailable;
            }
        }        

        /// <summary>
        /// Gets the righttype for the NInclusiveDoseBeforeIntakeRightType. 
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCropRightType"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified")]
        public RightType NInclusiveDoseBeforeIntakeCropRightType
        {
            // In grouped input the field is Required when the rule returns FertiElements.N for the
            // N query, or when the current item's N result reports a modified inclusive dose;
            // otherwise it is Modifiable. Outside grouped input the right type stored on the
            // current item's N result is passed through unchanged. Only the N variant checks for a
            // modified dose.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    // The rule returns an element, and the field counts as Required only when that
                    // element is N itself.
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.N, GroupedFertiPlots) == FertiElements.N)
                    {
                        return RightType.Required;
                    }
                    else if (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.HasInclusiveDoseModified())
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                else
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCropRightType;
                }
            }
        }

        /// <summary>
        /// Gets the righttype for the PInclusiveDoseBeforeIntakeRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCropRightType")]
        public RightType PInclusiveDoseBeforeIntakeCropRightType
        {
            // In grouped input the field is Required when the rule returns FertiElements.P over
            // the grouped plots and Modifiable otherwise. For a single plot the right type of the
            // P result is passed through.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.P, GroupedFertiPlots) == FertiElements.P)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                else
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCropRightType;
                }
            }
        }

        /// <summary>
        /// Gets the righttype for the KInclusiveDoseBeforeIntakeRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCropRightType")]
        public RightType KInclusiveDoseBeforeIntakeCropRightType
        {
            // Same pattern for K: in grouped input Required only when the rule returns
            // FertiElements.K and Modifiable otherwise; for a single plot the K result's own right
            // type is used.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.K, GroupedFertiPlots) == FertiElements.K)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                else
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCropRightType;
                }
            }
        }

        /// <summary>
        /// Gets the righttype for the MGInclusiveDoseBeforeIntakeRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCropRightType")]
        public RightType MGInclusiveDoseBeforeIntakeCropRightType
        {
            // Same pattern for Mg, using the MG result when a single plot is edited.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.Mg, GroupedFertiPlots) == FertiElements.Mg)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                else
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCropRightType;
                }
            }
        }

        /// <summary>
        /// Gets the righttype for the CaInclusiveDoseBeforeIntakeRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCropRightType")]
        public RightType CaInclusiveDoseBeforeIntakeCropRightType
        {
            // Same pattern for Ca, whose single-plot value comes from the CaO result.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.Ca, GroupedFertiPlots) == FertiElements.Ca)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                else
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCropRightType;
                }
            }
        }

        /// <summary>
        /// Gets the righttype for the SInclusiveDoseBeforeIntakeRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCropRightType")]
        public RightType SInclusiveDoseBeforeIntakeCropRightType
        {
            // Same pattern for S: in grouped input Required only when the rule returns
            // FertiElements.S, and the S result's right type for a single plot.
            get
            {
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    if (FertilizingRule.HasRightOnInclusiveDoseBeforeIntakeCrop(FertiElements.S, GroupedFertiPlots) == FertiElements.S)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                else
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCropRightType;
                }
            }
        }

        /// <summary>
        /// Gets the right type to display the AddOrRemoveOrDuplicateOrSplit action.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected"),
        DependOn("CurrentItems.CurrentItem.IsAdded"),
        DependOn("AdviceRightType")]
        public RightType AddOrRemoveOrDuplicateOrSplitActionRightType
        {
            // Required only when all three hold: function "130" is Required, the current advice
            // exists with IsClosed equal to 0, and a current item exists. A null advice makes the
            // lifted comparison false, so the action is then NotAvailable.
            get
            {
                if (FunctionManager.Instance.GetFunction("130").RightType == RightType.Required &&
                    CurrentAdvice?.IsClosed == 0 && CurrentItems?.CurrentItem != null)
                {
                    return RightType.Required;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Gets the right type to display the Update action.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition"),
        DependOn("CurrentItems.CurrentItem.IsAdding"),
        DependOn("CurrentItems.CurrentItem.IsAdded"),
        DependOn("AdviceRightType")]
        public RightType UpdateActionRightType
        {
            // Limited to items already saved: an item being added or just added never gets the
            // Update action.
            get
            {
                if (CurrentItems != null)
                {
                    if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.IsAdding && !CurrentItems.CurrentItem.IsAdded)
                    {
                        Function function = FunctionManager.Instance.GetFunction("99");
                        // The function can be missing, so it is null-checked before its right is
                        // read. AdviceRightType must also be Required.
                        if (function != null && function.RightType == RightType.Required && AdviceRightType == RightType.Required) // Le droit de fonction modifier fertilisation est requis et le conseil associé est modifiable.
                        {
                            return RightType.Required;
                        }
                    }
                }

                return RightType.NotAvailable;
            }
        }

        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.SelectionState))]
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(IsMapMode))]
        public RightType AddActionRibbonRightType
        {
            // Gives three results. NotAvailable when function "130" is not Required, or when a
            // selection and an open advice exist while in map mode on a FertiAgro sheet. Required
            // when a selection exists, the advice is open and AdviceRightType is Required.
            // Modifiable otherwise, including when nothing is selected.
            get
            {
                if (FunctionManager.Instance.GetFunction("130").RightType != RightType.Required)
                {
                    return RightType.NotAvailable;
                }

                if (CurrentAdvice != null && CurrentItems != null && CurrentItems.SelectionState != ListSelectionState.None && CurrentAdvice.IsClosed == 0)
                {
                    // The map-mode check sits inside the selection block, so with no selection the
                    // getter returns Modifiable even in FertiAgro map mode.
                    if (IsMapMode && ActiveSheetBusinessKind?.SheetBusinessKindKind == SheetBusinessKindKind.FertiAgro)
                    {
                        return RightType.NotAvailable;
                    }

                    if (AdviceRightType == RightType.Required)
                    {
                        return RightType.Required;
                    }
                }

                return RightType.Modifiable;
            }
        }

        /// <summary>
        /// A static constant: always NotAvailable, whatever the current item.
        /// </summary>
        public static RightType TotalIntakeRightType
        {
            get
            {
                return RightType.NotAvailable;
            }
        }

        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId"),
        DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        public RightType PreviousIntakeDateRightType
        {
            // Required when the shared FarmStar/GRENGC test passes or when the N method code is a
            // CAPSW, MSW or PCN method according to FertiMethodRule. The method code is read from
            // MethodCode rather than MainFormulaCode.
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    string methodCode = CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode;

                    if (HasFarmStarAndNForGRENGCOrHNormandieNOColza()
                        || FertiMethodRule.IsCAPSWMethod(methodCode)
                        || FertiMethodRule.IsMSWMethod(methodCode)
                        || FertiMethodRule.IsPCNMethod(methodCode))
                    {
                        return RightType.Required;
                    }
                }

                return RightType.NotAvailable;
            }
        }

        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode"),
        DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId"),
        DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        public RightType PreviousDoseInjectedRightType
        {
            // Required in two ways: the plot has an OAD fertilizing id and passes the shared
            // FarmStar/GRENGC test, or the N method code is a CAPSW, MSW or PCN method. Otherwise,
            // including with no current item, it is NotAvailable.
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    string methodCode = CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode;

                    if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.OADDescription.OADFertilizingId) && HasFarmStarAndNForGRENGCOrHNormandieNOColza())
                    {
                        return RightType.Required;
                    }

                    if (FertiMethodRule.IsCAPSWMethod(methodCode)
                        || FertiMethodRule.IsMSWMethod(methodCode)
                        || FertiMethodRule.IsPCNMethod(methodCode))
                    {
                        return RightType.Required;
                    }
                }

                return RightType.NotAvailable;
            }
        }

        [DependOn(nameof(PreviousNIntakeOverrideRightType)),
         DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." +nameof(CurrentItems.CurrentItem.FertiPlotDescription) + "." + nameof(CurrentItems.CurrentItem.FertiPlotDescription.PreviousMineralIntakesTableOverrideRightType))]
        public RightType MineralIntakeGroupBoxOverrideRightType
        {
            // Shows the mineral intake group box when either the N previous table or the mineral
            // intakes table is Required.
            get
            {

                // The null-conditional chain makes the second test false when there is no current
                // item or description; PreviousNIntakeOverrideRightType handles a null current
                // item on its own.
                if ((PreviousNIntakeOverrideRightType == RightType.Required)
                    || CurrentItems.CurrentItem?.FertiPlotDescription?.PreviousMineralIntakesTableOverrideRightType == RightType.Required
                    )
                {
                    return RightType.Required;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Display the N Previous table if there is an OAD (Organic Fertilization planned) for this plot and N is available (GRENGC)
        /// or if this fertilization is non input for method (F/X/CAUMSW, F/X/CAUCAPSW, F/X/PCN)        
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        public RightType PreviousNIntakeOverrideRightType
        {
            // Applies the same condition as PreviousUndersownCropRightType, so the N previous
            // table and the undersown crop section appear together.
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    if (HasFarmStarAndNForGRENGCOrHNormandieNOColza() ||
                        (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW) ||
                        (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW) ||
                        (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN))
                    {
                        return RightType.Required;
                    }
                }
                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Returns whether the current plot has an OAD fertilizing with FarmStar and N for GRENGC or Haute-Normandie, colza crops excluded.
        /// </summary>
        private bool HasFarmStarAndNForGRENGCOrHNormandieNOColza()
        {
            // Returns false whenever the plot has no OAD fertilizing id, so callers can use this
            // test without checking the id first.
            if(!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.OADDescription.OADFertilizingId))
            {
                // Plots without a crop give false. Plots whose
                // botanical species include "COLZG", "COLZF" or "COLZS" are excluded before the
                // regional rule runs.
                if(CurrentItems.CurrentItem.FertiPlotDescription.CropId.HasValue && !CurrentItems.CurrentItem.FertiPlotDescription.BotanicalSpeciesContainsCrop(new List<string> { "COLZG", "COLZF", "COLZS" },
                                                                        null, CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value))
                {
                    // Only plots that pass both checks reach the regional rule, which gets the
                    // description entity and the OAD fertilizing id.
                    return FertilizingRule.HasFarmStarAndNForGRENGCOrHNormandie(CurrentItems.CurrentItem.FertiPlotDescription.Entity, (Guid)CurrentItems.CurrentItem.OADDescription.OADFertilizingId);
                }
            }

            return false;
        }
        #region CurrentItemRightTypes

        /// <summary>
        /// A pass-through of the description's own right type; NotAvailable when there is no
        /// current item or description. The CurrentPosition dependency ties the value to the
        /// selected plot.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemFertilizerSinceRightType
        {
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription != null)
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.FertilizerSinceRightType;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// A pass-through of the description's BRET organic intake frequency right, with
        /// NotAvailable when there is no current item or description.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemBRETOrganicIntakeFreqRightType
        {
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription != null)
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.BRETOrganicIntakeFreqRightType;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// A pass-through of the GBRET variant, with the same null fallback to NotAvailable.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemGBRETOrganicIntakeFreqRightType
        {
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription != null)
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.GBRETOrganicIntakeFreqRightType;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// A pass-through of the GBRETGC variant, with the same null fallback to NotAvailable.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemGBRETGCOrganicIntakeFreqRightType
        {
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription != null)
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.GBRETGCOrganicIntakeFreqRightType;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// A pass-through of the previous organic supply number right, NotAvailable without a
        /// description.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemPreviousOrganicSupplyNumberRightType
        {
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription != null)
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.PreviousOrganicSupplyNumberRightType;
                }

                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// A pass-through of the ante-penultimate dose right. It depends on both the N and the CaO
        /// formula codes, which the description uses for this value.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemAntePenultimateDoseRightType
        {
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription != null)
                {
                    return CurrentItems.CurrentItem.FertiPlotDescription.AntePenultimateDoseRightType;
                }

                return RightType.NotAvailable;
            }
        }

        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType CurrentItemCaODoseRightType
        {
            // Required only when the CaO result exists and FertiDataAvailableHelper reports a CaO
            // dose for its main formula code; otherwise NotAvailable.
            get
            {
                if (CurrentItems?.CurrentItem?.FertiPlotDescription?.FertiPlotCaOResult != null && FertiDataAvailableHelper.IsCaODoseAvailable(CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode))
                {
                    return RightType.Required;
                }
                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Modifiable only when IsSPEManaged equals 1; any other value gives NotAvailable. This
        /// property never returns Required.
        /// </summary>
        public RightType SPERightType
        {
            get
            {
                RightType result = RightType.NotAvailable;
                if (PlotSettings.IsSPEManaged == 1)
                {
                    result = RightType.Modifiable;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the right type to display specifications. 
        /// </summary>
        public RightType SpecificationRightType
        {
            // Modifiable whenever function "223" is anything other than NotAvailable; it never
            // returns Required. Its result feeds SpecificationInformationRightType.
            get
            {
                RightType result = RightType.NotAvailable;
                if (FunctionManager.Instance.GetFunction("223").RightType != RightType.NotAvailable)
                {
                    result = RightType.Modifiable;
                }
                return result;
            }
        }

        /// <summary>
        /// Surface of the current plot with the unit of measure. /!\
        /// </summary>
        public string SurfaceWithUnit
        {
            // Formats the resource string with the plot unit symbol, so the label follows the
            // configured unit.
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SurfaceWithUnit", PlotUnit.Symbol); }
        }

        /// <summary>
        /// Gets the value indicating whether the current plot has specifications. 
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.PlotSpecifications[AnyItems].SpecificationId")]
        public RightType SpecificationInformationRightType
        {
            get
            {
                // Hands the current items and the specification right to the shared helper, which
                // decides from the plot's specifications.
                return EnvironmentUIHelper.GetSpecificationInformationRightType<FertiPlot, FertiPlotView>(CurrentItems, SpecificationRightType);
            }
        }

        /// <summary>
        /// A static constant: always NotAvailable.
        /// </summary>
        public static RightType ManureDepositRightType
        {
            get
            {
                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Gets the right type to display the Total N bilan printing.
        /// </summary>
        [DependOn("CurrentItems.SelectionState")]
        public RightType TotalNBalancePlannedPrintingRightType
        {
            // NotAvailable when function "10014" is missing or NotAvailable. With the function
            // present, the getter returns Required when a current item exists and Modifiable when
            // none is selected.
            get
            {
                if (FunctionManager.Instance.GetFunction("10014") != null && FunctionManager.Instance.GetFunction("10014").RightType != RightType.NotAvailable)
                {
                    if (CurrentItems != null && CurrentItems.CurrentItem != null)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                return RightType.NotAvailable;
            }
        }

        /// <summary>
        /// Gets the right type to display the FertiPlot fertilizer summary printing.
        /// </summary>
        [DependOn("CurrentItems.SelectionState")]
        public RightType FertiPlotFertilizerSummaryPrintingRightType
        {
            // Same rule as the Total N printing, using function "10015": Required with a current
            // item, Modifiable without one, and NotAvailable when the function is missing or not
            // granted.
            get
            {
                if (FunctionManager.Instance.GetFunction("10015") != null && FunctionManager.Instance.GetFunction("10015").RightType != RightType.NotAvailable)
                {
                    if (CurrentItems != null && CurrentItems.CurrentItem != null)
                    {
                        return RightType.Required;
                    }
                    return RightType.Modifiable;
                }
                return RightType.NotAvailable;
            }
        }

        #endregion

        #endregion
    }
}
