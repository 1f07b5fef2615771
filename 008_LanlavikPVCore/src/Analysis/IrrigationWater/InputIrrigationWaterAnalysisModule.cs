/*
 * Runs the list-and-form screen for irrigation water analyses. LoadData fetches the analyses that
 * match the default filter and batch-loads their farm group, laboratory and irrigation kind
 * lookups. New items take defaults from values remembered at the last save, and validation merges
 * required-field, date and unit min/max checks. A save deletes first, then adds or updates through
 * the service and notifies the footer. Two lazily filled caches, analysis data and units, are
 * shared by the defaults and validation, and a laboratory is kept on an item only while it belongs
 * to that item's farm group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysis;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.Data.Query;
using Lanlavik.Windows.Controls;
using System.ComponentModel;
using Lanlavik.PV.Core.Analysis.IrrigationWater;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    /// <summary>
    /// TYPE: Business Code
    /// </summary>
    public partial class InputIrrigationWaterAnalysisModule : PVModule<IrrigationWaterAnalysis, IrrigationWaterAnalysisView>
    {
        #region DefaultValueProvider

        /// <summary>
        /// Null until a save has gone through Manager_SaveExecuted; SetDefaultValues then falls
        /// back to the current time for the new item's analysis date, and the collect date below
        /// works the same way.
        /// </summary>
        private DateTime? _lastAnalysisDate = null;
        private DateTime? _lastCollectDate = null;
        /// <summary>
        /// Guid.Empty until a save or NewIrrigationWaterAnalysis sets it; SetDefaultValues reuses
        /// it only while it is still among the default filter's farm groups.
        /// </summary>
        private Guid _lastFarmGroupId;
        /// <summary>
        /// Carried over to the next new analysis only when IsLaboratoryInFarmGroup confirms it
        /// belongs to that analysis's farm group.
        /// </summary>
        private Guid? _lastLaboratoryId;

        /// <summary>
        /// Analysis data entries keyed by their Id; GetDefaultUnit reads default unit ids from it,
        /// and validation passes it to the min/max unit check.
        /// </summary>
        private Dictionary<int, AnalysisData> _analysisDatas;
        private Dictionary<int, AnalysisData> AnalysisDatas
        {
            get
            {
                // Filled on first access with a single service call and reused on later accesses
                // while the field stays set.
                if (_analysisDatas == null)
                {
                    BusinessResult<List<AnalysisData>> analysisDatas = InstanceOf<IInputIrrigationWaterAnalysisService>().LoadAnalysisDatas();
                    CheckBusinessResult(analysisDatas);
                    // The result is checked before Value is read; ToDictionary throws if two
                    // entries share the same Id.
                    _analysisDatas = analysisDatas.Value.ToDictionary(item => item.Id);
                }
                return _analysisDatas;
            }
        }

        /// <summary>
        /// Lookup units keyed by Id and loaded lazily like AnalysisDatas; validation hands them to
        /// the min/max unit check.
        /// </summary>
        private Dictionary<Guid, LookupUnit> _units;

        public Dictionary<Guid, LookupUnit> Units
        {
            get
            {
                if (_units == null)
                {
                    // The filter asks for expanded units of the irrigation water analysis usage
                    // kind; the dictionary is built from the returned entities before the out
                    // result is checked.
                    _units = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(new LookupUnitFilter()
                    {
                        LoadingLevel = LoadingLevel.Expanded,
                        UnitUsageKinds = UnitUsageKinds.IrrigationWaterAnalysis,
                        DataKinds = DataKinds.FactoryReminder
                    }, out BusinessResult result).ToDictionary(item => item.Id);
                    CheckBusinessResult(result);
                }
                return _units;
            }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// Wires the handlers that drive defaults, validation, saving, lookup filtering, the
        /// laboratory footer and the duplicate command; none of them runs until its event is
        /// raised.
        /// </summary>
        public InputIrrigationWaterAnalysisModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            IrrigationWaterAnalysisView.IrrigationWaterAnalysisViewInstance.SetDefaultValues += IrrigationWaterAnalysisViewInstance_SetDefaultValues;
            Manager.SaveExecuted += Manager_SaveExecuted;
            IrrigationWaterAnalysisView.IrrigationWaterAnalysisViewInstance.Validating += IrrigationWaterAnalysisViewInstance_Validating;
            // The three lookup events use overloads that all share the name
            // InputIrrigationWaterAnalysisModule_Initialize; overload resolution picks each one by
            // the filter type in its event args: external third, farm group or irrigation kind.
            LookupExternalThirdModule.LookupEvents[IrrigationWaterAnalysisDescriptionView.LaboratoryIdProperty].Initialize += InputIrrigationWaterAnalysisModule_Initialize;

            LookupFarmGroupModule.LookupEvents[IrrigationWaterAnalysisDescriptionView.FarmGroupIdProperty].Initialize += InputIrrigationWaterAnalysisModule_Initialize;
            LookupIrrigationKindModule.LookupEvents[IrrigationWaterAnalysisDescriptionView.IrrigationKindIdProperty].Initialize += InputIrrigationWaterAnalysisModule_Initialize;

            // Supplies the delete confirmation text; the next two handlers reset the tab index
            // before an add and refresh the duplicate command when the current item moves.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            CurrentItemsProperty.PreviewAddItem += CurrentItemsProperty_PreviewAddItem;
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;

            CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;
            // Rafraîchit la commande de duplication
            PropertyChanged += IrrigationWaterAnalysisModule_PropertyChanged;
            // Modification du client mais pas de la ferme
            IrrigationWaterAnalysisDescriptionView.FarmGroupIdProperty.Changed += FarmGroupIdProperty_Changed;

            //Initialiser le footer de laboratoire
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += InitializeLookupFooterLaboratory;
            // Created last; the Refresh calls in the selection, current item and EditState
            // handlers make the UI re-run its CanExecute.
            DuplicateIrrigationWaterAnalysisCommand = new DelegateCommand(DuplicateIrrigationWaterAnalysisCommandExecute, DuplicateIrrigationWaterAnalysisCommandCanExecute);
        }

        /// <summary>
        /// Rafraîchit la commande de duplication lors du changement d'état d'édition
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IrrigationWaterAnalysisModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only EditState matters here because
            // DuplicateIrrigationWaterAnalysisCommandCanExecute reads it; other property changes
            // are ignored.
            if (e.PropertyName == nameof(EditState))
            {
                DuplicateIrrigationWaterAnalysisCommand.Refresh();
            }
        }

        /// <summary>
        /// Rafraîchit la commande de duplication lors du changement de sélection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentItems_SelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DuplicateIrrigationWaterAnalysisCommand.Refresh();
        }
        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<IrrigationWaterAnalysisView> e)
        {
            // The current item's own edit state is part of CanExecute, so a change of current item
            // must re-evaluate it.
            DuplicateIrrigationWaterAnalysisCommand.Refresh();
        }

        // pour ouvrir la fiche contrôle par défaut
        private void CurrentItemsProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<IrrigationWaterAnalysisView> e)
        {
            // Selecting tab 0 before the item is added makes the new analysis open on the first
            // tab.
            CurrentTabControlIndex = 0;
        }
        #endregion

        #region IrrigationWaterAnalysisViewInstance

        /// <summary>
        /// Each check returns its own BusinessResult and all of them are merged, so every failing
        /// field is reported at once rather than only the first error.
        /// </summary>
        private void IrrigationWaterAnalysisViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<IrrigationWaterAnalysis, IrrigationWaterAnalysisView> e)
        {
            IrrigationWaterAnalysisView analysis = e.EntityView;
            BusinessResult result = new BusinessResult();
            result.Merge(CheckRequiredFields(analysis));
            result.Merge(IrrigationWaterAnalysisRule.CheckDateConsistency(analysis.UpdatingEntity));
            // The unit check needs Elements; reading AnalysisDatas and Units here may trigger
            // their first, lazy load.
            if (analysis.UpdatingEntity.Elements != null)
            {
                result.Merge(IrrigationWaterAnalysisRule.CheckMinMaxUnitConsistency(analysis.UpdatingEntity, AnalysisDatas, Units));
            }                
            e.BusinessResult.Merge(result);
        }

        /// <summary>
        /// Static and without side effects: each missing value adds a Required error keyed to its
        /// property expression, so the view can flag that field. Example: an analysis with no name
        /// and no collect date yields two errors.
        /// </summary>
        private static BusinessResult CheckRequiredFields(IrrigationWaterAnalysisView analysis)
        {
            BusinessResult result = new BusinessResult();

            if (!analysis.Description.AnalysisDate.HasValue)
            {
                result.AddError(() => analysis.Description.AnalysisDate, BusinessErrorKinds.FieldRef.Required, Lanlavik.PV.Core.Analysis.IrrigationWater.Resources.Message.AnalysisDateRequired);
            }

            if (!analysis.Description.CollectDate.HasValue)
            {
                result.AddError(() => analysis.Description.CollectDate, BusinessErrorKinds.FieldRef.Required, Lanlavik.PV.Core.Analysis.IrrigationWater.Resources.Message.CollectDateRequired);
            }

            if (string.IsNullOrEmpty(analysis.Description.Name))
            {
                result.AddError(() => analysis.Description.Name, BusinessErrorKinds.FieldRef.Required, Resources.Message.AnalysisNameRequired);
            }

            // A farm group id that IsNullOrEmpty reports as empty counts as missing, since
            // FarmGroupId is a plain Guid rather than a nullable value.
            if (analysis.Description.FarmGroupId.IsNullOrEmpty())
            {
                result.AddError(() => analysis.Description.FarmGroupId, BusinessErrorKinds.FieldRef.Required, Resources.Message.FarmGroupRequired);
            }

            return result;
        }
        #endregion

        #region Manager

        /// <summary>
        /// Gestion de la sauvegarde
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Order matters: the added, modified and deleted entities are copied into the
            // notification lists first, deletions then go through the delete manager, and only
            // after that are additions and modifications saved.
            IrrigationWaterAnalysisDataChangedNotifierEventArgs componentDataChanged = new IrrigationWaterAnalysisDataChangedNotifierEventArgs(new List<IrrigationWaterAnalysis>(), new List<IrrigationWaterAnalysis>(), new List<IrrigationWaterAnalysis>());
            componentDataChanged.Added.AddRange(AddedEntities);
            componentDataChanged.Updated.AddRange(ModifiedEntities);
            componentDataChanged.Deleted.AddRange(DeletedEntities);

            // The delete manager is built only when something was deleted, and its result is
            // checked before additions and modifications are saved.
            if (DeletedEntities.Any())
            {
                IrrigationWaterAnalysisDeleteManager deleteManager = new IrrigationWaterAnalysisDeleteManager(this);
                deleteManager.TryDeleteEntities(out BusinessResult resultDelete);
                // Gère les messages d'avertissement ou d'erreurs
                CheckBusinessResult(resultDelete);
            }

            // Added items come before modified ones, and both are sent together so that one
            // service call persists them.
            List<IrrigationWaterAnalysis> itemsToSave = new List<IrrigationWaterAnalysis>();
            itemsToSave.AddRange(AddedEntities);
            itemsToSave.AddRange(ModifiedEntities);

            // Sauvegarde les éléments ajoutés et modifiés
            if (itemsToSave.Any())
            {
                // The returned result is checked here and again below, where its outcome becomes
                // e.Success.
                BusinessResult result = ServiceProviderHelper<IInputIrrigationWaterAnalysisService>.Instance.AddOrUpdateIrrigationWaterAnalyzes(itemsToSave);
                CheckBusinessResult(result);
                // Enregistre les dates et le client de l'analyse pour la création suivante
                _lastAnalysisDate = CurrentItems.CurrentItem.Description.AnalysisDate.Value;
                // The dates, farm group and laboratory are read from the current item only, not
                // from every saved item, and are stored before e.Success is known;
                // CheckRequiredFields makes both dates required, and the .Value reads depend on
                // that.
                _lastCollectDate = CurrentItems.CurrentItem.Description.CollectDate.Value;
                _lastFarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                _lastLaboratoryId = CurrentItems.CurrentItem.Description.LaboratoryId;

                // Gère les messages d'avertissement ou d'erreurs
                e.Success = CheckBusinessResult(result);

                // Si aucune erreur, appel de la notification footer
                if (e.Success)
                {
                    // The footer notification carries the lists captured at the top and is sent
                    // only when the save result reports success; when nothing was added or
                    // modified, no notification is sent.
                    InstanceFor<UINotifier<IrrigationWaterAnalysisDataChangedNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.IrrigationWaterAnalysisDataChangedNotifierDescription).Notify(componentDataChanged);
                }
            }
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<IrrigationWaterAnalysisView> e)
        {
            // A fresh delete manager for this module builds the confirmation message shown before
            // items are deleted.
            IrrigationWaterAnalysisDeleteManager deleteManager = new IrrigationWaterAnalysisDeleteManager(this);
            e.Message = deleteManager.GetDeleteRequestMessage(false);
        }

        #endregion

        /// <summary>
        /// Ajoute une nouvelle analyse pour le client ferme notifié
        /// </summary>
        /// <param name="eventArgs"></param>
        public void NewIrrigationWaterAnalysis(Lanlavik.PV.Core.Analysis.IrrigationWaterAnalysisFooterNotifierEventArgs eventArgs)
        {
            // Stored before Add so that SetDefaultValues, which reads _lastFarmGroupId, can apply
            // it to the new item, provided the farm group is among the default filter settings.
            _lastFarmGroupId = eventArgs.FarmGroupId;

            CurrentItems.Add();
        }

        #region Méthodes propres à la vue
        /// <summary>
        /// Fills a new analysis in a fixed order: new Id, fresh description, dates, visibility and
        /// units, then the farm group, and last the laboratory, whose check needs the farm group
        /// chosen just before.
        /// </summary>
        private void IrrigationWaterAnalysisViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<IrrigationWaterAnalysis, IrrigationWaterAnalysisView> e)
        {
            // Générer l'identifiant
            e.NewEntity.Id = Guid.NewGuid();
            e.NewEntity.Description = new IrrigationWaterAnalysisDescription();
            // Valoriser les valeurs par défaut
            e.NewEntity.Description.AnalysisDate = _lastAnalysisDate.GetValueOrDefault(DateTime.Now);
            // GetValueOrDefault keeps the date from the last save when there is one; otherwise the
            // current time is used.
            e.NewEntity.Description.CollectDate = _lastCollectDate.GetValueOrDefault(DateTime.Now);
            e.NewEntity.Description.IsVisible = true;

            // Valoriser les unités par défaut
            SetUnitElements(e.NewEntity);

            // The remembered farm group wins only if the default filter still lists it; otherwise
            // a filter with exactly one farm group supplies it. Example: filter {A, B} with last A
            // gives A; filter {B} with last A gives B; filter {B, C} with last A leaves it unset.
            if (!_lastFarmGroupId.IsNullOrEmpty() && PVContextManager.DefaultFilterSettings.FarmGroupIds.Any(farmGroupId => farmGroupId == _lastFarmGroupId))
            {
                e.NewEntity.Description.FarmGroupId = _lastFarmGroupId;
            }
            else if (PVContextManager.DefaultFilterSettings.FarmGroupIds.Count == 1)
            {
                e.NewEntity.Description.FarmGroupId = PVContextManager.DefaultFilterSettings.FarmGroupIds.First();
            }

            // The last laboratory is reused only when a farm group was chosen above and
            // IsLaboratoryInFarmGroup confirms the link, which costs one lookup query for each new
            // item.
            if (_lastLaboratoryId.HasValue && !e.NewEntity.Description.FarmGroupId.IsNullOrEmpty() && IsLaboratoryInFarmGroup(_lastLaboratoryId.Value, e.NewEntity.Description.FarmGroupId))
            {
                e.NewEntity.Description.LaboratoryId = _lastLaboratoryId;
            }
        }

        /// <summary>
        /// Creates Elements when it is absent, then overwrites each listed unit id with the default
        /// unit of the matching analysis data entry, so any units already on the analysis are
        /// replaced.
        /// </summary>
        private void SetUnitElements(IrrigationWaterAnalysis analysis)
        {
            if (analysis.Elements == null)
            {
                analysis.Elements = new IrrigationWaterAnalysisElements();
            }
            analysis.Elements.TotalNitrogenUnitId = GetDefaultUnit(24);
            analysis.Elements.PhosphorusUnitId = GetDefaultUnit(8);
            analysis.Elements.PotassiumUnitId = GetDefaultUnit(9);
            analysis.Elements.BoronUnitId = GetDefaultUnit(31);
            analysis.Elements.CalciumUnitId = GetDefaultUnit(10);
            analysis.Elements.BicarbonateUnitId = GetDefaultUnit(42);
            analysis.Elements.ChlorideUnitId = GetDefaultUnit(41);
            analysis.Elements.SodiumUnitId = GetDefaultUnit(12);
            analysis.Elements.MagnesiumUnitId = GetDefaultUnit(11);
            analysis.Elements.ElectricalConductivityUnitId = GetDefaultUnit(43);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when the id is not among the loaded
        /// analysis data entries.
        /// </summary>
        Guid GetDefaultUnit(int analysisDataId)
        {
            return AnalysisDatas[analysisDataId].DefaultUnitId;
        }

        /// <summary>
        /// Chargement des analyses à afficher
        /// </summary>
        /// <returns></returns>
        public bool LoadData()
        {
            // Loads the analyses that match DefaultFilter; lookups for them are requested before
            // the entities are put into CurrentEntities. The only return statement returns true.
            BusinessResult<List<IrrigationWaterAnalysis>> resultAnalysis = ServiceProviderHelper<IInputIrrigationWaterAnalysisService>.Instance.LoadIrrigationWaterAnalyzes(new IrrigationWaterAnalysisFilter()
            {
                DefaultFilterSettings = DefaultFilter
            });

            CheckBusinessResult(resultAnalysis);

            List<IrrigationWaterAnalysis> analysis = resultAnalysis.Value.ToList();
            InitializeLookups(analysis);
            CurrentEntities.LoadFrom(resultAnalysis.Value);

            return true;
        }

        /// <summary>
        /// Collects the distinct farm group, laboratory and irrigation kind ids of the analyses
        /// into hash sets, queues one lookup request per non-empty set and runs them all with one
        /// LoadEntities call. Example: farm groups A, A, B, one laboratory and no irrigation kind
        /// queue two requests, for {A, B} and for that laboratory.
        /// </summary>
        private void InitializeLookups(List<IrrigationWaterAnalysis> analysis)
        {
            LoadingListManager loadingListManager = new LoadingListManager(this);
            HashSet<Guid> farmIds = new HashSet<Guid>(analysis.Select(item => item.Description.FarmGroupId));
            // Analyses without a laboratory or an irrigation kind are filtered out before .Value
            // is read.
            HashSet<Guid> thirdIds = new HashSet<Guid>(analysis.Where(item => item.Description.LaboratoryId.HasValue).Select(item => item.Description.LaboratoryId.Value));
            HashSet<int> irrigationKindIds = new HashSet<int>(analysis.Where(item => item.Description.IrrigationKindId.HasValue).Select(item => item.Description.IrrigationKindId.Value));

            if (farmIds.Any())
            {
                loadingListManager.GetEntities(new LookupFarmGroupFilter()
                {
                    IdsToLoad = farmIds,
                    LoadingLevel = LoadingLevel.Light,
                });
            }

            if (thirdIds.Any())
            {
                loadingListManager.GetEntities(new LookupExternalThirdFilter()
                {
                    IdsToLoad = thirdIds,
                    LoadingLevel = LoadingLevel.Light,
                });
            }

            if (irrigationKindIds.Any())
            {
                loadingListManager.GetEntities(new LookupIrrigationKindFilter()
                {
                    IdsToLoad = irrigationKindIds,
                });
            }

            // Runs the queued requests together, and its result goes through CheckBusinessResult
            // like the other loads.
            BusinessResult result = loadingListManager.LoadEntities();
            CheckBusinessResult(result);
        }

        /// <summary>
        /// Handles the three steps of creating a laboratory from the lookup footer, and acts only
        /// when e is set and this module is the current module.
        /// </summary>
        private void InitializeLookupFooterLaboratory(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            if (e != null && this == CurrentModule)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.Step1:
                        e.CanExecute = true;
                        break;
                    // Step 2 fills the creation form with the current analysis's farm group and
                    // restricts it to laboratories, locking both fields.
                    case FooterNotifierLevel.Step2:
                        e.FarmGroupId = this.CurrentItems.CurrentItem.Description.FarmGroupId;
                        // Bloque le champ Client Ferme
                        e.LockFarmGroup = true;
                        // Met le filtre sur les Tiers Externes Labo
                        e.ThirdKind.IsLaboratory = true;
                        // Bloque le champ Tiers Externes Labo
                        e.LockLaboratoryKind = true;
                        break;
                    // Step 3 reloads the newly created third by its id with the laboratory kind,
                    // then selects it on the current analysis when the load raised no violations.
                    case FooterNotifierLevel.Step3:
                        // Récupère l'objet que l'onvient de créer dans la base et le charge
                        LookupExternalThirdFilter lookUpExternalThirdfilter = new LookupExternalThirdFilter();
                        lookUpExternalThirdfilter.IdsToLoad = new HashSet<Guid>() { e.AddedEntityId };
                        lookUpExternalThirdfilter.LoadingLevel = LoadingLevel.Light;
                        lookUpExternalThirdfilter.ThirdKinds = Lanlavik.PV.Common.Third.ThirdKinds.IsLaboratory;
                        var externalthird = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(lookUpExternalThirdfilter, out BusinessResult result);
                        // Gestion des erreurs
                        ThrowBusinessResult(result);
                        if (!result.HasViolations())
                        {
                            // Sélectionne l'objet charger dans le control affichant les ojets Lookup
                            CurrentItems.CurrentItem.Description.BeginEdit();
                            // BeginEdit runs first, so the assignment happens inside an edit of
                            // the description.
                            CurrentItems.CurrentItem.Description.LaboratoryId = e.AddedEntityId;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public DelegateCommand DuplicateIrrigationWaterAnalysisCommand { get; private set; }
        /// <summary>
        /// True only when exactly one item is selected, the module is in View or Edit, and the
        /// current item is not itself being edited. Example: one selection in View gives true; two
        /// selections, or none, give false.
        /// </summary>
        bool DuplicateIrrigationWaterAnalysisCommandCanExecute(object parameter)
        {
            //on devrait avoir la même règle que le bouton Dupliquer de la géolocalisation
            if (CurrentItems?.SelectedItems == null) return false;
            if (CurrentItems.SelectedItems.Count == 0) return false;
            if (CurrentItems.SelectedItems.Count > 1) return false;
            // Any EditState other than View or Edit disables duplication.
            if ((EditState != EditState.View) && (EditState != EditState.Edit)) return false;
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.EditState == EditState.Edit) return false;

            return true;
        }

        void DuplicateIrrigationWaterAnalysisCommandExecute(object parameter)
        {
            // The clone of the current item's updating entity is added as a Duplicate entry and
            // saved at once through the manager's default save path.
            IrrigationWaterAnalysis clonedEntity = IrrigationWaterAnalysisRule.Clone(CurrentItems.CurrentItem.UpdatingEntity);
            CurrentItems.AddEntity(clonedEntity, ListViewAddState.Duplicate);
            
            // When that save does not succeed, the method returns before RefreshData.
            if (!Manager.SaveExecutedDefault(this))
                return;

            RefreshData(null, null, true, false, false);
        }
        #endregion


        #region Filtre par défaut

        /// <summary>
        /// Builds the laboratory lookup filter: laboratories only, narrowed to the current item's
        /// farm group and its company when one is set. A typed search uses Summary loading with the
        /// criteria text; opening the row for edit uses Expanded loading and marks the current
        /// laboratory, or none, as selected.
        /// </summary>
        private void InputIrrigationWaterAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.ThirdKinds = Lanlavik.PV.Common.Third.ThirdKinds.IsLaboratory;
            if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.Description.FarmGroupId.IsNullOrEmpty())
            {
                e.Params.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                // The company comes from GetCurrentCompanyId, which returns Guid.Empty when the
                // farm group lookup yields nothing.
                e.Params.CompanyId = GetCurrentCompanyId();
            }
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Summary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.EditRow)
            {
                e.Params.LoadingLevel = LoadingLevel.Expanded;
                //on affiche le tiers externe sélectionné même si celui-ci n'est pas dans la list
                if (CurrentItems.CurrentItem.Description.LaboratoryId.HasValue)
                {
                    e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.Description.LaboratoryId.Value };
                }
                else
                {
                    e.Params.SelectedKeys = new HashSet<Guid>();
                }
            }

        }

        public bool IsAddedFromPlot { get; set; }

        /// <summary>
        /// Builds the farm group lookup filter: Summary loading with the criteria for a typed
        /// search, Expanded loading for a row edit, and the current farm group marked as selected.
        /// </summary>
        private void InputIrrigationWaterAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Summary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.EditRow)
            {
                e.Params.LoadingLevel = LoadingLevel.Expanded;
            }

            if (DefaultFilter != null)
            {
                // Limits the lookup filter to the default filter's farm group ids whenever a
                // default filter exists.
                e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds.ToList();
            }

            //on affiche le client ferme sélectionné même si celui-ci n'est pas dans la list
            if (CurrentItems.CurrentItem?.Description?.FarmGroupId != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.Description.FarmGroupId };
            }
        }

        /// <summary>
        /// Builds the irrigation kind lookup filter and marks the current item's irrigation kind as
        /// selected.
        /// </summary>
        private void InputIrrigationWaterAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIrrigationKindFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Summary;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.EditRow)
            {
                e.Params.LoadingLevel = LoadingLevel.Expanded;
            }


            // Whatever the branches above chose, LoadingLevel ends as Expanded here; only the
            // FilterValue of a typed search carries through from them.
            e.Params.LoadingLevel = LoadingLevel.Expanded;
            //on affiche le type d'irrigation sélectionné même si celui-ci n'est pas dans la list
            if (CurrentItems.CurrentItem?.Description?.IrrigationKindId != null)
            {
                e.Params.SelectedKeys = new HashSet<int>() { CurrentItems.CurrentItem.Description.IrrigationKindId.Value };
            }

        }

        #endregion

        #region Client ferme override

        /// <summary>
        /// Vide le tiers externe labo si celui n'appartient pas au client ferme
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FarmGroupIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<IrrigationWaterAnalysisDescription, IrrigationWaterAnalysisDescriptionView, Guid> e)
        {
            // There is nothing to check when no laboratory is set, or when the farm group was
            // cleared; in that case the laboratory is kept.
            if (!e.EntityView.LaboratoryId.HasValue)
            {
                return;
            }

            if (e.EntityView.FarmGroupId.IsNullOrEmpty())
            {
                return;
            }

            if (!IsLaboratoryInFarmGroup(e.EntityView.LaboratoryId.Value, e.EntityView.FarmGroupId))
            {
                // Example: laboratory L is linked to farm group A; switching the item to B, which
                // does not list L, clears LaboratoryId.
                e.EntityView.LaboratoryId = null;
            }
        }

        /// <summary>
        /// Détermine si Laboratoire appartient bien au client ferme
        /// </summary>
        /// <param name="laboratoryId"></param>
        /// <param name="farmGroupId"></param>
        /// <returns></returns>
        public bool IsLaboratoryInFarmGroup(Guid laboratoryId, Guid farmGroupId)
        {
            // Asks the provider for the expanded laboratories of the given farm group and the
            // current company, then tests whether laboratoryId is among them, with a fresh query
            // on each call. The company id comes from GetCurrentCompanyId, which reads the current
            // list item's farm group rather than the farmGroupId argument.
            LookupExternalThirdFilter lookupExternalThirdFilter = new LookupExternalThirdFilter
            {
                FarmGroupId = farmGroupId,
                CompanyId = GetCurrentCompanyId(),
                ThirdKinds = Lanlavik.PV.Common.Third.ThirdKinds.IsLaboratory,
                LoadingLevel = LoadingLevel.Expanded
            };
            var thirds = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(lookupExternalThirdFilter, out BusinessResult result);
            CheckBusinessResult(result);

            // Returns false when no returned laboratory has that id, which includes an empty
            // result.
            if (!thirds.Select(item => item.Id).Contains(laboratoryId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retourne l'identifiant de la compagnie du client ferme courant
        /// </summary>
        /// <returns></returns>
        private Guid GetCurrentCompanyId()
        {
            // Yields Guid.Empty when there is no current item or the provider finds no farm group
            // for its id; otherwise it yields that farm group's CompanyId.
            LookupFarmGroup lookupFarmGroup = null;
            var returnGuid = Guid.Empty;
            if (CurrentItems.CurrentItem != null)
            {
                lookupFarmGroup = InstanceFor<LookupFarmGroupDataProvider>().GetEntity(CurrentItems.CurrentItem.Description.FarmGroupId);
            }
            if (lookupFarmGroup != null)
            {
                returnGuid = lookupFarmGroup.CompanyId;
            }
            return returnGuid;
        }

        /// <summary>
        /// Permet pour le fonction 127 (Analyse) de dupliquer l'analyse sur un autre client ferme
        /// Si la fonction 127 est en read write et en mode EDI (solution client et Third réalisateur) on retourne read write
        /// </summary>
        /// <returns></returns>
        public static RightType FarmGroupOverrideRightType()
        {
            // On récupère le context de la session
            if (
                // Si c'est une solution client et utilisateurs réalisateurs sont autorisés
                FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Solution && 
                FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance) == ThirdUserKind.Realizer &&
                // Si la fonction 127 -> Analyse est autorisé en read/write
                FunctionManager.Instance.GetFunction("127").RightType == RightType.ReadWrite)
                return RightType.ReadWrite;
            // Reached when any condition fails; && stops at the first false one, so the later
            // FunctionManager calls are skipped.
            return RightType.None;
        }

        #endregion
    }
}
