/*
 * Runs the leaf-analysis input screen. The constructor only wires entity, list, lookup and
 * notifier events and creates the duplicate command; the handlers then fill new analyses with
 * defaults, validate them through LeafAnalysisRule, and narrow each lookup (units, element
 * classes, laboratories, farm groups) to the current analysis. LoadData fetches the analyses that
 * match DefaultFilter and preloads the laboratories, farm groups and element classes they
 * reference before filling CurrentEntities. On save, Manager_SaveExecuted sends deletions,
 * additions and updates to the service, records the current item's description values in the
 * _last* fields, and notifies listeners only on success; SetDefaultValues reuses those fields for
 * the next new analysis.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using AnalysisFooterNotifierDescriptions = Lanlavik.PV.Core.Analysis.AnalysisFooterNotifierDescriptions;
using ThirdFooterNotifierDescriptions = Lanlavik.PV.Core.Third.ThirdFooterNotifierDescriptions;
using System.Globalization;
using ExternalThirdFooterNotifierEventArgs = Lanlavik.PV.Core.Third.ExternalThird.ExternalThirdFooterNotifierEventArgs;
using LookupExternalThirdModule = Lanlavik.PV.Core.Third.ExternalThird.LookupExternalThirdModule;
using LookupExternalThirdDataProvider = Lanlavik.PV.Core.Third.ExternalThird.LookupExternalThirdDataProvider;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    public partial class InputLeafAnalysisModule : PVModule<LeafAnalysis, InputLeafAnalysis.LeafAnalysisView>
    {
        #region Properties


        /// <summary>
        /// Command behind the duplicate action. Its availability is recomputed by Refresh whenever
        /// EditState, the current item or the selection changes, because those are the inputs
        /// DuplicateLeafAnalysisCommandCanExecute reads.
        /// </summary>
        public DelegateCommand DuplicateLeafAnalysisCommand { get; private set; }

        /// <summary>
        /// Description values kept from the current item after each save, and the farm group also
        /// from NewLeafAnalysis. They stay null until then, and SetDefaultValues falls back to
        /// today's date and to the default filter settings.
        /// </summary>
        private Nullable<DateTime> _lastAnalysisDate;
        private Nullable<DateTime> _lastCollecteDate;
        private Nullable<Guid> _lastLaboratoryId;
        private Nullable<Guid> _lastFarmGroupId;


        /// <summary>
        /// Lazily loaded cache of analysis data definitions, read by GetDefaultUnit and by
        /// validation. The service is called again only while the cached value is still null.
        /// </summary>
        private List<AnalysisData> _analysisDatas;


        /// <summary>
        /// Lazily built map from unit Id to unit, limited to enabled processed units. It is passed
        /// to the element consistency check during validation.
        /// </summary>
        private Dictionary<Guid, Common.List.Unit.LookupUnit> _units;

        private bool _isAddedFromPlot;

        public List<AnalysisData> AnalysisDatas
        {
            get
            {
                // The load happens only on first use. CheckBusinessResult sees the service result
                // before its value is cached.
                if (_analysisDatas == null)
                {
                    BusinessResult<List<AnalysisData>> result = this.InstanceOf<IInputLeafAnalysisService>().LoadAnalysisDatas();
                    CheckBusinessResult(result);
                    _analysisDatas = result.Value;
                }
                return _analysisDatas;
            }
        }

        public Dictionary<Guid, LookupUnit> Units
        {
            get
            {
                if (_units == null)
                {
                    BusinessResult businessResult = null;
                    // Requests processed, enabled units with UnitKinds.None at Core level and keys
                    // them by Id. ToDictionary throws ArgumentException if two returned units
                    // share an Id.
                    _units = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(new LookupUnitFilter()
                    {
                        UnitUsageKinds = Common.List.Unit.UnitUsageKinds.Processed,
                        UnitVisibility = UnitVisibilityKind.Enabled,
                        UnitKinds = UnitKinds.None,
                        LoadingLevel = Common.LoadingLevel.Core
                    }, out businessResult).ToDictionary(item => { return item.Id; });
                    CheckBusinessResult(businessResult);
                }

                return _units;
            }
        }

        /// <summary>
        /// Set by callers. When true, FarmGroupOverrideRightType gives ReadEnabled instead of
        /// WriteEnabled.
        /// </summary>
        public bool IsAddedFromPlot
        {
            get => _isAddedFromPlot;
            set => _isAddedFromPlot = value;
        }

        #endregion

        #region Propriété calculé FarmGroupOverrideRightType

        // si l'utilisateur courant est un client et a les droit d'écriture sur le module
        // renvoit plus loin le type de droit que l'utilisateur verra pour IDfarmGroup
        public RightType FarmGroupOverrideRightType
        {
            get
            {
                // All three conditions must hold: the solution customer is a client, the user is a
                // solution customer admin, and function "127" grants write access.
                if (
                    FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Client &&
                    FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance) == ThirdUserKind.SolutionCustomerAdminUser &&
                    FunctionManager.Instance.GetFunction("127").RightType == RightType.WriteEnabled)
                {
                    // IsAddedFromPlot downgrades write to read. For example, a client admin with
                    // write rights sees the farm group of an analysis added from a plot as
                    // ReadEnabled.
                    if (!IsAddedFromPlot)
                        return RightType.WriteEnabled;
                    else
                        return RightType.ReadEnabled;
                }

                // Any other user, or a client admin without write access on that function, gets
                // NoAccess for the farm group.
                return RightType.NoAccess;
            }
        }

        #endregion

        #region Constructeur

        /// <summary>
        /// Only subscribes handlers and creates the duplicate command. Data is read later, when
        /// each event fires.
        /// </summary>
        public InputLeafAnalysisModule()
            : base(UIListModuleOptions.ItemSaveMode,
                  UIModuleBaseOptions.ValidationScopeStable)
        {
            #region délégués sur les entités Description et Params
            // 15/11/2011 les affectations des valeurs par défaut garanties entre les 2 type d'entités à cause du bug WPF
            // sur les affectations des SetDefaultValue : le complexe n'est pas mis à jour dans le UIControl
            LeafAnalysisView.LeafAnalysisViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<LeafAnalysis, LeafAnalysisView>>(LeafAnalysisViewInstance_SetDefaultValues);
            // After the manager runs a save, Manager_SaveExecuted pushes the changes to the
            // service and reports back through e.Success.
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);

            // Each validation of an analysis view merges the LeafAnalysisRule checks into the
            // event's result.
            LeafAnalysisView.LeafAnalysisViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<LeafAnalysis, LeafAnalysisView>>(LeafAnalysisViewInstance_Validating);

            //Propriétés pour le duplicate
            CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<LeafAnalysisView>>(CurrentItemsProperty_DeleteRequestMessage);
            // Starting an add resets the tab index, so a new analysis opens on its first page.
            CurrentItemsProperty.PreviewAddItem += new EventHandler<PreviewAddItemEventArgs<LeafAnalysisView>>(CurrentItemsProperty_PreviewAddItem);
            // The current item and the selection both feed DuplicateLeafAnalysisCommandCanExecute,
            // so both events refresh the command.
            CurrentItemsProperty.CurrentItemChange += new EventHandler<CurrentItemChangeEventArgs<LeafAnalysisView>>(CurrentItemsProperty_CurrentItemChange);
            CurrentItems.SelectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CurrentItems_SelectionChanged);

            //Associe à l 'evennement sur le changement de FarmgroupId 
            PropertyChanged += new PropertyChangedEventHandler(InputLeafAnalysisModule_PropertyChanged);
            // When a description's farm group changes, a laboratory that is not offered for the
            // new group is cleared.
            LeafAnalysisDescriptionView.FarmGroupIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<LeafAnalysisDescription, LeafAnalysisDescriptionView, Guid>>(FarmGroupIdProperty_Changed);
            #endregion

            // 26/09/2011 s'abonne à l'évènement de InputDefaultFilterSettings pour entrepreneur qui peut le modifier
            // pour mettre à jour ses filtres visibles 
            Settings.InputDefaultFilterSettings.DefaultFilterSettingsView.DefaultFilterSettingsViewInstance.PropertiesChanged +=new EventHandler<EntityInstancePropertyBaseEventArgs<DefaultFilterSettings, Settings.InputDefaultFilterSettings.DefaultFilterSettingsView>>(DefaultFilterSettingsViewInstance_PropertiesChanged);

            #region Lookups : Initialize

            // The eleven unit lookups (six elements, five micronutrients) share one handler, which
            // tells them apart by SourceProperty.Name. A property wired here needs a matching case
            // there, or the handler throws NotSupportedException.
            LookupUnitModule.LookupEvents[LeafAnalysisElementsView.CalciumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisElementsView.MagnesiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisElementsView.PhosphorusUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisElementsView.PotassiumUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisElementsView.SulfurUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisElementsView.TotalNitrogenUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisMicronutrientsView.BoronUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisMicronutrientsView.CopperUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisMicronutrientsView.IronUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisMicronutrientsView.ManganeseUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);
            LookupUnitModule.LookupEvents[LeafAnalysisMicronutrientsView.ZincUnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(InputLeafAnalysisModule_Initialize);

            // le lookup de classes d'éléments
            LookupElementContentClassModule.LookupEvents[LeafAnalysisElementsView.CalciumElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            // These are the same eleven properties, bound to the element-class overload. C# picks
            // the overload from the filter type in the delegate, so both handlers can share one
            // name.
            LookupElementContentClassModule.LookupEvents[LeafAnalysisElementsView.MagnesiumElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisElementsView.PhosphorusElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisElementsView.PotassiumElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisElementsView.SulfurElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisElementsView.TotalNitrogenElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisMicronutrientsView.BoronElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisMicronutrientsView.CopperElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisMicronutrientsView.IronElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisMicronutrientsView.ManganeseElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);
            LookupElementContentClassModule.LookupEvents[LeafAnalysisMicronutrientsView.ZincElementClassIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter>>(InputLeafAnalysisModule_Initialize);

            // le lookup du laboratoire
            LookupExternalThirdModule.LookupEvents[LeafAnalysisDescriptionView.LaboratoryIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupExternalThirdFilter>>(InitializeLookupLaboratory);//27/09/2011
            // le lookup du footer renvoyé par le module FarmGroup
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += new EventHandler<ExternalThirdFooterNotifierEventArgs>(InitializeLookupFooterLaboratory);

            // le lookup du GroupeID
            LookupFarmGroupModule.LookupEvents[LeafAnalysisDescriptionView.FarmGroupIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmGroupFilter>>(InitializeLookupFarmgroupId);
            #endregion

            // Action Duplicate
            DuplicateLeafAnalysisCommand = new DelegateCommand(DuplicateLeafAnalysisCommandExecute, DuplicateLeafAnalysisCommandCanExecute);
        }

        #endregion

        #region Delegue evenement PropertyChanged

        /// <summary>
        /// Reacts only to EditState, because DuplicateLeafAnalysisCommandCanExecute refuses any
        /// module state other than None or Adding.
        /// </summary>
        private void InputLeafAnalysisModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EditState")
            {
                DuplicateLeafAnalysisCommand.Refresh();
            }
        }

        #endregion

        #region Délégué CurrentItem

        private void CurrentItems_SelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Liée à un changement de propriété pour le bouton duplicate
            DuplicateLeafAnalysisCommand.Refresh();
        }

        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<LeafAnalysisView> e)
        {

            // Liée à un changement de propriété pour le bouton duplicate
            DuplicateLeafAnalysisCommand.Refresh();
        }

        private void CurrentItemsProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<LeafAnalysisView> e)
        {
            // Affichage la premiere page de l'analyse feuille
            CurrentTabControlIndex = 0;
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<LeafAnalysisView> e)
        {
            // The message comes from a new LeafAnalysisDeleteManager bound to this module, the
            // same class Manager_SaveExecuted uses to carry out deletions.
            e.Message = new LeafAnalysisDeleteManager(this).GetDeleteRequestMessage(false);
        }

        #endregion
        #region Call back Lookup : Initialisation

        /// <summary>
        /// Handles the laboratory footer notifier. Notifications are ignored unless this module is
        /// CurrentModule. The OnOpen and OnValidate branches read CurrentItems.CurrentItem, so they
        /// require a current item.
        /// </summary>
        private void InitializeLookupFooterLaboratory(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            // test si notifier actif est bien celui directement descendant
            // en cas d'emboitement plus profond le filtre ne doit pas être réinitialisé(cela ne se produit jamais si la cascade est obligée à l'ordre d'exécution).
            if (e != null && this == CurrentModule)
            {

                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.OnCancel:
                        // Cancelling the footer form is always allowed.
                        e.CanExecute = true;
                        break;
                    // The opened form is preset to the current analysis's farm group and to the
                    // laboratory kind.
                    case FooterNotifierLevel.OnOpen:
                        // création du filtre pour le module LaboratoryFilter lors de l'ouverture pour préciser le FarmGroupdId sélectionné dans l'ListPropertiesFilter 
                        // Attention à cette ligne Exigence : ne pas modifier le FarmGroupId en cours d'analyse des feuilles. Tant qu'il n'y a pas de résolution à cette issue.
                        e.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                        // Both the farm group and the laboratory kind are locked, so a third added
                        // from this form belongs where this analysis can select it.
                        e.LockFarmGroup = true;
                        e.ThirdKind.IsLaboratory = true;
                        e.LockLaboratoryKind = true;
                        break;
                    // Reloads only the newly added Id, at Full level and restricted to
                    // laboratories, to confirm it can be read before selecting it.
                    case FooterNotifierLevel.OnValidate:
                        // chargement de l'entité ajouté pour màj le lookup
                        LookupExternalThirdFilter lookupExternalThirdFilter = new LookupExternalThirdFilter();
                        lookupExternalThirdFilter.IdsToLoad = new HashSet<Guid>() { e.AddedEntityId };
                        lookupExternalThirdFilter.LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel.Full;
                        lookupExternalThirdFilter.ThirdKinds = Common.Third.ThirdKinds.Laboratory;
                        BusinessResult businessResult;
                        // The returned entities are not used; only businessResult decides what
                        // happens next.
                        InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(lookupExternalThirdFilter, out businessResult);
                        //Throw d'une exception grave si résultat n'a pas seulement des informations
                        ThrowBusinessResult(businessResult);

                        // ThrowBusinessResult handles the serious cases. When only violations
                        // remain, the new laboratory is left unselected and the description is not
                        // put into edit mode.
                        if (!businessResult.HasViolations())
                        {
                            // permet le changement de propriété du composant
                            CurrentItems.CurrentItem.Description.BeginEdit();
                            // permet de sélectionner le laboratoire ajouté dans la liste déroulante
                            CurrentItems.CurrentItem.Description.LaboratoryId = e.AddedEntityId;
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Element-class lookups filter on an analysis data Id. The source property name picks the
        /// matching ElementsAnalysisDatas or MicronutrientsAnalysisDatas member, and its
        /// StringValueOf text is parsed as an integer. For example, CalciumElementClassId uses
        /// ElementsAnalysisDatas.CalciumOxyde.
        /// </summary>
        private void InputLeafAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Analysis.LookupElementContentClassFilter> e)
        {
            // pour les lookups de classes d'éléments
            string _analysisDataId;
            switch (e.SourceProperty.Name)
            {
                case "CalciumElementClassId":
                    _analysisDataId = ElementsAnalysisDatas.CalciumOxyde.StringValueOf();
                    break;
                case "MagnesiumElementClassId":
                    _analysisDataId = ElementsAnalysisDatas.MagnesiumOxyde.StringValueOf();                    
                    break;
                case "PhosphorusElementClassId":
                    _analysisDataId = ElementsAnalysisDatas.Phosphorus.StringValueOf();
                    break;
                case "PotassiumElementClassId":
                    _analysisDataId = ElementsAnalysisDatas.Potassium.StringValueOf();
                    break;
                case "SulfurElementClassId":
                    _analysisDataId = ElementsAnalysisDatas.Sulfur.StringValueOf();
                    break;
                case "TotalNitrogenElementClassId":
                    _analysisDataId = ElementsAnalysisDatas.TotalNitrogen.StringValueOf();
                    break;
                case "BoronElementClassId":
                    _analysisDataId = MicronutrientsAnalysisDatas.Boron.StringValueOf();                    
                    break;
                case "CopperElementClassId":
                    _analysisDataId = MicronutrientsAnalysisDatas.Copper.StringValueOf();                    
                    break;
                case "IronElementClassId":
                    _analysisDataId = MicronutrientsAnalysisDatas.Iron.StringValueOf();
                    break;
                case "ManganeseElementClassId":
                    _analysisDataId = MicronutrientsAnalysisDatas.Manganese.StringValueOf();
                    break;
                case "ZincElementClassId":
                    _analysisDataId = MicronutrientsAnalysisDatas.Zinc.StringValueOf();
                    break;
                default:
                    // jamais de problèmes, cf lookup component designer
                    _analysisDataId = "";
                    break;
            }

            // Parsing uses the invariant culture, so the result does not depend on the user's
            // regional settings. The Id goes into SoilAnalysisDataId.
            e.Params.SoilAnalysisDataId = Convert.ToInt32(_analysisDataId, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unit lookups take the analysis data Id from the enum value cast to int and are limited
        /// to enabled, processed analysis-content units. For example, ZincUnitId uses
        /// MicronutrientsAnalysisDatas.Zinc.
        /// </summary>
        private void InputLeafAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // pour les lookups d'unité : analyse correspondant à la propriété source
            int analysisDataId;
            switch (e.SourceProperty.Name)
            {
                case "TotalNitrogenUnitId":
                    analysisDataId = (int)ElementsAnalysisDatas.TotalNitrogen;
                    break;
                case "PhosphorusUnitId":
                    analysisDataId = (int)ElementsAnalysisDatas.Phosphorus;
                    break;
                case "PotassiumUnitId":
                    analysisDataId = (int)ElementsAnalysisDatas.Potassium;
                    break;
                case "CalciumUnitId":
                    analysisDataId = (int)ElementsAnalysisDatas.CalciumOxyde;
                    break;
                case "MagnesiumUnitId":
                    analysisDataId = (int)ElementsAnalysisDatas.MagnesiumOxyde;
                    break;
                case "SulfurUnitId":
                    analysisDataId = (int)ElementsAnalysisDatas.Sulfur;
                    break;
                case "ZincUnitId":
                    analysisDataId = (int)MicronutrientsAnalysisDatas.Zinc;
                    break;
                case "ManganeseUnitId":
                    analysisDataId = (int)MicronutrientsAnalysisDatas.Manganese;
                    break;
                case "CopperUnitId":
                    analysisDataId = (int)MicronutrientsAnalysisDatas.Copper;
                    break;
                case "IronUnitId":
                    analysisDataId = (int)MicronutrientsAnalysisDatas.Iron;
                    break;
                case "BoronUnitId":
                    analysisDataId = (int)MicronutrientsAnalysisDatas.Boron;
                    break;
                default:
                    throw new NotSupportedException(e.SourceProperty.Name);
            }

            // These four filter values are set on every call whatever the trigger, unlike
            // LoadingLevel below.
            e.Params.AnalysisDataId = analysisDataId;
            e.Params.UnitUsageKinds = Common.List.Unit.UnitUsageKinds.Processed;
            e.Params.UnitKinds = UnitKinds.AnalysisContent;
            e.Params.UnitVisibility = UnitVisibilityKind.Enabled;

            // lookup en modification ?
            if (e.FilterParams != null)
            {
                // When criteria have been typed (FilterParams present), the lookup searches on the
                // criteria text at Criteria level, starting from one character.
                e.Params.LoadingLevel = Common.LoadingLevel.Criteria;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterValueMinLength = 1;
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Lookup)
            {
                // Opening the lookup itself loads at Core level. Any other trigger without
                // criteria leaves LoadingLevel as Params already holds it.
                e.Params.LoadingLevel = Common.LoadingLevel.Core;
            }
        }

        /// <summary>
        /// Laboratory lookups are always limited to laboratories. Farm group and company are added
        /// only when the current analysis has a non-empty farm group, so otherwise the list is not
        /// narrowed by group.
        /// </summary>
        private void InitializeLookupLaboratory(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            // filtre pour n'afficher que les laboratoires
            e.Params.ThirdKinds = Common.Third.ThirdKinds.Laboratory;

            if (!Lanlavik.GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem?.Description.FarmGroupId))
            {
                e.Params.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                // The company comes from GetCurrentCompanyId, which yields Guid.Empty when the
                // current item's farm group is not found.
                e.Params.CompanyId = GetCurrentCompanyId();
            }

            // lookup en modification ?
            if (e.FilterParams != null)
            {
                // Criteria handling is the same as for the unit lookups, but without a minimum
                // length.
                e.Params.LoadingLevel = Common.LoadingLevel.Criteria;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Lookup)
            {
                // When opened as a lookup, the current laboratory, if any, is preselected;
                // otherwise SelectedKeys is an empty set, not null. This branch reads
                // CurrentItems.CurrentItem directly, so it requires a current item.
                e.Params.LoadingLevel = Common.LoadingLevel.Core;
                //Donne le labo actuellement sélectionné
                if (CurrentItems.CurrentItem.Description.LaboratoryId != null)
                    e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.Description.LaboratoryId.Value };
                else e.Params.SelectedKeys = new HashSet<Guid>();
            }
        }
        
        /// <summary>
        /// Farm group lookup: the loading level follows the same criteria-or-lookup rule as the
        /// others, the offered groups come from DefaultFilter, and the current analysis's group is
        /// preselected.
        /// </summary>
        private void InitializeLookupFarmgroupId(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // lookup en modification ?
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = Common.LoadingLevel.Criteria;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Lookup)
            {
                e.Params.LoadingLevel = Common.LoadingLevel.Core;
            }

            // Dans la liste des filtres de l'entête, sélectionner la Zone d'exploitation par défaut
            if (DefaultFilter != null)
            {
                // ToList builds a new list, so the filter does not hold DefaultFilter's own
                // collection.
                e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds
                        .ToList();
            }

            // FarmGroupId is a Guid, so this chain is null only when there is no current item or
            // no description. An empty Guid is still preselected.
            if (CurrentItems.CurrentItem?.Description?.FarmGroupId != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItems.CurrentItem.Description.FarmGroupId };
            }

        }

        #endregion

        #region CallBack LeafAnalysisView :

        /// <summary>
        /// Runs three LeafAnalysisRule checks on the entity being edited: element values against
        /// analysis data definitions and units, required fields, and date consistency. Reading
        /// AnalysisDatas and Units here triggers their lazy loads if they have not run yet.
        /// </summary>
        private void LeafAnalysisViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<LeafAnalysis, LeafAnalysisView> e)
        {
            //28/09/2011 Vérifie la validité du model et l'utilisation du lookupelementcontentClass
            LeafAnalysisView leafAnalysisView = e.EntityView;

            // appel aux règles métier pour contrôles
            BusinessResult result = new BusinessResult();

            // AnalysisDatas is re-keyed by Id on every validation, and ToDictionary throws if two
            // definitions share an Id.
            result.Merge(LeafAnalysisRule.CheckValueElementsConsistency(leafAnalysisView.UpdatingEntity, AnalysisDatas.ToDictionary(item => item.Id), Units));
            result.Merge(LeafAnalysisRule.CheckRequiredFields(leafAnalysisView.UpdatingEntity));
            result.Merge(LeafAnalysisRule.CheckDateConsistency(leafAnalysisView.UpdatingEntity));
            // attention à ne pas utiliser e.BusinessResult directement qui peut déjà contenir d'autres infos dues aux validation concurrentes entre la vue et le module
            e.BusinessResult.Merge(result);
        }

        /// <summary>
        /// Runs after the manager's save. It builds the notifier payload, deletes, adds and updates
        /// through the service, remembers the current item's description values, and sets
        /// e.Success.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {

            BusinessResult result = new BusinessResult();

            // The payload takes its entities from AddedEntities, ModifiedEntities and
            // DeletedEntities before any service call runs.
            LeafAnalysisDataChangedNotifierEventArgs eventArgs = new LeafAnalysisDataChangedNotifierEventArgs(new List<LeafAnalysis>(), new List<LeafAnalysis>(), new List<LeafAnalysis>());
            eventArgs.Added.AddRange(AddedEntities);
            eventArgs.Updated.AddRange(ModifiedEntities);
            eventArgs.Deleted.AddRange(DeletedEntities);

            // TryDeleteEntities assigns result through its out parameter, replacing the empty one
            // created above. That is why deletion runs before the merges below; running it later
            // would discard their results.
            if (DeletedEntities.Count > 0)
                new LeafAnalysisDeleteManager(this).TryDeleteEntities(out result);

            // Each service call's result is merged into result, so when deletes, adds and updates
            // all happen in one save every call's result reaches CheckBusinessResult below.
            if (AddedEntities.Count > 0)
                result.Merge(ServiceProviderHelper<IInputLeafAnalysisService>.Instance.AddOrUpdateLeafAnalyzes(AddedEntities.ToList()));

            // Modified entities go through the same AddOrUpdateLeafAnalyzes call as added ones, as
            // a separate request.
            if (ModifiedEntities.Count > 0)
                result.Merge(ServiceProviderHelper<IInputLeafAnalysisService>.Instance.AddOrUpdateLeafAnalyzes(ModifiedEntities.ToList()));

            // The last description values are kept after every save that leaves a current item,
            // even a failed one, and are reused by SetDefaultValues as defaults for the next new analysis.
            if (CurrentItems.CurrentItem != null)
            {
                _lastAnalysisDate = CurrentItems.CurrentItem.Description.AnalysisDate;
                _lastCollecteDate = CurrentItems.CurrentItem.Description.CollectDate;
                _lastLaboratoryId = CurrentItems.CurrentItem.Description.LaboratoryId;
                _lastFarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
            }

            // e.Success is whatever CheckBusinessResult reports for the merged result of all
            // service calls.
            e.Success = CheckBusinessResult(result);

            if (e.Success)
            {
                // Only a successful save notifies the leaf-analysis data-changed listeners with
                // the added, updated and deleted lists.
                InstanceFor<UINotifier<LeafAnalysisDataChangedNotifierEventArgs>>(AnalysisFooterNotifierDescriptions.LeafAnalysisDataChangedNotifierDescription).Notify(eventArgs);
            }
        }

        /// <summary>
        /// Adds an analysis on request from outside. The passed farm group is stored before
        /// CurrentItems.Add, so it is already in place if adding fills the new entity through
        /// SetDefaultValues. SetLastDefaultValues keeps it only if it is among the default filter's
        /// farm groups.
        /// </summary>
        public void NewLeafAnalysis(LeafAnalysisFooterNotifierEventArgs eventArgs)
        {
            _lastFarmGroupId = eventArgs.FarmGroupId;
            // ajout d'une nouvelle analyse feuille avec la zone d'exploitation passée par event
            CurrentItems.Add();
        }

        /// <summary>
        /// Builds a complete new analysis. Before any save, AnalysisDate is DateTime.Now.Date and
        /// CollectDate copies it; after a save with analysis date D1 and collect date D2, the next
        /// analysis gets D1 and D2.
        /// </summary>
        private void LeafAnalysisViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<LeafAnalysis, LeafAnalysisView> e)
        {

            // A fresh Id is assigned here, so each new analysis is distinct before it is ever
            // saved.
            e.NewEntity.Id = Guid.NewGuid();
            e.NewEntity.Description = new LeafAnalysisDescription();
            e.NewEntity.Description.IsVisible = true;
            e.NewEntity.Description.AnalysisDate = _lastAnalysisDate ?? DateTime.Now.Date;
            e.NewEntity.Description.CollectDate = _lastCollecteDate ?? e.NewEntity.Description.AnalysisDate;
            // Called only after the description exists, since SetLastDefaultValues writes into
            // newEntity.Description.
            SetLastDefaultValues(e.NewEntity);

            // Every element and micronutrient unit starts at the DefaultUnitId of its analysis
            // data, looked up in AnalysisDatas.
            e.NewEntity.Elements = new LeafAnalysisElements();
            e.NewEntity.Elements.CalciumUnitId = GetDefaultUnit((int)ElementsAnalysisDatas.CalciumOxyde);
            e.NewEntity.Elements.MagnesiumUnitId = GetDefaultUnit((int)ElementsAnalysisDatas.MagnesiumOxyde);
            e.NewEntity.Elements.PhosphorusUnitId = GetDefaultUnit((int)ElementsAnalysisDatas.Phosphorus);
            e.NewEntity.Elements.PotassiumUnitId = GetDefaultUnit((int)ElementsAnalysisDatas.Potassium);
            e.NewEntity.Elements.SulfurUnitId = GetDefaultUnit((int)ElementsAnalysisDatas.Sulfur);
            e.NewEntity.Elements.TotalNitrogenUnitId = GetDefaultUnit((int)ElementsAnalysisDatas.TotalNitrogen);

            e.NewEntity.Micronutrients = new LeafAnalysisMicronutrients();
            e.NewEntity.Micronutrients.BoronUnitId = GetDefaultUnit((int)MicronutrientsAnalysisDatas.Boron);
            e.NewEntity.Micronutrients.CopperUnitId = GetDefaultUnit((int)MicronutrientsAnalysisDatas.Copper);
            e.NewEntity.Micronutrients.IronUnitId = GetDefaultUnit((int)MicronutrientsAnalysisDatas.Iron);
            e.NewEntity.Micronutrients.ManganeseUnitId = GetDefaultUnit((int)MicronutrientsAnalysisDatas.Manganese);
            e.NewEntity.Micronutrients.ZincUnitId = GetDefaultUnit((int)MicronutrientsAnalysisDatas.Zinc);
        }

        /// <summary>
        /// The last farm group is reused only if it is still among the default filter's groups;
        /// otherwise a single configured group is taken, and with several or none the description
        /// keeps its initial value. For example, last group G1 with filter {G1, G2} gives G1, and
        /// last group G3 with filter {G2} gives G2. The last laboratory is kept only if
        /// IsLaboratoryInFarmGroup confirms it for the chosen group, which costs one provider
        /// request.
        /// </summary>
        private void SetLastDefaultValues(LeafAnalysis newEntity)
        {
            // Valeur par défaut pour le FarmGroupId
            if (_lastFarmGroupId.HasValue && PVContextManager.DefaultFilterSettings.FarmGroupIds?.Any(item => item == _lastFarmGroupId.Value) == true)
                newEntity.Description.FarmGroupId = _lastFarmGroupId.Value;
            else if (PVContextManager.DefaultFilterSettings.FarmGroupIds?.Count == 1)
                newEntity.Description.FarmGroupId = PVContextManager.DefaultFilterSettings.FarmGroupIds.First();

            //Valeur par défaut pour le laboratoire
            if (_lastLaboratoryId.HasValue && IsLaboratoryInFarmGroup(_lastLaboratoryId.Value, newEntity.Description.FarmGroupId))
                newEntity.Description.LaboratoryId = _lastLaboratoryId;
        }

        /// <summary>
        /// Loads the analyses that match DefaultFilter, then asks the lookup providers for every
        /// referenced laboratory and farm group and for all element content classes, before handing
        /// the analyses to CurrentEntities. Each provider result is checked and merged into result.
        /// It returns true whenever it reaches the end.
        /// </summary>
        public bool LoadData()
        {
            BusinessResult<List<LeafAnalysis>> result = ServiceProviderHelper<IInputLeafAnalysisService>.Instance.LoadLeafAnalyses(
                new Common.Analysis.Leaf.LeafAnalysisFilter()
                {
                    DefaultFilterSettings = DefaultFilter
                });

            CheckBusinessResult(result);

            // chargement des laboratoires
            var ids = new HashSet<Guid>();
            // laboIds collects the analyses' non-empty farm group Ids, and ids collects their
            // laboratory Ids. Using sets means each Id is requested once, however many analyses
            // share it.
            var laboIds = new HashSet<Guid>();
            foreach (var item in result.Value)
            {
                if (item.Description.LaboratoryId != null)
                    ids.Add(item.Description.LaboratoryId.Value);
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(item.Description.FarmGroupId))
                    laboIds.Add(item.Description.FarmGroupId);
            }
            // Each provider is called only when there is at least one Id, so an empty analysis
            // list triggers no laboratory or farm group request.
            if (ids.Count > 0)
            {
                LookupExternalThirdDataProvider thirdDataProvider = InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description);
                LookupExternalThirdFilter lookupExternalThirdFilter = new LookupExternalThirdFilter();
                // Laboratories are requested by Id at Full level, and the returned entities are
                // not kept here.
                lookupExternalThirdFilter.IdsToLoad = ids; lookupExternalThirdFilter.LoadingLevel = Common.LoadingLevel.Full;
                BusinessResult thirdResult;
                thirdDataProvider.GetEntities(lookupExternalThirdFilter, out thirdResult);
                CheckBusinessResult(thirdResult);
                result.Merge(thirdResult);
            }

            if (laboIds.Count > 0)
            {
                // Farm groups are requested the same way: by Id, at Full level, with the result
                // checked and merged.
                LookupFarmGroupDataProvider farmGroupDataProvider = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
                LookupFarmGroupFilter lookupFarmGroupFilter = new LookupFarmGroupFilter();
                lookupFarmGroupFilter.IdsToLoad = laboIds;
                lookupFarmGroupFilter.LoadingLevel = Common.LoadingLevel.Full;
                BusinessResult farmResult;
                farmGroupDataProvider.GetEntities(lookupFarmGroupFilter, out farmResult);
                CheckBusinessResult(farmResult);
                result.Merge(farmResult);
            }

            // classes d'éléments
            BusinessResult businessResult;
            // Element classes are requested on every load, at Core level and with no Id filter.
            InstanceFor<LookupElementContentClassDataProvider>(LookupElementContentClassDataProvider.ContextDescription).GetEntities(new LookupElementContentClassFilter() { LoadingLevel = Common.LoadingLevel.Core }, out businessResult);
            CheckBusinessResult(businessResult);
            result.Merge(businessResult);

            // CurrentEntities is filled from result.Value, the analyses returned by the first
            // service call.
            CurrentEntities.LoadFrom(result.Value);

            return true;
        }

        #endregion

        #region Action Duplicate

        /// <summary>
        /// Duplication needs exactly one selected item, a module state of None or Adding, and a
        /// current item that is not itself being added. For example, two selected rows give false,
        /// and one selected row whose current item is still Adding gives false.
        /// </summary>
        private bool DuplicateLeafAnalysisCommandCanExecute(object parameter)
        {
            if (CurrentItems?.SelectedItems == null)
                return false;

            if (CurrentItems.SelectedItems.Count == 0)
                return false;

            if (CurrentItems.SelectedItems.Count > 1)
                return false;

            if (EditState != global::Lanlavik.Data.EditState.None && EditState != global::Lanlavik.Data.EditState.Adding)
                return false;

            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.EditState == global::Lanlavik.Data.EditState.Adding)
                return false;

            return true;
        }

        /// <summary>
        /// Clones the current item's updating entity through LeafAnalysisRule.Duplicate, adds the
        /// clone in Updating state, and saves at once. All visible entities are refreshed only if
        /// the save succeeded.
        /// </summary>
        private void DuplicateLeafAnalysisCommandExecute(object parameter)
        {
            //15/01/12 Il faut désormais un update impérativement pour le duplicate
            var cloneDesc = LeafAnalysisRule.Duplicate(CurrentItems.CurrentItem.UpdatingEntity);
            CurrentItems.AddEntity(cloneDesc, ListViewAddState.Updating);

            // enregistrement 
            if (Manager.SaveExecutedDefault(this) == false)
                return;

            RefreshData(refreshAllVisibleEntities: true);
        }

        #endregion

        #region GroupeId

        /// <summary>
        /// On met à jour la valeur laborratoire avec la méthode (UpDate)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FarmGroupIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<LeafAnalysisDescription, LeafAnalysisDescriptionView, Guid> e)
        {
            // There is nothing to check without a laboratory or with an empty farm group.
            // Otherwise a laboratory not offered for the new group is set back to null.
            if (e.EntityView.LaboratoryId == null)
                return;

            if (Lanlavik.GuidHelper.IsNullOrEmpty(e.EntityView.FarmGroupId))
                return;

            if (!IsLaboratoryInFarmGroup((Guid)e.EntityView.LaboratoryId, e.EntityView.FarmGroupId))
                e.EntityView.LaboratoryId = null;
        }

        /// <summary>
        /// Asks the external-third provider for the laboratories of farmGroupId at Core level and
        /// returns whether laboratoryId is among them. The company in the filter comes from
        /// GetCurrentCompanyId, which reads the current item's farm group, not the farmGroupId
        /// argument.
        /// </summary>
        public bool IsLaboratoryInFarmGroup(Guid laboratoryId, Guid farmGroupId)
        {
            // si le labo du courant est plus disponible pr la zone d'exploitation1->
            // on verifie d'abord que la zone d'exploitation existe, seulement il peut y avoir une suppression de zone d'exploitation
            // on le verifie enré^gistrement puis remet à null le laboratoireId.

            BusinessResult businessResult;
            var externalList = InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(new LookupExternalThirdFilter()
            {
                FarmGroupId = farmGroupId,
                CompanyId = GetCurrentCompanyId(),
                ThirdKinds = Common.Third.ThirdKinds.Laboratory,
                LoadingLevel = Common.LoadingLevel.Core
            }, out businessResult);
            // An empty laboratory list makes the answer false.
            CheckBusinessResult(businessResult);

            // le lab est il disponond?
            if (!externalList.Select(item => item.Id).Contains(laboratoryId))
                return false;

            return true;
        }

        #endregion

        #region GetDefaultUnit : fonction pour obtenir les id des unités par défaut pour chaque analyse

        /// <summary>
        /// First throws InvalidOperationException when no analysis data has the Id, so every Id
        /// SetDefaultValues passes must exist in AnalysisDatas.
        /// </summary>
        private Guid GetDefaultUnit(int analysisDataId)
        {
            return AnalysisDatas.First(item => item.Id == analysisDataId).DefaultUnitId;
        }

        #endregion

        #region Récupérer Id Company

        /// <summary>
        /// Resolves the company through the current item's farm group. With no current item, or
        /// when the provider returns no farm group, the result is Guid.Empty.
        /// </summary>
        private Guid GetCurrentCompanyId()
        {
            LookupFarmGroup farmGroup = null;
            Guid companyId = Guid.Empty;

            if (CurrentItems.CurrentItem != null)
                farmGroup = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(CurrentItems.CurrentItem.Description.FarmGroupId);

            if (farmGroup != null)
                companyId = farmGroup.CompanyId;

            return companyId;
        }

        #endregion

    }
}
