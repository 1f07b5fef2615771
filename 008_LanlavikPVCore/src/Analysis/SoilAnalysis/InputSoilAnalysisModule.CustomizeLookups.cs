/*
 * Prepares the query parameters of the lookup comboboxes used while a soil analysis is edited, and
 * adds helpers for creating an analysis, setting up a new map view and deciding which rows the
 * master list shows. Each overload of InputSoilAnalysisModule_Initialize handles the initialize
 * event for one lookup filter type and fills e.Params from the current item, the default filter
 * and, for per-element lookups, the name of the bound property, which is turned into a numeric
 * analysis data id. In three of these handlers, typing in the combobox switches to filter-level
 * loading with the typed criteria, while showing the list loads the recent level.
 * GetCurrentCompanyId and GetDefaultElementClass read the current item's farm group and the
 * memorized element classes. MemorizeSoilAnalysisUnits rebuilds the memorized unit table from an
 * analysis, keyed by the same StringValueOf codes that the unit lookup converts to ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.IC.Core;
using System.Windows.Controls;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Right;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Classe Principale du module View
    /// </summary>
    public partial class InputSoilAnalysisModule : PVModule<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>
    {
        /// <summary>
        /// Looks up the element content class memorized for an analysis data code, the string given
        /// by StringValueOf on an analysis data member; returns null when nothing was memorized for
        /// that code.
        /// </summary>
        private int? GetDefaultElementClass(String analysisDataCode)
        {
            // ContainsKey is checked first so a missing code yields null instead of failing on the
            // indexer.
            if (MemorizedElementContentClasses.ContainsKey(analysisDataCode))
                return MemorizedElementContentClasses[analysisDataCode];

            return null;

        }

        /// <summary>
        /// Resolves the company of the current item by loading its farm group through the farm
        /// group lookup provider; returns Guid.Empty when there is no current item or the provider
        /// returns no farm group.
        /// </summary>
        private Guid GetCurrentCompanyId()
        {
            LookupFarmGroup _farmGroup = null;

            Guid _companyId = Guid.Empty;

            // Only the current item's FarmGroupId is used as the key; the farm group entity
            // carries the CompanyId.
            if (CurrentItems.CurrentItem != null)
                _farmGroup = InstanceFor<LookupFarmGroupDataProvider>().GetEntity(CurrentItems.CurrentItem.Description.FarmGroupId);    

            // If the farm group was not loaded, _companyId keeps its Guid.Empty initial value, so
            // callers must treat Guid.Empty as "no company".
            if (_farmGroup != null)
                _companyId = _farmGroup.CompanyId;

            return _companyId;

        }

        #region Customize Lookups
        /// <summary>
        /// Configures the farm group lookup: chooses the loading level from what triggered the
        /// lookup, limits it to the default filter's farm groups and preselects the current item's
        /// farm group.
        /// </summary>
        private void InputSoilAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // FilterParams is present when the user types in the combobox; its criteria become the
            // search text and the lookup loads at filter level.
            if (e.FilterParams != null)
            {

                e.Params.LoadingLevel = LoadingLevel.FilterLevel;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Show)
            {
                // When the list is just opened, with no typed criteria, the recent level is loaded
                // instead.
                e.Params.LoadingLevel = LoadingLevel.RecentLevel;
            }


            // The default filter, when set, restricts the lookup to its farm groups; ToList copies
            // them into the parameters.
            if (DefaultFilter != null)
            {
                e.Params.FarmGroupIds = DefaultFilter.FarmGroupIds.ToList();
            }

            // FarmGroupId is a Guid, so this lifted comparison is true whenever the current item
            // and its description exist, whatever the id's value.
            if (CurrentItems.CurrentItem?.Description?.FarmGroupId != null)
            {

                // Marks the current farm group as selected so the opened list shows the value
                // already on the analysis.
                e.Params.SelectedKeys = new HashSet<Guid>
                {
                    CurrentItems.CurrentItem.Description.FarmGroupId
                };

            }


        }

        /// <summary>
        /// Configures the laboratory lookup: only third parties of kind Laboratory are listed,
        /// scoped to the current farm group and its company when the analysis has one.
        /// </summary>
        private void InputSoilAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            // Set before any other branch, so every query from this lookup, typed or opened, is
            // restricted to laboratories.
            e.Params.ThirdKinds = ThirdKinds.Laboratory;

            // The farm group and company scope is applied only when a farm group is set; with
            // Guid.Empty the lookup is left without these restrictions.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Description.FarmGroupId != Guid.Empty)
            {
                e.Params.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                // The company comes from GetCurrentCompanyId, which loads the farm group again, so
                // it is Guid.Empty if that farm group cannot be loaded.
                e.Params.CompanyId = GetCurrentCompanyId();
            }

            if (e.FilterParams != null)
            {
                // lancement de la quicksearch on touche une lettre au clavier dans la combobox
                e.Params.LoadingLevel = LoadingLevel.FilterLevel;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Show)
            {
                // On show, the selection is reset every time: the current laboratory when there is
                // one, otherwise an empty set so no earlier selection stays marked.
                e.Params.LoadingLevel = LoadingLevel.RecentLevel;

                if (CurrentItems.CurrentItem.Description.LaboratoryId.HasValue)
                {

                    e.Params.SelectedKeys = new HashSet<Guid>
                    {
                        CurrentItems.CurrentItem.Description.LaboratoryId.Value
                    };
                }
                else
                    e.Params.SelectedKeys = new HashSet<Guid>();


            }


        }

        /// <summary>
        /// Configures the analysis method lookup; the bound property name selects which analysis
        /// data the methods belong to, so the phosphorus method combobox lists only phosphorus
        /// methods, and so on for six micronutrients.
        /// </summary>
        private void InputSoilAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAnalysisDataMethodFilter> e)
        {

            // Matching on SourceProperty.Name ties these cases to the property names of the edited
            // view; renaming a property there means updating its case here.
            switch (e.SourceProperty.Name)
            {
                case "PhosphorusMethodId":
                    // StringValueOf gives the enum member's string value, which is parsed with the
                    // invariant culture into the integer id the filter expects.
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Phosphorus.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "ZincMethodId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Zinc.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "ManganeseMethodId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Manganese.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CopperMethodId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Copper.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "IronMethodId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Iron.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "BoronMethodId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Boron.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "MolybdenumMethodId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                default:
                    e.Params.SoilAnalysisDataId = Convert.ToInt32("", CultureInfo.InvariantCulture);
                    break;

            }

            // Methods are also filtered by the solution's country code, set after the switch for
            // every property.
            e.Params.CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();

        }

        /// <summary>
        /// Configures the element content class lookup for the five elements that have classes;
        /// only the analysis data id is set here, with no loading level or selection.
        /// </summary>
        private void InputSoilAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupElementContentClassFilter> e)
        {



            // Each *ElementClassId property maps to the ElementsAnalysisDatas member of the same
            // element, the same codes used as keys by GetDefaultElementClass.
            switch (e.SourceProperty.Name)
            {
                case "PhosphorusElementClassId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Phosphorus.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "PotassiumElementClassId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Potassium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "MagnesiumElementClassId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Magnesium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "TotalNitrogenElementClassId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.TotalNitrogen.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "OrganicMatterElementClassId":
                    e.Params.SoilAnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.OrganicMatter.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                default:
                    e.Params.SoilAnalysisDataId = Convert.ToInt32("", CultureInfo.InvariantCulture);
                    break;

            }



        }

        /// <summary>
        /// Configures the unit lookup used by every unit combobox of the analysis; the bound
        /// property name decides which analysis data the units are listed for.
        /// </summary>
        private void InputSoilAnalysisModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {



            // The cases cover the granulometric fractions, then the main elements, micronutrients
            // and nitrogen forms; each *UnitId property maps to the analysis data member of the
            // same name.
            switch (e.SourceProperty.Name)
            {
                case "ClayUnitId":
                    // The same StringValueOf codes are the keys written by
                    // MemorizeSoilAnalysisUnits, so a unit lookup and the memorized unit for one
                    // property refer to the same analysis data.
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.Clay.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CoarseSiltUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.CoarseSilt.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "FineSiltUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.FineSilt.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "FineSandUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.FineSand.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CoarseSandUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.CoarseSand.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "GravelUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.Gravel.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CobbleUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(GranulometricAnalysisDatas.Cobble.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "PhosphorusUnitId":
                    // Element units come from ElementsAnalysisDatas; from ZincUnitId through
                    // SeleniumUnitId the source switches to MicronutrientsAnalysisDatas.
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Phosphorus.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "PotassiumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Potassium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CalciumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Calcium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "MagnesiumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Magnesium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "SodiumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Sodium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "SulfurUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.Sulfur.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "TotalCaCO3UnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.TotalCaCO3.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CECUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.CEC.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CECSaturationUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.CECSaturation.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "FreeCaCO3UnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.FreeCaCO3.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "TotalCarbonUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.TotalCarbon.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "TotalNitrogenUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.TotalNitrogen.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "OrganicMatterUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.OrganicMatter.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "ZincUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Zinc.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "ManganeseUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Manganese.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CopperUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Copper.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "IronUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Iron.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "BoronUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Boron.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "AluminumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Aluminum.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "MolybdenumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "ArsenicUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Arsenic.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "CadmiumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Cadmium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "ChromiumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Chromium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "MercuryUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Mercury.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "NickelUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Nickel.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "LeadUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Lead.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "SeleniumUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(MicronutrientsAnalysisDatas.Selenium.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                // The four nitrogen forms are element data again, not micronutrients.
                case "NitricNUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.NitricN.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "AmmoniacalNUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.AmmoniacalN.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "MineralNUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.MineralN.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                case "OrganicNUnitId":
                    e.Params.AnalysisDataId = Convert.ToInt32(ElementsAnalysisDatas.OrganicN.StringValueOf(), CultureInfo.InvariantCulture);
                    break;
                default:
                    e.Params.AnalysisDataId = Convert.ToInt32("", CultureInfo.InvariantCulture);
                    break;


            }


            // These three settings apply to every unit lookup regardless of the property: units
            // flagged for analysis usage, with limited visibility.
            e.Params.UnitUsageKinds = Common.List.Unit.UnitUsageKinds.Analyis;
            // UnitKinds is combined as flags, so units of either the mass or the distance kind are
            // accepted.
            e.Params.UnitKinds = UnitKinds.Mass | UnitKinds.Distance;
            e.Params.UnitVisibility = Common.List.Unit.UnitVisibilityKind.LimitedVisibility;


            if (e.FilterParams != null)
            {
                // lancement de la quicksearch on touche une lettre au clavier dans la combobox
                e.Params.LoadingLevel = LoadingLevel.FilterLevel;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // A minimum length of 1 lets a single typed character start the quick search.
                e.Params.FilterValueMinLength = 1;
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.Show)
            {
                // Opening the unit list without typed criteria loads the recent level.
                e.Params.LoadingLevel = LoadingLevel.RecentLevel;
            }

        }

        #endregion Customize Lookups

        #region Event Handlers
        /// <summary>
        /// Creates a new analysis from the footer notifier: the farm group carried by the event is
        /// stored in _lastFarmGroupId, then a new item is added and the detail rights are
        /// recomputed.
        /// </summary>
        public void NewSoilAnalysis(SoilAnalysisFooterNotifierEventArgs eventArgs)
        {
            // Stored before CurrentItems.Add so the farm group id is already recorded while the
            // new item is being created.
            _lastFarmGroupId = eventArgs.FarmGroupId;

            CurrentItems.Add();

            // Recomputed after the add, so the detail rights reflect the state once the new item
            // exists.
            DetailRightType = GetDetailRightType();

        }
        #endregion Event Handlers

        /// <summary>
        /// Prepares a view created from the map: the base initialization runs first, then the
        /// pending business kind, if any, is copied onto the soil analysis view.
        /// </summary>
        public override void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            base.InitMapNewView(view, geoObject);
            SoilAnalysisView newView = view as SoilAnalysisView;

            // When no business kind is pending, ObjectBusinessKindId keeps whatever the base
            // initialization left.
            if (CurrentObjectBusinessKindToAdd != null)
                newView.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
        }


        /// <summary>
        /// Decides whether an analysis row appears in the master list. Example: a trace while not
        /// in map mode is hidden by the first rule; a trace in map mode with a map object is shown;
        /// any row in map mode with MapObjectId equal to Guid.Empty is hidden by the second rule.
        /// </summary>
        protected override void InitIsVisibleInMaster(SoilAnalysisView view)
        {
            // si c une trace => on masque
            // MAIS si on est en ajout par la carte alors on laisse en get "normal" pour ne pas masquer l'element que l'on vient peut etre de valider
            if (view.IsTrace && !IsMapMode)
            {
                view.IsVisibleInMaster = false;

                return;
            }

            // si on est en mode carte
            // et que la ligne n'a pas d'objet associé => on masque
            if (view.MapObjectId == Guid.Empty && IsMapMode)
            {
                view.IsVisibleInMaster = false;

                return;
            }

            // on affiche la vue d'analyse dans la MasterDetail
            view.IsVisibleInMaster = true;
        }

        /// <summary>
        /// Rebuilds the memorized unit table from an analysis, mapping each analysis data code to
        /// the unit id of the matching property, ready for later lookups by code.
        /// </summary>
        private void MemorizeSoilAnalysisUnits(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis)
        {
            // Cleared first so units from a previously memorized analysis never remain and the
            // same codes can be added again.
            MemorizedSoilAnalysisUnits.Clear();

            // Each section is read only when present; with a null section its codes are simply
            // absent from the table, so readers must expect missing keys.
            if (soilAnalysis.Granulometry != null)
            {
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.Clay.StringValueOf(), soilAnalysis.Granulometry.ClayUnitId);
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.CoarseSand.StringValueOf(), soilAnalysis.Granulometry.CoarseSandUnitId);
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.CoarseSilt.StringValueOf(), soilAnalysis.Granulometry.CoarseSiltUnitId);
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.Cobble.StringValueOf(), soilAnalysis.Granulometry.CobbleUnitId);
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.FineSand.StringValueOf(), soilAnalysis.Granulometry.FineSandUnitId);
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.FineSilt.StringValueOf(), soilAnalysis.Granulometry.FineSiltUnitId);
                this.MemorizedSoilAnalysisUnits.Add(GranulometricAnalysisDatas.Gravel.StringValueOf(), soilAnalysis.Granulometry.GravelUnitId);
            }
            // Micronutrient units use the codes of MicronutrientsAnalysisDatas, the same ones the
            // unit lookup converts for the micronutrient unit properties.
            if (soilAnalysis.Micronutrients != null)
            {
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Aluminum.StringValueOf(), soilAnalysis.Micronutrients.AluminumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Arsenic.StringValueOf(), soilAnalysis.Micronutrients.ArsenicUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Boron.StringValueOf(), soilAnalysis.Micronutrients.BoronUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Cadmium.StringValueOf(), soilAnalysis.Micronutrients.CadmiumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Chromium.StringValueOf(), soilAnalysis.Micronutrients.ChromiumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Copper.StringValueOf(), soilAnalysis.Micronutrients.CopperUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Iron.StringValueOf(), soilAnalysis.Micronutrients.IronUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Lead.StringValueOf(), soilAnalysis.Micronutrients.LeadUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Manganese.StringValueOf(), soilAnalysis.Micronutrients.ManganeseUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Mercury.StringValueOf(), soilAnalysis.Micronutrients.MercuryUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Molybdenum.StringValueOf(), soilAnalysis.Micronutrients.MolybdenumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Nickel.StringValueOf(), soilAnalysis.Micronutrients.NickelUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Selenium.StringValueOf(), soilAnalysis.Micronutrients.SeleniumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(MicronutrientsAnalysisDatas.Zinc.StringValueOf(), soilAnalysis.Micronutrients.ZincUnitId);
            }
            // Element units, including the four nitrogen forms, use ElementsAnalysisDatas codes,
            // matching the element cases of the unit lookup.
            if (soilAnalysis.Elements != null)
            {
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.Calcium.StringValueOf(), soilAnalysis.Elements.CalciumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.CEC.StringValueOf(), soilAnalysis.Elements.CECUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.CECSaturation.StringValueOf(), soilAnalysis.Elements.CECSaturationUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.FreeCaCO3.StringValueOf(), soilAnalysis.Elements.FreeCaCO3UnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.Magnesium.StringValueOf(), soilAnalysis.Elements.MagnesiumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.OrganicMatter.StringValueOf(), soilAnalysis.Elements.OrganicMatterUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.Phosphorus.StringValueOf(), soilAnalysis.Elements.PhosphorusUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.Potassium.StringValueOf(), soilAnalysis.Elements.PotassiumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.Sodium.StringValueOf(), soilAnalysis.Elements.SodiumUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.Sulfur.StringValueOf(), soilAnalysis.Elements.SulfurUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.TotalCaCO3.StringValueOf(), soilAnalysis.Elements.TotalCaCO3UnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.TotalCarbon.StringValueOf(), soilAnalysis.Elements.TotalCarbonUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.TotalNitrogen.StringValueOf(), soilAnalysis.Elements.TotalNitrogenUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.NitricN.StringValueOf(), soilAnalysis.Elements.NitricNUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.AmmoniacalN.StringValueOf(), soilAnalysis.Elements.AmmoniacalNUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.MineralN.StringValueOf(), soilAnalysis.Elements.MineralNUnitId);
                this.MemorizedSoilAnalysisUnits.Add(ElementsAnalysisDatas.OrganicN.StringValueOf(), soilAnalysis.Elements.OrganicNUnitId);
            }
        }
    }

}
