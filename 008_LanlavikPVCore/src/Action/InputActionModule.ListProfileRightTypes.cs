/*
 * Decides, for the action input list, which columns, cells and panels get a Mandatory,
 * Consultation or Forbidden RightType. Each getter combines function rights from FunctionManager,
 * domain and plot settings, active States, and the operation and supply lookups for the current
 * item; the DependOn attributes list the property paths each value is tied to. Several column
 * rights wrap SupplyOverrideRightType: they pass it through unless it is Mandatory, and then
 * narrow it by flags on the current operation. The piece-work getters share OperationPrices, which
 * loads prices through a service and keeps one cached result per farm group and harvest year.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action.CuadernoAction;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Module for Action entity.
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {
        #region Properties

        #region List Profile

        #region IsStockManaged ListProfile

        #region NavigatorRightType ListProfile

        /// <summary>
        /// Forbidden when more than one item is selected, when the list is empty, or when function
        /// "99" is in consultation; otherwise Mandatory. For example, two selected rows give
        /// Forbidden, while a non-empty list with none or one selected gives Mandatory. Each read
        /// also stores the result in _navigatorRightType.
        /// </summary>
        [DependOn("CurrentItems.Count")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public RightType NavigatorRightType
        {
            get
            {
                if (CurrentItems.SelectedItems.Count > 1 || (!CurrentItems.Any()) || FunctionManager.Instance.IsRightTypeConsultation("99"))
                {
                    _navigatorRightType = RightType.Forbidden;
                }
                else
                {
                    _navigatorRightType = RightType.Mandatory;
                }
                return _navigatorRightType;
            }
        }
        #endregion
        #endregion

        #region FertilizerApplicationMethodCell ListProfile
        /// <summary>
        /// Looks only at the supply row that is current within the current action, unlike the waste
        /// and sludge cell below, which scans every supply row. When the cell is allowed it returns
        /// function "303"'s own right type rather than a fixed value, so a Consultation right on
        /// that function gives a read-only cell.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType FertilizerApplicationMethodCellRightType
        {
            get
            {
                LookupSupply lookupSupply = null;
                Rights.Function currentFunction = FunctionManager.Instance.GetFunction("303"); //FONCTIONS_APPLICATIONS_ENGRAIS
                if (currentFunction.RightType != RightType.Forbidden &&
                    CurrentItems.CurrentItem?.ActionSupplies?.CurrentItem != null)
                {
                    lookupSupply = LookupSupplyDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId);
                    Common.List.Operation.LookupOperation lookupOperation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    // The rule receives the product id, its looked-up supply (which may be null)
                    // and the operation's IsFertilizerQuantityVisible flag; if the operation
                    // lookup returns null, the getter ends in Forbidden.
                    if (lookupOperation != null && CuadernoActionRule.IsFertilizerApplicationMethodInputing(CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId, lookupSupply,lookupOperation.IsFertilizerQuantityVisible))
                    {
                        return currentFunction.RightType;
                    }
                }
                return RightType.Forbidden;
            }
        }
        #endregion

        #region R10WasteAndSludgeApplicationAndProducerCell ListProfile
        /// <summary>
        /// Collects the distinct supply kind ids of every supply row of the current action and asks
        /// the rule whether that set calls for waste or sludge application input. When it does, the
        /// cell takes function "303"'s right type.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionSupplies[AnyItems].ProdFactId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType R10WasteAndSludgeApplicationAndProducerCellRightType
        {
            get
            {
                LookupSupply lookupSupply = null;
                HashSet<int> supplyKinds = null;
                Rights.Function currentFunction = FunctionManager.Instance.GetFunction("303");//FONCTIONS_APPLICATIONS_ENGRAIS
                if (currentFunction.RightType != RightType.Forbidden &&
                    CurrentItems.CurrentItem?.ActionSupplies != null)
                {
                    // supplyKinds stays null when ActionSupplies has no rows, so the rule then
                    // receives null rather than an empty set. Rows whose product lookup returns
                    // null add nothing, and two rows of the same kind add it once.
                    foreach (var actionSuppliesView in CurrentItems.CurrentItem.ActionSupplies)
                    {
                        if (supplyKinds == null)
                            supplyKinds = new HashSet<int>();
                        lookupSupply = LookupSupplyDataProviderDescription.GetEntity(actionSuppliesView.ProdFactId);
                        if (lookupSupply != null && !supplyKinds.Contains(lookupSupply.SupplyKindId))
                        {
                            supplyKinds.Add(lookupSupply.SupplyKindId);
                        }
                    }
                    // The operation is looked up once, after the loop; if it is not found the
                    // result is Forbidden even when supply kinds were collected.
                    LookupOperation lookupOperation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    if (lookupOperation != null && CuadernoActionRule.IsR10WasteOrIsSludgeApplicationInputing(supplyKinds,lookupOperation.IsFertilizerQuantityVisible))
                        return currentFunction.RightType;
                }
                return RightType.Forbidden;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Uses the same test as the waste and sludge cell, written as one expression, but returns
        /// a fixed Mandatory instead of the function's right type. The &amp;&amp; chain
        /// short-circuits left to right, so GetCurrentSupplyKinds runs only after ActionSupplies is
        /// known to be non-null and the operation lookup has produced a value bound to
        /// lookupOperation.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionSupplies[AnyItems].ProdFactId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType EffluentTreatmentRightType => FunctionManager.Instance.GetFunction("303").RightType != RightType.Forbidden && CurrentItems.CurrentItem?.ActionSupplies != null && LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId) is { } lookupOperation && CuadernoActionRule.IsR10WasteOrIsSludgeApplicationInputing(GetCurrentSupplyKinds(), lookupOperation.IsFertilizerQuantityVisible) ? RightType.Mandatory : RightType.Forbidden;

        /// <summary>
        /// Returns the distinct supply kind ids of the current action's supply rows, or null when
        /// there are no rows. The null-forgiving operators mean it expects a current item with a
        /// non-null ActionSupplies; EffluentTreatmentRightType checks this before calling it.
        /// </summary>
        private HashSet<int> GetCurrentSupplyKinds()
        {
            HashSet<int> supplyKinds = null;
            foreach (var actionSuppliesView in CurrentItems.CurrentItem!.ActionSupplies!)
            {
                if (supplyKinds == null)
                    supplyKinds = new HashSet<int>();
                if (LookupSupplyDataProviderDescription.GetEntity(actionSuppliesView.ProdFactId) is { } lookupSupply && !supplyKinds.Contains(lookupSupply.SupplyKindId))
                {
                    supplyKinds.Add(lookupSupply.SupplyKindId);
                }
            }
            return supplyKinds;
        }

        #region TargetColumnOverrideRightType
        /// <summary>
        /// When SupplyOverrideRightType is anything other than Mandatory, it is returned unchanged.
        /// When it is Mandatory, the column is Mandatory only for a non-advised action whose
        /// operation has DisplayTarget equal to 1. Every other case gives Forbidden, including an
        /// advised action, an empty OperationId or a missing operation.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        [DependOn("CurrentItems.CurrentItem.IsAdvised")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("SupplyOverrideRightType")]
        public RightType TargetColumnOverrideRightType
        {
            get
            {
                if (SupplyOverrideRightType == RightType.Mandatory) // Can not allow editing if supply form is not available !
                {
                    if (!IsCurrentActionAdvised)
                    {
                        if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                        {
                            Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                            if (operation is { DisplayTarget: 1 })
                            {
                                return RightType.Mandatory;
                            }
                        }
                    }
                    return RightType.Forbidden;
                }
                return SupplyOverrideRightType;
            }
        }
        #endregion
        #region TargetSupportColumnOverrideRightType
        /// <summary>
        /// Does not consult SupplyOverrideRightType. A non-advised action whose operation has
        /// DisplayTarget equal to 1 gets a Consultation column. Anything else gets Forbidden,
        /// including an advised action or an empty OperationId.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionDescription.OperationId")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType TargetSupportColumnOverrideRightType
        {
            get
            {
                if (IsCurrentActionAdvised)
                    return RightType.Forbidden;
                if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                {
                    Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    if (operation is { DisplayTarget: 1 })
                    {
                        return RightType.Consultation;
                    }
                }
                return RightType.Forbidden;
            }
        }
        #endregion

        #region PieceWorkQuantity OverrideRightType
        /// <summary>
        /// Function "143" at Forbidden gives Forbidden at once; if that function is not found, the
        /// check is passed over. Otherwise the cell is Mandatory only when the cached prices hold
        /// an entry for the current operation with PieceWorkPayement set.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.FarmGroupId")]
        public RightType PieceWorkQuantityOverrideRightType
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("143") != null && FunctionManager.Instance.GetFunction("143").RightType == RightType.Forbidden)
                {
                    return RightType.Forbidden;
                }
                // OperationPrices returns null whenever there is no current item or it lacks an
                // operation, farm group or harvest year. The CurrentItem dereferences below
                // therefore run only when a current item exists.
                var result = OperationPrices();
                if (result == null)
                {
                    return RightType.Forbidden;
                }
                if (result.Prices.ContainsKey(CurrentItems.CurrentItem.ActionDescription.OperationId))
                {
                    if (result.Prices[CurrentItems.CurrentItem.ActionDescription.OperationId].PieceWorkPayement)
                        return RightType.Mandatory;
                    return RightType.Forbidden;
                }
                return RightType.Forbidden;
            }
        }
        #endregion
        #region PieceWorkHeader OverrideRightType
        /// <summary>
        /// Builds the header from the resource string, with the operation's PieceWorkUnit as its
        /// argument, and gives an empty string when there is no price for the current operation. It
        /// reads the same cached prices as PieceWorkQuantityOverrideRightType and has the same
        /// DependOn paths.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.FarmGroupId")]
        public string PieceWorkHeader
        {
            get
            {
                var result = OperationPrices();
                if (result == null)
                {
                    return string.Empty;
                }
                if (result.Prices.ContainsKey(CurrentItems.CurrentItem.ActionDescription.OperationId))
                {
                    OperationPrice price = result.Prices[CurrentItems.CurrentItem.ActionDescription.OperationId];
                    return Lanlavik.ApplicationResources.Instance.GetString("Core.Action.InputActionForm.PieceTaskQuantity", price.PieceWorkUnit);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Keeps a one-entry cache in _operationPrices, keyed by farm group and harvest year.
        /// Moving between rows of the same group and year reuses it; a row from another group or
        /// year triggers a new service load that replaces the cache. For example, rows A and B in
        /// group G, year Y load once; row C in group H loads again, and going back to A loads once
        /// more. OperationId only gates the call and is not part of the key.
        /// </summary>
        private ActionOperationPrices OperationPrices()
        {
            if (CurrentItems.CurrentItem == null)
            {
                return null;
            }
            if (CurrentItems.CurrentItem.ActionDescription == null)
            {
                return null;
            }
            if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
            {
                return null;
            }
            if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.FarmGroupId))
            {
                return null;
            }
            if (GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.HarvestYearId))
            {
                return null;
            }

            if (_operationPrices != null 
                && _operationPrices.FarmGroupId == CurrentItems.CurrentItem.ActionDescription.FarmGroupId 
                && _operationPrices.HarvestYearId == CurrentItems.CurrentItem.ActionDescription.HarvestYearId)
            {
                return _operationPrices;
            }

            OperationPriceFilter ope = new OperationPriceFilter();
            // The filter settings come from Clone() of the context defaults and are then narrowed
            // to the current item's harvest year and a single farm group.
            ope.DefaultFilterSettings = PVContextManager.DefaultFilterSettings.Clone();
            ope.OperationPriceSettings = new OperationPriceSettings();
            ope.DefaultFilterSettings.HarvestYearId = CurrentItems.CurrentItem.ActionDescription.HarvestYearId;
            ope.DefaultFilterSettings.FarmGroupIds = new List<Guid>() { CurrentItems.CurrentItem.ActionDescription.FarmGroupId };
            BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> result = ServiceProviderHelper<IInputOperationPriceService>.Instance.LoadOperationPrices(ope);
            // CheckBusinessResult is called on the result before its Value is read.
            CheckBusinessResult(result);

            ActionOperationPrices operationPrices = new ActionOperationPrices();
            operationPrices.HarvestYearId = CurrentItems.CurrentItem.ActionDescription.HarvestYearId;
            operationPrices.FarmGroupId = CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
            // Prices are keyed again by operation id. Two prices with the same operation id make
            // ToDictionary throw, and the previous cache is then kept.
            operationPrices.Prices = result.Value.Values.ToDictionary(item => item.OperationId);
            _operationPrices = operationPrices;
            return _operationPrices;
        }

        #endregion

        #region DensityPmgColumnOverrideRightType
        /// <summary>
        /// Has the same pass-through shape as the target column. When SupplyOverrideRightType is
        /// Mandatory, the column also needs the operation's DisplayPMG equal to 1 and function
        /// "101" at Mandatory. The property pattern treats a function that is not found as not
        /// matching, which gives Forbidden.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        [DependOn("CurrentItems.CurrentItem.IsAdvised")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("SupplyOverrideRightType")]
        public RightType DensityPmgColumnOverrideRightType
        {
            get
            {
                if (SupplyOverrideRightType == RightType.Mandatory) // Can not allow editing if supply form is not available !
                {
                    if (!IsCurrentActionAdvised)
                    {
                        if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                        {
                            Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                            if (operation is { DisplayPMG: 1 } && FunctionManager.Instance.GetFunction("101") is { RightType: RightType.Mandatory})
                            {
                                return RightType.Mandatory;
                            }
                        }
                    }
                    return RightType.Forbidden;
                }
                return SupplyOverrideRightType;
            }
        }
        #endregion
        #region DensitySupportColumnOverrideRightType
        /// <summary>
        /// Unlike the target support column, this returns Mandatory rather than Consultation. It
        /// does not consult SupplyOverrideRightType, and it checks for a null ActionDescription
        /// before reading OperationId.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionDescription.OperationId")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType DensitySupportColumnOverrideRightType
        {
            get
            {
                if (IsCurrentActionAdvised)
                    return RightType.Forbidden;
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionDescription != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                {
                    Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    if (operation is { DisplayPMG: 1 } && FunctionManager.Instance.GetFunction("101") is { RightType: RightType.Mandatory })
                    {
                        return RightType.Mandatory;
                    }
                }
                return RightType.Forbidden;
            }
        }
        #endregion

        #region DescriptionRightType
        /// <summary>
        /// Mandatory while either the modal form state or the timeline mode state is active,
        /// otherwise Forbidden. The value is also kept in _descriptionRightType.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionMode")]
        public RightType DescriptionRightType
        {
            get
            {
                if (States.IsActive(CommonStates.UIModaleFormState) || States.IsActive(CommonStates.TimeLineModeState))
                {
                    _descriptionRightType = RightType.Mandatory;
                }
                else
                {
                    _descriptionRightType = RightType.Forbidden;
                }

                return _descriptionRightType;
            }
        }
        #endregion
        #region DescriptionSynthesisRightType
        /// <summary>
        /// Static and constant: it reads no state and returns Forbidden.
        /// </summary>
        public static RightType DescriptionSynthesisRightType
        {
            get
            {
                return RightType.Forbidden;
            }
        }
        #endregion
        #region PlotOverrideRightType
        /// <summary>
        /// Every branch assigns Mandatory, so the getter yields Mandatory for any value of
        /// _openFromSupport and any support kind. Each read stores the result in
        /// _plotOverrideRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType PlotOverrideRightType
        {
            get
            {
                if (_openFromSupport)
                {
                    _plotOverrideRightType = RightType.Mandatory;
                }
                else
                {
                    _plotOverrideRightType = RightType.Mandatory;
                    if (CurrentItems.CurrentItem != null)
                    {
                        if (CurrentItems.CurrentItem.ActionDescription.SupportKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(SupportKinds.Reel), CultureInfo.InvariantCulture))
                        {
                            _plotOverrideRightType = RightType.Mandatory;
                        }
                    }

                }

                return _plotOverrideRightType;
            }
        }
        #endregion
        #region PlotContentRightType
        /// <summary>
        /// For an advised action the plot panel is Consultation, except while the OpenFromFertiPlot
        /// state is active; it then follows PlotOverrideRightType, as a non-advised action does.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("PlotOverrideRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType PlotContentRightType
        {
            get
            {
                if (IsCurrentActionAdvised)
                {
                    if (States.IsActive(CommonStates.OpenFromFertiPlot))
                    {
                        return PlotOverrideRightType;
                    }
                    return RightType.Consultation;
                }

                return PlotOverrideRightType;
            }
        }
        #endregion
        #region SupplyContentRightType
        /// <summary>
        /// Same rule as PlotContentRightType, with SupplyOverrideRightType as the underlying right:
        /// an advised action gets Consultation unless OpenFromFertiPlot is active.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("SupplyOverrideRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType SupplyContentRightType
        {
            get
            {
                if (IsCurrentActionAdvised)
                {
                    if (States.IsActive(CommonStates.OpenFromFertiPlot))
                    {
                        return SupplyOverrideRightType;
                    }
                    return RightType.Consultation;
                }

                return SupplyOverrideRightType;
            }
        }
        #endregion
        #region FertilizingContentRightType
        /// <summary>
        /// Has no underlying override. It is Mandatory in every case except an advised action
        /// outside the OpenFromFertiPlot state, which gets Consultation.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType FertilizingContentRightType
        {
            get
            {
                if (IsCurrentActionAdvised)
                {
                    if (States.IsActive(CommonStates.OpenFromFertiPlot))
                    {
                        return RightType.Mandatory;
                    }
                    return RightType.Consultation;
                }

                return RightType.Mandatory;
            }
        }
        #endregion

        #region PlotKindOverrideRightType
        /// <summary>
        /// Forbidden only when both settings are 0. Any other value in either one gives Mandatory;
        /// for example, IsSecondaryCropsManaged 0 with IsUndersownCropsManaged 1.
        /// </summary>
        public static RightType PlotKindOverrideRightType
        {
            get
            {
                if (PlotSettings.IsSecondaryCropsManaged == 0 && PlotSettings.IsUndersownCropsManaged == 0)
                {
                    return RightType.Forbidden;
                }
                return RightType.Mandatory;
            }
        }
        #endregion

        #region EndingDateOverrideRightType
        /// <summary>
        /// Driven by the EndingDateInput domain setting alone, with no dependency on the current
        /// item.
        /// </summary>
        public RightType EndingDateOverrideRightType
        {
            get
            {
                if(ActionSettings.ActionDomainSettings.EndingDateInput)
                {
                    return RightType.Mandatory;
                }
                return RightType.Forbidden;
            }
        }
        #endregion
        #region ButtonDetailOverrideRightType
        /// <summary>
        /// Compares IsInputByPlotActivated with 1 exactly, so 0 or any other value gives Forbidden.
        /// </summary>
        public RightType ButtonDetailOverrideRightType
        {
            get
            {
                if (ActionSettings.ActionDomainSettings.IsInputByPlotActivated == 1)
                {
                    return RightType.Mandatory;
                }
                return RightType.Forbidden;
            }
        }
        #endregion
        #region SurfaceKindOverrideRightType
        /// <summary>
        /// Starts at Mandatory and applies a series of checks that can only lower it to Forbidden;
        /// no later step raises it again. Without a current item, or when the operation lookup
        /// returns null, only the two settings checks apply.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType SurfaceKindOverrideRightType
        {
            get
            {
                RightType currentRight = RightType.Mandatory;

                if (PlotSettings.IsZNTManaged == 0 && PlotSettings.IsSPEManaged == 0)
                {
                    currentRight = RightType.Forbidden;
                }

                // An advised action keeps the right only while IsSPEManaged is non-zero.
                if (PlotSettings.IsSPEManaged == 0 && IsCurrentActionAdvised)
                {
                    currentRight = RightType.Forbidden;
                }

                if (CurrentItems.CurrentItem != null && currentRight != RightType.Forbidden)
                {
                    Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    if (operation != null)
                    {
                        // Operations other than Pulverisation or Irrigation lose the right. Traced
                        // with IsZNTManaged 1 and IsSPEManaged 0 on a non-advised action: an
                        // Irrigation operation passes the earlier checks but is set to Forbidden
                        // by the Irrigation check below, while a Pulverisation operation with
                        // function "95" not at None stays Mandatory.
                        if (operation.OperationKindId != Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Pulverisation), CultureInfo.InvariantCulture) &&
                            operation.OperationKindId != Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Irrigation), CultureInfo.InvariantCulture))
                        {
                            currentRight = RightType.Forbidden;
                        }

                        if (operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Pulverisation), CultureInfo.InvariantCulture)
                            && (PlotSettings.IsZNTManaged == 0 || FunctionManager.Instance.IsRightTypeNone("95") ))
                        {
                            currentRight = RightType.Forbidden;
                        }

                        if (operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Irrigation), CultureInfo.InvariantCulture)
                            && PlotSettings.IsSPEManaged == 0)
                        {
                            currentRight = RightType.Forbidden;
                        }
                    }
                }

                return currentRight;
            }
        }

        #endregion
        #region ActionDetailRightType
        /// <summary>
        /// Checks run in order. The action-history state gives Consultation at once. An advised
        /// action whose Advice has IsClosed equal to 1 gives Consultation. Otherwise the getter
        /// returns the right of function "99", or Forbidden when that function is not found. An
        /// advised action with null or open advice falls through to the function right.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType ActionDetailRightType
        {
            get
            {
                RightType result = RightType.Forbidden;
                if (States.IsActive(CommonStates.OpenFromActionHistoryState))
                {
                    return RightType.Consultation;
                }
                else if (IsCurrentActionAdvised 
                    && Advice != null 
                    && Advice.IsClosed == 1)
                {
                    result = RightType.Consultation;
                }
                else
                {
                    if (FunctionManager.Instance.GetFunction("99") != null)
                    {
                        result = FunctionManager.Instance.GetFunction("99").RightType;
                    }
                }
                
                return result;
            }
        }
        #endregion
        #region SupplyBurryOverrideRightType
        /// <summary>
        /// Gets or sets the supply burying override right type.
        /// </summary>
        /// <value>
        /// The supply burying override right type.
        /// </value>
        public RightType SupplyBurryingOverrideRightType
        {
            // Unlike its neighbours, this is a stored value read through GetValue and written
            // through SetValue on SupplyBurryingOverrideRightTypeProperty; nothing in this getter
            // derives it.
            get { return GetValue(SupplyBurryingOverrideRightTypeProperty); }
            set { SetValue(SupplyBurryingOverrideRightTypeProperty, value); }
        }
        #endregion
        #region FertiCeilingRightType
        /// <summary>
        /// Mandatory only when the current item has a non-empty OperationId, function "223" is not
        /// Forbidden, and the operation kind is Irrigation or Epandage. Every other path leaves the
        /// initial Forbidden.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType FertiCeilingRightType
        {
            get
            {
                RightType result = RightType.Forbidden;
                if (CurrentItems != null 
                    && CurrentItems.CurrentItem != null
                    && CurrentItems.CurrentItem.ActionDescription != null
                    && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                {
                    if (FunctionManager.Instance.GetFunction("223").RightType != RightType.Forbidden)
                    {
                        Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                        if (operation != null)
                        {
                            if (operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Irrigation), CultureInfo.InvariantCulture) ||
                                operation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Epandage), CultureInfo.InvariantCulture))
                            {
                                result = RightType.Mandatory;
                            }
                        }
                    }
                }
                return result;
            }
        }
        #endregion
        #region BatchNumberColumnOverrideRightType
        /// <summary>
        /// Has the supply pass-through shape of the target column, with DisplayBatchNumber equal to
        /// 1 as the operation test. It has no advised check, so an advised action still gets
        /// Mandatory when the supply override is Mandatory and the flag is set.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        [DependOn("CurrentItems.CurrentItem.IsAdvised")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("SupplyOverrideRightType")]
        public RightType BatchNumberColumnOverrideRightType
        {
            get
            {
                if (SupplyOverrideRightType == RightType.Mandatory) // Can not allow editing if supply form is not available !
                {
                    if (CurrentItems.CurrentItem != null && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                    {
                        Common.List.Operation.LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                        if (operation is { DisplayBatchNumber: 1 })
                        {
                            return RightType.Mandatory;
                        }
                    }
                    return RightType.Forbidden;
                }
                return SupplyOverrideRightType;
            }
        }
        #endregion
        #region AddAgronomistRightType
        /// <summary>
        /// Gets the Add Agronomist Right Type
        /// </summary>
        public static RightType AddAgronomistRightType
        {
            get
            {
                if (FunctionManager.Instance.IsRightTypeCreation("23"))
                {
                    return RightType.Mandatory;
                }
                return RightType.Forbidden;
            }
        }
        #endregion

        #region RemainingStockCell OverrideRightType
        /// <summary>
        /// Consultation only when the negative stock alert setting is on and the current action's
        /// ActionStatusId is 1. A missing list, item or description makes the comparison false,
        /// which gives Forbidden.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        public RightType RemainingStockRightType
        {
            get
            {
                if (ActionSettings.ActionDomainSettings.IsNegativeStockAlertActivated && CurrentItems?.CurrentItem?.ActionDescription?.ActionStatusId == 1)
                {
                    return RightType.Consultation;
                }
                return RightType.Forbidden;
            }
        }
        #endregion

        #region PersistenceColumnOverrideRightType
        /// <summary>
        /// Mandatory as soon as any supply row of the current action has its
        /// PersistenceCellOverrideRightType at Mandatory. It is Forbidden when there is no current
        /// item, no supplies, or no such row. For example, rows at Consultation and Mandatory give
        /// Mandatory; rows at Consultation and Forbidden give Forbidden.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionSupplies[AnyItems].PersistenceCellOverrideRightType")]
        public RightType PersistenceColumnOverrideRightType
        {
            get
            {
                if (CurrentItems.CurrentItem == null)
                {
                    return RightType.Forbidden;
                }
                if (CurrentItems.CurrentItem.ActionSupplies == null)
                {
                    return RightType.Forbidden;
                }
                if (!CurrentItems.CurrentItem.ActionSupplies.Any())
                {
                    return RightType.Forbidden;
                }
                if (CurrentItems.CurrentItem.ActionSupplies.All(item => item.PersistenceCellOverrideRightType != RightType.Mandatory))
                {
                    return RightType.Forbidden;
                }
                return RightType.Mandatory;
            }
        }
        #endregion
        #endregion
    }
}
