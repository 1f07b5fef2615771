/*
 * Fills the parameters of the lookup (selection list) modules opened from the input action screen,
 * with each handler writing into e.Params before the lookup loads. Most handlers follow one
 * pattern: when the user typed filter criteria they ask for a Light load filtered by that text,
 * and when opened by the Load trigger without criteria they ask for a Searching load. Several
 * handlers read the action being edited through CurrentItems.CurrentItem to preselect its current
 * values and to narrow the offered kinds by operation kind or by the advised state. The supply
 * lookup is split across three methods: InitializeLookupSupply wraps InitializeLookupSupplyCommon
 * in an hourglass wait, and the common part calls GetSupplyKindsWithDisplayOnlySeedTreatment.
 * Access rights are checked by function code through FunctionManager.Instance.
 */
using Lanlavik.Data;


using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Settings;

using Lanlavik.PV.Core.Parcels.Plot;

using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

using System;

using System.Collections.Generic;

using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : ICropProvider
    {
        /// <summary>
        /// Typed criteria win over the trigger: with FilterParams present the lookup loads lightly
        /// on the criteria text. With no criteria and a trigger other than Load, e.Params is left
        /// untouched.
        /// </summary>
        private void InitializeTreatmentOrigin(object sender, InitializeLookupModuleEventArgs<LookupTreatmentOriginFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;

                // The criteria text becomes the filter value, so only matching rows are loaded at
                // the Light level.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
            }
        }

        /// <summary>
        /// Same criteria-or-Load rule as the treatment origin lookup, applied to the effluent
        /// treatment filter.
        /// </summary>
        private void InitializeEffluentTreatment(object sender, InitializeLookupModuleEventArgs<LookupEffluentTreatmentFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
            }
        }

        /// <summary>
        /// Generic form of the criteria-or-Load rule, usable by any lookup whose filter derives
        /// from LookupFilterBase.
        /// </summary>
        private void InitializeFilterBase<T>(object sender, InitializeLookupModuleEventArgs<T> e) where T : LookupFilterBase
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
            }
        }

        /// <summary>
        /// Same criteria-or-Load rule, applied to the fertilizer application method filter.
        /// </summary>
        private void InitializeFertilizerApplicationMethod(object sender, InitializeLookupModuleEventArgs<LookupFertilizerApplicationMethodFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
            }
        }

        /// <summary>
        /// Sets the good practice kind from the current operation, then applies the
        /// criteria-or-Load rule, then preselects the good practices already stored on the action.
        /// </summary>
        private void InitializeLookupGoodPractice(object sender, InitializeLookupModuleEventArgs<LookupGoodPracticeFilter> e)
        {
            // The null-conditional chain yields null when there are no current items, no current
            // item or no current operation. In that case GoodPracticeKind is left as it was.
            LookupOperation operation = this.CurrentItems?.CurrentItem?.CurrentOperation;
            if (operation != null)
            {
                // The kind depends on both the operation kind id and the current national
                // operation, which may itself be null.
                GoodPracticeKind goodPractTypeId = Core.Action.CuadernoAction.CuadernoActionRule.GetGoodPracticeKind(operation.OperationKindId, this.CurrentItems?.CurrentItem?.CurrentNationalOperation);
                e.Params.GoodPracticeKind = goodPractTypeId;
            }
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
            }
            // An empty id list is treated like a null one, so SelectedKeys is only assigned when
            // at least one good practice is stored.
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.CuadernoAction.GoodPracticeIds != null
              && this.CurrentItems.CurrentItem.CuadernoAction.GoodPracticeIds.Any())
            {
                // Copying into a HashSet collapses any duplicate ids.
                e.Params.SelectedKeys = new HashSet<short>(this.CurrentItems.CurrentItem.CuadernoAction.GoodPracticeIds);
            }
        }

        /// <summary>
        /// Configures the producer lookup only when an action is being edited; otherwise e.Params
        /// is not changed and no opening flag is set.
        /// </summary>
        private void InitializeFertilizerProducerMethod(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
                // Farms are included as well as external thirds, and both are restricted to the
                // Producer kind.
                e.Params.IsFarmIncluded = true;
                e.Params.ThirdKinds = ThirdKinds.Producer;
                e.Params.FarmThirdKinds = ThirdKinds.Producer;
                e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(this.DefaultFilter);
                e.Params.FarmGroupId = this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId;

                // The shared opening flags are reset before this lookup's own flag is raised. The
                // order matters: reversing it would clear _isProducerLookupOpening immediately
                // after setting it.
                ResetIsExternalThirdLookupOpeningProperties();
                _isProducerLookupOpening = true;
            }
        }

        private void InitializeLookupMotivation(object sender, InitializeLookupModuleEventArgs<LookupMotivationFilter> e)
        {
            // Referential data is the default, and it stays that way unless typed criteria and the
            // function "38" rights below widen it.
            e.Params.DataKinds = DataKinds.Referential;
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ActionDescription != null && !this.CurrentItems.CurrentItem.ActionDescription.MotivationId.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = new HashSet<Guid>();
                // MotivationId has already been checked as not null or empty, so the cast to Guid
                // gives the stored motivation, which becomes the only preselected key.
                e.Params.SelectedKeys.Add((Guid)this.CurrentItems.CurrentItem.ActionDescription.MotivationId);
            }
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Light;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // A creation or add-from-referential right on function "38" lets the lookup show
                // user data next to referential data. It also lets users create user data from a
                // referential row.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "38") || 
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "38"))
                {
                    e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
                else
                {
                    e.Params.DataKinds = DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = false;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
            }
            // ApplyRights is set on every call, whichever branch ran.
            e.Params.ApplyRights = true;
        }

        private void InitializeLookupPlotSurfaceKind(object sender, InitializeLookupModuleEventArgs<LookupPlotSurfaceKindFilter> e)
        {
            LookupOperation currentOperation = null;
            // The managed property is initialised from PlotSettings before any check, so it
            // applies even when no plot row is current.
            PlotRule.InitSurfaceKindFilterManagedProperty(e.Params, PlotSettings);

            // Kinds, plot and selection are only set when the action has a current plot row.
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ActionPlots != null && this.CurrentItems.CurrentItem.ActionPlots.CurrentItem != null)
            {
                // Advised actions offer plots and blocks regardless of the operation.
                if (IsCurrentActionAdvised)
                {
                    e.Params.SurfaceKinds = SurfaceKinds.Plot | SurfaceKinds.Block;
                }
                else
                {
                    currentOperation = LookupOperationDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionDescription.OperationId);
                    if (currentOperation != null)
                    {
                        // The numeric operation kind id is formatted with the invariant culture
                        // and parsed into OperationKinds. For example, Preparation gives
                        // Plot|Network, Irrigation gives Plot|Block, and any other kind gives Plot
                        // only.
                        var operationKind = EnumHelperPV.EnumValueOf<OperationKinds>(currentOperation.OperationKindId.ToString(CultureInfo.InvariantCulture));
                        switch (operationKind)
                        {
                            case OperationKinds.Preparation:
                                e.Params.SurfaceKinds = SurfaceKinds.Plot | SurfaceKinds.Network;
                                break;
                            case OperationKinds.Irrigation:
                                e.Params.SurfaceKinds = SurfaceKinds.Plot | SurfaceKinds.Block;
                                break;
                            default:
                                e.Params.SurfaceKinds = SurfaceKinds.Plot;
                                break;
                        }
                    }
                    else
                    {
                        // An operation id that resolves to no operation falls back to plain plots.
                        e.Params.SurfaceKinds = SurfaceKinds.Plot;
                    }
                }
                // The lookup is limited to the current row's plot.
                e.Params.PlotIds = new HashSet<Guid>() { this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId };

                e.Params.LoadingLevel = LoadingLevel.Searching;

                // The key combines the row's surface kind id with its plot id, so the surface
                // already chosen on that row is preselected.
                var lookupPlotSurface = EntityKey.Create(new LookupPlotSurfaceKind() { Id = this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.SurfaceKindId, PlotId = this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId });


                e.Params.SelectedKeys = new HashSet<EntityKey>() { lookupPlotSurface };
            }
        }


        /// <summary>
        /// Shared supply lookup setup; it reads CurrentItems.CurrentItem without a null check, so
        /// callers must ensure an action is current. Supply kinds come from one of three branches:
        /// the operation's own supply kinds, Plant only for an advised action without them, or a
        /// broad default set.
        /// </summary>
        private void InitializeLookupSupplyCommon(InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            var currentOperation = LookupOperationDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionDescription.OperationId);
            if (currentOperation != null && !EnumerableHelper.IsNullOrEmpty(currentOperation.OperationSupplyKinds))
            {
                var supplyKindsHasPhytoCategory = false;
                // Botanical species are shown only when the operation kind is phytosanitary
                // treatment.
                e.Params.IsBotanicalSpeciesDisplayed = OperationKinds.PhytosanitaryTreatment == EnumHelperPV.EnumValueOf<OperationKinds>(currentOperation.OperationKindId.ToString(CultureInfo.InvariantCulture));
                foreach (OperationSupplyKind supKinds in currentOperation.OperationSupplyKinds)
                {
                    // For advised actions only kinds whose master category is Plant are added, and
                    // the phyto flag stays false.
                    if (IsCurrentActionAdvised)
                    {
                        // MasterEnumValueOf maps a supply kind to the category it belongs to.
                        var supplyCateg = (SupplyCategories)EnumHelperPV.MasterEnumValueOf<SupplyCategories, SupplyKinds>(EnumHelperPV.EnumValueOf<SupplyKinds>(supKinds.Id.ToString(CultureInfo.InvariantCulture)));
                        if (supplyCateg == SupplyCategories.Plant)
                        {
                            // The kinds are OR-ed into whatever e.Params.SupplyKinds already
                            // holds, so the result builds up across the loop.
                            e.Params.SupplyKinds |= EnumHelperPV.EnumValueOf<SupplyKinds>(supKinds.Id.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    else
                    {
                        // For non-advised actions every operation supply kind is added. The loop
                        // also records whether any of them belongs to the Phyto category.
                        e.Params.SupplyKinds |= EnumHelperPV.EnumValueOf<SupplyKinds>(supKinds.Id.ToString(CultureInfo.InvariantCulture));

                        var supplyCateg = (SupplyCategories)EnumHelperPV.MasterEnumValueOf<SupplyCategories, SupplyKinds>(EnumHelperPV.EnumValueOf<SupplyKinds>(supKinds.Id.ToString(CultureInfo.InvariantCulture)));
                        if (supplyCateg == SupplyCategories.Phyto)
                        {
                            supplyKindsHasPhytoCategory = true;
                        }
                    }
                }

                // The seed-treatment-only kinds are assigned only when at least one kind results;
                // None leaves the parameter as it was.
                var supplyKindsWithDisplayOnlySeedTreatment = GetSupplyKindsWithDisplayOnlySeedTreatment(currentOperation, e.Params.SupplyKinds, supplyKindsHasPhytoCategory);
                if (supplyKindsWithDisplayOnlySeedTreatment != SupplyKinds.None)
                {
                    e.Params.SupplyKindsWithDisplayOnlySeedTreatment = supplyKindsWithDisplayOnlySeedTreatment;
                }
            }
            else if (IsCurrentActionAdvised)
            {
                e.Params.SupplyCategories = SupplyCategories.Plant;
            }
            else
            {
                // When the operation lists no supply kinds, a non-advised action offers these four
                // categories and the full kind list below.
                e.Params.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Plant | SupplyCategories.OtherSupplies | SupplyCategories.ExogenousOrganicMatters;
                e.Params.SupplyKinds = SupplyKinds.Fungicide | SupplyKinds.Herbicide | SupplyKinds.Insecticide | SupplyKinds.OtherSanitarySupplies | SupplyKinds.Trateros | SupplyKinds.Mineral | SupplyKinds.IHM |
                                       SupplyKinds.EtherealPlants | SupplyKinds.SpecialPlants | SupplyKinds.SimplePlants | SupplyKinds.ForagingPlants |
                                       SupplyKinds.PhytoAdjuvant | SupplyKinds.Nitrogen | SupplyKinds.Phosphorus | SupplyKinds.Potassium | SupplyKinds.TraceElement |
                                       SupplyKinds.PotassiumPhosphorus | SupplyKinds.NitrogenPotassium | SupplyKinds.NitrogenPhosphorus | SupplyKinds.NitrogenPhosphorusPotassium |
                                       SupplyKinds.Lime | SupplyKinds.Organic | SupplyKinds.Water | SupplyKinds.OtherAgronomicSupply | SupplyKinds.Predator | SupplyKinds.OtherFertilizers |
                                       SupplyKinds.OrganoMineral | SupplyKinds.ExogenousOrganicMatter |
                                       SupplyKinds.Genetical | SupplyKinds.Mollusk | SupplyKinds.BioControl | SupplyKinds.Dog | SupplyKinds.NaturalOil |
                                       SupplyKinds.VegetableExtracts | SupplyKinds.Acaricide;
            }

            e.Params.MustAddTextToWaterSupplies = true;
            // Harvest year and farm groups come from the default settings of the action filter,
            // which is cast to FilterBase to reach them.
            e.Params.CurrentHarvestYearId = ((FilterBase)this.ActionFilter).DefaultFilterSettings.HarvestYearId;

            e.Params.FarmGroupIds = ((FilterBase)this.ActionFilter).DefaultFilterSettings.FarmGroupIds.ToList();

            e.Params.IsOpenFromCombobox = true;

            if (this.CurrentItems.CurrentItem.ActionPlots != null)
            {
                // Farm ids are the distinct farms of the action's plots; two plots on one farm
                // give one id.
                e.Params.FarmIds = this.CurrentItems.CurrentItem.ActionPlots.Select(plot => plot.FarmId).Distinct().ToList();

                // Stock is displayed only when function "150" exists and its right type is
                // Content.
                if (FunctionManager.Instance.GetFunction("150") != null &&
                    FunctionManager.Instance.GetFunction("150").RightType == RightType.Content)
                {
                    e.Params.IsStockDisplayed = true;
                }
            }

            // For an advised action the farms fall back to the default filter's farm ids when the
            // plots gave none. This also covers ActionPlots being null, which leaves FarmIds
            // unset.
            if (this.CurrentItems.CurrentItem.IsAdvised)
            {
                if (e.Params.FarmIds.IsNullOrEmpty())
                {
                    e.Params.FarmIds = ((FilterBase)this.ActionFilter).DefaultFilterSettings.FarmIds;
                }

                // The numeric status id is formatted as text and parsed into ActionStatuses.
                e.Params.ActionStatus = EnumHelperPV.EnumValueOf<ActionStatuses>(this.CurrentItems.CurrentItem.ActionDescription.ActionStatusId.ToString());
            }

            e.Params.ActionDate = this.CurrentItems.CurrentItem.ActionDescription.EndingDate;
            e.Params.CropHarvestIds = this.CurrentItems.CurrentItem.ActionCropHarvestIds;
            e.Params.BotanicalSpeciesIds = this.CurrentItems.CurrentItem.ActionBotanicalSpeciesIds;

            // Unapproved phytos are shown when the user setting equals the integer value of
            // ApprovalRoutine.Active.
            e.Params.DisplayUnapprovedPhytos = ActionSettings.ActionUserSettings.IsUnlicensedPhytoShowed == (int)ApprovalRoutine.Active;
            e.Params.FarmGroupId = this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId;

            // A non-empty supply list always gets a fresh selection set. If the current supply has
            // no product id, that set stays empty.
            if (!this.CurrentItems.CurrentItem.ActionSupplies.IsNullOrEmpty())
            {
                e.Params.SelectedKeys = new HashSet<Guid>();
                if (this.CurrentItems.CurrentItem.ActionSupplies.CurrentItem != null && !this.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add((Guid)this.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId);
                }
            }
            // Any right on function "217" other than None turns on sorting by use.
            if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "217"))
            {
                e.Params.IsUsedSorted = true;
            }
        }

        /// <summary>
        /// Returns the phyto supply kinds the lookup should show only for seed treatment. The
        /// result is None for advised actions and for operations other than phytosanitary
        /// treatment.
        /// </summary>
        public SupplyKinds GetSupplyKindsWithDisplayOnlySeedTreatment(LookupOperation lookupOperation, SupplyKinds supplyKinds, bool hasSupplyKindsPhytoCategory)
        {
            SupplyKinds supplyKindsWithDisplayOnlySeedTreatment = SupplyKinds.None;

            // The operation kind is compared by converting the string value of the
            // PhytosanitaryTreatment enum member to an integer.
            if (!IsCurrentActionAdvised && lookupOperation.OperationKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.PhytosanitaryTreatment), CultureInfo.InvariantCulture))
            {
                // When no operation kind was in the Phyto category, all eleven kinds below are
                // shown only for seed treatment.
                if (hasSupplyKindsPhytoCategory == false)
                {
                    supplyKindsWithDisplayOnlySeedTreatment = SupplyKinds.Fungicide | SupplyKinds.Herbicide | SupplyKinds.Insecticide |
                                                              SupplyKinds.Genetical | SupplyKinds.Mollusk | SupplyKinds.BioControl | SupplyKinds.Dog |
                                                              SupplyKinds.Predator | SupplyKinds.NaturalOil | SupplyKinds.VegetableExtracts | SupplyKinds.Acaricide;
                }
                else
                {
                    // Otherwise each of the same eleven kinds is added only if supplyKinds lacks
                    // it. For example, supplyKinds = Fungicide|Herbicide gives the other nine
                    // kinds.
                    if (supplyKinds.HasFlag(SupplyKinds.Insecticide) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Insecticide;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Genetical) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Genetical;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Herbicide) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Herbicide;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Mollusk) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Mollusk;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.BioControl) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.BioControl;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Dog) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Dog;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Fungicide) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Fungicide;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Predator) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Predator;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.NaturalOil) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.NaturalOil;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.VegetableExtracts) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.VegetableExtracts;
                    }

                    if (supplyKinds.HasFlag(SupplyKinds.Acaricide) == false)
                    {
                        supplyKindsWithDisplayOnlySeedTreatment |= SupplyKinds.Acaricide;
                    }
                }
            }

            return supplyKindsWithDisplayOnlySeedTreatment;
        }

        /// <summary>
        /// Entry point for the supply lookup; it does nothing when no action is current, which also
        /// protects InitializeLookupSupplyCommon from a null item.
        /// </summary>
        private void InitializeLookupSupply(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                try
                {
                    // The hourglass is started before the work and stopped in finally, so it is
                    // cleared even if the setup throws.
                    Hourglass.StartWait();
                    InitializeLookupSupplyCommon(e);
                    if (this.CurrentItems.CurrentItem.ActionSupplies != null && this.CurrentItems.CurrentItem.ActionSupplies.Any())
                    {
                        // The affected list holds the product id of each supply on the action,
                        // skipping those without one.
                        e.Params.AffectedSupplyIds = new List<Guid>();

                        foreach (var x in this.CurrentItems.CurrentItem.ActionSupplies)
                        {
                            if (!x.ProdFactId.IsNullOrEmpty())
                            {
                                e.Params.AffectedSupplyIds.Add(x.ProdFactId);
                            }
                        }
                    }

                    if (e.FilterParams != null)
                    {
                        // Any creation or add-from-referential right on functions "41" to "45",
                        // "111" or "112" lets the lookup show and create user data.
                        if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "41") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "41") ||
                           FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "42") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "42") ||
                           FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "43") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "43") ||
                           FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "44") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "44") ||
                           FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "45") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "45") ||
                           FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "111") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "111") ||
                           FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "112") ||
                           FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "112")
                        )
                        {
                            e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                            e.Params.CanCreateUserDataFromReferential = true;
                        }
                        else
                        {
                            e.Params.DataKinds = DataKinds.Referential;
                            e.Params.CanCreateUserDataFromReferential = false;
                        }

                        e.Params.LoadingLevel = LoadingLevel.Light;
                        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                        // Typed criteria filter by containment and take effect from two
                        // characters.
                        e.Params.FilterValueMinLength = 2;
                        e.Params.FilterContains = true;
                    }
                    else if (e.CurrentTrigger == InitializeTrigger.Load)
                    {
                        // Opening by Load without criteria offers referential data only. With
                        // neither criteria nor Load, DataKinds and the loading level keep whatever
                        // value they already had.
                        e.Params.DataKinds = DataKinds.Referential;
                        e.Params.LoadingLevel = LoadingLevel.Searching;
                    }
                }
                finally
                {
                    Hourglass.StopWait();
                }
            }
        }
    }
}
