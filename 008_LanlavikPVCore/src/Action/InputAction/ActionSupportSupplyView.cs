/*
 * Keeps one support row of a supply line in an input action. The row holds sowing density,
 * remaining stock, the applied-over-approved ratio, persistence and post-treatment values, and the
 * intake doses per element (N, P, K, Ca, MG, S) with their coefficients, contents, tooltips and
 * right types. Lookups for supplies, plots, units, crops and burying data come from providers that
 * are resolved lazily through Module and cached in fields. Data flows both ways: a Ratio change
 * recomputes each element's dose through ActionRule, and a dose change recomputes Ratio, with
 * FertiIsUpdating keeping the two static handlers from feeding each other. Each dose is then split
 * into a mineral or organic slot by supply kind, and the parent ActionSupplyView refreshes its
 * per-element totals.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using static Lanlavik.PV.Core.Action.PostTreatment.ActionPostTreatmentUIRule;

#endregion Using directives

namespace Lanlavik.PV.Core.Action.InputAction {
    /// <summary>
    /// Support action supply view implementation.
    /// </summary>>
    public class ActionSupportSupplyView : ActionSupportProdFactView<ActionSupportSupply, ActionSupportSupplyView> {

        #region Properties

        /// <summary>
        /// Declares the sowing density cell as a view-level value with a minimum of zero, set in
        /// the static constructor. The SowingDensity getter recomputes the density from Ratio
        /// instead of reading a stored value through this property.
        /// </summary>
        static public Windows.Data.PropertyDescription.ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> SowingDensityProperty =
                new Windows.Data.PropertyDescription.ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("SowingDensity");

        /// <summary>
        /// Backing value for SowingDensity, returned only when Module is null. The setter stores
        /// any positive value and turns zero, negative or null input into null.
        /// </summary>
        private decimal? _sowingDensity;

        /// <summary>
        /// Resolves the owning supply row by casting ParentView, giving null when the row is not
        /// under an ActionSupplyView. DensitySupportCellOverrideRightType and
        /// AppliedOverApprovedRatio use the result without a check, so they expect that parent to
        /// be present.
        /// </summary>
        public ActionSupplyView Parent {
            get {
                return ParentView as ActionSupplyView;
            }
        }

        /// <summary>
        /// Returns the crop lookup wrapped in a BusinessResult. If the crop is not cached, or is
        /// cached without FertiCropCode, it is loaded by id at the default loading and crop info
        /// levels and then read again. On a failed load Value is null and the merged errors stay in
        /// the result for the caller to check.
        /// </summary>
        private BusinessResult<LookupCrop> GetLookupCrop(Guid cropId) {
            var result = new BusinessResult<LookupCrop>();
            var lookupCrop = LookupCropDataProviderDescription.GetEntity(cropId);
            // The null-conditional covers both cases: a missing entry and an entry cached without
            // its ferti crop code both force the reload.
            if (lookupCrop?.FertiCropCode == null)
            {
                var filter = new LookupCropFilter
                {
                    IdsToLoad = new HashSet<Guid> { cropId },
                    LoadingLevel = LoadingLevel.Default,
                    DataKinds = DataKinds.Read,
                    CropInfoLevels = LookupCropInfoLevels.DefaultInfoLevels
                };
                LookupCropDataProviderDescription.GetEntities(filter, out var businessResult);
                result.Merge(businessResult);
                // After a failed load any entry found earlier is dropped, so callers never get a
                // crop whose load reported errors.
                if (businessResult.IsSuccess) { lookupCrop = LookupCropDataProviderDescription.GetEntity(cropId); } else { lookupCrop = null; }
            }
            result.Value = lookupCrop;
            return result;
        }
        /// <summary>
        /// True only when every check passes, in this order: the action falls before winter and
        /// AutumnAppCoeffUse is set, the plot's N main formula code is F_X_GBRET_GC, the
        /// coefficients are complete when a supply is chosen, and the crop resolves with a
        /// FertiCropCode of COLZH or COLZP. Any failure returns false at once. It drives the italic
        /// N cell, the N value shown by CustomActionIntakeDoseN and the before-winter parts of the
        /// calculation label.
        /// </summary>
        public bool HasIntakeBeforeWinter
        {
            get
            {
                if (!ActionIsIntakeBeforeWinter())
                {
                    return false;
                }
                if (IsCurrentActionAdvised)
                {
                    // For an advised action the formula code comes from the ferti plot results,
                    // otherwise from the plot results. A missing plot, description or N entry
                    // gives null, which never equals the expected code, so the property returns
                    // false.
                    if (CurrentPlot?.FertiDescription?.FertiPlotResults[FertiElements.N]?.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_GC)
                        return false;
                }
                else
                {
                    if (CurrentPlot?.FertiDescription?.PlotResults[FertiElements.N]?.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_GC)
                        return false;
                }
                // The coefficient check is skipped when no supply is chosen. With a supply,
                // incomplete coefficient data rules out the before-winter display.
                if (!ProdFactId.IsNullOrEmpty() && !HasGoodCoefficient())
                {
                    return false;
                }
                // The crop comes from the same source as the formula code: the ferti plot crop for
                // an advised action, the plot's own crop otherwise.
                var cropId = IsCurrentActionAdvised ? CurrentPlot?.FertiDescription?.FertiPlotCropId : CurrentPlot?.CropId;
                if (cropId.IsNullOrEmpty())
                {
                    return false;
                }
                var cropResult = GetLookupCrop(cropId.Value);
                List<string> colzFertiCodes = new List<string> { "COLZH", "COLZP" };
                // A failed crop load is reported through CheckBusinessResult and then treated like
                // an unmatched crop code.
                if (!CheckBusinessResult(cropResult) || cropResult.Value == null || !colzFertiCodes.Contains(cropResult.Value.FertiCropCode))
                {
                    return false;
                }
                return true;
            }
        }

        //(fte - 3081) Permettre un affichage spécifique de l'engrais organique si la date de l'engrais est avant l'hiver  
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffN")]
        [DependOn("UseApparentCoeffN")]
        [DependOn("ActionIntakeDoseN")]
        public System.Windows.FontStyle ActionIntakeNCellFontStyle
        {
            // Switches the N intake cell to italic when the dose shown is the before-winter one.
            // The DependOn attributes refresh it when the supply, the N equivalence coefficient,
            // the N apparent coefficient or the N dose changes.
            get
            {
                if (HasIntakeBeforeWinter)
                {
                    return System.Windows.FontStyles.Italic;
                }
                return System.Windows.FontStyles.Normal;
            }
        }
        /// <summary>
        /// Determines if the current action is an intake before winter
        /// </summary>
        private bool ActionIsIntakeBeforeWinter()
        {
            //If there is no AutumnAppCoeffUse there is no need to go any further
            if (!AutumnAppCoeffUse.HasValue) { return false; }
            // Reached only when AutumnAppCoeffUse is set, so supplies without an autumn
            // coefficient trigger no lookup. The action's harvest year id is resolved to its
            // YearId, and ActionRule decides whether the action's starting date falls before
            // winter for that year.
            var actionView = GetActionView();
            // The harvest year entity is used without a null check, so the action's HarvestYearId
            // must resolve in the application-level harvest year provider.
            var harvestYear = Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(actionView.ActionDescription.HarvestYearId).YearId;
            return ActionRule.ActionIsBeforeWinter(actionView.ActionDescription.StartingDate, harvestYear);
        }
        #region HasCaution

        /// <summary>
        /// View-only flag, not mapped to the entity. SynthesisIconeName depends on it, so setting
        /// it swaps the synthesis icon.
        /// </summary>
        static public readonly Windows.Data.Internal.ViewBase<ActionSupportSupply>.ViewValueProperty<ActionSupportSupplyView, bool> HasCautionProperty =
               new Lanlavik.Windows.Data.Internal.ViewBase<ActionSupportSupply>.ViewValueProperty<ActionSupportSupplyView, bool>("HasCaution");

        public bool HasCaution {
            get {
                return GetValue(HasCautionProperty);
            }
            set {
                SetValue(HasCautionProperty, value);
            }
        }
        [DependOn("HasCaution")]
        public ImageSource SynthesisIconeName
        {
            get
            {
                if (HasCaution) //we mean that the association has shown that there is a "caution" on the supply parameterization 
                {
                    // The icon is fetched by resource key from the current application on every
                    // read and is not cached.
                    return (ImageSource)(Progiciel.Windows.Application.Current.FindResource("IconeFlatCarnetPlein"));
                }
                else
                {
                    return (ImageSource)(Progiciel.Windows.Application.Current.FindResource("IconeFlatCarnetVide"));
                }
            }
        }
        [DependOn("CurrentSupply.SupplyCategory")]
        public RightType SynthesisIconeRightType
        {
            get
            {
                // Without a parent supply row the icon has no right. Otherwise it takes the
                // parent's right, so every support row of one supply shows the same access.
                if (Parent == null)
                {
                    return RightType.None;
                }
                return Parent.SynthesisIconeRightType;
            }
        }
        #endregion

        #region Gestion des cellules "DensitySupport" provenant de la grille des intrants en mode avancé (Onglet ARB et ACT)

        [DependOn("Ratio")]
        [DependOn("Quantity")]
        public decimal? SowingDensity
        {
            // Recomputes the density on every read. The parent computes it from Ratio only when
            // the supply's category equals the RAC flag value and either the parent has a Pmg or
            // the supply has a non-zero DoseSeedNumber. Every other case yields null, and the
            // stored field is used only when Module is null.
            get
            {
                BusinessResult<decimal?> sowingSupportDensityResult = null;
                if (Module == null)
                {
                    return _sowingDensity;
                }
                var supplyLUP = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                // A supply that is not in the lookup cache yields null through the
                // null-conditional, and the computation is skipped.
                if (supplyLUP?.SupplyCategory == IC.Common.Flags.FlagsX(SupplyCategories.RAC))
                {
                    if (Parent?.Pmg != null || supplyLUP.DoseSeedNumber != 0)
                    {
                        sowingSupportDensityResult = Parent.ComputedSowingDensity(Ratio, Parent, supplyLUP);
                    }
                }
                if (sowingSupportDensityResult != null) { CheckBusinessResult(sowingSupportDensityResult); } // Sometimes a null result is an error
                // The computed value is returned whatever CheckBusinessResult reported about the
                // result.
                return sowingSupportDensityResult == null ? null : sowingSupportDensityResult.Value;
            }
            // The inverse of the getter: it turns a density typed into the cell into a Ratio, and
            // the Ratio change recomputes the intake doses through RatioProperty_Changed. Nothing
            // is converted when there is no parent row, the value is null, the supply is not RAC,
            // its unit is not found or a divisor is zero.
            set
            {
                int influenceValue = 1000;
                if (value > 0)
                {
                    _sowingDensity = value;
                }
                else
                {
                    _sowingDensity = null;
                }
                ActionSupplyView actionSupplyView = Parent;
                if (actionSupplyView == null || value == null) { return; }
                LookupSupply lookupSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);
                if (lookupSupply == null || lookupSupply.SupplyCategory != IC.Common.Flags.FlagsX(SupplyCategories.RAC)) { return; }

                LookupUnit unitOfDose = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupply.UnitId);
                if (unitOfDose == null)
                { return; }

                // Three factors scale the result: the plot surface conversion from the parent row,
                // the dose unit conversion multiplied by 1000, and the parent's plant density
                // conversion. Both divisors are checked for zero before any division.
                decimal plotSurfaceConv = this.GetActionSupplyView().GetPlotSurfaceUnitConversion(); // recuperer la conv ha
                decimal doseUnitConvMilli = unitOfDose.Conversion * 1000;
                decimal plantDensityConv = actionSupplyView.DensityConversion();
                if ((plotSurfaceConv != decimal.Zero) && (doseUnitConvMilli != decimal.Zero))
                {
                    // The dose unit is tested bitwise for MassPerthousandSeeds, so a unit that
                    // carries this flag among others takes this branch. The branch needs a
                    // non-zero Pmg on the parent; without one, Ratio is left unchanged.
                    if (((int)unitOfDose.UnitKinds & (int)UnitKinds.MassPerthousandSeeds) == (int)UnitKinds.MassPerthousandSeeds)
                    {
                        if (actionSupplyView.Pmg != null && actionSupplyView.Pmg != decimal.Zero)
                        {
                            this.BeginEdit();
                            // Example: density 100, Pmg 50, unit conversion 1 (so
                            // doseUnitConvMilli is 1000), surface and density conversions 1. Then
                            // 100 × 50 = 5000, divided by 1000 gives 5, divided by 1000 again
                            // gives 0.005, so Ratio becomes 0.005.
                            Ratio = Convert.ToDecimal((value * actionSupplyView.Pmg) / influenceValue / doseUnitConvMilli / plotSurfaceConv) * plantDensityConv;
                        }
                    }
                    else
                    {
                        // Other dose units divide the density by the supply's DoseSeedNumber. A
                        // DoseSeedNumber of zero leaves Ratio unchanged.
                        if (lookupSupply.DoseSeedNumber != 0)
                        {
                            this.BeginEdit();
                            // Example: density 200000, DoseSeedNumber 50000, surface and density
                            // conversions 1. Then 200000 / 50000 = 4, so Ratio becomes 4.
                            Ratio = Convert.ToDecimal((value / lookupSupply.DoseSeedNumber) / plotSurfaceConv) * plantDensityConv;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the base conversion with the water-supply conversion the supply provider
        /// returns for the current ProdFactId.
        /// </summary>
        protected override decimal ConversionFactor
        {
            get { return LookupSupplyDataProviderDescription.GetConversionForWaterSupply(ProdFactId); }
        }
        [DependOn("ProdFactId")]
        public RightType DensitySupportCellOverrideRightType
        {
            get
            {
                // Returns the parent row's sowing density right, so the density cell follows the
                // parent. The parent must be present.
                return Parent.SowingDensityCellOverrideRightType;
            }
        }
        #endregion
        public LookupUnit SupplyLookupUnit
        {
            get
            {
                // Reads the unit of the current supply. CurrentSupply is dereferenced here, so it
                // must resolve. UpdateRatio passes this unit to ActionRule.
                return LookupUnitDataProviderApplicationDescription.GetEntity(CurrentSupply.UnitId);
            }
        }

        #region Gestion des cellules "RemainingStock" provenant de la grille des intrants en mode avancé (Onglet ARB et ACT)
        /// <summary>
        /// Cell's Content
        /// </summary>
        public string RemainingStock
        {
            get
            {
                // The plot is fetched through the module's plot provider directly, not through the
                // cached provider field.
                LookupPlot lookupPlot = Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(PlotId);
                var inputActionModule = this.Module as InputActionModule;
                try
                {
                    // The wait cursor starts before any work and stops in the finally block. It is
                    // therefore cleared on the return of the label, after a swallowed exception
                    // and on the path that returns null.
                    Hourglass.StartWait();
                    if (inputActionModule != null && lookupPlot != null)
                    {
                        // The stock helper belongs to the module and is shared between rows. Each
                        // read overwrites its action view, supply, farms and result before asking
                        // for the label, so the label covers this row's supply on the plot's farm
                        // only.
                        ActionStockUIHelper actionStocksHelper = inputActionModule.ActionStockUIHelper;
                        actionStocksHelper.ActionView = GetActionView();
                        actionStocksHelper.SupplyId = ProdFactId;
                        actionStocksHelper.FarmIds = lookupPlot.FarmId.Yield();
                        // Each call gets a new BusinessResult, so messages from an earlier read
                        // are not carried into this one.
                        actionStocksHelper.BusinessResult = new BusinessResult();
                        return actionStocksHelper.GetStockLabel();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are traced at error level and swallowed; the getter then falls
                    // through and returns null.
                    Trace.Write("RemainingStock : " + ex?.ToString(), TraceLevel.Error);
                }
                finally
                {
                    Hourglass.StopWait();
                }
                // Null is also returned when the module is not an InputActionModule or the plot is
                // unknown.
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Produit/dose Drench divisé par le produit/dose Sp demandé
        /// </summary>
        [DependOn("Parent.ApprovedRatio")]
        [DependOn("Ratio")]
        [DependOn("SupplyDrenchRatio")]
        public decimal? AppliedOverApprovedRatio
        {
            get
            {
                // The quotient is multiplied by 100, giving a percentage; results at or above
                // influenceMax are capped for display.
                var influenceValue = 100; // id = 211 , value = 100
                var influenceMax = 1000;
                var actionSupplyView = Parent;
                // A missing or zero approved ratio returns null, which also avoids dividing by
                // zero below. The denominator unit of the parent's supply target picks the
                // numerator: a DoseVolumicMass unit uses SupplyDrenchRatio, and any other unit
                // uses Ratio. The target and its DenominatorUnitId are used without checks, so
                // both must resolve.
                if (actionSupplyView.ApprovedRatio.GetValueOrDefault() == decimal.Zero)
                {
                    return null;
                }

                //Get actionSupplyTarget
                var actionSupplyTarget = actionSupplyView.LookupActionSupplyTargetDataProviderDescription.GetEntity(actionSupplyView.ActionSupplyTargetId);

                //Check UnitKinds of ActionSupplyTarget
                decimal? result;

                // on divise par la dose approuvée pour l'objectif submergé
                if (actionSupplyView.LookupUnitDataProviderApplicationDescription.GetEntity(actionSupplyTarget.DenominatorUnitId.Value).UnitKinds == UnitKinds.DoseVolumicMass)
                {
                    // if the ActionSupplyTarget is "Submergé" we use supplyDrenchRatio
                    result = ((SupplyDrenchRatio / actionSupplyView.ApprovedRatio) * influenceValue);
                } // on divise par la dose approuvée
                else
                {
                    // Example: Ratio 1.5 against an approved ratio of 0.5 gives 3 × 100 = 300. A
                    // null numerator makes the whole result null.
                    result = ((Ratio / actionSupplyView.ApprovedRatio) * influenceValue);
                }
                if (result >= influenceMax)
                {
                    // Any result of 1000 or more is replaced by the decimal 99999 at scale 2,
                    // which is 999.99. Example: Ratio 12 over an approved ratio of 1 gives 1200,
                    // displayed as 999.99.
                    return new decimal(99999, 0, 0, false, 2);
                }
                return result;
            }
        }
        #region ActionIntakeDose

        /// <summary>
        /// ActionIntakeDoseN Extended Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> CustomActionIntakeDoseNProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "CustomActionIntakeDoseN"
            );

        /// <summary>
        /// for UI force update
        /// </summary>
        public decimal? CustomActionIntakeDoseN
        {
            // Shows IntakeDoseBeforeWinterN instead of the stored N dose when
            // HasIntakeBeforeWinter holds, so one cell serves both values.
            // ActionIntakeDoseRaisePropertyChanged raises this name for N.
            get
            {
                return (this.HasIntakeBeforeWinter) ? this.IntakeDoseBeforeWinterN : this.ActionIntakeDoseN;
            }
            // Writes always go to ActionIntakeDoseN, even while the cell shows the before-winter
            // dose. An edit in that state replaces the regular N dose and starts the Ratio
            // recomputation.
            set { this.ActionIntakeDoseN = value; }
        }

        /// <summary>
        /// ActionIntakeDoseN Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionIntakeDoseNProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "ActionIntakeDoseN"
            );

        /// <summary>
        /// Setting this value raises ActionIntakeDoseProperty_Changed, wired in the static
        /// constructor. That handler derives Ratio from the new dose unless FertiIsUpdating is set.
        /// </summary>
        public decimal? ActionIntakeDoseN
        {
            get
            {
                return GetValue(ActionIntakeDoseNProperty);
            }
            set
            {
                SetValue(ActionIntakeDoseNProperty, value);
            }
        }

        /// <summary>
        /// ActionIntakeDoseP Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionIntakeDosePProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "ActionIntakeDoseP"
            );

        /// <summary>
        /// Shares the changed handler with the other five doses; the handler maps this property
        /// back to FertiElements.P.
        /// </summary>
        public decimal? ActionIntakeDoseP
        {
            get
            {
                return GetValue(ActionIntakeDosePProperty);
            }
            set
            {
                SetValue(ActionIntakeDosePProperty, value);
            }
        }

        /// <summary>
        /// ActionIntakeDoseK Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionIntakeDoseKProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "ActionIntakeDoseK"
            );

        public decimal? ActionIntakeDoseK
        {
            get
            {
                return GetValue(ActionIntakeDoseKProperty);
            }
            set
            {
                SetValue(ActionIntakeDoseKProperty, value);
            }
        }

        /// <summary>
        /// PostTreatmentDose Property
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal> PostTreatmentDoseProperty =
            new Windows.Data.PropertyDescription.ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal>("PostTreatmentDose");

        /// <summary>
        /// PostTreatmentDose
        /// </summary>
        public decimal PostTreatmentDose
        {
            // Formatted by the static constructor with ApplyDecimalFormat(7, 2, 5).
            // UpdatePostTreatmentDose is called each time the Initialized handler is not skipped.
            get { return GetValue(PostTreatmentDoseProperty); }
            set { SetValue(PostTreatmentDoseProperty, value); }
        }

        /// <summary>
        /// ActionIntakeDoseCa Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionIntakeDoseCaProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "ActionIntakeDoseCa"
            );

        public decimal? ActionIntakeDoseCa
        {
            get
            {
                return GetValue(ActionIntakeDoseCaProperty);
            }
            set
            {
                SetValue(ActionIntakeDoseCaProperty, value);
            }
        }

        /// <summary>
        /// ActionIntakeDoseMG Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionIntakeDoseMGProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "ActionIntakeDoseMG"
            );

        public decimal? ActionIntakeDoseMG
        {
            get
            {
                return GetValue(ActionIntakeDoseMGProperty);
            }
            set
            {
                SetValue(ActionIntakeDoseMGProperty, value);
            }
        }

        /// <summary>
        /// ActionIntakeDoseS Property
        /// </summary>
        static public readonly ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionIntakeDoseSProperty =
            new ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>
            (
                "ActionIntakeDoseS"
            );

        public decimal? ActionIntakeDoseS
        {
            get
            {
                return GetValue(ActionIntakeDoseSProperty);
            }
            set
            {
                SetValue(ActionIntakeDoseSProperty, value);
            }
        }

        /// <summary>
        /// DoseAfterIntakeN
        /// </summary>
        [DependOn("ActionIntakeDoseN")]
        public decimal? DoseAfterIntakeN
        {
            // Recomputed through GetDoseAfterIntake on every read. It is null unless the supply is
            // FR_MINERALE and the plot has a ferti method for the element.
            get { return GetDoseAfterIntake(FertiElements.N); }
        }

        /// <summary>
        /// DoseAfterIntakeP
        /// </summary>
        [DependOn("ActionIntakeDoseP")]
        public decimal? DoseAfterIntakeP
        {
            get { return GetDoseAfterIntake(FertiElements.P); }
        }

        /// <summary>
        /// DoseAfterIntakeK
        /// </summary>
        [DependOn("ActionIntakeDoseK")]
        public decimal? DoseAfterIntakeK
        {
            get { return GetDoseAfterIntake(FertiElements.K); }
        }

        /// <summary>
        /// DoseAfterIntakeCa
        /// </summary>
        [DependOn("ActionIntakeDoseCa")]
        public decimal? DoseAfterIntakeCa
        {
            get { return GetDoseAfterIntake(FertiElements.Ca); }
        }

        /// <summary>
        /// DoseAfterIntakeMG
        /// </summary>
        [DependOn("ActionIntakeDoseMG")]
        public decimal? DoseAfterIntakeMG
        {
            get { return GetDoseAfterIntake(FertiElements.MG); }
        }

        /// <summary>
        /// DoseAfterIntakeS
        /// </summary>
        [DependOn("ActionIntakeDoseS")]
        public decimal? DoseAfterIntakeS
        {
            get { return GetDoseAfterIntake(FertiElements.S); }
        }
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffN")]
        [DependOn("UseApparentCoeffN")]
        [DependOn("ActionIntakeDoseN")]
        public RightType IntakeDoseCellRightTypeN
        {
            // Each element's right type refreshes when the supply, that element's equivalence
            // coefficient or its dose changes. N also listens to its apparent coefficient, because
            // only N has one.
            get { return GetActionIntakeDoseCellRightType(FertiElements.N); }
        }
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffP")]
        [DependOn("ActionIntakeDoseP")]
        public RightType IntakeDoseCellRightTypeP
        {
            get { return GetActionIntakeDoseCellRightType(FertiElements.P); }
        }
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffK")]
        [DependOn("ActionIntakeDoseK")]
        public RightType IntakeDoseCellRightTypeK
        {
            get { return GetActionIntakeDoseCellRightType(FertiElements.K); }
        }
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffCa")]
        [DependOn("ActionIntakeDoseCa")]
        [DependOn("NeutralizingContentCa")]
        public RightType IntakeDoseCellRightTypeCa
        {
            // Ca also listens to NeutralizingContentCa, because that content exists only for Ca
            // and is one of the inputs the right type rules read.
            get { return GetActionIntakeDoseCellRightType(FertiElements.Ca); }
        }
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffMG")]
        [DependOn("ActionIntakeDoseMG")]
        public RightType IntakeDoseCellRightTypeMG
        {
            get { return GetActionIntakeDoseCellRightType(FertiElements.MG); }
        }
        [DependOn("ProdFactId")]
        [DependOn("FertilizerEquivalenceCoeffS")]
        [DependOn("ActionIntakeDoseS")]
        public RightType IntakeDoseCellRightTypeS
        {
            get { return GetActionIntakeDoseCellRightType(FertiElements.S); }
        }

        /// <summary>
        /// IntakeDoseNTooltip
        /// </summary>
        [DependOn("CurrentPlot.CropId")] // Due to ActionView.ActionSupplies.FirstOrDefault(item => item.IsCurrentSupply && item.HasRatio).UseApparentCoeffN
        public string IntakeDoseNTooltip
        {
            get
            {
                // A validation violation on the organic N dose suppresses this tooltip with an
                // empty string, not null.
                if (PropertiesViolations[nameof(ActionOrganicIntakeDoseN)] != null) { return string.Empty; } // No tooltip in case of error
                return GetActionIntakeDoseTooltip(FertiElements.N);
            }
        }

        /// <summary>
        /// IntakeDosePTooltip
        /// </summary>
        [DependOn("CurrentPlot.CropId")] // Due to ActionView.ActionSupplies.FirstOrDefault(item => item.IsCurrentSupply && item.HasRatio).UseApparentCoeffP
        public string IntakeDosePTooltip
        {
            get { return GetActionIntakeDoseTooltip(FertiElements.P); }
        }

        /// <summary>
        /// IntakeDoseKTooltip
        /// </summary>
        [DependOn("CurrentPlot.CropId")] // Due to ActionView.ActionSupplies.FirstOrDefault(item => item.IsCurrentSupply && item.HasRatio).UseApparentCoeffK
        public string IntakeDoseKTooltip
        {
            get { return GetActionIntakeDoseTooltip(FertiElements.K); }
        }

        /// <summary>
        /// IntakeDoseCaTooltip
        /// </summary>
        [DependOn("CurrentPlot.CropId")] // Due to ActionView.ActionSupplies.FirstOrDefault(item => item.IsCurrentSupply && item.HasRatio).UseApparentCoeffCa
        public string IntakeDoseCaTooltip
        {
            get { return GetActionIntakeDoseTooltip(FertiElements.Ca); }
        }

        /// <summary>
        /// IntakeDoseMGTooltip
        /// </summary>
        [DependOn("CurrentPlot.CropId")] // Due to ActionView.ActionSupplies.FirstOrDefault(item => item.IsCurrentSupply && item.HasRatio).UseApparentCoeffMG
        public string IntakeDoseMGTooltip
        {
            get { return GetActionIntakeDoseTooltip(FertiElements.MG); }
        }

        /// <summary>
        /// IntakeDoseSTooltip
        /// </summary>
        [DependOn("CurrentPlot.CropId")] // Due to ActionView.ActionSupplies.FirstOrDefault(item => item.IsCurrentSupply && item.HasRatio).UseApparentCoeffS
        public string IntakeDoseSTooltip
        {
            get { return GetActionIntakeDoseTooltip(FertiElements.S); }
        }

        /// <summary>
        /// DoseAfterIntakeTooltip Property
        /// </summary>
        public string DoseAfterIntakeTooltip
        {
            get
            {
                // No warning for a missing or advised action view, or for a supply outside
                // FR_MINERALE. FertiElements.None is passed to the method check inside
                // GetWarningTooltip.
                ActionView actionView = GetActionView();
                if (actionView == null || actionView.IsAdvised) { return null; }
                LookupSupply lookupSupply = CurrentSupply;
                if (lookupSupply == null || lookupSupply.SupplyCategory != SupplyCategories.FR_MINERALE) { return null; }
                return GetWarningTooltip(FertiElements.None);
            }
        }

        /// <summary>
        /// CoefficientToolTip
        /// </summary>
        public string CoefficientToolTip
        {
            get
            {
                // Collects every applicable warning into one text, one message per failed check,
                // and only when the parent row allows coefficient warnings. The checks follow
                // HasGoodCoefficient with two differences: a supply that passes the
                // required-fertilizer test is also checked for a nitrogen fertilizer kind, and the
                // N total and NH4 checks run whatever the Quantity.
                var builder = new StringBuilder();
                if (this.GetActionSupplyView().CanWarnAboutCoefficientCalc)
                {
                    var currentSupply = CurrentSupply;
                    if (!IsCurrentActionAdvised && !FertiMethodRule.HasFertiMethod(CurrentPlot, FertiElements.None))
                    {
                        // The missing-method warning applies only to actions that are not advised,
                        // as in HasGoodCoefficient.
                        builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.HasNotFertiMethodCoeffWarning", Environment.NewLine));
                    }
                    // The nitrogen-kind check runs only when the required-fertilizer check passes,
                    // so at most one of these two messages appears.
                    if (!FertilizingRule.HasRequiredFertiFertilizer(currentSupply))
                    {
                        builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.HasFertiFertilizer"));
                    }
                    else if (!FertilizingRule.HasNitrogenFertilizerKind(currentSupply))
                    {
                        builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.HasNitrogenFertilizerKind"));
                    }
                    if (FertilizingRule.IsOrganicFertilizer(currentSupply))
                    {
                        // Burying delay and mode are checked only for organic fertilizers and only
                        // when set on the action; an unset value adds no warning.
                        if (GetBurryingDelay != null && !BurryingDelayRule.HasReferentialDelay(GetBurryingDelay))
                        {
                            builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.BurryingDelayNationalAssociationWarning"));
                        }
                        if (GetBurryingMode != null && !BurryingModeRule.HasReferentialMode(GetBurryingMode))
                        {
                            builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.BurryingModeNationalAssociationWarning"));
                        }
                    }
                    // The N total and NH4 checks read the national supply as well as the current
                    // one.
                    if (!FertilizerRule.HasFertilizerNTotal(currentSupply, CurrentNationalSupply))
                    {
                        builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.HasFertilizerN"));
                    }
                    if (!FertilizerRule.HasFertilizerNH4(currentSupply, CurrentNationalSupply))
                    {
                        builder.AppendMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.HasFertilizerNH4"));
                    }
                }
                // Returns null, not an empty string, when no message was added.
                return builder.Length > 0 ? builder.ToString() : null;
            }
        }

        /// <summary>
        /// CurrentSupply
        /// </summary>
        public LookupSupply CurrentSupply
        {
            get
            {
                // Fetched from the supply cache on every read and never stored. It is null when
                // Module is null or the supply is not cached.
                return (Module != null) ? LookupSupplyDataProviderDescription.GetEntity(ProdFactId) : null;
            }
        }

        /// <summary>
        /// CurrentNationalSupply
        /// </summary>
        public LookupSupply CurrentNationalSupply
        {
            get
            {
                // Resolves the supply's national counterpart. If it is not cached, it is loaded by
                // id as referential FR_MINERALE data at LoadingLevel.None and then read again. A
                // failed load is reported through CheckBusinessResult and leaves the result null,
                // as does a supply with no national id.
                LookupSupply lookupNationalSupply = null;
                LookupSupply lookupSupply = CurrentSupply;
                if (Module != null && lookupSupply != null && !lookupSupply.NationalSupplyId.IsNullOrEmpty())
                {
                    lookupNationalSupply = LookupSupplyDataProviderDescription.GetEntity(lookupSupply.NationalSupplyId.Value);
                    if (lookupNationalSupply == null)
                    {
                        var filter = new LookupSupplyFilter
                        {
                            IdsToLoad = new HashSet<Guid> { lookupSupply.NationalSupplyId.Value },
                            LoadingLevel = LoadingLevel.None,
                            DataKinds = DataKinds.Referential,
                            SupplyCategories = SupplyCategories.FR_MINERALE
                        };
                        LookupSupplyDataProviderDescription.GetEntities(filter, out var businessResult);
                        if (CheckBusinessResult(businessResult))
                        {
                            lookupNationalSupply = LookupSupplyDataProviderDescription.GetEntity(lookupSupply.NationalSupplyId.Value);
                        }
                    }
                }
                return lookupNationalSupply;
            }
        }

        /// <summary>
        /// CurrentPlot
        /// </summary>
        public LookupPlot CurrentPlot
        {
            get
            {
                // Fetched on every read from the plot provider by PlotId; null when Module is
                // null.
                return (Module != null) ? LookupPlotDataProviderDescription.GetEntity(PlotId) : null;
            }
        }

        /// <summary>
        /// Walks two levels up, from this row to its supply row and from there to the action view;
        /// any other parent shape gives null. GetBurryingModeId follows the same path for the mode.
        /// </summary>
        private Guid? GetBurryingDelayId()
        {
            if (ParentView is ActionSupplyView)
            {
                var actionSupplyView = ParentView as ActionSupplyView;
                if (actionSupplyView.ParentView is ActionView)
                {
                    return (actionSupplyView.ParentView as ActionView).ActionDescription.BurryingDelayId;
                }
            }
            return null;
        }

        private Guid? GetBurryingModeId()
        {
            if (ParentView is ActionSupplyView)
            {
                var actionSupplyView = ParentView as ActionSupplyView;
                if (actionSupplyView.ParentView is ActionView)
                {
                    return (actionSupplyView.ParentView as ActionView).ActionDescription.BurryingModeId;
                }
            }
            return null;
        }

        /// <summary>
        /// Cache for GetBurryingDelay, keyed by the action's current burying delay id. It is
        /// fetched again only when empty or when a non-null id differs from the cached entry's id;
        /// a null id leaves it as it is.
        /// </summary>
        private LookupBurryingDelay _burryingDelay;
        public LookupBurryingDelay GetBurryingDelay
        {
            get
            {
                var burryingDelayId = GetBurryingDelayId();

                if (Module != null && burryingDelayId != null)
                {
                    if (_burryingDelay == null || !_burryingDelay.Id.IsEqual(burryingDelayId))
                    {
                        // On a cache miss only this id is loaded, through InitEntities at
                        // LoadingLevel.None, and the provider is read again only if the load
                        // succeeded.
                        _burryingDelay = LookupBurryingDelayDataProviderContextDescription.GetEntity(burryingDelayId.Value);
                        if (_burryingDelay == null)
                        {
                            var burryingDelayIdsToLoad = new HashSet<Guid> { burryingDelayId.Value };
                            var filter = new LookupBurryingDelayFilter
                            {
                                IdsToLoad = burryingDelayIdsToLoad,
                                LoadingLevel = LoadingLevel.None,
                                DataKinds = DataKinds.Read
                            };
                            LookupBurryingDelayDataProviderContextDescription.InitEntities(filter, out var businessResult);
                            if (CheckBusinessResult(businessResult))
                            {
                                _burryingDelay = LookupBurryingDelayDataProviderContextDescription.GetEntity(burryingDelayId.Value);
                            }
                        }
                    }
                }
                return _burryingDelay;
            }
        }

        /// <summary>
        /// Cache for GetBurryingMode, refreshed by the same rules as the burying delay cache.
        /// </summary>
        private LookupBurryingMode _burryingMode;
        /// <summary>
        /// Get the LookupBurryingMode corresponding to the "GetBurryingModeId"
        /// </summary>
        public LookupBurryingMode GetBurryingMode
        {
            get
            {
                var burryingModeId = GetBurryingModeId();

                if (Module != null && burryingModeId != null)
                {
                    if (_burryingMode == null || !_burryingMode.Id.IsEqual(burryingModeId))
                    {
                        _burryingMode = LookupBurryingModeDataProviderContextDescription.GetEntity(burryingModeId.Value);
                        if (_burryingMode == null)
                        {
                            var burryingModeIdsToLoad = new HashSet<Guid> { burryingModeId.Value };
                            var filter = new LookupBurryingModeFilter
                            {
                                IdsToLoad = burryingModeIdsToLoad,
                                LoadingLevel = LoadingLevel.None,
                                DataKinds = DataKinds.Read
                            };
                            LookupBurryingModeDataProviderContextDescription.InitEntities(filter, out var businessResult);
                            if (CheckBusinessResult(businessResult))
                            {
                                _burryingMode = LookupBurryingModeDataProviderContextDescription.GetEntity(burryingModeId.Value);
                            }
                        }
                    }
                }
                return _burryingMode;
            }
        }

        /// <summary>
        /// FertiIsUpdating
        /// </summary>
        public bool FertiIsUpdating { get; set; }


        /// <summary>
        /// IsFertiComputeNeeded Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, bool> IsFertiComputeNeededProperty =
            new Windows.Data.PropertyDescription.ViewValueProperty<ActionSupportSupply, ActionSupportSupplyView, bool>("IsFertiComputeNeeded");
        /// <summary>
        /// Marks that a ferti computation must run before doses can follow Ratio. While it is set,
        /// UpdateRatio resets Ratio to zero, UpdateActionIntakeDose keeps entered doses only while
        /// Ratio is zero, and the Initialized handler skips its computed fallback. A dose cell is
        /// also OverridedReadable while this is set, if the rule allows a dose.
        /// </summary>
        public bool IsFertiComputeNeeded
        {
            get { return GetValue(IsFertiComputeNeededProperty); }
            set { SetValue(IsFertiComputeNeededProperty, value); }
        }

        /// <summary>
        /// CoefficientIconeName Property
        /// </summary>
        public string CoefficientIconeName
        {
            // Returns the warning icon key only when the parent row allows coefficient warnings
            // and HasGoodCoefficient fails; an empty string means no icon.
            // ActionIntakeDoseRaisePropertyChanged can raise this name.
            get
            {
                if (this.GetActionSupplyView().CanWarnAboutCoefficientCalc)
                {
                    if (!HasGoodCoefficient())
                    {
                        return "IconeAvertissement";
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// IsCurrentActionAdvised
        /// </summary>
        public bool IsCurrentActionAdvised
        {
            // A null status counts as 0, so a missing status is not Advised. GetActionView must
            // return a view with an action description.
            get
            {
                //if dose adjustment status
                if ((GetActionView().ActionDescription.ActionStatusId ?? 0) == (int)ActionStatuses.Advised)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Provider instances resolved from Module on first use and kept for the life of the view.
        /// </summary>
        private LookupCropDataProvider _lookupCropDataProviderDescription;
        private LookupPlotDataProvider _lookupPlotDataProviderDescription;
        private LookupSupplyDataProvider _lookupSupplyDataProviderDescription;
        private LookupUnitDataProvider _lookupUnitDataProviderApplicationDescription;
        private LookupSupplyKindDataProvider _lookupSupplyKindDataProviderContextDescription;
        private LookupBurryingDelayDataProvider _lookupBurryingDelayDataProviderContextDescription;
        private LookupBurryingModeDataProvider _lookupBurryingModeDataProviderContextDescription;

        public LookupCropDataProvider LookupCropDataProviderDescription
        {
            get
            {
                if (_lookupCropDataProviderDescription == null)
                {
                    // Module must be set on the first read here; only the supply provider getter
                    // guards against a null Module.
                    _lookupCropDataProviderDescription = Module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
                }
                return _lookupCropDataProviderDescription;
            }
        }

        public LookupPlotDataProvider LookupPlotDataProviderDescription
        {
            get
            {
                if (_lookupPlotDataProviderDescription == null)
                {
                    _lookupPlotDataProviderDescription = Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);
                }
                return _lookupPlotDataProviderDescription;
            }
        }

        public LookupSupplyDataProvider LookupSupplyDataProviderDescription
        {
            get
            {
                // While Module is null this returns null and retries on the next read, so the
                // provider is cached only once a module exists.
                if (_lookupSupplyDataProviderDescription == null && Module != null)
                {
                    _lookupSupplyDataProviderDescription = Module.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                }
                return _lookupSupplyDataProviderDescription;
            }
        }

        public LookupUnitDataProvider LookupUnitDataProviderApplicationDescription
        {
            get
            {
                if (_lookupUnitDataProviderApplicationDescription == null)
                {
                    _lookupUnitDataProviderApplicationDescription = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                }
                return _lookupUnitDataProviderApplicationDescription;
            }
        }

        public LookupSupplyKindDataProvider LookupSupplyKindDataProviderContextDescription
        {
            get
            {
                if (_lookupSupplyKindDataProviderContextDescription == null)
                {
                    _lookupSupplyKindDataProviderContextDescription = Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription);
                }
                return _lookupSupplyKindDataProviderContextDescription;
            }
        }

        public LookupBurryingDelayDataProvider LookupBurryingDelayDataProviderContextDescription
        {
            get
            {
                if (_lookupBurryingDelayDataProviderContextDescription == null)
                {
                    _lookupBurryingDelayDataProviderContextDescription = Module.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription);
                }
                return _lookupBurryingDelayDataProviderContextDescription;
            }
        }

        public LookupBurryingModeDataProvider LookupBurryingModeDataProviderContextDescription
        {
            get
            {
                if (_lookupBurryingModeDataProviderContextDescription == null)
                {
                    _lookupBurryingModeDataProviderContextDescription = Module.InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription);
                }
                return _lookupBurryingModeDataProviderContextDescription;
            }
        }
        #endregion

        #endregion Properties

        #region Protected Methods

        /// <summary>
        /// Runs once for the type. It sets the sowing density minimum and the decimal formats of
        /// the post-treatment quantity and dose, and it wires the static changed handlers that
        /// serve every row. Each handler reaches the affected row through e.EntityView.
        /// </summary>
        static ActionSupportSupplyView()
        {
            SowingDensityProperty.MinValue = 0;

            #region Extended properties

            PostTreatmentQuantityProperty.ApplyDecimalFormat(9, 2, 2);
            PostTreatmentDoseProperty.ApplyDecimalFormat(7, 2, 5);
            #endregion Extended properties

            // Sends the base class's initialization of any row to the instance method of that same
            // row, so the handler body can use the row's own providers.
            ActionSupportProdFactView<ActionSupportSupply, ActionSupportSupplyView>.ActionSupportProdFactViewInstance.Initialized += (sender, e) => e.EntityView.ActionSupportSupplyViewInstance_Initialized(sender, e);

            // All six dose properties share one handler, which works out the element from
            // e.Property.
            ActionIntakeDoseNProperty.Changed += ActionIntakeDoseProperty_Changed;
            ActionIntakeDosePProperty.Changed += ActionIntakeDoseProperty_Changed;
            ActionIntakeDoseKProperty.Changed += ActionIntakeDoseProperty_Changed;
            ActionIntakeDoseCaProperty.Changed += ActionIntakeDoseProperty_Changed;
            ActionIntakeDoseMGProperty.Changed += ActionIntakeDoseProperty_Changed;
            ActionIntakeDoseSProperty.Changed += ActionIntakeDoseProperty_Changed;

            // A supply change recomputes doses only for a row whose Ratio is still zero, while a
            // Ratio change recomputes them for every element.
            ProdFactIdProperty.Changed += ProdFactIdProperty_Changed;
            RatioProperty.Changed += RatioProperty_Changed;
        }

        /// <summary>
        /// Hooks range checks into the Changing events of the six equivalence coefficients and of
        /// Persistence. The handlers read only their event arguments: they check e.ProposedValue
        /// for e.EntityView and add any violation to e.BusinessResult.
        /// </summary>
        public ActionSupportSupplyView()
        {
            FertilizerEquivalenceCoeffNProperty.Changing += FertilizerEquivalenceCoeffNProperty_Changing;
            FertilizerEquivalenceCoeffPProperty.Changing += FertilizerEquivalenceCoeffPProperty_Changing;
            FertilizerEquivalenceCoeffKProperty.Changing += FertilizerEquivalenceCoeffKProperty_Changing;
            FertilizerEquivalenceCoeffCaProperty.Changing += FertilizerEquivalenceCoeffCaProperty_Changing;
            FertilizerEquivalenceCoeffMGProperty.Changing += FertilizerEquivalenceCoeffMGProperty_Changing;
            FertilizerEquivalenceCoeffSProperty.Changing += FertilizerEquivalenceCoeffSProperty_Changing;
            PersistenceProperty.Changing += PersistenceProperty_Changing;
        }

        /// <summary>
        /// Checks the proposed value against the range zero to one; null is allowed and not
        /// checked. Example: 1.2 adds an error-level violation named FertilizerEquivalenceCoeffCa
        /// to the change's business result.
        /// </summary>
        private void FertilizerEquivalenceCoeffCaProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, decimal.Zero, decimal.One, e.EntityView, nameof(FertilizerEquivalenceCoeffCa), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        /// <summary>
        /// The same zero-to-one check, reported under FertilizerEquivalenceCoeffS; the P, K, MG and
        /// N handlers differ only in the reported name.
        /// </summary>
        private void FertilizerEquivalenceCoeffSProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, decimal.Zero, decimal.One, e.EntityView, nameof(FertilizerEquivalenceCoeffS), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        private void FertilizerEquivalenceCoeffMGProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, decimal.Zero, decimal.One, e.EntityView, nameof(FertilizerEquivalenceCoeffMG), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        private void FertilizerEquivalenceCoeffKProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, decimal.Zero, decimal.One, e.EntityView, nameof(FertilizerEquivalenceCoeffK), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        private void FertilizerEquivalenceCoeffPProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, decimal.Zero, decimal.One, e.EntityView, nameof(FertilizerEquivalenceCoeffP), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        private void FertilizerEquivalenceCoeffNProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value, decimal.Zero, decimal.One, e.EntityView, nameof(FertilizerEquivalenceCoeffN), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

		/// <summary>
		/// Skipped at the end of entity mapping, and for a row under an IActionSupportInfo view
		/// inside an InputPlotModule. Otherwise it refreshes the post-treatment dose. For
		/// FR_MINERALE supplies it then sets each element's dose and asks the parent to update its
		/// total for that element.
		/// </summary>
		private void ActionSupportSupplyViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<ActionSupportSupply, ActionSupportSupplyView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.EntityMappingEnded)
            {
                return;
            }

            // The early return needs both conditions: an action view parent that implements
            // IActionSupportInfo and a module of type InputPlotModule.
            var plotActionView = e.EntityView.GetActionView()?.ParentView as IActionSupportInfo;
            if (plotActionView != null && e.EntityView.Module is Core.Parcels.Plot.InputPlotModule)
            {
                return;
            }

            e.EntityView.UpdatePostTreatmentDose();

            var lookupSupply = e.EntityView.CurrentSupply;
            if (lookupSupply == null || lookupSupply.SupplyCategory != SupplyCategories.FR_MINERALE) { return; }

            foreach (var item in FertilizingHelper.GetAllFertiElements())
            {
                // An empty dose is taken first from the stored mineral slot, then from the stored
                // organic slot. When the dose is already set, or neither slot has a value, the
                // third branch computes it from Ratio and the coefficients, unless
                // IsFertiComputeNeeded is set.
                if (e.EntityView.GetActionMineralIntakeDose(item) != null && e.EntityView.GetActionIntakeDose(item) == null)
                {
                    // SetActionIntakeDose also writes the value back into the mineral or organic
                    // slot once the row is initialized.
                    e.EntityView.SetActionIntakeDose(item, e.EntityView.GetActionMineralIntakeDose(item));
                }
                else if (e.EntityView.GetActionOrganicIntakeDose(item) != null && e.EntityView.GetActionIntakeDose(item) == null)
                {
                    e.EntityView.SetActionIntakeDose(item, e.EntityView.GetActionOrganicIntakeDose(item));
                }
                else if (!e.EntityView.IsFertiComputeNeeded)
                {
                    var plotUnit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupply.UnitId);
                    // Uses the supply's own unit and the module's plot unit, the same inputs
                    // UpdateActionIntakeDose uses outside compute-needed mode.
                    decimal? actionIntakeDose = new ActionRule().GetActionIntakeDose(item, e.EntityView.Ratio, e.EntityView.GetFertilizerEquivalenceCoeff(item), e.EntityView.GetUseApparentCoeff(item), e.EntityView.GetNeutralizingContent(item), lookupSupply, ActionView.GetPlotUnit(e.EntityView.Module), plotUnit);
                    e.EntityView.SetActionIntakeDose(item, actionIntakeDose);
                }
                // The parent total is refreshed for each element, whichever branch ran.
                e.EntityView.GetActionSupplyView().UpdateActionIntakeDose(item);
            }
        }

		/// <summary>
		/// PersistenceProperty
		/// </summary>
		private void PersistenceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ActionSupportSupply, ActionSupportSupplyView, int?> e)
        {
            // Persistence must lie between 4 and 10; the int is widened to decimal for the check.
            // Example: 3 adds an error-level violation on Persistence, while null is allowed.
            if (e.ProposedValue.HasValue)
            {
                ConsistencyRule.CheckNumberRange((decimal)e.ProposedValue.Value, 4m, 10m, e.EntityView, nameof(Persistence), e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        /// <summary>
        /// Determines weither or not the current prodFact is a mineral fertilizer and can benefit from the advanced computation defined by NPORT-5007
        /// </summary>
        /// <param name="prodFactId"></param>
        /// <returns></returns>
        private bool IsMineralFertilizer(Guid prodFactId)
        {
            // True only for an FR_MINERALE supply whose kind is none of Organic, NP or MO. The
            // parameter only gates the lookup: the supply is read through the ProdFactId property,
            // which every caller in this class passes.
            if (!prodFactId.IsNullOrEmpty())
            {
                LookupSupply supply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);

                if (supply != null && supply.SupplyCategory.HasFlag(SupplyCategories.FR_MINERALE))
                {
                    // The excluded kinds are compared as integers parsed from their enum data
                    // values with the invariant culture.
                    List<int> organicSupplyKinds = new List<int> { int.Parse(EnumHelper.GetDataValue(SupplyKinds.Organic), CultureInfo.InvariantCulture),
                                int.Parse(EnumHelper.GetDataValue(SupplyKinds.NP), CultureInfo.InvariantCulture),
                                int.Parse(EnumHelper.GetDataValue(SupplyKinds.MO), CultureInfo.InvariantCulture) };

                    if (!organicSupplyKinds.Contains(supply.SupplyKindId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The complement of IsMineralFertilizer within FR_MINERALE supplies: true for the Organic,
        /// NP and MO kinds. A supply outside FR_MINERALE, or no supply at all, is neither mineral
        /// nor organic here.
        /// </summary>
        private bool IsOrganicFertilizer(Guid prodFactId)
        {
            if (!prodFactId.IsNullOrEmpty())
            {
                LookupSupply supply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);

                if (supply != null && supply.SupplyCategory.HasFlag(SupplyCategories.FR_MINERALE))
                {
                    List<int> organicSupplyKinds = new List<int> { int.Parse(EnumHelper.GetDataValue(SupplyKinds.Organic), CultureInfo.InvariantCulture),
                                int.Parse(EnumHelper.GetDataValue(SupplyKinds.NP), CultureInfo.InvariantCulture),
                                int.Parse(EnumHelper.GetDataValue(SupplyKinds.MO), CultureInfo.InvariantCulture) };

                    if (organicSupplyKinds.Contains(supply.SupplyKindId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region IntakeDose Cells
        #region Getters
        /// <summary>
        /// Gets the parent supply view
        /// </summary>
        /// <returns>Parent supply view</returns>
        public ActionSupplyView GetActionSupplyView()
        {
                // Same value as Parent; null when the row is not under an ActionSupplyView.
                return Parent;
        }
        /// <summary>
        /// Get ActionSupportSupply.ActionIntakeDoseX for given fertiElement
        /// </summary>
        /// <param name="fertiElement">Fertiliser element type</param>
        /// <returns>ActionSupportSupply.ActionIntakeDoseX</returns>
        public decimal? GetActionIntakeDose(FertiElements fertiElement)
        {
            // FertiElements.None and any element not listed return null; the per-element getters
            // and setters below all use this switch shape.
            decimal? result = null;
            switch (fertiElement)
            {
                case FertiElements.N:
                    result = ActionIntakeDoseN;
                    break;
                case FertiElements.P:
                    result = ActionIntakeDoseP;
                    break;
                case FertiElements.K:
                    result = ActionIntakeDoseK;
                    break;
                case FertiElements.Ca:
                    result = ActionIntakeDoseCa;
                    break;
                case FertiElements.MG:
                    result = ActionIntakeDoseMG;
                    break;
                case FertiElements.S:
                    result = ActionIntakeDoseS;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Gets intake dose before winter
        /// </summary>
        /// <param name="fertiElement"></param>
        /// <returns></returns>
        public decimal? GetIntakeDoseBeforeWinter(FertiElements fertiElement)
        {
            // Only N has a before-winter dose; every other element reads as null.
            if(fertiElement == FertiElements.N)
            {
                return IntakeDoseBeforeWinterN;
            }
            return null;
        }
        /// <summary>
        /// Get ActionSupportSupply.ActionMineralIntakeDoseX for given fertiElement
        /// </summary>
        /// <param name="fertiElement">Fertiliser element type</param>
        /// <returns>ActionSupportSupply.ActionMineralIntakeDoseX</returns>
        public decimal? GetActionMineralIntakeDose(FertiElements fertiElement)
        {
            decimal? result = null;
            switch (fertiElement)
            {
                case FertiElements.N:
                    result = ActionMineralIntakeDoseN;
                    break;
                case FertiElements.P:
                    result = ActionMineralIntakeDoseP;
                    break;
                case FertiElements.K:
                    result = ActionMineralIntakeDoseK;
                    break;
                case FertiElements.Ca:
                    result = ActionMineralIntakeDoseCa;
                    break;
                case FertiElements.MG:
                    result = ActionMineralIntakeDoseMG;
                    break;
                case FertiElements.S:
                    result = ActionMineralIntakeDoseS;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Get ActionSupportSupply.ActionOrganicIntakeDoseX for given fertiElement
        /// </summary>
        /// <param name="fertiElement">Fertiliser element type</param>
        /// <returns>ActionSupportSupply.ActionOrganicIntakeDoseX</returns>
        public decimal? GetActionOrganicIntakeDose(FertiElements fertiElement)
        {
            decimal? result = null;
            switch (fertiElement)
            {
                case FertiElements.N:
                    result = ActionOrganicIntakeDoseN;
                    break;
                case FertiElements.P:
                    result = ActionOrganicIntakeDoseP;
                    break;
                case FertiElements.K:
                    result = ActionOrganicIntakeDoseK;
                    break;
                case FertiElements.Ca:
                    result = ActionOrganicIntakeDoseCa;
                    break;
                case FertiElements.MG:
                    result = ActionOrganicIntakeDoseMG;
                    break;
                case FertiElements.S:
                    result = ActionOrganicIntakeDoseS;
                    break;
            }
            return result;
        }
        #endregion Getters

        #region Setters
        /// <summary>
        /// Set ActionSupportSupply.ActionIntakeDoseX for given fertiElement
        /// </summary>
        /// <param name="fertiElement">Fertiliser element type</param>
        /// <param name="value">ActionSupportSupply.ActionIntakeDoseX</param>
        public void SetActionIntakeDose(FertiElements fertiElement, decimal? value)
        {
            // Writes the dose, which raises ActionIntakeDoseProperty_Changed, and then, once the
            // row is initialized, copies it into the mineral or organic slot. Before
            // initialization the split is skipped, so loading stored doses leaves the slots as
            // loaded.
            switch (fertiElement)
            {
                case FertiElements.N:
                    ActionIntakeDoseN = value;
                    break;
                case FertiElements.P:
                    ActionIntakeDoseP = value;
                    break;
                case FertiElements.K:
                    ActionIntakeDoseK = value;
                    break;
                case FertiElements.Ca:
                    ActionIntakeDoseCa = value;
                    break;
                case FertiElements.MG:
                    ActionIntakeDoseMG = value;
                    break;
                case FertiElements.S:
                    ActionIntakeDoseS = value;
                    break;
            }
            if (fertiElement != FertiElements.None && IsInitialized)
            {
                UpdateActionOrganicAndMineralIntakeDose(fertiElement);
            }

        }

        /// <summary>
        /// Set ActionSupportSupply.ActionMineralIntakeDoseX for given fertiElement
        /// </summary>
        /// <param name="fertiElement">Fertiliser element type</param>
        /// <param name="value">ActionSupportSupply.ActionMineralIntakeDoseX</param>
        public void SetActionMineralIntakeDose(FertiElements fertiElement, decimal? value)
        {
            switch (fertiElement)
            {
                case FertiElements.N:
                    ActionMineralIntakeDoseN = value;
                    break;
                case FertiElements.P:
                    ActionMineralIntakeDoseP = value;
                    break;
                case FertiElements.K:
                    ActionMineralIntakeDoseK = value;
                    break;
                case FertiElements.Ca:
                    ActionMineralIntakeDoseCa = value;
                    break;
                case FertiElements.MG:
                    ActionMineralIntakeDoseMG = value;
                    break;
                case FertiElements.S:
                    ActionMineralIntakeDoseS = value;
                    break;
            }
        }

        /// <summary>
        /// Set ActionSupportSupply.ActionOrganicIntakeDoseX for given fertiElement
        /// </summary>
        /// <param name="fertiElement">Fertiliser element type</param>
        /// <param name="value">ActionSupportSupply.ActionOrganicIntakeDoseX</param>
        public void SetActionOrganicIntakeDose(FertiElements fertiElement, decimal? value)
        {
            switch (fertiElement)
            {
                case FertiElements.N:
                    ActionOrganicIntakeDoseN = value;
                    break;
                case FertiElements.P:
                    ActionOrganicIntakeDoseP = value;
                    break;
                case FertiElements.K:
                    ActionOrganicIntakeDoseK = value;
                    break;
                case FertiElements.Ca:
                    ActionOrganicIntakeDoseCa = value;
                    break;
                case FertiElements.MG:
                    ActionOrganicIntakeDoseMG = value;
                    break;
                case FertiElements.S:
                    ActionOrganicIntakeDoseS = value;
                    break;
            }
        }
        /// <summary>
        /// Sets intake dose before winter
        /// </summary>
        /// <param name="fertiElement"></param>
        /// <param name="value"></param>
        public void SetIntakeDoseBeforeWinter(FertiElements fertiElement, decimal? value)
        {
            if (fertiElement == FertiElements.N)
            {
                IntakeDoseBeforeWinterN = value;
            }
        }
        #endregion Setters

        /// <summary>
        /// Returns what remains to apply for the element on this support after the current action's
        /// doses. It is null when the supply is not FR_MINERALE, no plot view matches SupportId,
        /// the plot has no ferti method for the element, or the action is not advised and
        /// FertilizingRule.HasIdenticFertiPlotCrop fails.
        /// </summary>
        public decimal? GetDoseAfterIntake(FertiElements fertiElement)
        {
            LookupSupply currentLupSupply = CurrentSupply;
            if (currentLupSupply == null || currentLupSupply.SupplyCategory != SupplyCategories.FR_MINERALE)
            {
                return null;
            }
            ActionPlotView actionPlotView = GetActionPlotView(SupportId);
            if (actionPlotView == null) { return null; }
            LookupPlot lupPlot = LookupPlotDataProviderDescription.GetEntity(actionPlotView.PlotId);
            ActionView currentActionView = GetActionView();
            // The view's status is parsed into ActionStatuses from its invariant string form, so
            // ActionStatusId must have a value.
            ActionStatuses currentActionStatus = EnumHelperPV.EnumValueOf<ActionStatuses>(currentActionView.ActionDescription.ActionStatusId.Value.ToString(CultureInfo.InvariantCulture));

            if (!FertiMethodRule.HasFertiMethod(lupPlot, fertiElement) || (!ActionRule.IsActionAdvised(currentActionStatus) && !FertilizingRule.HasIdenticFertiPlotCrop(lupPlot)))
            {
                return null;
            }

            decimal? doseAfterIntake = ActionRule.GetDoseAfterIntake(fertiElement, lupPlot, currentActionStatus);
            decimal? supportActionIntakeDoseSumFromMemorizedValues = currentActionView.GetMemorizedSupportActionIntakeDoseSum(fertiElement, SupportId);
            // This status comes from the entity behind the view; comparing it with the view's
            // status picks the branch below.
            ActionStatuses actionActionStatus = EnumHelperPV.EnumValueOf<ActionStatuses>(currentActionView.Entity.ActionDescription.ActionStatusId.ToString(CultureInfo.InvariantCulture));
            if (actionActionStatus == currentActionStatus || actionActionStatus == ActionStatuses.NotAdvised)
            {
                // When the two statuses match, or the entity's status is NotAdvised, the memorized
                // dose sum for this support is added back before the current sum is subtracted.
                // Example: dose after intake 120, memorized 30, current 50 gives 120 + 30 - 50 =
                // 100; a missing memorized sum counts as zero.
                decimal? actionSupportStockQuantity = doseAfterIntake + (supportActionIntakeDoseSumFromMemorizedValues.HasValue ? supportActionIntakeDoseSumFromMemorizedValues.Value : 0);
                decimal? supportActionIntakeDoseSum = currentActionView.GetSupportActionIntakeDoseSum(fertiElement, SupportId);
                return (actionSupportStockQuantity.HasValue && supportActionIntakeDoseSum.HasValue) ? (actionSupportStockQuantity.Value - supportActionIntakeDoseSum.Value) : (decimal?)null;
            }
            else
            {
                // Otherwise the memorized doses are not added back, so the same numbers give 120 -
                // 50 = 70. In both branches a null base or a null current sum yields null.
                decimal? actionSupportStockQuantity = doseAfterIntake;
                decimal? supportActionIntakeDoseSum = currentActionView.GetSupportActionIntakeDoseSum(fertiElement, SupportId);
                return (actionSupportStockQuantity.HasValue && supportActionIntakeDoseSum.HasValue) ? (actionSupportStockQuantity.Value - supportActionIntakeDoseSum.Value) : (decimal?)null;
            }
        }

        /// <summary>
        /// GetActionIntakeDoseCellRightType
        /// </summary>
        public RightType GetActionIntakeDoseCellRightType(FertiElements fertiElement)
        {
            // Blocked when there is no action view or module, no supply, a supply outside
            // FR_MINERALE, or empty dose parameters for the element. The cell is OverridedReadable
            // when ActionRule allows a dose and IsFertiComputeNeeded is set. Otherwise it is
            // OverridedReadable only when a dose already exists.
            var currentActionView = GetActionView();
            if (currentActionView == null || Module == null) { return RightType.Blocked; }

            var lookupSupply = CurrentSupply;
            // When ProdFactId is set, CurrentSupply is dereferenced here, so the supply must be in
            // the lookup cache.
            if (ProdFactId.IsNullOrEmpty() || lookupSupply.SupplyCategory != SupplyCategories.FR_MINERALE)
            {
                return RightType.Blocked;
            }

            if (HasEmptyActionDoseParameters(fertiElement, lookupSupply))
            {
                return RightType.Blocked;
            }
            else if (IsActionIntakeDosePossible(fertiElement, lookupSupply) && IsFertiComputeNeeded)
            //only in advice mode and not in recording mode
            {
                return RightType.OverridedReadable;
            }
            else
            {
                if (GetActionIntakeDose(fertiElement) == null)
                {
                    return RightType.Blocked;
                }
                return RightType.OverridedReadable;
            }
        }
        /// <summary>
        /// GetActionIntakeDoseTooltip
        /// </summary>
        public string GetActionIntakeDoseTooltip(FertiElements fertiElement)
        {
            // Pads the support label to its own length plus five and the calculation to 80
            // characters, both left-aligned. Example: a 3-character label gives the format "{0,-8}
            // {1,-80} ". Null when there is no calculation label.
            string opComputationCalc = GetActionIntakeDoseCalcLabel(fertiElement);
            if (opComputationCalc == null) { return null; }
            return string.Format(CultureInfo.CurrentCulture, "{0,-" + (SupportLabel.Length + 5) + "} {1,-80} ", SupportLabel, opComputationCalc);
        }

        public string GetWarningTooltip(FertiElements fertiElement)
        {
            // The compute-needed message takes precedence over the missing-method message, and
            // null means neither applies. The action view must be present.
            ActionView actionView = GetActionView();
            string strTooltip = null;
            if (actionView.GetFertiComputeNeeded())
            {
                strTooltip = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.IsFertiComputeActionNeeded");
            }
            else if (!FertiMethodRule.HasFertiMethod(CurrentPlot, fertiElement))
            {
                strTooltip = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.HasNotFertiMethod", Environment.NewLine);
            }
            return strTooltip;
        }

        /// <summary>
        /// A warning text wins. Without one, the dose after intake is rounded to a whole number
        /// with the Nearest mode and shown in the current culture, so 99.4 shows as "99". Null when
        /// there is neither a warning nor a dose.
        /// </summary>
        public string GetDoseAfterIntakeLabel(FertiElements fertiElement)
        {
            string value = null;
            value = GetWarningTooltip(fertiElement);
            if(String.IsNullOrEmpty(value))
            {
                if (GetDoseAfterIntake(fertiElement) != null)
                {
                    value = Convert.ToInt32(Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Nearest, GetDoseAfterIntake(fertiElement).Value, 0)).ToString(CultureInfo.CurrentCulture);
                }
            }
            return value;
        }
        /// <summary>
        /// GetActionIntakeDoseCalcLabel
        /// </summary>
        /// <param name="fertiElement"></param>
        /// <returns></returns>
        public string GetActionIntakeDoseCalcLabel(FertiElements fertiElement)
        {
            // Builds the text that explains the dose in order: the dose per plot unit with Ratio
            // formatted as #####0.00, then either the neutralizing content or the element content
            // with its data set unit, then the coefficient part and the apparent coefficient. Null
            // when no supply is chosen or the supply is outside FR_MINERALE.
            if (ProdFactId.IsNullOrEmpty()) { return null; }
            string plotUnitSymbol = GetPlotUnitSymbol();
            string supplyUnitSymbol = string.Empty;
            string dataSetUnitSymbol = string.Empty;
            // The unit conversion defaults to 1, so a supply unit that is not found leaves the
            // neutralizing content unscaled and the unit symbols empty.
            decimal supplyUnitConv = 1;

            LookupSupply lookupSupply = CurrentSupply;
            string opComputationCalc;
            // When Module is null or the supply is not cached, the label is still built, with
            // empty unit symbols and no coefficient part.
            if (Module != null && lookupSupply != null)
            {
                if (lookupSupply.SupplyCategory != SupplyCategories.FR_MINERALE)
                {
                    return null;
                }
                LookupUnit lookupUnit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupply.UnitId);
                if (lookupUnit != null)
                {
                    supplyUnitSymbol = lookupUnit.Symbol;
                    supplyUnitConv = lookupUnit.Conversion; // recuperation la conversion de l'unité
                    dataSetUnitSymbol = GetDataSetUnitSymbol(lookupSupply);
                }
            }

            // Example: a Ratio of 2.5 appears as "2.50" in the synthesis text.
            opComputationCalc = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.IntakeDoseSynthesis", plotUnitSymbol, string.Format(CultureInfo.CurrentCulture, "{0:#####0.00}", Ratio), supplyUnitSymbol);
            // The before-winter wording and the autumn coefficient apply to N only; other elements
            // always use the equivalence coefficient.
            bool doesHaveIntakeBeforeWinter = fertiElement == FertiElements.N && HasIntakeBeforeWinter;
            decimal? fertiCoef;
            if (doesHaveIntakeBeforeWinter)
            {
                fertiCoef = GetAutumnAppCoeffUse(fertiElement);
            }
            else
            {
                fertiCoef = GetFertilizerEquivalenceCoeff(fertiElement);
            }

            decimal? useApparentCoeff = GetUseApparentCoeff(fertiElement);
            decimal? neutralizingContent = GetNeutralizingContent(fertiElement);

            if (neutralizingContent != null)
            {
                // The neutralizing content is scaled by the supply unit conversion and formatted
                // with at most two decimals. Example: 0.5 with a conversion of 1000 shows as
                // "500".
                opComputationCalc += ApplicationResources.Instance.GetString("Core.Action.InputActionForm.NeutralizingContentSynthesis", string.Format(CultureInfo.CurrentCulture, "{0:0.##}", neutralizingContent * supplyUnitConv));
            }
            else
            {
                opComputationCalc += ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ContentSynthesis", string.Format(CultureInfo.CurrentCulture, "{0:0.##}", GetFertilizerContent(fertiElement)), dataSetUnitSymbol);
            }
            // The coefficient part is added only when both a coefficient and a supply exist.
            // Mineral supplies get the mineral wording. Other kinds get the organic wording only
            // when there is no neutralizing content, so Ca with a neutralizing content shows no
            // coefficient text for those kinds.
            if (fertiCoef != null && lookupSupply != null)
            {
                if (FertilizerRule.IsMineralSupply(lookupSupply.SupplyKindId))
                {
                    opComputationCalc += ApplicationResources.Instance.GetString("Core.Action.InputActionForm.MineralFertilizerEquivalenceSynthesis", string.Format(CultureInfo.CurrentCulture, "{0:0.##}", fertiCoef));
                }
                else if (neutralizingContent == null)
                {
                    opComputationCalc += ApplicationResources.Instance.GetString("Core.Action.InputActionForm.OrganicFertilizerEquivalenceSynthesis", string.Format(CultureInfo.CurrentCulture, "{0:0.##}", fertiCoef));
                }
                if (doesHaveIntakeBeforeWinter)
                {
                    // The before-winter note follows the coefficient text after two spaces.
                    opComputationCalc += "  " + ApplicationResources.Instance.GetString("Core.Action.InputActionForm.BeforeWinterIntake");
                }
            }
            if (useApparentCoeff != null)
            {
                opComputationCalc += ApplicationResources.Instance.GetString("Core.Action.InputActionForm.UseApparentCoeffSynthesis", string.Format(CultureInfo.CurrentCulture, "{0:0.##}", useApparentCoeff));
            }

            return opComputationCalc;
        }

        /// <summary>
        /// The data set unit comes from the supply kind's component data unit; null when the kind
        /// or its unit is not cached.
        /// </summary>
        private string GetDataSetUnitSymbol(LookupSupply lookupSupply)
        {
            string dataSetUnitSymbol = null;
            LookupSupplyKind lookupSupplyKind = LookupSupplyKindDataProviderContextDescription.GetEntity(lookupSupply.SupplyKindId);
            if (lookupSupplyKind != null)
            {
                LookupUnit dataSetUnit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupplyKind.ComponentDataUnitId);
                if (dataSetUnit != null)
                {
                    dataSetUnitSymbol = dataSetUnit.Symbol;
                }
            }
            return dataSetUnitSymbol;
        }

        private string GetPlotUnitSymbol()
        {
            string plotUnitSymbol = null;
            if (Module != null)
            {
                // Needs Module, and the unit returned by ActionView.GetPlotUnit is used without a
                // check.
                plotUnitSymbol = ActionView.GetPlotUnit(Module).Symbol;
            }
            return plotUnitSymbol;
        }
        #region FertilizerCoeff
        /// <summary>
        /// GetFertilizerEquivalenceCoeff
        /// </summary>
        /// <param name="fertiElement"></param>
        /// <returns></returns>
        public decimal? GetFertilizerEquivalenceCoeff(FertiElements fertiElement)
        {
            decimal? result = null;
            switch (fertiElement)
            {
                case FertiElements.N:
                    result = FertilizerEquivalenceCoeffN;
                    break;
                case FertiElements.P:
                    result = FertilizerEquivalenceCoeffP;
                    break;
                case FertiElements.K:
                    result = FertilizerEquivalenceCoeffK;
                    break;
                case FertiElements.Ca:
                    result = FertilizerEquivalenceCoeffCa;
                    break;
                case FertiElements.MG:
                    result = FertilizerEquivalenceCoeffMG;
                    break;
                case FertiElements.S:
                    result = FertilizerEquivalenceCoeffS;
                    break;
            }
            return result;
        }

        /// <summary>
        /// GetUseApparentCoeff
        /// </summary>
        public decimal? GetUseApparentCoeff(FertiElements fertiElement)
        {
            // Only N has an apparent coefficient, a remains-after-winter coefficient and an autumn
            // coefficient, and only Ca has a neutralizing content. The matching setters ignore
            // every other element.
            decimal? result = null;
            if (fertiElement == FertiElements.N)
            {
                result = UseApparentCoeffN;
            }
            return result;
        }

        /// <summary>
        /// GetNeutralizingContent
        /// </summary>
        public decimal? GetNeutralizingContent(FertiElements fertiElement)
        {
            decimal? result = null;
            if (fertiElement == FertiElements.Ca)
            {
                result = NeutralizingContentCa;
            }
            return result;
        }

        /// <summary>
        /// SetNeutralizingContent
        /// </summary>
        public void SetNeutralizingContent(FertiElements fertiElement, decimal? value)
        {
            if (fertiElement == FertiElements.Ca)
            {
                NeutralizingContentCa = value;
            }
        }

        /// <summary>
        /// GetRemainsAfterWinterCoeff
        /// </summary>
        public decimal? GetRemainsAfterWinterCoeff(FertiElements fertiElement)
        {
            decimal? result = null;
            if (fertiElement == FertiElements.N)
            {
                result = RemainsAfterWinterCoef;
            }
            return result;
        }
        /// <summary>
        /// Gets the AutumnAppCoeffUse
        /// </summary>
        /// <param name="fertiElement"></param>
        /// <returns></returns>
        public decimal? GetAutumnAppCoeffUse(FertiElements fertiElement)
        {
            decimal? result = null;
            if (fertiElement == FertiElements.N)
            {
                result = AutumnAppCoeffUse;
            }
            return result;
        }

        /// <summary>
        /// GetFertilizerContent
        /// </summary>
        public decimal? GetFertilizerContent(FertiElements fertiElement)
        {
            decimal? result = null;
            switch (fertiElement)
            {
                case FertiElements.N:
                    result = FertilizerNContent;
                    break;
                case FertiElements.P:
                    result = FertilizerPContent;
                    break;
                case FertiElements.K:
                    result = FertilizerKContent;
                    break;
                case FertiElements.Ca:
                    result = FertilizerCaContent;
                    break;
                case FertiElements.MG:
                    result = FertilizerMGContent;
                    break;
                case FertiElements.S:
                    result = FertilizerSContent;
                    break;
            }
            return result;
        }

        /// <summary>
        /// SetFertilizerContent
        /// </summary>
        public void SetFertilizerContent(FertiElements fertiElement, decimal? value)
        {
            // As in SetActionIntakeDose, a content change on an initialized row redoes the
            // mineral/organic split for the element.
            switch (fertiElement)
            {
                case FertiElements.N:
                    FertilizerNContent = value;
                    break;
                case FertiElements.P:
                    FertilizerPContent = value;
                    break;
                case FertiElements.K:
                    FertilizerKContent = value;
                    break;
                case FertiElements.Ca:
                    FertilizerCaContent = value;
                    break;
                case FertiElements.MG:
                    FertilizerMGContent = value;
                    break;
                case FertiElements.S:
                    FertilizerSContent = value;
                    break;
            }
            if (fertiElement != FertiElements.None && IsInitialized)
            {
                UpdateActionOrganicAndMineralIntakeDose(fertiElement);
            }
        }

        /// <summary>
        /// SetFertilizerEquivalenceCoeff
        /// </summary>
        public void SetFertilizerEquivalenceCoeff(FertiElements fertiElement, decimal? value)
        {
            switch (fertiElement)
            {
                case FertiElements.N:
                    FertilizerEquivalenceCoeffN = value;
                    break;
                case FertiElements.P:
                    FertilizerEquivalenceCoeffP = value;
                    break;
                case FertiElements.K:
                    FertilizerEquivalenceCoeffK = value;
                    break;
                case FertiElements.Ca:
                    FertilizerEquivalenceCoeffCa = value;
                    break;
                case FertiElements.MG:
                    FertilizerEquivalenceCoeffMG = value;
                    break;
                case FertiElements.S:
                    FertilizerEquivalenceCoeffS = value;
                    break;
            }
        }

        /// <summary>
        /// SetUseApparentCoeff
        /// </summary>
        public void SetUseApparentCoeff(FertiElements fertiElement, decimal? value)
        {
            if (fertiElement == FertiElements.N)
            {
                UseApparentCoeffN = value;
            }
        }

        /// <summary>
        /// SetRemainsAfterWinterCoef
        /// </summary>
        public void SetRemainsAfterWinterCoef(FertiElements fertiElement, decimal? value)
        {
            if (fertiElement == FertiElements.N)
            {
                RemainsAfterWinterCoef = value;
            }
        }
        /// <summary>
        /// Sets the AutumnAppCoeffUse
        /// </summary>
        /// <param name="fertiElement"></param>
        /// <param name="value"></param>
        public void SetAutumnAppCoeffUse(FertiElements fertiElement, decimal? value)
        {
            if (fertiElement == FertiElements.N)
            {
                AutumnAppCoeffUse = value;
            }
        }

        /// <summary>
        /// Indique si l'action de l'intrant en cours possede un coefficient
        /// </summary>
        /// <returns>Vrai si l'action de l'intrant en cours possede un coefficient</returns>
        public bool HasGoodCoefficient()
        {
            // Returns false at the first failing check. The checks are a missing ferti method on
            // an action that is not advised, a supply lacking required ferti data, and an organic
            // fertilizer whose set burying delay or mode has no referential match. When Quantity
            // is positive, missing N total or NH4 data on the supply and its national supply also
            // fails.
            if (!IsCurrentActionAdvised && !FertiMethodRule.HasFertiMethod(CurrentPlot, FertiElements.None))
            {
                return false;
            }

            LookupSupply currentSupply = CurrentSupply;
            if (!FertilizingRule.HasRequiredFertiFertilizer(currentSupply))
            {
                return false;
            }
            if (FertilizingRule.IsOrganicFertilizer(currentSupply))
            {
                // && binds tighter than ||, so each side pairs a null test with its referential
                // check; an unset delay or mode never fails this test.
                if (GetBurryingDelay != null && !BurryingDelayRule.HasReferentialDelay(GetBurryingDelay) ||
                    GetBurryingMode != null && !BurryingModeRule.HasReferentialMode(GetBurryingMode))
                {
                    return false;
                }
            }
            // A zero or negative Quantity skips the N total and NH4 checks.
            if (Quantity > decimal.Zero)
            {
                if (!FertilizerRule.HasFertilizerNTotal(currentSupply, CurrentNationalSupply) ||
                    !FertilizerRule.HasFertilizerNH4(currentSupply, CurrentNationalSupply))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Update actions intakes
        /// <summary>
        /// UpdateFertiProperties
        /// </summary>
        public void UpdateFertiProperties(FertiElements fertiElement)
        {
            // FertiIsUpdating guards against re-entry. While it is set, a dose change made here
            // does not feed back into Ratio through ActionIntakeDoseProperty_Changed, and nested
            // calls return at once. The flag is cleared in finally, so an exception cannot leave
            // it set.
            if (!FertiIsUpdating)
            {
                FertiIsUpdating = true;
                try
                {
                    UpdateActionIntakeDose(fertiElement);
                    // The row's own dose is updated before the parent recomputes its total for the
                    // element.
                    this.GetActionSupplyView().UpdateActionIntakeDose(fertiElement);
                }
                finally
                {
                    FertiIsUpdating = false;
                }
            }
        }
        /// <summary>
        /// UpdateActionOrganicAndMineralIntakeDose
        /// </summary>
        public void UpdateActionOrganicAndMineralIntakeDose(FertiElements fertiElement)
        {
            // Moves the element's dose into one slot: the mineral slot for a mineral kind or the
            // organic slot for an organic kind, clearing the other. A kind that is neither leaves
            // both slots unchanged. With no supply, or a supply outside FR_MINERALE, both slots
            // and the before-winter dose are cleared.
            LookupSupply lookupSupply = CurrentSupply;
            if (lookupSupply != null && lookupSupply.SupplyCategory == SupplyCategories.FR_MINERALE)
            {
                BeginEdit();
                if (FertilizerRule.IsMineralSupply(lookupSupply.SupplyKindId))
                {
                    SetActionMineralIntakeDose(fertiElement, GetActionIntakeDose(fertiElement));
                    SetActionOrganicIntakeDose(fertiElement, null);
                }
                else if (FertilizerRule.IsOrganicSupply(lookupSupply.SupplyKindId))
                {
                    SetActionOrganicIntakeDose(fertiElement, GetActionIntakeDose(fertiElement));
                    SetActionMineralIntakeDose(fertiElement, null);
                }
                //checks if the current action has intake before winter
                if (ActionIsIntakeBeforeWinter())
                {
                    // The before-winter dose is written back unchanged when the action is before
                    // winter, and cleared otherwise.
                    SetIntakeDoseBeforeWinter(fertiElement, GetIntakeDoseBeforeWinter(fertiElement));
                }
                else
                {
                    SetIntakeDoseBeforeWinter(fertiElement, null);
                }
            }
            else
            {
                SetActionOrganicIntakeDose(fertiElement, null);
                SetActionMineralIntakeDose(fertiElement, null);
                //Remove advanced calc value
                SetIntakeDoseBeforeWinter(fertiElement, null);
            }
        }

        /// <summary>
        /// UpdateRatio		
        /// </summary>
        /// <param name="fertiElement"></param>
        private void UpdateRatio(FertiElements fertiElement)
        {
            // The inverse of UpdateActionIntakeDose: ActionRule derives Ratio from the element's
            // dose, coefficients and units. The new Ratio goes through RatioProperty_Changed,
            // which recomputes every element's dose under FertiIsUpdating, so the other elements
            // follow the edited one.
            LookupSupply lookupSupply = CurrentSupply;
            if (lookupSupply != null && Module != null)
            {
                BeginEdit();

                if (IsFertiComputeNeeded)
                {
                    // In compute-needed mode Ratio is reset to zero, and UpdateActionIntakeDose
                    // then keeps the entered doses because Ratio is zero.
                    Ratio = decimal.Zero;

                    return;
                }

                decimal? actionRatio = new ActionRule().GetActionRatio(fertiElement, GetActionIntakeDose(fertiElement), GetFertilizerEquivalenceCoeff(fertiElement), GetUseApparentCoeff(fertiElement), GetNeutralizingContent(fertiElement), lookupSupply, ActionView.GetPlotUnit(Module), SupplyLookupUnit);
                if (actionRatio.HasValue)
                {
                    Ratio = actionRatio.Value;
                }
                else
                {
                    // When ActionRule returns no ratio, Ratio is reset to zero.
                    Ratio = decimal.Zero;
                }
            }
        }

        /// <summary>
        /// WhenIsFartiCoputeNeededThenUpdateActionIntakeDose
        /// </summary>
        private void UpdateActionIntakeDoseInComputeNeeded(FertiElements fertiElement)
        {
            // Runs only when the parent reports that a ferti computation is needed and no update
            // is in progress. It clears the other elements' doses on every sibling row, keeping
            // the element just entered. Then it has the parent recompute each element's total and
            // refreshes the edited element's cells and coefficient icon.
            if (this.GetActionSupplyView().GetFertiComputeNeeded() && !FertiIsUpdating)
            {
                try
                {
                    FertiIsUpdating = true;
                    ActionSupplyView actionSupplyView = this.GetActionSupplyView();
                    foreach (FertiElements fertiElementType in FertilizingHelper.GetAllFertiElements())
                    {
                        //On n'efface pas la saisie de l'utilisateur
                        if (fertiElementType != fertiElement)
                        {
                            var actionSupportProdFacts = actionSupplyView.ActionSupportProdFacts;
                            foreach (ActionSupportSupplyView actionSupportSupply in actionSupportProdFacts)
                            {
                                actionSupportSupply.SetActionIntakeDose(fertiElementType, null);
                            }
                        }
                        actionSupplyView.UpdateActionIntakeDose(fertiElementType);
                    }
                    ActionIntakeDoseRaisePropertyChanged(fertiElement, true);
                }
                finally
                {
                    FertiIsUpdating = false;
                }
            }
        }

        /// <summary>
        /// UpdateActionIntakeDose
        /// </summary>
        public void UpdateActionIntakeDose(FertiElements fertiElement)
        {
            // Recomputes one element's dose, content and before-winter dose for this row. Outside
            // compute-needed mode, ActionRule derives them from Ratio, the coefficients and the
            // units. In compute-needed mode, entered values survive only while Ratio is zero and
            // are cleared once a Ratio exists.
            if (fertiElement == FertiElements.None || Module == null) { return; }
            LookupSupply lookupSupply = CurrentSupply;
            if (lookupSupply == null) { return; }
            BeginEdit();
            LookupUnit plotUnit = LookupUnitDataProviderApplicationDescription.GetEntity(lookupSupply.UnitId);
            decimal? actionIntakeDose = null;
            decimal? fertiDataSet = null;
            // Example in compute-needed mode: with Ratio 0 and an entered N dose of 40, the dose
            // and content are written back unchanged; with Ratio 2 both become null.
            if (IsFertiComputeNeeded)
            {
                if (Ratio == decimal.Zero)
                {
                    actionIntakeDose = GetActionIntakeDose(fertiElement);
                    fertiDataSet = GetFertilizerContent(fertiElement);
                }
                else
                {
                    actionIntakeDose = null;
                    fertiDataSet = null;
                }
            }
            else
            {
                ActionRule actionRule = new ActionRule();
                actionIntakeDose = actionRule.GetActionIntakeDose(fertiElement, Ratio, GetFertilizerEquivalenceCoeff(fertiElement), GetUseApparentCoeff(fertiElement), GetNeutralizingContent(fertiElement), lookupSupply, ActionView.GetPlotUnit(Module), plotUnit);
                fertiDataSet = actionRule.GetFertilizerDataSet(fertiElement, lookupSupply);
            }
            // Writing the dose raises the changed handler. Under UpdateFertiProperties
            // FertiIsUpdating is set, so the handler does not derive Ratio back from this value.
            SetActionIntakeDose(fertiElement, actionIntakeDose);
            SetFertilizerContent(fertiElement, fertiDataSet);
            decimal? intakeDoseBeforeWinter = null;
            if (ActionIsIntakeBeforeWinter())
            {
                // The before-winter dose uses the autumn coefficient instead of the equivalence
                // coefficient; only N stores the result.
                intakeDoseBeforeWinter = new ActionRule().GetActionIntakeDoseBeforeWinter(fertiElement, Ratio, GetAutumnAppCoeffUse(fertiElement), lookupSupply, ActionView.GetPlotUnit(Module), plotUnit);
            }
            SetIntakeDoseBeforeWinter(fertiElement, intakeDoseBeforeWinter);
            if (lookupSupply.SupplyCategory == SupplyCategories.FR_MINERALE)
            {
                // Cells are refreshed only for FR_MINERALE supplies.
                ActionIntakeDoseRaisePropertyChanged(fertiElement, true);
            }
        }
        /// <summary>
        /// Effectue une notification pour les cellules d'intrants ActionIntakeDoseX
        /// </summary>
        public void ActionIntakeDoseRaisePropertyChanged(FertiElements fertiElement, bool doCoefficientIconeNameChanged)
        {
            // Refreshes the dose cell of the row with this SupportId in every supply of the
            // action, not only this row. N raises CustomActionIntakeDoseN. Other elements build
            // the name from "ActionIntakeDose" plus the element's resource string, so that string
            // must match the property suffix.
            if (fertiElement == FertiElements.None)
            {
                return;
            }

            foreach (var actionSupply in GetActionView().ActionSupplies)
            {
                if (actionSupply.ActionSupportProdFacts != null)
                {
                    // Only the first row with a matching SupportId in each supply is notified.
                    ActionSupportSupplyView actionSupportSupplyView = actionSupply.ActionSupportProdFacts.FirstOrDefault(item => item.SupportId == SupportId);
                    if (actionSupportSupplyView != null)
                    {
                        if (fertiElement == FertiElements.N)
                        {
                            actionSupportSupplyView.RaisePropertyChanged(nameof(CustomActionIntakeDoseN));
                        }
                        else
                        {
                            actionSupportSupplyView.RaisePropertyChanged("ActionIntakeDose" + fertiElement.GetResourceString());
                        }

                        if (doCoefficientIconeNameChanged)
                        {
                            actionSupportSupplyView.RaisePropertyChanged(nameof(CoefficientIconeName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both checks gather the element's equivalence coefficient, apparent coefficient and
        /// neutralizing content and leave the decision to ActionRule.
        /// </summary>
        internal bool IsActionIntakeDosePossible(FertiElements fertiElement, LookupSupply lookupSupply)
        {
            decimal? fertiEquivalenceCoeff = GetFertilizerEquivalenceCoeff(fertiElement);
            decimal? useApparentCoeff = GetUseApparentCoeff(fertiElement);
            decimal? neutraliInzingContent = GetNeutralizingContent(fertiElement);
            return new ActionRule().IsActionIntakeDosePossible(fertiElement, lookupSupply, fertiEquivalenceCoeff, useApparentCoeff, neutraliInzingContent);
        }

        internal bool HasEmptyActionDoseParameters(FertiElements fertiElement, LookupSupply lookupSupply)
        {
            decimal? fertiEquivalenceCoeff = GetFertilizerEquivalenceCoeff(fertiElement);
            decimal? useApparentCoeff = GetUseApparentCoeff(fertiElement);
            decimal? neutralizingContent = GetNeutralizingContent(fertiElement);
            return new ActionRule().HasEmptyActionDoseParameters(fertiElement, lookupSupply, fertiEquivalenceCoeff, useApparentCoeff, neutralizingContent);
        }

        /// <summary>
        /// Returns false only when a plot exists and either its ferti plot results have no N main
        /// formula code, or the action is advised and ActionRule rejects that code. With no plot it
        /// returns true.
        /// </summary>
        internal bool IsCoeffComputable()
        {
            ActionView actionView = GetActionView();
            if (CurrentPlot != null
            && ((CurrentPlot.FertiDescription?.FertiPlotResults[FertiElements.N]?.MainFormulaCode == null)
                || (((actionView.ActionDescription.ActionStatusId ?? 0) == (int)ActionStatuses.Advised)
                    && !ActionRule.CheckIsCoeffComputable(CurrentPlot.FertiDescription?.FertiPlotResults[FertiElements.N]?.MainFormulaCode))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the coefficients and contents that ActionRule reads from the given entity into
        /// this row, for every element. With updateOnlyNullableValue set, only values that are
        /// currently null are filled; otherwise all are overwritten. A null entity changes nothing.
        /// </summary>
        internal void UpdateFertiCoefficients(ActionSupportSupply actionSupportSupply, bool updateOnlyNullableValue)
        {
            if (actionSupportSupply == null) { return; }

            BeginEdit();

            foreach (FertiElements fertiElementType in FertilizingHelper.GetAllFertiElements())
            {
                if (!updateOnlyNullableValue || GetFertilizerEquivalenceCoeff(fertiElementType) == null)
                {
                    SetFertilizerEquivalenceCoeff(fertiElementType, ActionRule.GetFertilizerEquivalenceCoeff(fertiElementType, actionSupportSupply));
                }
                if (!updateOnlyNullableValue || GetUseApparentCoeff(fertiElementType) == null)
                {
                    SetUseApparentCoeff(fertiElementType, ActionRule.GetUseApparentCoeff(fertiElementType, actionSupportSupply));
                }
                if (!updateOnlyNullableValue || GetRemainsAfterWinterCoeff(fertiElementType) == null)
                {
                    SetRemainsAfterWinterCoef(fertiElementType, ActionRule.GetRemainsAfterWinterCoef(fertiElementType, actionSupportSupply));
                }
                if (!updateOnlyNullableValue || GetAutumnAppCoeffUse(fertiElementType) == null)
                {
                    SetAutumnAppCoeffUse(fertiElementType, ActionRule.GetAutumnAppCoeffUse(fertiElementType, actionSupportSupply));
                }
                if (!updateOnlyNullableValue || GetNeutralizingContent(fertiElementType) == null)
                {
                    SetNeutralizingContent(fertiElementType, ActionRule.GetNeutralizingContent(fertiElementType, actionSupportSupply));
                }
                if (!updateOnlyNullableValue || GetFertilizerContent(fertiElementType) == null)
                {
                    // Setting a content also redoes the mineral/organic split for the element once
                    // the row is initialized.
                    SetFertilizerContent(fertiElementType, ActionRule.GetFertilizerContent(fertiElementType, actionSupportSupply));
                }
            }
        }
        #endregion Update actions intakes

        #endregion IntakeDose Cells

        /// <summary>
        /// RatioProperty_Changed event
        /// </summary>
        private static void RatioProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal> e)
        {
            //when ratio is changing calculate fertilisers
            foreach (FertiElements fertiElementType in FertilizingHelper.GetAllFertiElements())
            {
                // Every element is recomputed from the new Ratio; UpdateFertiProperties skips the
                // work when an update is already running.
                e.EntityView.UpdateFertiProperties(fertiElementType);
            }
        }

        /// <summary>
        /// ProdFactIdProperty_Changed event
        /// </summary>
        private static void ProdFactIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, Guid> e)
        {
            // A supply change recomputes doses only while Ratio is zero and only for FR_MINERALE
            // supplies. A row that has a Ratio keeps its doses until the Ratio changes.
            if (e.EntityView.Ratio != decimal.Zero)
            {
                return;
            }

            LookupSupply lookupSupply = e.EntityView.CurrentSupply;
            if (lookupSupply == null || lookupSupply.SupplyCategory != SupplyCategories.FR_MINERALE) { return; }

            foreach (FertiElements fertiElementType in FertilizingHelper.GetAllFertiElements())
            {
                e.EntityView.UpdateFertiProperties(fertiElementType);
            }
        }

        /// <summary>
        /// ActionIntakeDoseXProperty_Changed event
        /// </summary>
        private static void ActionIntakeDoseProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupportSupply, ActionSupportSupplyView, decimal?> e)
        {

            // None remains when the property is not one of the six doses, and then nothing
            // happens.
            FertiElements fertiElement = FertiElements.None;

            if (e.Property == ActionIntakeDoseNProperty)
            {
                fertiElement = FertiElements.N;
            }
            else if (e.Property == ActionIntakeDosePProperty)
            {
                fertiElement = FertiElements.P;
            }
            else if (e.Property == ActionIntakeDoseKProperty)
            {
                fertiElement = FertiElements.K;
            }
            else if (e.Property == ActionIntakeDoseCaProperty)
            {
                fertiElement = FertiElements.Ca;
            }
            else if (e.Property == ActionIntakeDoseMGProperty)
            {
                fertiElement = FertiElements.MG;
            }
            else if (e.Property == ActionIntakeDoseSProperty)
            {
                fertiElement = FertiElements.S;
            }

            // While FertiIsUpdating is set, the change was made by UpdateFertiProperties or by the
            // compute-needed clean-up, so Ratio is left alone. Otherwise Ratio is derived from the
            // new dose, and a non-null dose also starts the compute-needed clean-up of the other
            // elements.
            if (fertiElement != FertiElements.None && !e.EntityView.FertiIsUpdating)
            {
                e.EntityView.UpdateRatio(fertiElement);
                if (e.CurrentValue != null)
                {
                    e.EntityView.UpdateActionIntakeDoseInComputeNeeded(fertiElement);
                }
            }
        }

        #endregion
        #region
        /// <summary>
        /// IntakeDoseBeforeWinterN - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> IntakeDoseBeforeWinterNProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("IntakeDoseBeforeWinterN");
        /// <summary>
        /// IntakeDoseBeforeWinterN - Property
        /// </summary>
        public decimal? IntakeDoseBeforeWinterN
        {
            // Entity-mapped N dose before winter. UpdateActionIntakeDose writes it, and it is
            // cleared when the action is not before winter.
            get { return GetValue(IntakeDoseBeforeWinterNProperty); }
            set { SetValue(IntakeDoseBeforeWinterNProperty, value); }
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffN - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerEquivalenceCoeffNProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("FertilizerEquivalenceCoeffN");
        /// <summary>
        /// FertilizerEquivalenceCoeffN - Property
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffN
        {
            // Each equivalence coefficient is checked on Changing to lie between zero and one.
            get { return GetValue(FertilizerEquivalenceCoeffNProperty); }
            set { SetValue(FertilizerEquivalenceCoeffNProperty, value); }
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffP - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerEquivalenceCoeffPProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("FertilizerEquivalenceCoeffP");
        /// <summary>
        /// FertilizerEquivalenceCoeffP - Property
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffP
        {
            get { return GetValue(FertilizerEquivalenceCoeffPProperty); }
            set { SetValue(FertilizerEquivalenceCoeffPProperty, value); }
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffK - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerEquivalenceCoeffKProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("FertilizerEquivalenceCoeffK");
        /// <summary>
        /// FertilizerEquivalenceCoeffK - Property
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffK
        {
            get { return GetValue(FertilizerEquivalenceCoeffKProperty); }
            set { SetValue(FertilizerEquivalenceCoeffKProperty, value); }
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffCa - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerEquivalenceCoeffCaProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("FertilizerEquivalenceCoeffCa");
        /// <summary>
        /// FertilizerEquivalenceCoeffCa - Property
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffCa
        {
            get { return GetValue(FertilizerEquivalenceCoeffCaProperty); }
            set { SetValue(FertilizerEquivalenceCoeffCaProperty, value); }
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffMG - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerEquivalenceCoeffMGProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("FertilizerEquivalenceCoeffMG");
        /// <summary>
        /// FertilizerEquivalenceCoeffMG - Property
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffMG
        {
            get { return GetValue(FertilizerEquivalenceCoeffMGProperty); }
            set { SetValue(FertilizerEquivalenceCoeffMGProperty, value); }
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffS - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerEquivalenceCoeffSProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("FertilizerEquivalenceCoeffS");
        /// <summary>
        /// FertilizerEquivalenceCoeffS - Property
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffS
        {
            get { return GetValue(FertilizerEquivalenceCoeffSProperty); }
            set { SetValue(FertilizerEquivalenceCoeffSProperty, value); }
        }

        /// <summary>
        /// UseApparentCoeffN - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> UseApparentCoeffNProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("UseApparentCoeffN");
        /// <summary>
        /// UseApparentCoeffN - Property
        /// </summary>
        public decimal? UseApparentCoeffN
        {
            // Apparent coefficient for N. It feeds the dose and ratio computations and the
            // calculation label.
            get { return GetValue(UseApparentCoeffNProperty); }
            set { SetValue(UseApparentCoeffNProperty, value); }
        }

        /// <summary>
        /// RemainsAfterWinterCoef - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> RemainsAfterWinterCoefProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("RemainsAfterWinterCoef");
        /// <summary>
        /// RemainsAfterWinterCoef - Property
        /// </summary>
        public decimal? RemainsAfterWinterCoef
        {
            get { return GetValue(RemainsAfterWinterCoefProperty); }
            set { SetValue(RemainsAfterWinterCoefProperty, value); }
        }
        /// <summary>
        /// AutumnAppCoeffUse - Property
        /// </summary>
        public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> AutumnAppCoeffUseProperty =
            new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?>("AutumnAppCoeffUse");
        /// <summary>
        /// AutumnAppCoeffUse - Property
        /// </summary>
        public decimal? AutumnAppCoeffUse
        {
            // A null value turns off all before-winter behaviour, because
            // ActionIsIntakeBeforeWinter returns false at once.
            get { return GetValue(AutumnAppCoeffUseProperty); }
            set { SetValue(AutumnAppCoeffUseProperty, value); }
        }

        /// <summary>
        /// ActionOrganicIntakeDoseN Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionOrganicIntakeDoseNProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionOrganicIntakeDoseN");

        /// <summary>
        /// The organic and mineral dose slots are filled from ActionIntakeDose by
        /// UpdateActionOrganicAndMineralIntakeDose. The Initialized handler reads them back to
        /// restore an empty dose.
        /// </summary>
        public decimal? ActionOrganicIntakeDoseN
        {
            get
            {
                return GetValue(ActionOrganicIntakeDoseNProperty);
            }
            set
            {
                SetValue(ActionOrganicIntakeDoseNProperty, value);
            }
        }

        /// <summary>
        /// ActionOrganicIntakeDoseP Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionOrganicIntakeDosePProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionOrganicIntakeDoseP");

        public decimal? ActionOrganicIntakeDoseP
        {
            get
            {
                return GetValue(ActionOrganicIntakeDosePProperty);
            }
            set
            {
                SetValue(ActionOrganicIntakeDosePProperty, value);
            }
        }

        /// <summary>
        /// ActionOrganicIntakeDoseK Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionOrganicIntakeDoseKProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionOrganicIntakeDoseK");

        public decimal? ActionOrganicIntakeDoseK
        {
            get
            {
                return GetValue(ActionOrganicIntakeDoseKProperty);
            }
            set
            {
                SetValue(ActionOrganicIntakeDoseKProperty, value);
            }
        }

        /// <summary>
        /// ActionOrganicIntakeDoseCa Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionOrganicIntakeDoseCaProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionOrganicIntakeDoseCa");

        public decimal? ActionOrganicIntakeDoseCa
        {
            get
            {
                return GetValue(ActionOrganicIntakeDoseCaProperty);
            }
            set
            {
                SetValue(ActionOrganicIntakeDoseCaProperty, value);
            }
        }

        /// <summary>
        /// ActionOrganicIntakeDoseMG Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionOrganicIntakeDoseMGProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionOrganicIntakeDoseMG");

        public decimal? ActionOrganicIntakeDoseMG
        {
            get
            {
                return GetValue(ActionOrganicIntakeDoseMGProperty);
            }
            set
            {
                SetValue(ActionOrganicIntakeDoseMGProperty, value);
            }
        }

        /// <summary>
        /// ActionOrganicIntakeDoseS Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionOrganicIntakeDoseSProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionOrganicIntakeDoseS");

        public decimal? ActionOrganicIntakeDoseS
        {
            get
            {
                return GetValue(ActionOrganicIntakeDoseSProperty);
            }
            set
            {
                SetValue(ActionOrganicIntakeDoseSProperty, value);
            }
        }

        /// <summary>
        /// ActionMineralIntakeDoseN Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionMineralIntakeDoseNProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionMineralIntakeDoseN");

        public decimal? ActionMineralIntakeDoseN
        {
            get
            {
                return GetValue(ActionMineralIntakeDoseNProperty);
            }
            set
            {
                SetValue(ActionMineralIntakeDoseNProperty, value);
            }
        }

        /// <summary>
        /// ActionMineralIntakeDoseP Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionMineralIntakeDosePProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionMineralIntakeDoseP");

        public decimal? ActionMineralIntakeDoseP
        {
            get
            {
                return GetValue(ActionMineralIntakeDosePProperty);
            }
            set
            {
                SetValue(ActionMineralIntakeDosePProperty, value);
            }
        }

        /// <summary>
        /// ActionMineralIntakeDoseK Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionMineralIntakeDoseKProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionMineralIntakeDoseK");

        public decimal? ActionMineralIntakeDoseK
        {
            get
            {
                return GetValue(ActionMineralIntakeDoseKProperty);
            }
            set
            {
                SetValue(ActionMineralIntakeDoseKProperty, value);
            }
        }

        /// <summary>
        /// ActionMineralIntakeDoseCa Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionMineralIntakeDoseCaProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionMineralIntakeDoseCa");

        public decimal? ActionMineralIntakeDoseCa
        {
            get
            {
                return GetValue(ActionMineralIntakeDoseCaProperty);
            }
            set
            {
                SetValue(ActionMineralIntakeDoseCaProperty, value);
            }
        }

        /// <summary>
        /// ActionMineralIntakeDoseMG Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionMineralIntakeDoseMGProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionMineralIntakeDoseMG");

        public decimal? ActionMineralIntakeDoseMG
        {
            get
            {
                return GetValue(ActionMineralIntakeDoseMGProperty);
            }
            set
            {
                SetValue(ActionMineralIntakeDoseMGProperty, value);
            }
        }

        /// <summary>
        /// ActionMineralIntakeDoseS Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> ActionMineralIntakeDoseSProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("ActionMineralIntakeDoseS");

        public decimal? ActionMineralIntakeDoseS
        {
            get
            {
                return GetValue(ActionMineralIntakeDoseSProperty);
            }
            set
            {
                SetValue(ActionMineralIntakeDoseSProperty, value);
            }
        }

        /// <summary>
        /// NeutralizingContentCa Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> NeutralizingContentCaProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("NeutralizingContentCa");

        /// <summary>
        /// Neutralizing content exists for Ca only; when set, the label shows it in place of the Ca
        /// content.
        /// </summary>
        public decimal? NeutralizingContentCa
        {
            get
            {
                return GetValue(NeutralizingContentCaProperty);
            }
            set
            {
                SetValue(NeutralizingContentCaProperty, value);
            }
        }

        /// <summary>
        /// FertilizerNContent Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerNContentProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("FertilizerNContent");

        /// <summary>
        /// Element content in the data set unit. UpdateActionIntakeDose and UpdateFertiCoefficients
        /// fill it from ActionRule, and the calculation label shows it.
        /// </summary>
        public decimal? FertilizerNContent
        {
            get
            {
                return GetValue(FertilizerNContentProperty);
            }
            set
            {
                SetValue(FertilizerNContentProperty, value);
            }
        }

        /// <summary>
        /// FertilizerPContent Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerPContentProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("FertilizerPContent");

        public decimal? FertilizerPContent
        {
            get
            {
                return GetValue(FertilizerPContentProperty);
            }
            set
            {
                SetValue(FertilizerPContentProperty, value);
            }
        }

        /// <summary>
        /// FertilizerKContent Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerKContentProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("FertilizerKContent");

        public decimal? FertilizerKContent
        {
            get
            {
                return GetValue(FertilizerKContentProperty);
            }
            set
            {
                SetValue(FertilizerKContentProperty, value);
            }
        }

        /// <summary>
        /// FertilizerMGContent Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerMGContentProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("FertilizerMGContent");

        public decimal? FertilizerMGContent
        {
            get
            {
                return GetValue(FertilizerMGContentProperty);
            }
            set
            {
                SetValue(FertilizerMGContentProperty, value);
            }
        }

        /// <summary>
        /// FertilizerSContent Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerSContentProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("FertilizerSContent");

        public decimal? FertilizerSContent
        {
            get
            {
                return GetValue(FertilizerSContentProperty);
            }
            set
            {
                SetValue(FertilizerSContentProperty, value);
            }
        }

        /// <summary>
        /// FertilizerCaContent Property
        /// </summary>
        static public readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal?> FertilizerCaContentProperty =
                new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, Nullable<decimal>>("FertilizerCaContent");

        public decimal? FertilizerCaContent
        {
            get
            {
                return GetValue(FertilizerCaContentProperty);
            }
            set
            {
                SetValue(FertilizerCaContentProperty, value);
            }
        }
        #endregion

        #region Persistence
        /// <summary>
        /// PersistenceProperty
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, int?> PersistenceProperty =
            new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, int?>("Persistence");

        /// <summary>
        /// Checked to lie within 4 to 10 on Changing. ResetPersistence clears it when the cell is
        /// not OverridedReadable.
        /// </summary>
        public int? Persistence
        {
            get { return GetValue(PersistenceProperty); }
            set { SetValue(PersistenceProperty, value); }
        }

        /// <summary>
        /// PostTreatmentQuantity Property
        /// </summary>
        public static readonly Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal> PostTreatmentQuantityProperty =
            new Windows.Data.PropertyDescription.EntityValueProperty<ActionSupportSupply, ActionSupportSupplyView, decimal>("PostTreatmentQuantity");

        /// <summary>
        /// PostTreatmentQuantity
        /// </summary>
        public decimal PostTreatmentQuantity
        {
            // Formatted by the static constructor with ApplyDecimalFormat(9, 2, 2).
            get { return GetValue(PostTreatmentQuantityProperty); }
            set { SetValue(PostTreatmentQuantityProperty, value); }
        }

        /// <summary>
        /// Clears Persistence when its cell is not OverridedReadable and does nothing when it is
        /// already null. BeginEdit is called only when no edit is open.
        /// </summary>
        public void ResetPersistence()
        {
            if (PersistenceCellOverrideRightType != RightType.OverridedReadable && Persistence != null)
            {
                if (!IsEditing)
                {
                    BeginEdit();
                }
                Persistence = null;
            }
        }

        /// <summary>
        /// PersistenceCellOverrideRightType
        /// </summary>
        [DependOn("ProdFactId")]
        [DependOn("SupportId")]
        public RightType PersistenceCellOverrideRightType
        {
            // OverridedReadable only for a supply of the NIA kind on a plot with IsMileos set.
            // Every other case, including an unknown supply or plot, is Blocked.
            get
            {
                LookupSupply lookupSupply = LookupSupplyDataProviderDescription.GetEntity(ProdFactId);

                // The NIA kind's value comes from its string form, converted to int with the
                // invariant culture.
                if (lookupSupply == null || lookupSupply.SupplyKindId != Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.NIA), CultureInfo.InvariantCulture))
                {
                    return RightType.Blocked;
                }

                LookupPlot readOnlyPlot = Module.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(PlotId);
                if (readOnlyPlot == null || !readOnlyPlot.IsMileos)
                {
                    return RightType.Blocked;
                }

                return RightType.OverridedReadable;
            }
        }

        #region Efficiency coeff

        /// <summary>
        /// EfficiencyCoeffInfoVisibility
        /// </summary>
        public Visibility EfficiencyCoeffInfoVisibility
        {
            // Visible for a mineral fertilizer when the function with id "241" grants
            // OverridedReadable; collapsed otherwise.
            get
            {
                if (IsMineralFertilizer(ProdFactId) && FunctionManager.Instance.GetFunction("241").RightType == RightType.OverridedReadable)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// EfficiencyCoeffInfoOrganicVisibility
        /// </summary>
        //(fte - 3081) Permettre un affichage spécifique de l'engrais organique si la date de l'engrais est avant l'hiver
        public Visibility EfficiencyCoeffInfoOrganicVisibility
        {
            get
            {
                // Same rule as the mineral panel, applied to organic fertilizers.
                if (IsOrganicFertilizer(ProdFactId) && FunctionManager.Instance.GetFunction("241").RightType == RightType.OverridedReadable)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion

        /// <summary>
        /// FertilizerEquivalenceCoeffNRightType
        /// </summary>
        public RightType FertilizerEquivalenceCoeffNRightType
        {
            // Blocked for an advised action with a mineral fertilizer. Otherwise it is
            // OverridedReadable when the computed right for N allows it, or when ActionRule
            // reports a memorized N coefficient for this entity, action status and supply; Blocked
            // otherwise.
            get
            {
                if (!IsCurrentActionAdvised || !IsMineralFertilizer(ProdFactId))
                {
                    if (ComputeFertilizerEquivalenceCoeffRightType(FertiElements.N) == RightType.OverridedReadable)
                    {
                        return RightType.OverridedReadable;
                    }
                    ActionView actionView = GetActionView();
                    // ActionStatusId must have a value here.
                    if (ActionRule.IsMemorizedCoeff(Entity, FertiElements.N, actionView.ActionDescription.ActionStatusId.Value, CurrentSupply))
                    {
                        return RightType.OverridedReadable;
                    }
                }
                return RightType.Blocked;
            }
        }
        /// <summary>
        /// Reads the element's main formula code from the ferti plot results for an advised action
        /// and from the plot results otherwise; CurrentPlot must exist. Without a SupportId the
        /// result is Blocked. With one, an empty code gives OverridedReadable, and so does an
        /// inclusive-dose code unless the action is advised with a mineral fertilizer. Any other
        /// code gives OverridedReadable only outside that case and when function "241" does not
        /// grant OverridedReadable.
        /// </summary>
        private RightType ComputeFertilizerEquivalenceCoeffRightType(FertiElements fertiElement)
        {
            string mainFormulaCode;
            if (IsCurrentActionAdvised)
            {
                mainFormulaCode = CurrentPlot.FertiDescription?.FertiPlotResults[fertiElement]?.MainFormulaCode;
            }
            else
            {
                mainFormulaCode = CurrentPlot.FertiDescription?.PlotResults[fertiElement]?.MainFormulaCode;
            }

            // only use the coefficient changing the support
            if (!SupportId.IsNullOrEmpty())
            {
                if (string.IsNullOrEmpty(mainFormulaCode))
                {
                    return RightType.OverridedReadable;
                }
                // only non-inclusive dose
                else if (FertiMethodRule.IsInclusiveDoseMainFormula(mainFormulaCode))
                {
                    if (!IsCurrentActionAdvised || !IsMineralFertilizer(ProdFactId))
                    {
                        return RightType.OverridedReadable;
                    }
                }
                // only no manual fertilizer
                if (!IsCurrentActionAdvised || !IsMineralFertilizer(ProdFactId))
                {
                    if (FunctionManager.Instance.GetFunction("241").RightType != RightType.OverridedReadable)
                    {
                        return RightType.OverridedReadable;
                    }
                }
            }

            return RightType.Blocked;
        }

        /// <summary>
        /// FertilizerEquivalenceCoeffRightType
        /// </summary>
        public RightType FertilizerEquivalenceCoeffRightType
        {
            get
            {
                // Computed from the P results only.
                return ComputeFertilizerEquivalenceCoeffRightType(FertiElements.P);
            }
        }

        #endregion
    }
}
