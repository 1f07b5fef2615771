/*
 * Wires the fertilizer editing module's lookup fields to their data providers and keeps the
 * fertilizer being edited consistent with its chosen supply kind. Each *_Initialize handler fills
 * the lookup filter before the lookup loads. It sets which keys are preselected from
 * CurrentItems.CurrentItem and which categories or kinds are offered. It uses a Minimal loading
 * level at startup and All when the user types filter criteria. The supply kind change handler
 * opens edit sessions on the current item, resets its nitrogen kind and referential fertilizer,
 * rewrites component values for the new kind, and rebuilds its harvest-year data sets. The
 * delete-command preview, the pre-save override and LoadFertilizer share the same current item and
 * module fields such as _supplyKinds.
 */
namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Supply.Fertilizer;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.Rights;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Lookups;

    /// <summary><see cref="PVModule{T, TView}"/> providing services and UI modules for managing Fertilizers</summary>
    public partial class InputFertilizerModule : Lanlavik.PV.Core.UIEntityForm.PVModule<Fertilizer, InputFertilizer.FertilizerView>
    {
        #region events for the lookup modules

        /// <summary>
        /// Reacts to a new supply kind id on the current item. e.CurrentValue is read with .Value
        /// without a check, so the handler expects a kind to be set. Wherever a business result
        /// fails, it sets e.Handled and returns before touching further fields.
        /// </summary>
        private void SupplyKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SupplyDescription, SupplyDescriptionView, int?> e)
        {
            // The livestock origin given to every component data set when the new kind is Special.
            // Manure and mineral fertilizer kinds get 0 instead.
            decimal liveStockOriginToBeSet = 100;
            LookupSupplyKind newSupplyKind;

            // The provider is taken from the view's module by context description. It is fetched
            // again before each GetEntity call below.
            var supplyKindDp = e.EntityView.Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription);

            var filter = new LookupSupplyKindFilter { LoadingLevel = LoadingLevel.Minimal, SupplyCategories = SupplyCategories.SansPrincipe };
            BusinessResult actionResult;
            // Loads the SansPrincipe kinds at Minimal level. Only the outcome in actionResult is
            // used here. That same result object is checked again after ManageUpdateFertiData and
            // passed to SetAllHarvestYearComponentDataSetsOnCurrentItem.
            supplyKindDp.GetEntities(filter, out actionResult);
            // If loading the kinds fails, the event is marked handled and the item is left as it
            // was.
            if (!CheckBusinessResult(actionResult))
            {
                e.Handled = true;
                return;
            }

            supplyKindDp = e.EntityView.Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription);

            // New supplykind
            newSupplyKind = supplyKindDp.GetEntity(e.CurrentValue.Value);

            // New supplykind managed
            if (newSupplyKind != null)
            {
                // The view image follows the new kind before any edit session is opened.
                e.EntityView.ImageId = newSupplyKind.ImageId;

                // Edit sessions are opened only when not already open, so a session begun by an
                // earlier change is reused.
                if (!CurrentItems.CurrentItem.IsEditing)
                {
                    CurrentItems.CurrentItem.BeginEdit();
                }

                // The component data set collection gets its own edit session, separate from the
                // item's.
                if (!CurrentItems.CurrentItem.ComponentDataSets.IsEditing)
                {
                    CurrentItems.CurrentItem.ComponentDataSets.BeginEdit();
                }

                supplyKindDp = e.EntityView.Module.InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription);

                // A first assignment with no previous value has no old kind to compare with.
                var oldSupplyKind = e.OldValue.HasValue ? supplyKindDp.GetEntity(e.OldValue.Value) : null;

                // Unit data is reworked only when both kinds are known and their component data
                // unit ids differ. For example, going from a kind with unit 3 to one with unit 5
                // calls ManageUpdateFertiData. A first assignment has no old kind and skips it.
                if (oldSupplyKind != null && oldSupplyKind.ComponentDataUnitId != newSupplyKind.ComponentDataUnitId)
                {
                    this.ManageUpdateFertiData();

                    // This checks the actionResult from loading the kinds, not a result from
                    // ManageUpdateFertiData. Its return value does not stop the handler.
                    this.CheckBusinessResult(actionResult);
                }

                // The description must be in edit before its nitrogen kind and referential
                // fertilizer fields are rewritten below.
                CurrentItems.CurrentItem.Description.BeginEdit();

                // The nitrogen kind is recomputed only when replacing a previous kind, not on the
                // first assignment.
                if (e.OldValue != null)
                {
                    // Kinds that carry a nitrogen fertilizer kind take it from the referential
                    // supply when it has one, else fall back to ProductInorganic. Kinds without
                    // one get null. If the referential supply id is set but GetEntity returns
                    // null, the nitrogen kind is left unchanged.
                    if (CurrentItems.CurrentItem.HasNitrogenFertilizerKind)
                    {
                        if (!CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.IsNullOrEmpty())
                        {
                            var supplyDp = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                            LookupSupply supply = supplyDp.GetEntity(CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.Value);
                            if (supply != null)
                            {
                                if (supply.NitrogenFertilizerKindId.HasValue)
                                {
                                    CurrentItems.CurrentItem.Description.NitrogenFertilizerKindId = supply.NitrogenFertilizerKindId;
                                }
                                else
                                {
                                    // The referential supply exists but has no nitrogen kind, so
                                    // the inorganic product default is used.
                                    CurrentItems.CurrentItem.Description.NitrogenFertilizerKindId = EnumHelper.GetNumericValue(NitrogenFertilizerKinds.ProductInorganic);
                                }
                            }
                        }
                        else
                        {
                            CurrentItems.CurrentItem.Description.NitrogenFertilizerKindId = EnumHelper.GetNumericValue(NitrogenFertilizerKinds.ProductInorganic);
                        }
                    }
                    else
                    {
                        CurrentItems.CurrentItem.Description.NitrogenFertilizerKindId = null;
                    }
                }

                // Only users with read-write fertilizing rights get the referential fertilizer
                // reset. The reset runs when either field is set. A null IsStandardizedOrApproved
                // also counts as set, because null != false.
                if (CurrentItems.CurrentItem.FertilizingRightType == RightType.ReadWrite && CurrentItems.CurrentItem.Description != null)
                {
                    // Si le type de fertilisant n'est pas renseigné alors remplacer le referentiel fertilisant par "Aucun" afin de ne pas bloquer l'enregistrement de l'engrais (PV_02_633)
                    if (CurrentItems.CurrentItem.Description.FertiFertilizerId.HasValue
                        || CurrentItems.CurrentItem.Description.IsStandardizedOrApproved != false)
                    {
                        CurrentItems.CurrentItem.Description.BeginEdit();
                        CurrentItems.CurrentItem.Description.FertiFertilizerId = null;
                        // Raised right after the referential fertilizer id has been cleared by
                        // this handler rather than by the user.
                        this._fertiFertilizerIdChangedAutomatically = true;
                        CurrentItems.CurrentItem.Description.IsStandardizedOrApproved = false;
                    }
                }

                // The new kind id is turned into SupplyKinds through its invariant string form.
                // Only Manure, Fertilizer and Special continue past the switch to the phrase,
                // toxicity and data-set steps.
                switch (EnumHelperPV.EnumValueOf<SupplyKinds>(e.CurrentValue.Value.ToString(CultureInfo.InvariantCulture)))
                {
                    // Manure only zeroes livestock origin in each data set. The other component
                    // values are kept.
                    case SupplyKinds.Manure:
                        foreach (var componentDataSet in CurrentItems.CurrentItem.ComponentDataSets)
                        {
                            if (!componentDataSet.Description.IsEditing)
                            {
                                componentDataSet.Description.BeginEdit();
                            }

                            componentDataSet.Description.LivestockOrigin = 0;
                        }

                        break;

                    // Case of mineral origin fertilizer
                    case SupplyKinds.Fertilizer:
                        // Mineral fertilizer clears the supply code and zeroes organic matter, dry
                        // matter, C/N and livestock origin in every data set. Each set's
                        // description is put in edit first.
                        CurrentItems.CurrentItem.SupplyDescription.Code = string.Empty;
                        foreach (var componentDataSet in CurrentItems.CurrentItem.ComponentDataSets)
                        {
                            if (!componentDataSet.Description.IsEditing)
                            {
                                componentDataSet.Description.BeginEdit();
                            }

                            componentDataSet.Description.OrganicMatter = 0;
                            componentDataSet.Description.DryMatter = 0;
                            componentDataSet.Description.C_N = 0;
                            componentDataSet.Description.LivestockOrigin = 0;
                        }

                        break;

                    // Special marks every data set as fully of livestock origin, using the value
                    // set at the top of the handler.
                    case SupplyKinds.Special:
                        foreach (var componentDataSet in CurrentItems.CurrentItem.ComponentDataSets)
                        {
                            if (!componentDataSet.Description.IsEditing)
                            {
                                componentDataSet.Description.BeginEdit();
                            }

                            componentDataSet.Description.LivestockOrigin = liveStockOriginToBeSet;
                        }

                        break;
                    // Any other kind keeps a single harvest-year data set, clears the code and
                    // returns. Risk phrases, toxicity and the customer-dependent data sets below
                    // are then left as they were.
                    default:
                        this.SetSingleHarvestYearComponentDataSetOnCurrentItem();
                        CurrentItems.CurrentItem.SupplyDescription.Code = string.Empty;
                        return;
                }

                // For the three handled kinds, risk and safety phrases are replaced by empty
                // collections.
                var info = new RiskAndSafetyPhrasesDescription { RiskPhrases = new RiskPhraseCollection(), SafetyPhrases = new SafetyPhraseCollection() };
                CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SetValues(info, true);

                // Toxicity is reset to a fresh description in the same way.
                var infoTox = new ToxicityDescription();
                CurrentItems.CurrentItem.ToxicityDescription.SetValues(infoTox, true);

                // Only Lanlavik customers keep one harvest year data set. All other customers get a
                // data set for every harvest year.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Lanlavik)
                {
                    // Rebuilds a data set for each harvest year using the shared actionResult. On
                    // failure the event is marked handled, but the field changes made above stay
                    // on the item.
                    this.SetAllHarvestYearComponentDataSetsOnCurrentItem(actionResult);
                    if (!CheckBusinessResult(actionResult))
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    this.SetSingleHarvestYearComponentDataSetOnCurrentItem();
                }
            }
        }

        /// <summary>
        /// Prepares the supply lookup for the current item. When the module is restricted to
        /// _supplyKinds, the lookup shows those kinds. It preselects the module's kinds if the
        /// item's kind id is 0, else the item's own kind. Without a restriction, a zero kind
        /// filters by the SansPrincipe category instead of a kind.
        /// </summary>
        private void LookupSupply_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                if (this._supplyKinds != SupplyKinds.Unspecified)
                {
                    e.Params.SupplyKindsToDisplay = this._supplyKinds;
                    if (this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId == 0)
                    {
                        e.Params.SupplyKinds = this._supplyKinds;
                    }
                    else
                    {
                        e.Params.SupplyKinds = EnumHelperPV.EnumValueOf<SupplyKinds>(this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.ToString());
                    }
                }
                else
                {
                    if (this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId == 0)
                    {
                        e.Params.SupplyCategories = SupplyCategories.SansPrincipe;
                    }
                    else
                    {
                        e.Params.SupplyKinds = EnumHelperPV.EnumValueOf<SupplyKinds>(this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.ToString());
                    }
                }

                // Whatever the branch above chose, the displayed categories are always
                // SansPrincipe and only File data is listed.
                e.Params.SupplyCategoriesToDisplay = SupplyCategories.SansPrincipe;
                e.Params.DataKinds = DataKinds.File;

                if (this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.HasValue)
                {
                    // The item's current referential supply is preselected so it shows as chosen
                    // when the lookup opens.
                    e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.Value };
                }

                // Typed criteria load every level with the criteria text. At startup only Minimal
                // is loaded. Other triggers keep the level the parameters already had.
                if (e.FilterParams != null)
                {
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                    e.Params.LoadingLevel = LoadingLevel.All;
                }
                else if (e.CurrentTrigger == InitializeTrigger.Startup)
                {
                    e.Params.LoadingLevel = LoadingLevel.Minimal;
                }

                // Whether the lookup filter is enabled is derived from the current item and its
                // referential supply id.
                if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
                {
                    // PV_[ConsumptionInput.Main.ManureRegistration].2.0_20-0.472154.lma => MR_PureLanlavikA_00.022 :PVRULES_00_060 - affichage des Engrais Import/Export non disponible pour la saisie
                    e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(this.CurrentItems.CurrentItem, this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId);
                }
            }
        }

        /// <summary>
        /// The referential lookup is only filled for customers other than Lanlavik. For Lanlavik, the
        /// only selected key is Guid.Empty, so nothing real is selected.
        /// </summary>
        private void LookupSupplyReferential_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            // Unlike the supply lookup, the category is always SansPrincipe here, and kinds are
            // set only when the module is restricted to them.
            if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Lanlavik && this.CurrentItems.CurrentItem != null)
            {
                e.Params.SupplyCategories = SupplyCategories.SansPrincipe;
                e.Params.DataKinds = DataKinds.File;

                if (this._supplyKinds != SupplyKinds.Unspecified)
                {
                    e.Params.SupplyKinds = this._supplyKinds;
                }

                // A Guid.Empty referential id counts as no selection and gives an empty key set,
                // not a set holding Guid.Empty.
                if (this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.HasValue
                    && this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId != Guid.Empty)
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.SupplyDescription.ReferentialSupplyId.Value };
                }
                else
                {
                    e.Params.SelectedKeys = new HashSet<Guid>();
                }

                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.All;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else if (e.CurrentTrigger == InitializeTrigger.Startup)
                {
                    e.Params.LoadingLevel = LoadingLevel.Minimal;
                }
            }
            else
            {
                e.Params.SelectedKeys = new HashSet<Guid>();
                e.Params.SelectedKeys.Add(Guid.Empty);
            }
        }

        /// <summary>
        /// Prepares the farm group lookup and preselects the description's farm group when one is
        /// set. Explicit _farmGroupIdsToDisplay take precedence over the default filter settings'
        /// farm groups.
        /// </summary>
        private void LookupFarmGroup_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                if (!this.CurrentItems.CurrentItem.Description.FarmGroupId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { this.CurrentItems.CurrentItem.Description.FarmGroupId.Value };
                }

                if (this._farmGroupIdsToDisplay != null)
                {
                    e.Params.FarmGroupIds = this._farmGroupIdsToDisplay;
                }
                else if (this.FertilizerFilter.DefaultFilterSettings != null)
                {
                    e.Params.FarmGroupIds = this.FertilizerFilter.DefaultFilterSettings.FarmGroupIds;
                }

                // Unlike the other lookups, the trigger is not consulted. Without criteria,
                // Minimal is loaded whenever default settings exist. Otherwise the event is marked
                // handled, as it is when there is no current item.
                if (e.FilterParams != null)
                {
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                    e.Params.LoadingLevel = LoadingLevel.All;
                }
                else if (this.FertilizerFilter.DefaultFilterSettings != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.Minimal;
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Prepares the unit lookup from the module's unit kind, usage and visibility fields. It
        /// starts at Minimal level with a footer notifier.
        /// </summary>
        private void InputFertilizerModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = _unitKinds;
            e.Params.UnitUsageKinds = _unitUsageKinds;
            e.Params.UnitVisibility = _unitVisibility;
            e.Params.LoadingLevel = LoadingLevel.Minimal;
            e.Params.HasFooterNotifier = true;

            // The source property decides the unit role. PurchaseUnitId asks for purchase units,
            // and any other property asks for input units.
            if (e.SourceProperty.Name == "PurchaseUnitId")
            {
                e.Params.SupplyUnitKind = SupplyUnitKind.PurchaseUnit;
            }
            else
            {
                e.Params.SupplyUnitKind = SupplyUnitKind.InputUnit;
            }

            // Typed criteria switch to All and accept a single character. Because Minimal is
            // already set above, the startup branch repeats it, and other triggers without
            // criteria also stay Minimal.
            if (e.FilterParams != null)
            {
                e.Params.FilterValueMinLength = 1;

                e.Params.LoadingLevel = LoadingLevel.All;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Startup)
            {
                e.Params.LoadingLevel = LoadingLevel.Minimal;
            }
        }

        /// <summary>
        /// Prepares the supply kind lookup, always limited to SansPrincipe and further to
        /// _supplyKinds when the module is restricted.
        /// </summary>
        private void LookupSupplyKind_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e)
        {
            e.Params.SupplyCategories = SupplyCategories.SansPrincipe;
            if (this._supplyKinds != SupplyKinds.Unspecified)
            {
                e.Params.SupplyKinds = this._supplyKinds;
            }

            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.SupplyDescription != null)
            {
                // The item's current kind is preselected only when its id is nonzero.
                if (this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId != 0)
                {
                    e.Params.SelectedKeys = new HashSet<int> { this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.Value };
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.All;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Startup)
            {
                e.Params.LoadingLevel = LoadingLevel.Minimal;
            }
        }

        /// <summary>
        /// Prepares the referential fertilizer lookup, listing File data only. It uses the same
        /// criteria and startup loading rules as the other lookups.
        /// </summary>
        private void LookupFertiFertilizer_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFertiFertilizerFilter> e)
        {
            //// Fix PV_02_684
            e.Params.DataKinds = DataKinds.File;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.All;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Startup)
            {
                e.Params.LoadingLevel = LoadingLevel.Minimal;
            }
        }

        /// <summary>
        /// This overload differs from the unit handler only by its filter type. It preselects the
        /// description's nitrogen fertilizer kind when one is set.
        /// </summary>
        private void InputFertilizerModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupNitrogenFertilizerKindFilter> e)
        {
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.Description != null)
            {
                if (this.CurrentItems.CurrentItem.Description.NitrogenFertilizerKindId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<int> { this.CurrentItems.CurrentItem.Description.NitrogenFertilizerKindId.Value };
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.All;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Startup)
            {
                e.Params.LoadingLevel = LoadingLevel.Minimal;
            }
        }
        #endregion

        #region event the module
        /// <summary>
        /// Vets only the Delete command and only ever sets CanExecute to false, never to true. With
        /// one selected item, a read-only item blocks deletion. With none selected, deletion stays
        /// allowed only for an editable current item. With several, one editable item is enough:
        /// two read-only plus one editable stays executable.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            //// Correction PV_.[ConsumptionInput.Main.FertilizerRegistration].2.1_20-028888 PV_DOSSIERS_RESULTATS_00_007 Module de pilotage Fertilisation : Menu contextuel suppression engrais
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                if (this.CurrentItems.SelectedItems.Count == 1)
                {
                    if (this.CurrentItems.SelectedItems[0].IsReadOnly)
                    {
                        e.CanExecute = false;
                    }
                }
                else
                {
                    // Cas le user ne selcetionne rien : Pas de SelectedItems, on peut supprimmer l'engrais uniquement s'il a les droits suffisants
                    if (this.CurrentItems.SelectedItems.Count == 0 && this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.IsReadOnly)
                    {
                        // Leaves CanExecute as it arrived, so the command stays available.
                        return;
                    }
                    else
                    {
                        // Test les droits que l'utilisateur dispose pour chaque engrai selectionné,
                        // si parmi la liste des items selectionnés un est modifiable on autorise la suppression
                        foreach (var item in this.CurrentItems.SelectedItems)
                        {
                            if (!item.IsReadOnly)
                            {
                                return;
                            }
                        }

                        // Reached when nothing is selected and there is no editable current item,
                        // or when every selected item is read-only.
                        e.CanExecute = false;
                    }
                }
            }
        }
        #endregion

        #region overides
        /// <summary>
        /// Executed before the save changes of the module
        /// </summary>
        /// <returns>Boolean value</returns>
        protected override bool BeforeSaveExecuted()
        {
            // Edit Dataset in case of addition or manage dataset-years before saving the fertilizer
            if (this.CurrentItems.CurrentItem != null)
            {
                // A fertilizer being added gets its component data sets copied before the data
                // sets are reported. Reporting runs for every save that has a current item.
                if (this.CurrentItems.CurrentItem.IsAdding)
                {
                    this.CopyFertilizerComponentDataSet(this.CurrentItems.CurrentItem);
                }

                this.ReportComponentDataSets();
            }

            // The base class still decides the final result after the data sets are prepared.
            return base.BeforeSaveExecuted();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Chargement d’un engrais à partir de son Id
        /// </summary>
        /// <param name="fertilizerId">Id de l'engrais</param>
        internal void LoadFertilizer(Guid fertilizerId)
        {
            // The id is stored before LoadData runs at the Full info level.
            this._idToLoad = fertilizerId;
            this.LoadData(FertilizerInfoLevels.Full);

            // The current item's harvest year comes from the default filter settings. Both the
            // loaded current item and those settings are dereferenced without a check.
            this.CurrentItems.CurrentItem.CurrentHarvestYearId = this.FertilizerFilter.DefaultFilterSettings.HarvestYearId;

            // The three kind ids are parsed from each member's data value. A loaded Special,
            // Fertilizer or Manure supply opens tab index 2, and any other kind opens index 4.
            // SupplyKindId must have a value here.
            if (new List<int>
                {
                    int.Parse(SupplyKinds.Special.GetDataValue(), CultureInfo.InvariantCulture),
                    int.Parse(SupplyKinds.Fertilizer.GetDataValue(), CultureInfo.InvariantCulture),
                    int.Parse(SupplyKinds.Manure.GetDataValue(), CultureInfo.InvariantCulture)
                }.Contains(this.CurrentItems.CurrentItem.SupplyDescription.SupplyKindId.Value))
            {
                this.CurrentTabControlIndex = 2;
            }
            else
            {
                this.CurrentTabControlIndex = 4;
            }
        }
        #endregion
    }
}
