/*
 * Loads, edits and saves the label and numeric legend settings for the theme of one map sheet.
 * Load takes the identifiers from the sheet and fetches the label description through
 * ILabelSettingsService. Only for Variable or Numeric themes does it also fetch the numeric legend
 * settings and refill the unit provider with the units that GetUnits picks for that theme. The
 * result becomes a new ThemeSettings CurrentEntity. Handlers wired in the constructor hide label
 * variables that are already in use, number new variables, cap the list at ten and, on save,
 * renumber the variables and store both settings. Load has to run before a save or a lookup,
 * because these handlers rely on the fields it sets.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using ConfigMap = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.Representation.ConfigTheme;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.IC.Common;





namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Module de configuration d'un thème (étiquettes et index numérique)
    /// </summary>
    public class ConfigThemeModule : UIItemModule<ThemeSettings, ConfigTheme.ThemeSettingsView>
    {
        #region Fields

        /// <summary>
        /// Description de l'objet
        /// </summary>
        internal static readonly ObjectDescription<ConfigThemeModule> Description
            = new ObjectDescription<ConfigThemeModule>(ObjectScope.Execution);

        /// <summary>
        /// Set by Load. Manager_SaveExecuted and InitLabelVariableCache dereference it, so both
        /// need Load to have run first.
        /// </summary>
        private ConfigMap.MapCategorySheetView _sheet;
        /// <summary>
        /// Key used together with _themeId when the label settings are saved.
        /// </summary>
        private Guid _mapSheetSettingsId;
        private Guid _themeId;
        /// <summary>
        /// Copied into the label variable lookup filter, so the lookup only offers variables for
        /// the sheet's business kind.
        /// </summary>
        private SheetBusinessKindKind _sheetBusinessKindKind;
        private string _variableThemeHeader;


        #endregion

        #region Constructors
        /// <summary>
        /// Constructeur du Module
        /// </summary>
        public ConfigThemeModule()
        {
            // The nested handler keeps a reference back to this module and acts on CurrentItem's
            // variable list.
            UpDownVariableHandler = new UpDownVariableModule(this);
            // Lets the module set filter parameters whenever the LabelVariableId lookup is
            // initialized.
            LookupLabelVariableModule.LookupEvents[LabelVariableView.LabelVariableIdProperty].Initialize += LabelVariableModule_Initialize;
            Manager.SaveExecuted += Manager_SaveExecuted;
            LabelVariableView.LabelVariableViewInstance.SetDefaultValues += LabelVariableViewInstance_SetDefaultValues1;
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
        }

        /// <summary>
        /// Récupérer les unités disponible pour l'index numérique
        /// </summary>
        private List<NumericLegendUnit> GetUnits(LookupTheme theme)
        {
            // The available units depend on the theme. Any theme not listed throws
            // NotImplementedException. Load calls this for Variable and Numeric themes only, so
            // each such theme needs a case here.
            switch (theme.Theme)
            {
                case Theme.SCP_DB:
                case Theme.SCP_IFT:
                case Theme.SCP_QE:
                case Theme.SCP_Q:
                case Theme.SCP_QP:
                case Theme.SCP_QT:
                case Theme.SCP_QT_Satis:
                case Theme.SCP_Mobi_Tempo:
                    // Both unit kinds are requested in one call by combining the flags.
                    return NumericLegendHelper.LoadUnits(this, UnitKinds.Fertilization | UnitKinds.YieldStructure, UnitVisibilityKind.TypeAPEnvironment)
                        .Select(item => new NumericLegendUnit(item))
                        .ToList();

                case Theme.SCP_RendementsRealises:
                case Theme.SCP_CaracterisationParcelles:
                    return RealizedYieldUnits();

                case Theme.SCP_Scenarisation:
                case Theme.SCP_SuiviParcellaire:
                    return FertiUnits();

                case Theme.SCP_SFP_MargeBruteParTonne:
                case Theme.SCP_SFP_MargeBruteParHectare:
                case Theme.SCP_SFP_Marge:
                case Theme.SCP_SFP_Valeur:
                case Theme.SCP_SFP_Charge:
                    return EcoUnits();
                case Theme.SCP_IFT_SeuilIntervention:
                case Theme.SCP_IFT_ObjectifSMR:
                    return IftUnits();

                default:
                    throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Retourne les unités pour le thème de rendement historique, selon les natures des unités pour Culture et Traitement.
        /// </summary>
        private List<NumericLegendUnit> RealizedYieldUnits()
        {
            return NumericLegendHelper.LoadUnits(this, UnitKinds.Fertilization, UnitVisibilityKind.CultureTraitementIrrigation)
                        .Select(item => new NumericLegendUnit(item))
                        .ToList();
        }

        private List<NumericLegendUnit> FertiUnits()
        {
            List<NumericLegendUnit> result = new List<NumericLegendUnit>();
            // The unit from GetUnitU comes first, followed by the fertilization units visible for
            // States, each wrapped through GetFertiUnit.
            result.Add(NumericLegendHelper.GetFertiUnit(this, NumericLegendHelper.GetUnitU(this)));
            result.AddRange(NumericLegendHelper.LoadUnits(this, UnitKinds.Fertilization, UnitVisibilityKind.States)
                        .Select(item => NumericLegendHelper.GetFertiUnit(this, item)));

            return result;
        }


        /// <summary>
        /// Retourne les unités pour le thème économique, selon les natures d'unités définies pour les Surfaces
        /// techniques de productions
        /// </summary>
        private List<NumericLegendUnit> EcoUnits()
        {
            // The list is made from the U unit, the States units, the CultureTraitementIrrigation
            // units and, only when the solution has Bio activities, the percent unit. Duplicates
            // are dropped at the end, keeping the first occurrence. This matters because
            // LookupNumericLegendUnitDataProvider.Reset builds a dictionary keyed by Id, and that
            // throws on a duplicate key.
            List<NumericLegendUnit> result = new List<NumericLegendUnit>();
            result.Add(NumericLegendHelper.GetCurrencyUnit(NumericLegendHelper.GetUnitU(this)));
            result.AddRange(NumericLegendHelper.LoadUnits(this, UnitKinds.Fertilization, UnitVisibilityKind.States)
                .Select(item => NumericLegendHelper.GetCurrencyUnit(item)));
            result.AddRange(NumericLegendHelper.LoadUnits(this, UnitKinds.Fertilization, UnitVisibilityKind.CultureTraitementIrrigation)
                .Select(item => NumericLegendHelper.GetCurrencyUnit(item)));

            if (FunctionManagerClientHelper.SolutionContainsActivityKinds(ActivityKinds.Bio))
            {
                result.Add(NumericLegendHelper.GetCurrencyUnit(NumericLegendHelper.GetUnitPercent(this)));
            }

            // Supprimer les doublons de id
            return result.GroupBy(item => item.Id).Select(item => item.First()).ToList();
        }

        /// <summary>
        /// Retourne les unités pour l'index de fréquence de traitement.
        /// </summary>
        private List<NumericLegendUnit> IftUnits()
        {
            // Only one unit is offered: the U unit.
            return (new List<NumericLegendUnit> { new NumericLegendUnit(NumericLegendHelper.GetUnitU(this)) });
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gestionnaire du déplacement haut / bas des variables
        /// </summary>
        public IUpAndDownArrowModule UpDownVariableHandler { get; private set; }

        /// <summary>
        /// Gestion de la visibilité de l'onglet Index numérique
        /// </summary>
        public Visibility NumericLegendVisibility
        {
            get
            {
                // The tab is shown only when every check passes. NumericLegendSettings is null for
                // themes that are neither Variable nor Numeric. Function "28" must exist with
                // read-write rights, and the mobility mode must not be ReadOnly. Hidden keeps the
                // tab's layout space, unlike Collapsed.
                if (CurrentItem == null)
                    return Visibility.Hidden;

                if (CurrentItem.NumericLegendSettings == null)
                    return Visibility.Hidden;

                Function function = FunctionManager.Instance.GetFunction("28");
                if (function == null)
                    return Visibility.Hidden;

                if (function.RightType != RightType.ReadWrite)
                    return Visibility.Hidden;

                if(OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ReadOnly)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Getteur du Droit sur les Items Unités 
        /// </summary>
        public RightType UnitRightType
        {
            get
            {
                // This is a constant, but Load still raises a change for it so that bindings read
                // it again.
                return RightType.ReadWrite;
            }
        }

        public bool CanAddVariables
        {
            // At most ten label variables. Returns false when no item is loaded.
            // Manager_PreviewCommandCanExecute uses it to turn off the append command.
            get { return (CurrentItem != null && CurrentItem.LabelSettings.LabelDescription.Variables.Count < 10); }
        }

        public string VariableThemeHeader
        {
            get { return _variableThemeHeader; }
            set
            {
                _variableThemeHeader = value;
                // Notifies listeners so that the bound header updates once Load sets the theme
                // name.
                RaisePropertyChanged("VariableThemeHeader");
            }
        }

        #endregion

        #region Methods

        void LabelVariableViewInstance_SetDefaultValues1(object sender, Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Map.Labels.LabelVariable, LabelVariableView> e)
        {
            // A new variable gets one more than the highest existing Order, or 1 when the list is
            // empty. For example, orders 1, 2 and 5 give 6. Gaps are closed when saving.
            e.NewEntity.Order = CurrentItem.LabelSettings.LabelDescription.Variables.Count == 0
                ? 1
                : CurrentItem.LabelSettings.LabelDescription.Variables.Max(item => item.Entity.Order) + 1;
        }

        void LabelVariableModule_Initialize(object sender, InitializeLookupModuleEventArgs<Core.Map.Labels.LookupLabelVariableFilter> e)
        {
            // Only the initial trigger sets the filter. Every variable already on the label is
            // hidden except the current row's own, so the current value stays selectable and no
            // variable can be picked twice. For example, with A and B present and B current, only
            // A is hidden.
            if (e.CurrentTrigger == InitializeTrigger.Initial)
            {
                e.Params.SheetBusinessKindKind = _sheetBusinessKindKind;
                e.Params.HiddenKeys = new HashSet<Guid>(CurrentItem.LabelSettings.LabelDescription.Variables.Select(item => item.LabelVariableId));
                e.Params.HiddenKeys.Remove(CurrentItem.LabelSettings.LabelDescription.Variables.CurrentItem.LabelVariableId);
            }
        }

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            LabelSettings labelSettings = new LabelSettings();
            // The sort and renumbering act on a clone, so the edited entity keeps its orders.
            // Orders are compacted to 1..n: for example 1, 3, 7 become 1, 2, 3.
            labelSettings.LabelDescription = CurrentEntity.LabelSettings.LabelDescription.Clone();
            labelSettings.LabelDescription.Variables.Sort(new LambdaComparer<LabelVariable>((a, b) => a.Order - b.Order));
            for (int i = 0; i < labelSettings.LabelDescription.Variables.Count; i++)
            {
                labelSettings.LabelDescription.Variables[i].Order = i + 1;
            }
            labelSettings.LabelAspect = CurrentEntity.LabelSettings.LabelAspect;

            // Saved under the sheet settings id and theme id stored by Load. Each service result
            // is checked before the next step.
            BusinessResult result = Lanlavik.ServiceModel.ServiceProviderHelper<ILabelSettingsService>.Instance.SaveLabelSettings(_mapSheetSettingsId, _themeId, labelSettings);
            CheckBusinessResult(result);

            // Save des settings pour l'index numérique
            if (CurrentEntity.NumericLegendSettings != null)
            {
                var data = CurrentEntity.NumericLegendSettings;
                // Sent as a one-item list. This is skipped for themes whose settings were never
                // loaded.
                result = Lanlavik.ServiceModel.ServiceProviderHelper<Map.Legends.INumericLegendService>.Instance.Save(new List<NumericLegendSettings> { data });
                CheckBusinessResult(result);
            }

            // Copies the edited label aspect back into the sheet's settings, which Load had cloned
            // from.
            _sheet.MapSheetSettings.LabelAspect.SetValues(CurrentItem.LabelSettings.LabelAspect.UpdatingEntity, false);

        }

        /// <summary>
        /// Gérer le droit d'ajout selon le nombre de variables
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only the append command is overridden; other commands keep the state they already
            // had.
            if (e.Command.Equals(UIModuleManager.AppendCommand))
            {
                e.CanExecute = CanAddVariables;
            }
        }

        #endregion

        #region Chargement

        ///<summary>
        /// Charger le module avec les données d'une nouvelle feuille
        ///</summary>
        ///<param name="sheet">Feuilles Transitoire contenant le Menu et la Feuille</param>
        public void Load(ConfigMap.MapCategorySheetView sheet)
        {
            // The sheet and identifiers stored here are used later by the save handler, the lookup
            // handler and the cache step.
            _sheet = sheet;
            _mapSheetSettingsId = sheet.MapSheetSettings.Id;
            _themeId = sheet.MapSheetSettings.ThemeVariableId;
            _sheetBusinessKindKind = sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind;

            // Charger theme et label
            LookupTheme theme = InstanceFor<LookupThemeDataProvider>().GetEntity(_themeId);
            // The header text is formatted from a resource string using the theme's name.
            VariableThemeHeader = ApplicationResources.Instance.GetString("Core.Map.Labels.ConfigLabelForm.VariableThemeHeaderContent", theme.Name);
            BusinessResult<LabelDescription> labelResult = ServiceModel.ServiceProviderHelper<ILabelSettingsService>.Instance.LoadDescription(_mapSheetSettingsId, _themeId);
            CheckBusinessResult(labelResult);
            LabelSettings labelSettings = new LabelSettings();
            labelSettings.LabelDescription = labelResult.Value;
            // Cloned, so edits stay inside the module until Manager_SaveExecuted copies them back
            // to the sheet.
            labelSettings.LabelAspect = sheet.MapSheetSettings.LabelAspect.UpdatingEntity.Clone();

            // Charger le index numérique si le thème est un thème variable ou numérique
            BusinessResult<NumericLegendSettings> numericLegendResult = null;
            // For any other theme kind, numericLegendResult stays null. NumericLegendSettings is
            // then null, the tab is hidden, nothing is saved for it, and the unit provider keeps
            // its previous contents.
            if (theme.ThemeKind == ThemeKind.Variable || theme.ThemeKind == ThemeKind.Numeric)
            {
                // Looked up by the sheet's theme variable id and the current setting mode.
                numericLegendResult = ServiceModel.ServiceProviderHelper<Map.Legends.INumericLegendService>.Instance.Load(_sheet.MapSheetSettings.ThemeVariableId, PVContextManager.CurrentSettingMode);
                CheckBusinessResult(numericLegendResult);

                // Recharger les resultats des unités
                InstanceFor<LookupNumericLegendUnitDataProvider>().Reset(GetUnits(theme));
            }
            // Replaces any previous entity. The two computed properties do not notify on their
            // own, so changes are raised for them right after.
            CurrentEntity = new ThemeSettings
                                {
                                    LabelSettings = labelSettings,
                                    NumericLegendSettings = numericLegendResult != null ? numericLegendResult.Value : null
                                };
            RaisePropertyChanged("NumericLegendVisibility");
            RaisePropertyChanged("UnitRightType");
            // Runs after CurrentEntity is set, once the sheet fields are known.
            InitLabelVariableCache();
        }

        private void InitLabelVariableCache()
        {
            var filter = new Map.Labels.LookupLabelVariableFilter() { SheetBusinessKindKind = _sheetBusinessKindKind };
            var labelVariableDataProvider = InstanceFor<Core.Map.Labels.LookupLabelVariableDataProvider>();

            // cas spécifique pour l'initialisation d'un menu, il faut supprimer le caching de l'execution des métiers précédents
            if (_sheet.SheetBusinessKindKind == SheetBusinessKindKind.QualitativeMap)
            {
                // The cache for this filter is cleared only for QualitativeMap sheets. Note that
                // this reads _sheet.SheetBusinessKindKind, whereas _sheetBusinessKindKind comes
                // from LookupSheet.
                labelVariableDataProvider.ClearCacheByQuery(filter);
            }

            // Only the result's status is checked. The call loads the provider's entities for the
            // filter so later lookups can use them.
            var result = labelVariableDataProvider.GetEntities(filter);
            CheckBusinessResult(result);

        }
        #endregion

        #region UpDownVariableModule

        /// <summary>
        /// Gestion du déplacement haut / bas des variables d'étiquette
        /// </summary>
        private class UpDownVariableModule : IUpAndDownArrowModule
        {
            private readonly ConfigThemeModule _owner;

            public UpDownVariableModule(ConfigThemeModule owner)
            {
                _owner = owner;
            }

            public void Refresh()
            {
                // Refreshes the variable view after a move so the list shows the new positions.
                _owner.CurrentItem.LabelSettings.LabelDescription.Variables.Refresh();
            }

            public void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem)
            {
                // Opens an edit on the description and increments UpdateCount, which marks the
                // description as changed after a move.
                _owner.CurrentItem.LabelSettings.LabelDescription.BeginEdit();
                _owner.CurrentItem.LabelSettings.LabelDescription.UpdateCount++;
            }

            public bool Validate()
            {
                // Validates in the current culture. When the item is valid and an edit is open,
                // the edit is ended. The return value is the validity result either way.
                bool isValid = _owner.CurrentItem.Validate(CultureInfo.CurrentCulture);
                if (isValid && _owner.EditState != EditState.None)
                {
                    _owner.EndEdit();
                }
                return isValid;
            }
        }

        #endregion
    }
}
