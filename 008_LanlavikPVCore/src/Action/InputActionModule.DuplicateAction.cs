/*
 * Duplicates input actions and keeps the action list's sort order in step with the module's saved
 * sort. DuplicateAction deep-copies a loaded action, resets its source, guidance, stage, document
 * and quantity data, preloads the supply and plot lookups, adds the copy to CurrentItems and
 * refreshes coefficients and caution flags. DisplaySpecificationDiagMessageAlert and
 * AnySpecificationInPlots decide whether to offer the specification diagnosis. The burying helpers
 * derive a right from the action's products and fill or clear the burying mode and delay. AddSort,
 * its collection-changed handler and AddDiagnosisToSort rebuild SortDescriptions from the
 * _currentSortDescriptions mirror, detaching the handler while they edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.SpecificationDiagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using System.Windows;
using Lanlavik.PV.Common.Settings;


namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
        /// <summary>
        /// Duplique l'action courante
        /// </summary>
        /// <param name="parameters">Paramètres de duplication</param>
        /// <param name="lastActionDate">Date de la dernière action d'entrée</param>
        /// <param name="businessResult">Résultat métier</param>
        /// <param name="actionView"></param>
        public void DuplicateAction(DuplicateActionParams parameters, ActionView actionView, DateTime? lastActionDate, BusinessResult businessResult)
        {
            // The try/finally exists so that CheckStartingDate, which may be switched off below,
            // is set back to true on every exit, including when an exception is thrown.
            try
            {
                // When the module was opened from a plot or a fertilizing plot state, the starting
                // date check is turned off for the whole duplication.
                if (States.IsActive(CommonStates.OpenFromPlotState) || States.IsActive(CommonStates.OpenFromFertiPlot))
                {
                    CheckStartingDate = false;
                }

                // Without a caller-supplied date, the last input action date is recomputed from
                // the module's own CurrentItems (null argument); otherwise the given value is
                // stored as is.
                if (!lastActionDate.HasValue)
                {
                    SearchLastInputActionDate(null);
                }
                else
                {
                    _lastInputActionDate = lastActionDate;
                }

                DateTime? duplicatedActionStartDate = parameters.DuplicatedAction.ActionDescription.StartingDate;
                DateTime? duplicatedActionEndDate = parameters.DuplicatedAction.ActionDescription.EndingDate;

                double? defaultActionDurationInDays = null;

                //On calcul la durée de l'action dupliquée uniquement si elle comporte une date de fin.
                if (duplicatedActionStartDate.HasValue && duplicatedActionEndDate.HasValue)
                {
                    // Duration is kept as fractional days. For example, a start at 08:00 and an
                    // end two days later at 20:00 give 2.5. It stays null when either date is
                    // missing, and CompleteDuplicateAction receives that null.
                    defaultActionDurationInDays = (duplicatedActionEndDate.Value - duplicatedActionStartDate.Value).TotalDays;
                }

                if (actionView != null)
                {
                    // Plots, supplies and specifications are loaded onto the view before the deep
                    // copy below, so that the copy carries them.
                    LoadActionDetail(actionView,
                        ActionInfoLevels.ActionPlots | ActionInfoLevels.ActionSupplies | ActionInfoLevels.Specifications, chargeSpecificParcelles: true,
                        businessResult: businessResult);
                }

                //Clone de l'action pour éviter de modifier l'action d'origine.
                Common.Action.Action newAction = new Common.Action.Action();
                // The deep copy goes into a fresh Action, so the later changes to plots, documents
                // and ids never touch the entity of actionView.
                CloneableManager.DeepCopy(actionView.Entity, newAction);

                //L'action dupliquée n'a pas de source
                newAction.ActionDescription.IsVisible = (short)VisibilityCode.Visible;
                // The copy is forced visible and detached from any source action.
                newAction.ActionDescription.SourceId = null;


                // Each plot is registered with the helper for the current harvest year, or with a
                // null year when there is none.
                foreach (var item in newAction.ActionPlots)
                {
                    _mileosUIHelper.AddPlotId(item.PlotId, CurrentHarvestYear?.YearId);

                    // A plot with a guidance id keeps the old id in DuplicateGuidanceId and gets a
                    // new Guid, so the copy does not share a guidance id with the source while the
                    // link back stays available.
                    if (!item.GuidanceId.IsNullOrEmpty())
                    {
                        item.DuplicateGuidanceId = item.GuidanceId;
                        item.GuidanceId = Guid.NewGuid();
                    }

                    // The phenological stage is not carried over to the copy.
                    item.PhenologicalStageId = null;
                }

                // The new id is assigned first. CompleteDuplicateAction then applies the module's
                // default starting date and, when it is known, the source's duration.
                ActionRule.InitializeActionId(newAction);
                ActionRule.CompleteDuplicateAction(newAction, DefaultStartingDate(), defaultActionDurationInDays);

                // On ne veut pas l'Import fichier à la copie donc on met à null la collections de documents
                newAction.ActionDocuments = null;

                // With supplies present, their product lookups are loaded in full, restricted to
                // the phytosanitary category and admin data. Any failure goes through
                // CheckBusinessResult.
                if (newAction.ActionSupplies.IsNotNullOrEmpty())
                {
                    LookupSupplyDataProvider supplyProvider = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description);
                    LookupSupplyFilter filter = new LookupSupplyFilter
                    {
                        IdsToLoad = new HashSet<Guid>(newAction.ActionSupplies.Select(x => x.ProdFactId)),
                        LoadingLevel = LoadingLevel.Full,
                        SupplyCategories = SupplyCategories.Phytosanitary,
                        DataKinds = DataKinds.Admin,
                    };
                    CheckBusinessResult(supplyProvider.GetEntities(filter));
                }

                // The lookups for every plot of the copy are loaded in full the same way.
                LookupPlotDataProvider lookupPlotDataProvider = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);
                LookupPlotFilter lookupPlotFilter = new LookupPlotFilter
                {
                    IdsToLoad = new HashSet<Guid>(newAction.ActionPlots.Select(x => x.PlotId)),
                    LoadingLevel = LoadingLevel.Full
                };
                CheckBusinessResult(lookupPlotDataProvider.GetEntities(lookupPlotFilter));

                // After AddEntity, the code treats CurrentItems.CurrentItem as the view of the
                // added copy. The loops and refreshes below all work on it.
                CurrentItems.AddEntity(newAction);

                foreach (ActionSupplyView item in CurrentItems.CurrentItem.ActionSupplies)
                {
                    // Supply views of the copy start with an initial quantity of zero.
                    item.InitialSupplyQuantity = 0;
                }

                if (parameters.InitializeActionLookups)
                {
                    // The lookups are initialised from a collection that holds the source action,
                    // parameters.DuplicatedAction, not the copy.
                    ActionCollection actionCollection = new ActionCollection() { parameters.DuplicatedAction };
                    InitializeActionLookups(actionCollection, businessResult);
                }

                // Récupérer les coefficients de production et ajustés
                if (!DateHelper.IsEqualTo(parameters.DuplicatedAction.ActionDescription.StartingDate, newAction.ActionDescription.StartingDate, DateComparisonType.Date))
                {
                    // Coefficients are refreshed only when the calendar date of the start changed.
                    // A copy moved to another day triggers the refresh, but one that only changes
                    // the hour on the same day does not.
                    RefreshSuppliesCoefficient(new HashSet<Guid>(newAction.ActionSupplies.Select(item => item.ProdFactId)));
                }

                // Caution flags are recomputed last, once the copy's supplies and lookups are in
                // place.
                RefreshSuppliesHasCaution(CurrentItems.CurrentItem);
            }
            finally
            {
                // CheckStartingDate is set to true on every exit, even if it was already true.
                CheckStartingDate = true;
            }
        }


        /// <summary>
        /// Asks every supply view of the given action to update its caution flag. A null view or a
        /// null supply list does nothing.
        /// </summary>
        private static void RefreshSuppliesHasCaution(ActionView actionView)
        {
            if (actionView?.ActionSupplies != null)
            {
                foreach (ActionSupplyView actionSupply in actionView.ActionSupplies)
                {
                    actionSupply.UpdateHasCaution();
                }
            }
        }



        /// <summary>
        /// Affiche un message indiquant que la diag des spécifications peut être lancée si au moins une parcelle est concernée
        /// </summary>
        /// <param name="action">L'action</param>
        internal BusinessResult<bool> DisplaySpecificationDiagMessageAlert(Common.Action.Action action)
        {
            // The result defaults to false. It becomes true only when the user answers Yes to the
            // prompt.
            var result = new BusinessResult<bool> { Value = false };
            // Nothing is shown in the grouped input state or when opened from action history. The
            // specification diagnosis form flag must also be among the activated action diagnoses.
            // When any of these fails, the false result is returned without querying plots.
            if (States.IsActive(CommonStates.GroupedInputState) == false
                && States.IsActive(CommonStates.OpenFromActionHistoryState) == false
                && (DiagnosisManager.GetActivatedDiagnoses(DiagnosisContext.Action, DiagnosisCategory.All) & DiagnosisStatus.SpecificationDiagnosisForm) == DiagnosisStatus.SpecificationDiagnosisForm)
            {
                // The plot query runs before the settings checks, and its errors are merged into
                // the returned result whatever the later branches do.
                var specificationInPlotsResult = AnySpecificationInPlots(action);
                result.Merge(specificationInPlotsResult);

                // NeedSave stays false while the settings are checked and the dialog may show, and
                // is set to true afterwards.
                NeedSave = false;
                // The prompt is considered when there are no diagnosis parameters. It is also
                // considered when specification diagnosis is inactive and the origin is the
                // spraying form with the specification setting checked, or the fertilizing form
                // with the fertilizing specification setting checked.
                if (DiagnosisParameters == null || (!DiagnosisParameters.IsSpecificationDiagnosisActive && DiagnosisParameters.Origin.Equals(ModuleOrigin.IpApplicationSprayingForm) && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSpecificationDiagnosticsChecked) ||
                    (!DiagnosisParameters.IsSpecificationDiagnosisActive && DiagnosisParameters.Origin.Equals(ModuleOrigin.PvActionFertiForm) && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsFertiSpecificationDiagnosticsChecked))
                {
                    var settings = SettingsManager.GetSettings<DiagnosisSettings>();
                    DiagnosisDomainSettings settingsDiagnostics = settings.DiagnosisDomainSettings;

                    // The credentials of the specification diagnosis service are tested only when
                    // the domain option is active. A failed test goes through CheckBusinessResult.
                    if (settingsDiagnostics.IsDomainSpecificationDiagActiv)
                    {
                        BusinessResult<bool> status = this.InstanceOf<ISpecificationDiagnosisService>().TestCredentials(settingsDiagnostics.SpecificationDiagnosisSettings);
                        CheckBusinessResult(status);
                        if (status.Value)
                        {
                            // Because of the && order, the message box appears only when some plot
                            // has specifications. When none do, the No counter is incremented
                            // without asking.
                            if (specificationInPlotsResult.Value && DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.LaunchDiagnosisSpecifications"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // The Yes and No counters count each outcome of this decision.
                                SpecificationDiagYesAnswersNumber++;
                                result.Value = true;
                            }
                            else
                            {
                                SpecificationDiagNoAnswersNumber++;
                            }
                        }
                    }

                }

                NeedSave = true;
            }

            return result;
        }

        private BusinessResult<bool> AnySpecificationInPlots(Common.Action.Action action)
        {
            // Returns true as soon as one plot of the action, or the main plot of an associated
            // cultivation plot, has at least one specification. Otherwise it returns false, with
            // every load error merged in.
            var businessResult = new BusinessResult<bool> { Value = false };
            // Plots are loaded with their specifications, limited to the harvest year of the
            // action filter's default settings.
            var provider = LookupPlotDataProviderDescription;
            var lookupFilter = new LookupPlotFilter
            {
                IdsToLoad = new HashSet<Guid>(action.ActionPlots.Select(item => item.PlotId)),
                LoadingLevel = LoadingLevel.Full,
                PlotInfoLevels = PlotInfoLevels.PlotSpecification,
                HarvestYearIds = new List<Guid> { ActionFilter.DefaultFilterSettings.HarvestYearId }
            };

            var entities = provider.GetEntities(lookupFilter, out BusinessResult result);
            businessResult.Merge(result);
            foreach (var plot in entities)
            {
                LookupPlot mainPlot = null;
                // For an associated cultivation plot, the main plot is loaded with the same
                // settings, and its specifications count as well.
                if (plot.PVPlotKindId == (short)PVPlotKinds.AssociatedCultivation)
                {
                    var plotLookupProviderForMainPlot = LookupPlotDataProviderDescription;
                    var lookupFilterForMainPlot = new LookupPlotFilter
                    {
                        IdsToLoad = new HashSet<Guid> { plot.MainPlotId },
                        LoadingLevel = LoadingLevel.Full,
                        PlotInfoLevels = PlotInfoLevels.PlotSpecification,
                        HarvestYearIds = new List<Guid> { ActionFilter.DefaultFilterSettings.HarvestYearId }
                    };
                    // FirstOrDefault leaves mainPlot null when the main plot is not returned, and
                    // then only the plot's own specifications are tested.
                    mainPlot = plotLookupProviderForMainPlot.GetEntities(lookupFilterForMainPlot, out result).FirstOrDefault();
                    businessResult.Merge(result);
                }

                if ((mainPlot != null && mainPlot.PlotSpecifications.Any()) || plot.PlotSpecifications.Any())
                {
                    businessResult.Value = true;
                    // The loop stops at the first plot that qualifies, so later plots are never
                    // loaded.
                    break;
                }
            }

            // The Value is true only when a qualifying plot was found. Merged errors do not change
            // it.
            return businessResult;
        }

        /// <summary>
        /// Mise à jour des apports de doses de toutes les actions
        /// </summary>
        /// <param name="module"></param>
        public static void UpdateActionsIntakes(UIListModule<Common.Action.Action, ActionView, UIListModuleManager> module)
        {
            // MAJ des apports de doses des produits de l'action courante 
            ListView<ActionSupplyView> supplies = module.CurrentItems.CurrentItem.ActionSupplies;
            // Without supplies on the current item there is nothing to update.
            if (supplies == null)
            {
                return;
            }

            // The element list is fetched once and reused for each supply and support supply.
            IEnumerable<FertiElements> allFertiElements = FertilizingHelper.GetAllFertiElements();
            decimal ratio;
            foreach (ActionSupplyView supply in supplies)
            {
                if (supply.ActionSupportProdFacts != null)
                {
                    foreach (ActionSupportSupplyView supportSupply in supply.ActionSupportProdFacts)
                    {
                        // Ratio is read before the dose updates and written back after them.
                        // Whatever value those updates leave in Ratio is replaced by the value it
                        // had before.
                        ratio = supportSupply.Ratio;
                        foreach (FertiElements fertiElements in allFertiElements)
                        {
                            supportSupply.UpdateActionIntakeDose(fertiElements);
                        }
                        supportSupply.Ratio = ratio;
                    }
                }

                // The same save-and-restore is applied to the supply's TotalActionRatio around its
                // own dose updates.
                ratio = supply.TotalActionRatio;
                foreach (FertiElements fertiElements in allFertiElements)
                {
                    supply.UpdateActionIntakeDose(fertiElements);
                }
                supply.TotalActionRatio = ratio;
            }
        }

        /// <summary>
        /// Obtient le droit du choix de la modalité ou du délai d'enfouissement imposés par les produits
        /// </summary>
        /// <returns>...(rien, crée, modifie)</returns>
        private RightType GetBurryingModeDelayRightType()
        {
            // Scans the current action's supplies in order and stops at the first one that yields
            // a right other than Nothing.
            RightType rightType = RightType.Nothing;
            LookupSupply supply;
            SupplyKinds supplyKinds;
            // dataIndex advances on every pass, so supplies missing from the lookup are skipped.
            int dataIndex = 0;
            ActionView actionView = CurrentItems.CurrentItem;

            if (actionView != null && actionView.ActionSupplies != null)
            {
                while (dataIndex < actionView.ActionSupplies.Count && rightType == RightType.Nothing)
                {
                    // Each supply is looked up by its product id. A lookup that returns null
                    // leaves the right unchanged.
                    supply = LookupSupplyDataProviderDescription.GetEntity(actionView.ActionSupplies[dataIndex].ProdFactId);
                    if (supply != null)
                    {
                        // The kind is obtained by parsing the numeric SupplyKindId as a string
                        // into SupplyKinds.
                        supplyKinds = EnumHelperPV.EnumValueOf<SupplyKinds>(supply.SupplyKindId.ToString());
                        // Only phytosanitary, biological and substrate supplies can grant the
                        // right. The right is that of function C_LinkedConcept_37 when the
                        // function exists, and Nothing otherwise.
                        if (supplyKinds == SupplyKinds.Phytosanitary || supplyKinds == SupplyKinds.Biological || supplyKinds == SupplyKinds.Substrates)
                        {
                            // Pour l'instant il existe que le droit C_LinkedConcept_37
                            if (FunctionManager.Instance.GetFunction("C_LinkedConcept_37") != null)
                            {
                                rightType = FunctionManager.Instance.GetFunction("C_LinkedConcept_37").RightType;
                            }
                        }
                    }
                    dataIndex++;
                }
            }

            // Nothing is returned when there is no current item, no supplies, or no qualifying
            // supply.
            return rightType;
        }

        /// <summary>
        /// Mise à jour de l'affichage si un des engrais principaux possède les droits requis
        /// </summary>
        public void UpdateBurryingModeDelays()
        {
            // The stored right is copied first, because the branch below overwrites
            // SupplyBurryingOverrideRightType before the removal test reads the previous value.
            ActionView actionView = CurrentItems.CurrentItem;
            RightType currentBurryingOverrideRightType = GetBurryingModeDelayRightType();
            RightType previousBurryingOverrideRightType = SupplyBurryingOverrideRightType;

            // On a change of right, mode and delay are filled from the operation. This happens
            // only when an operation is set and both burying fields are still empty.
            if (currentBurryingOverrideRightType != SupplyBurryingOverrideRightType)
            {
                if (actionView.ActionDescription.OperationId.IsNotNullOrEmpty() && actionView.ActionDescription.BurryingModeId.IsNullOrEmpty() && actionView.ActionDescription.BurryingDelayId.IsNullOrEmpty())
                {
                    LookupOperation operation = LookupOperationDataProviderDescription.GetEntity(actionView.ActionDescription.OperationId);
                    if (operation != null)
                    {
                        // Any failure from loading the burying lookups goes through
                        // CheckBusinessResult.
                        BusinessResult businessResult = SetBurryingModesAndDelaysOnOperationChanged(actionView, operation);
                        CheckBusinessResult(businessResult);
                    }
                }
                // The new right is stored whether or not the operation was applied.
                SupplyBurryingOverrideRightType = currentBurryingOverrideRightType;
            }

            //Si on a plus le droit sur les produits, on supprime les valeurs potentiellement imposées
            if (currentBurryingOverrideRightType == RightType.Nothing && previousBurryingOverrideRightType != RightType.Nothing)
            {
                // When the right was just lost, for example from C_LinkedConcept_37's right to
                // Nothing, any burying mode or delay still set is cleared.
                if (actionView.ActionDescription.BurryingModeId != null || actionView.ActionDescription.BurryingDelayId != null)
                {
                    // BeginEdit is called before the two fields are set to null.
                    actionView.ActionDescription.BeginEdit();
                    if (actionView.ActionDescription.BurryingModeId != null)
                    {
                        actionView.ActionDescription.BurryingModeId = null;
                    }
                    if (actionView.ActionDescription.BurryingDelayId != null)
                    {
                        actionView.ActionDescription.BurryingDelayId = null;
                    }
                    // The stored right is reset to Nothing here as well.
                    SupplyBurryingOverrideRightType = RightType.Nothing;
                }
            }
        }

        /// <summary>
        /// Actions à effectuer lors du changement de celle-ci dans l'écran de saisie des actions
        /// </summary>
        private BusinessResult SetBurryingModesAndDelaysOnOperationChanged(ActionView actionView, LookupOperation lookupOperation)
        {
            // Loads the operation's burying mode and delay into their lookup providers and copies
            // each id onto the action description. Each id is set only when its lookup loaded
            // successfully.
            BusinessResult businessResult = new BusinessResult();
            LookupBurryingModeDataProvider lookupBurryingModeProvider;
            LookupBurryingModeFilter lookupBurryingModeFilter;
            LookupBurryingDelayDataProvider lookupBurryingDelayProvider;
            LookupBurryingDelayFilter lookupBurryingDelayFilter;

            // When the operation has a burying mode, its admin lookup is loaded in full before the
            // id is copied.
            if (lookupOperation.BurryingModeId.IsNotNullOrEmpty())
            {
                lookupBurryingModeProvider = LookupBurryingModeDataProviderContextDescription;
                lookupBurryingModeFilter = new LookupBurryingModeFilter
                {
                    IdsToLoad = new HashSet<Guid> { lookupOperation.BurryingModeId.Value },
                    LoadingLevel = LoadingLevel.Full,
                    DataKinds = DataKinds.Admin
                };
                // The out parameter replaces the initial result, so the returned result reflects
                // the latest load.
                lookupBurryingModeProvider.InitEntities(lookupBurryingModeFilter, out businessResult);
                if (businessResult.IsSuccess)
                {
                    // SetValueWithoutEdit is used here, whereas UpdateBurryingModeDelays calls
                    // BeginEdit before clearing.
                    actionView.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.BurryingModeIdProperty, lookupOperation.BurryingModeId);
                }
            }

            // The delay step runs only when businessResult reports success, so a failed mode load
            // also skips the delay.
            if (businessResult.IsSuccess && lookupOperation.BurryingDelayId.IsNotNullOrEmpty())
            {
                lookupBurryingDelayProvider = LookupBurryingDelayDataProviderContextDescription;
                lookupBurryingDelayFilter = new LookupBurryingDelayFilter
                {
                    IdsToLoad = new HashSet<Guid> { lookupOperation.BurryingDelayId.Value },
                    LoadingLevel = LoadingLevel.Full,
                    DataKinds = DataKinds.Admin
                };
                lookupBurryingDelayProvider.InitEntities(lookupBurryingDelayFilter, out businessResult);
                if (businessResult.IsSuccess)
                {
                    actionView.ActionDescription.SetValueWithoutEdit(ActionDescriptionView.BurryingDelayIdProperty, lookupOperation.BurryingDelayId);
                }
            }

            // The returned result is the initial one when the operation has neither id, or the
            // result of the last lookup load.
            return businessResult;
        }

        private void InputActionModuleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes made while the collection is being edited are ignored.
            if (CurrentItems.IsEditing == false)
            {
                // Reset empties the mirror. Add appends only the first new item, so the mirror
                // follows sorts added one at a time.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                //On regarde si on a ajouter le tri du module pour appliquer le tri par défaut
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    // Any non-empty sort triggers AddSort, which edits SortDescriptions with this
                    // handler detached.
                    AddSort();
                }
            }
        }

        /// <summary>
        /// Rebuilds CurrentItems.SortDescriptions from the mirror and adds the secondary order and
        /// the diagnosis sort. The view refreshes once, when DeferRefresh ends.
        /// </summary>
        public void AddSort()
        {
            // The handler is detached first, so the edits below do not call back into
            // InputActionModuleCollectionChanged and AddSort. It is reattached at the end.
            CurrentItems.SortDescriptions.CollectionChanged -= InputActionModuleCollectionChanged;
            using (CurrentItems.DeferRefresh())
            {
                //On regarde si on a ajouter le tri du module
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    // With sorts present, the live list is replaced by the mirror's content.
                    CurrentItems.SortDescriptions.Clear();
                    foreach (var item in _currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(item);
                    }
                }
                else // ou si l'utilisateur fait un tri manuel
                {
                    // This branch runs only when the live list is empty, so the mirror is cleared
                    // and the loop copies nothing.
                    _currentSortDescriptions.Clear();
                    foreach (var item in CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(item);
                    }
                }

                //Application du tri par défaut (dernier niveau de tri)
                var sd = CurrentItems.SortDescriptions;
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    // When the list sorts on starting date in either direction, ActionOrder
                    // ascending is appended as a tie-breaker unless an ActionOrder sort already
                    // exists.
                    if (sd.Contains(new SortDescription("ActionDescription.StartingDate", ListSortDirection.Ascending)) ||
                        sd.Contains(new SortDescription("ActionDescription.StartingDate", ListSortDirection.Descending)))
                    {

                        if (!sd.Contains(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Ascending)) &&
                            !sd.Contains(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Descending)))
                        {
                            sd.Add(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Ascending));
                        }
                    }
                    else
                    {
                        // Without a date sort, both ActionOrder directions are removed. The
                        // tie-breaker only applies under a date sort.
                        if (sd.Contains(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Ascending)))
                        {
                            var index = sd.IndexOf(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Ascending));
                            sd.RemoveAt(index);
                        }

                        if (sd.Contains(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Descending)))
                        {
                            var index = sd.IndexOf(new SortDescription("ActionDescription.ActionOrder", ListSortDirection.Descending));
                            sd.RemoveAt(index);
                        }
                    }

                    // The diagnosis sort is adjusted only when the list is non-empty, so the
                    // insert at index 1 in AddDiagnosisToSort always has a position to go to.
                    AddDiagnosisToSort(sd);
                }
            }

            CurrentItems.SortDescriptions.CollectionChanged += InputActionModuleCollectionChanged;
        }

        private void AddDiagnosisToSort(SortDescriptionCollection sd)
        {
            // The diagnosis sort is added only when sorting by diagnosis is on and the diagnosis
            // column right is Update.
            bool addSortToDiagnostics = SortByDiagnosisColumn && DisplayDiagnosisColumn == RightType.Update;
            if (addSortToDiagnostics)
            {
                //on ajoute le tri sur la diag
                if (!sd.Contains(new SortDescription("DiagnosisIcon", ListSortDirection.Descending)) &&
                    !sd.Contains(new SortDescription("DiagnosisIcon", ListSortDirection.Ascending)))
                {
                    // The diagnosis sort goes in front, and a descending date sort goes second
                    // when there is no date sort. For example, [Name asc] becomes [DiagnosisIcon
                    // desc, StartingDate desc, Name asc].
                    sd.Insert(0, new SortDescription("DiagnosisIcon", ListSortDirection.Descending));
                }
                if (!sd.Contains(new SortDescription("ActionDescription.StartingDate", ListSortDirection.Descending)) &&
                    !sd.Contains(new SortDescription("ActionDescription.StartingDate", ListSortDirection.Ascending)))
                {
                    //On ajoute en deuxième niveau de tri le tri sur la date
                    sd.Insert(1, new SortDescription("ActionDescription.StartingDate", ListSortDirection.Descending));
                }
            }
            else
            {
                //je ne supprime pas tous les éventuels tris diag
                //car j'ai toujours la colonne diag en bout de ligne,
                //même quand le droit sur la diag n'est pas suffisant pour l'afficher,
                //et je ne veux pas me retrouver sans la fonctionnalité tri diag
                //(Seule la fonctionnalité d'affichage est nécessaire)
                SortDescription sdDiag = sd.FirstOrDefault(item => string.Equals("DiagnosisIcon", item.PropertyName));
                // SortDescription is a struct, so FirstOrDefault returns a default value whose
                // PropertyName is null when no diagnosis sort exists. Only the first diagnosis
                // sort found is removed.
                if (sdDiag.PropertyName != null)
                {
                    //on supprime le tri
                    sd.Remove(sdDiag);
                }
            }
        }

        /// <summary>
        /// Stores in _lastInputActionDate the latest starting date found, either among the given
        /// actions or among the module's items that are not in DeletedEntities.
        /// </summary>
        private void SearchLastInputActionDate(ActionCollection actions = null)
        {
            // The local date holds the latest value seen in this call. Because it starts null, the
            // first action examined always replaces the stored date.
            DateTime? date = null;

            if (actions != null)
            {
                foreach (Common.Action.Action action in actions)
                {
                    // After the first action, a later one replaces the stored date only when its
                    // start is strictly later. A null start never compares as later, so it is kept
                    // only while no date has been taken. Starts of 5, 3 and 8 end with 8.
                    if (!(_lastInputActionDate.HasValue && date.HasValue && !(action.ActionDescription.StartingDate > date)))
                    {
                        _lastInputActionDate = action.ActionDescription.StartingDate;
                        date = action.ActionDescription.StartingDate;
                    }
                }
            }
            else if (CurrentItems != null)
            {
                // In this branch the stored date is cleared first, so the value from a previous
                // search does not carry over. The given-actions branch does not clear it.
                _lastInputActionDate = null;

                foreach (ActionView action in CurrentItems)
                {
                    // Actions marked as deleted are left out of the search.
                    if (!DeletedEntities.Contains(action.Entity))
                    {
                        if (!(_lastInputActionDate.HasValue && date.HasValue && !(action.ActionDescription.StartingDate > date)))
                        {
                            _lastInputActionDate = action.ActionDescription.StartingDate;
                            date = action.ActionDescription.StartingDate;
                        }
                    }
                }
            }
        }
    }
}
