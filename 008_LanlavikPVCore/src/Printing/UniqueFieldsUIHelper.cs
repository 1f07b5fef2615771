/*
 * Fills the UniqueFieldsParameters of a printing task's document parameters with the values a
 * report needs once per print. These are the application version, the harvest year, unit symbols
 * and conversion factors per document kind, surface format strings, currency, customer and user
 * kinds, right-based 0/1 flags, copies of plot, action and printing settings, and summaries of the
 * selected plots and action groups. InitCommonUniqueParameters is the entry point.
 * GetHarvestYearYearId and the private GetLookupUnitHa read entities from data providers held by
 * the ObjectContext; when the first read misses, they load the data into the provider and read
 * again. Most other values come from FunctionManager.Instance rights, SettingsManager and
 * ServiceInstanceHelper services, so those must be ready before the call. The shared
 * businessResult variable is overwritten by each load and its content is never examined.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Engine.Printing;
using PlotKinds = Lanlavik.PV.Core.Parcels.Plot.PlotKinds;
using Lanlavik.PV.Common.Lookup;


namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Static helper with no state of its own: every value it produces is written into the
    /// parameters object passed in. Calling it again on the same object rebuilds the unit
    /// dictionaries and reassigns most fields. Some flags are only ever set to 1 or true, though,
    /// and otherwise keep the value they already had.
    /// </summary>
    public static class UniqueFieldsUIHelper
    {
        #region methods
        /// <summary>
        /// Permet d'obtenir l'année de l'année culturale
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="harvestYearId">Identifiant de l'année culturale.</param>
        /// <param name="businessResult">gestion des résultats métiers</param>
        /// <returns>année de l'année culturale.</returns>
        public static int GetHarvestYearYearId(ObjectContext context, Guid harvestYearId, out BusinessResult businessResult)
        {
            // businessResult stays null when the harvest year is already held by the provider;
            // only the InitEntities load below sets it. The method reads the in-memory entity for
            // harvestYearId first. On a miss it loads that one id at Resume level and reads again.
            // It returns the entity's YearId, not the Guid.
            businessResult = null;

            LookupHarvestYear foundHarvestYear = context.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
            if (foundHarvestYear == null)
            {
                // The filter restricts the load to the single requested Guid, at the lighter
                // Resume loading level.
                LookupHarvestYearDataProvider dataProvider = context.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                LookupHarvestYearFilter entityFilter = new LookupHarvestYearFilter();
                entityFilter.LoadingLevel = LoadingLevel.Resume;
                entityFilter.IdsToLoad = new HashSet<Guid> { harvestYearId };
                dataProvider.InitEntities(entityFilter, out businessResult);
                // Reading again through the context after InitEntities picks up the entity that
                // was just loaded into the provider.
                foundHarvestYear = context.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
            }

            return foundHarvestYear.YearId;
        }

        /// <summary>
        /// Resolves the hectare unit. The Hectare code is first mapped to a unit key. When that key
        /// is null or empty, every unit is loaded at All level and the code lookup is retried; only
        /// then is the entity read by key. businessResult holds the result of the last call made.
        /// </summary>
        private static LookupUnit GetLookupUnitHa(ObjectContext context, out BusinessResult businessResult)
        {
            var unitId = context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).CodeToKey(UnitCodes.Hectare.StringValueOf(), out businessResult);

            if (GuidHelper.IsNullOrEmpty(unitId))
            {
                LookupUnitDataProvider dataProvider = context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                LookupUnitFilter entityFilter = new LookupUnitFilter();
                entityFilter.LoadingLevel = LoadingLevel.All;
                // Loads every unit into the provider so the retried CodeToKey can find the hectare
                // code.
                dataProvider.GetEntities(entityFilter, out businessResult);
                unitId = context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).CodeToKey(UnitCodes.Hectare.StringValueOf(), out businessResult);
            }
            return context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
        }
        /// <summary>
        /// Initialisation des paramätres communs
        /// </summary>
        /// <param name="param">Paramatres du printing backgroungworker task</param>
        /// <param name="context">le context de l'objet métier.</param>
        /// <param name="isGroupPrintingSettings">paramatrer de reglage des impressions de groupes</param>
        /// <param name="isFarmPrintingAssembly">Edition de l'assemblage agricole</param>
        public static void InitCommonUniqueParameters(PrintingTaskPVParameters param, ObjectContext context, bool isGroupPrintingSettings, bool isFarmPrintingAssembly)
        {
            // Without DocumentParameters there is nowhere to write the unique fields, so the
            // method returns and sets nothing.
            if (param.DocumentParameters == null)
            {
                return;
            }

            // Conversion factors default to 1 so that a missing unit leaves values neutral. For
            // example, with no Ferti surface unit, UnitConversion becomes 1 and the Action entry
            // of the conversion dictionary is 1 as well. Each local is written to the parameters
            // only after its own lookup.
            decimal ha = decimal.One;
            decimal cadastralPlot = decimal.One;
            decimal spreadingUnitPlot = decimal.One;
            decimal drainVolume = decimal.One;
            string drenchVolumeUnit = "";
            short pageNumber = 1;
            string currencySymbol = string.Empty;
            // These five values are filled only by the selected-plots block further down and are
            // written to the parameters only inside that block.
            int hasOneFarmSelected = 0;
            string uniqueFarmName = string.Empty;
            string uniqueCropName = string.Empty;
            decimal totalSurface = 0;

            // Created on demand so every later assignment has a target. An existing instance is
            // reused and its fields are overwritten.
            if (param.DocumentParameters.UniqueFieldsParameters == null)
            {
                param.DocumentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();
            }

            // recuperation de la version d'application
            if (Application.Current != null)
            {
                Version applicationVersion = Application.Current.ApplicationVersion;
                param.DocumentParameters.UniqueFieldsParameters.ApplicationVersion = applicationVersion.Major.ToString(CultureInfo.CurrentCulture) + "." + applicationVersion.Minor.ToString(CultureInfo.CurrentCulture);
            }

            //--- recherche de l'année culturale.
            BusinessResult businessResult;
            // Stores the numeric year of the default filter's harvest year, using the load-on-miss
            // path of GetHarvestYearYearId.
            param.DocumentParameters.UniqueFieldsParameters.HarvestYear = GetHarvestYearYearId(context, param.DocumentParameters.DefaultFilterSettings.HarvestYearId, out businessResult);

            // Both dictionaries are recreated on every call. This is why the Add calls below
            // cannot hit a duplicate key, even when the method runs twice on the same parameters.
            param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds = new Dictionary<DocumentKinds, decimal>();
            param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds = new Dictionary<DocumentKinds, string>();

            // When the hectare unit resolves, each listed report kind gets the hectare conversion
            // factor and symbol. When it does not resolve, none of those kinds has an entry in
            // either dictionary.
            LookupUnit unitHa = GetLookupUnitHa(context, out businessResult);
            if (unitHa != null)
            {
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.ExploitationBalance, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.ExploitationBalance, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.RotationTechnicalAssessment, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.RotationTechnicalAssessment, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.SolutionTrinomeBalance, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.SolutionTrinomeBalance, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.CropsSelectionActionGroups, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.CropsSelectionActionGroups, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.GroupActionSelection, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.GroupActionSelection, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.DirAgro, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.DirAgro, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.EdiExport, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.EdiExport, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.IrrigationBalance, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.IrrigationBalance, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.ExploitationHoursSynthesis, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.ExploitationHoursSynthesis, unitHa.Symbol);
                param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.GHGEmissions, unitHa.Conversion);
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.GHGEmissions, unitHa.Symbol);
            }

            UnitSettings surfaceUnitSettings = null;
            // The surface unit of the Ferti plot kind sets the general UnitConversion and
            // PlotUnit, and the symbol entry for the Action document kind.
            Unit unitPlot = ServiceInstanceHelper.LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Ferti, out businessResult);
            if (unitPlot != null)
            {
                ha = unitPlot.Conversion;
                param.DocumentParameters.UniqueFieldsParameters.PlotUnit = unitPlot.Symbol;
                param.DocumentParameters.UniqueFieldsParameters.DicPlotUnitFromDocumentKinds.Add(DocumentKinds.Action, unitPlot.Symbol);
            }

            // The Action conversion is written even when no unit was found, as factor 1. The
            // Action symbol entry above is added only when a unit exists, so the two dictionaries
            // can hold different keys.
            param.DocumentParameters.UniqueFieldsParameters.UnitConversion = ha;
            param.DocumentParameters.UniqueFieldsParameters.DicUnitConversionFromDocumentKinds.Add(DocumentKinds.Action, ha);

            // Cadastral and spreading surface units follow the same pattern. A found unit gives
            // its factor and symbol; a missing unit gives factor 1 and leaves the symbol field
            // untouched.
            unitPlot = ServiceInstanceHelper.LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Cadastral, out businessResult);
            if (unitPlot != null)
            {
                cadastralPlot = unitPlot.Conversion;
                param.DocumentParameters.UniqueFieldsParameters.CadastralPlotUnit = unitPlot.Symbol;
            }

            param.DocumentParameters.UniqueFieldsParameters.CadastralPlotUnitConversion = cadastralPlot;

            unitPlot = ServiceInstanceHelper.LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Spreading, out businessResult);
            if (unitPlot != null)
            {
                spreadingUnitPlot = unitPlot.Conversion;
                param.DocumentParameters.UniqueFieldsParameters.SpreadingUnitUnit = unitPlot.Symbol;
            }

            param.DocumentParameters.UniqueFieldsParameters.SpreadingUnitUnitConversion = spreadingUnitPlot;

            // The format strings are computed only when UnitSettings are available. The Ferti
            // format is then always set. The cadastral and spreading formats are set only when
            // their function right is something other than Invisible, and otherwise keep their
            // previous value.
            surfaceUnitSettings = SettingsManager.GetSettings<UnitSettings>();

            if (surfaceUnitSettings != null)
            {
                param.DocumentParameters.UniqueFieldsParameters.PlotSurfaceFormatString = ParcelRule.SurfaceFormat(surfaceUnitSettings, PlotKindSurfaceUnitType.Ferti, true);
                if (FunctionManager.Instance.GetFunction("181").RightType != RightType.Invisible)
                {
                    param.DocumentParameters.UniqueFieldsParameters.CadastralPlotSurfaceFormatString = ParcelRule.SurfaceFormat(surfaceUnitSettings, PlotKindSurfaceUnitType.Cadastral, true);
                }

                if (FunctionManager.Instance.GetFunction("261").RightType != RightType.Invisible)
                {
                    param.DocumentParameters.UniqueFieldsParameters.SpreadingUnitSurfaceFormatString = ParcelRule.SurfaceFormat(surfaceUnitSettings, PlotKindSurfaceUnitType.Spreading, true);
                }
            }

            // recupération du symbole de la monnaie
            CountryInfoFunction info = FunctionManager.Instance.GetFunction("CountrySolution") as CountryInfoFunction;
            // The as cast yields null when the function is absent or is not a CountryInfoFunction;
            // the currency symbol then stays empty.
            if (info != null)
            {
                currencySymbol = info.MainCurrency.CurrencySymbol;
            }

            param.DocumentParameters.UniqueFieldsParameters.CurrencySymbol = currencySymbol;
            // Customer kind, user kind, managed country and mobility mode are copied as they are.
            // The managed country id is cast straight to the ManagedCountry enum.
            param.DocumentParameters.UniqueFieldsParameters.CustomerKind = FunctionManagerClientHelper.GetSolutionCustomerKind();
            param.DocumentParameters.UniqueFieldsParameters.UserKind = FunctionManagerClientHelper.GetUserKind(FunctionManager.Instance);
            param.DocumentParameters.UniqueFieldsParameters.ManagedCountry = (ManagedCountry)FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance);
            param.DocumentParameters.UniqueFieldsParameters.CurrentOrganismMobilityMode = OrganismMobilityModeManager.CurrentMode;

            // pagination : suivant les settings
            if (isGroupPrintingSettings)
            {
                // Group printing settings are consulted only for group printing. Otherwise, or
                // when they fail to load, page numbering stays at its default of 1.
                var groupPrintingSettings = ServiceInstanceHelper.SettingsService.LoadGroupPrinting(PVContextLevel.Printing, out businessResult);
                if (groupPrintingSettings != null)
                {
                    pageNumber = groupPrintingSettings.PageNumberDisplayed;
                }
            }

            param.DocumentParameters.UniqueFieldsParameters.PageNumberDisplayed = pageNumber;

            // These unit settings supply the spray volume unit id used for the drench volume
            // below.
            var unitSettings = ServiceInstanceHelper.SettingsService.LoadUnit(out businessResult);

            // Loads general, visible units with no kind restriction, at All level, into the
            // provider before the lookup by id below. This is the same load-then-read pattern
            // GetLookupUnitHa uses.
            var lookupUnitfilter = new LookupUnitFilter();
            lookupUnitfilter.UnitUsageKinds = UnitUsageKinds.General;

            lookupUnitfilter.UnitVisibility = UnitVisibilityKind.Visible;

            lookupUnitfilter.UnitKinds = UnitKinds.None;

            lookupUnitfilter.LoadingLevel = LoadingLevel.All;
            context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(lookupUnitfilter, out businessResult);

            // The spray volume unit provides the drench symbol and factor. If its id is not among
            // the loaded units, the symbol stays empty and the factor stays 1.
            var drenchVolume = context.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitSettings.SprayVolumeUnitId);
            if (drenchVolume != null)
            {
                drenchVolumeUnit = drenchVolume.Symbol;
                drainVolume = drenchVolume.Conversion;
            }

            param.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnit = drenchVolumeUnit;
            param.DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion = drainVolume;

            // Droit sur îlot
            if (FunctionManager.Instance.GetFunction("24") == null ||
                FunctionManager.Instance.GetFunction("24").RightType == RightType.Invisible)
            {
                // Each single-function right flag below follows the same rule. It is 0 when
                // GetFunction returns null or the right is Invisible, and 1 for any other right
                // type, so a read-only right still counts as visible.
                param.DocumentParameters.UniqueFieldsParameters.IsRightIslet = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightIslet = 1; // Visible
            }

            // Droit sur campagne de labo (une fonction filste)
            if (FunctionManager.Instance.GetFunction("6") == null ||
                FunctionManager.Instance.GetFunction("6").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightSoilAnalysis = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightSoilAnalysis = 1; // Visible
            }

            // Droit sur récolte
            if (FunctionManager.Instance.GetFunction("35") == null ||
                FunctionManager.Instance.GetFunction("35").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightHarvest = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightHarvest = 1; // Visible
            }

            // Droit sur achat/vente
            if (FunctionManager.Instance.GetFunction("41") != null &&
                FunctionManager.Instance.GetFunction("41").RightType == RightType.Invisible &&
                FunctionManager.Instance.GetFunction("42") != null &&
                FunctionManager.Instance.GetFunction("42").RightType == RightType.Invisible &&
                FunctionManager.Instance.GetFunction("43") != null &&
                FunctionManager.Instance.GetFunction("43").RightType == RightType.Invisible &&
                FunctionManager.Instance.GetFunction("44") != null &&
                FunctionManager.Instance.GetFunction("44").RightType == RightType.Invisible &&
                FunctionManager.Instance.GetFunction("45") != null &&
                FunctionManager.Instance.GetFunction("45").RightType == RightType.Invisible &&
                FunctionManager.Instance.GetFunction("111") != null &&
                FunctionManager.Instance.GetFunction("111").RightType == RightType.Invisible &&
                FunctionManager.Instance.GetFunction("112") != null &&
                FunctionManager.Instance.GetFunction("112").RightType == RightType.Invisible)
            {
                // Unlike the single-function flags, supply is hidden only when all seven functions
                // exist and all are Invisible. If any one is absent or visible, the else branch
                // gives 1; for example, "111" returning null makes the whole condition false, so
                // IsRightSupply is 1.
                param.DocumentParameters.UniqueFieldsParameters.IsRightSupply = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightSupply = 1; // Visible
            }

            // Droit sur Exploitant
            if (FunctionManager.Instance.GetFunction("10228") == null ||
               FunctionManager.Instance.GetFunction("10228").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightOwner = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightOwner = 1; // Visible
            }

            // Droit sur affaires agricoles
            if (FunctionManager.Instance.GetFunction("21") == null ||
                FunctionManager.Instance.GetFunction("21").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFarmLabor = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFarmLabor = 1; // Visible
            }

            // Droit sur matériel d'exploitation
            if (FunctionManager.Instance.GetFunction("30") == null ||
                FunctionManager.Instance.GetFunction("30").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFarmEquipment = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFarmEquipment = 1; // Visible
            }

            // Droit sur matériel SCA
            if (FunctionManager.Instance.GetFunction("29") == null ||
                FunctionManager.Instance.GetFunction("29").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightCompanyEquipment = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightCompanyEquipment = 1; // Visible
            }

            // Droit sur tiers extérieur
            if (FunctionManager.Instance.GetFunction("23") == null ||
                FunctionManager.Instance.GetFunction("23").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightExternalThird = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightExternalThird = 1; // Visible
            }

            // Numéro de SNA
            if ((FunctionManager.Instance.GetFunction("239") != null &&
                FunctionManager.Instance.GetFunction("239").RightType != RightType.Invisible) ||
               (FunctionManager.Instance.GetFunction("237") != null &&
                FunctionManager.Instance.GetFunction("237").RightType != RightType.Invisible) ||
               (FunctionManager.Instance.GetFunction("243") != null &&
                FunctionManager.Instance.GetFunction("243").RightType != RightType.Invisible) ||
               (FunctionManager.Instance.GetFunction("183") != null &&
                FunctionManager.Instance.GetFunction("183").RightType != RightType.Invisible) ||
               (FunctionManager.Instance.GetFunction("238") != null &&
                FunctionManager.Instance.GetFunction("238").RightType != RightType.Invisible))
            {
                // Set to 0 as soon as any of the five listed functions exists with a right other
                // than Invisible. It is 1 only when none of them does.
                param.DocumentParameters.UniqueFieldsParameters.IsNumericIsletCode = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsNumericIsletCode = 1; // Visible
            }

            // Îlot étranger
            if (FunctionManager.Instance.GetFunction("237") != null &&
                FunctionManager.Instance.GetFunction("237").RightType != RightType.Invisible ||
               (FunctionManager.Instance.GetFunction("243") != null &&
                FunctionManager.Instance.GetFunction("243").RightType != RightType.Invisible) ||
               (FunctionManager.Instance.GetFunction("183") != null &&
                FunctionManager.Instance.GetFunction("183").RightType != RightType.Invisible) ||
               (FunctionManager.Instance.GetFunction("238") != null &&
                FunctionManager.Instance.GetFunction("238").RightType != RightType.Invisible))
            {
                // The first pair is not in parentheses, but && binds tighter than ||, so all four
                // functions are tested the same way. Any one present and not Invisible gives 1.
                // The four codes are the ones tested just above, without "239".
                param.DocumentParameters.UniqueFieldsParameters.IsForeignIslet = 1;
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsForeignIslet = 0;
            }

            // Droit sur fertilisation parcellaire
            if (FunctionManager.Instance.GetFunction("129") == null ||
                FunctionManager.Instance.GetFunction("129").RightType == RightType.Invisible)
            {
                // Same absent-or-Invisible rule as the other right flags, here for function "129".
                param.DocumentParameters.UniqueFieldsParameters.IsRightFertiPlot = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFertiPlot = 1; // Visible
            }

            // Ferti sur module?
            if (FunctionManager.Instance.GetFunction("125") == null ||
                FunctionManager.Instance.GetFunction("125").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFertiPlotModule = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightFertiPlotModule = 1; // Visible
            }

            // Groupe SIG
            if (FunctionManager.Instance.GetFunction("127") == null ||
                FunctionManager.Instance.GetFunction("127").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightMultiFarmGroup = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightMultiFarmGroup = 1; // Visible
            }

            // Droit Groupe d'exploitations
            if (FunctionManager.Instance.GetFunction("19") == null ||
                FunctionManager.Instance.GetFunction("19").RightType == RightType.Invisible)
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightMultiFarm = 0; // Invisible
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsRightMultiFarm = 1; // Visible
            }

            if ((FunctionManager.Instance.GetFunction("143") == null ||
                FunctionManager.Instance.GetFunction("143").RightType == RightType.Invisible))
            {
                // IsEconomic uses the same absent-or-Invisible rule with function "143", giving 0
                // or 1.
                param.DocumentParameters.UniqueFieldsParameters.IsEconomic = 0;
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsEconomic = 1;
            }

            // Dates de pâturage maitrisables
            if (FunctionManager.Instance.GetFunction("241") == null ||
                FunctionManager.Instance.GetFunction("241").RightType == RightType.Invisible)
            {
                // The grazing service is called only when function "241" is present and visible.
                // The flag is true only when that call succeeds and its value is true.
                param.DocumentParameters.UniqueFieldsParameters.IsGrazingDateManaged = false;
            }
            else
            {
                BusinessResult<bool> businessResult2 = ServiceInstanceHelper.InputOperationService.HaveAnyGrazingOperations();
                param.DocumentParameters.UniqueFieldsParameters.IsGrazingDateManaged = businessResult2.IsSuccess && businessResult2.Value;
            }
            if (FunctionManager.Instance.GetFunction("269").RightType != Lanlavik.Rights.RightType.Invisible)
            {
                // Only ever set to true here. When the right is Invisible, the field keeps
                // whatever value it already had.
                param.DocumentParameters.UniqueFieldsParameters.RespectSupplyLabel = true;
            }
            // Stricter than the other flags: only Writable gives 1, so a right that is visible but
            // not writable yields 0.
            param.DocumentParameters.UniqueFieldsParameters.IsRightPac = FunctionManager.Instance.GetFunction("138").RightType == RightType.Writable ? (short)1 : (short)0;
            // On recupere la paramétrage de la zone de surafce, et si l'utlisateur doit la voir:
            var plotSetting = SettingsManager.GetSettings<PlotSettings>();
            // actionSettings feeds the ending-date flag below. printingSettings feeds the
            // printing-date flag near the end of the method.
            ActionSettings actionSettings = SettingsManager.GetSettings<ActionSettings>();
            PrintingSettings printingSettings = ServiceInstanceHelper.SettingsService.LoadPrinting(PVContextLevel.Printing, out businessResult);

            // Récupération si le paramétrage Undersown Crops est activé
            param.DocumentParameters.UniqueFieldsParameters.IsUndersownCropsManaged = plotSetting.IsUndersownCropsManaged;

            // Recup Paramétrage lié à l'epandage: 
            param.DocumentParameters.UniqueFieldsParameters.IsSPEManureManaged = plotSetting.IsSPEManureManaged;
            // The three spreading settings and the undersown crops setting are copied from the
            // plot settings without any right check, unlike ZNT and grazing pressure below.
            param.DocumentParameters.UniqueFieldsParameters.IsSPELiquidManureManaged = plotSetting.IsSPELiquidManureManaged;
            param.DocumentParameters.UniqueFieldsParameters.IsSPEOtherManaged = plotSetting.IsSPEOtherManaged;

            //Paramétrage IGE
            if (FunctionManager.Instance.GetFunction("95") != null
                && FunctionManager.Instance.GetFunction("95").RightType != RightType.Invisible)
            {
                // The ZNT setting is copied only when function "95" exists and is not Invisible.
                // Otherwise it is forced to 0, whatever the plot setting says.
                param.DocumentParameters.UniqueFieldsParameters.IsZNTManaged = plotSetting.IsZNTManaged;
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsZNTManaged = 0;
            }

            //Paramétrage Pression pâturage
            if (FunctionManager.Instance.GetFunction("10486") != null
                && FunctionManager.Instance.GetFunction("10486").RightType != RightType.Invisible)
            {
                // Grazing pressure uses the same gating with function "10486" and is forced to
                // false otherwise.
                param.DocumentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged = plotSetting.IsDairyCowsGrazingPressureManaged;
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged = false;
            }

            // Convert.ToInt16 turns the ending-date input setting into the short value stored for
            // the report.
            param.DocumentParameters.UniqueFieldsParameters.IsActionEndingDateManaged = Convert.ToInt16(actionSettings.ActionDomainSettings.EndingDateInput);

            // Runs only when the selection includes plots. The selected ids are loaded at Resume
            // level with plot extension data, which is where the ferti descriptions read below
            // come from.
            if (param.DocumentParameters.SelectedConceptDictionary != null && param.DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.SelectedPlots, out SelectedConceptParameters selectedPlotParams))
            {
                LookupPlotFilter lookupPlotFilter = new LookupPlotFilter();
                lookupPlotFilter.LoadingLevel = LoadingLevel.Resume;
                lookupPlotFilter.IdsToLoad = new HashSet<Guid>(selectedPlotParams.SelectedIds);
                lookupPlotFilter.PlotInfoLevels = PlotInfoLevels.PlotExtensionData;
                lookupPlotFilter.RespectThreshold = true;
                IEnumerable<LookupPlot> lookupPlots = context.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(lookupPlotFilter, out businessResult);
                // Groups the loaded plots by MainPlotId, so each main plot's surface is counted
                // once later, even when several of its decomposed plots are selected.
                Dictionary<Guid, List<LookupPlot>> dictionaryMainPlot = new Dictionary<Guid, List<LookupPlot>>();
                decimal surfaceMultiplePlot = 0;
                int selectedPlotNumber2 = 0;
                int selectedFarmNumber = 0;
                // Holds a list of ferti method codes per farm. It is filled only for group
                // farm-assembly printing and assigned to the parameters even when empty.
                Dictionary<Guid, List<string>> dicFertiFormulaFromFarmId = new Dictionary<Guid, List<string>>();
                if (lookupPlots != null)
                {
                    // Counts the loaded plots, not the selected ids, so an id that does not load
                    // is not counted.
                    selectedPlotNumber2 = lookupPlots.Count();

                    // The distinct farm ids decide whether exactly one farm is represented.
                    // farmNameIfOne is simply the last plot's farm name; it is used only in that
                    // one-farm case, where every plot shares the same farm.
                    List<Guid> lstFarmId = lookupPlots.Select(item => item.FarmId).Distinct().ToList();
                    string farmNameIfOne = string.Empty;

                    Dictionary<Guid, string> cropNameFromPlots = new Dictionary<Guid, string>();

                    foreach (LookupPlot lookupPlot in lookupPlots)
                    {
                        Guid plotId = lookupPlot.MainPlotId;
                        if (!dictionaryMainPlot.ContainsKey(plotId))
                        {
                            dictionaryMainPlot.Add(plotId, new List<LookupPlot> { lookupPlot });
                        }
                        else
                        {
                            dictionaryMainPlot[plotId].Add(lookupPlot);
                        }
                        // Collects at most two distinct crops. Once two are stored it stops
                        // adding, which is enough to tell the crop is not unique. For example,
                        // crops A, A, B store A and then B, the count is 2 and no unique crop name
                        // is set; A, A, A stores only A.
                        if (cropNameFromPlots.Count <= 1 && !cropNameFromPlots.ContainsKey(lookupPlot.CropId))
                        {
                            cropNameFromPlots.Add(lookupPlot.CropId, lookupPlot.CropName);
                        }
                        totalSurface += lookupPlot.Surface; // on calcule le total de toute les surfaces des parcelles Décomposées.
                        farmNameIfOne = lookupPlot.FarmName;
                        // Ferti method flags and formula lists consider only agricultural parcels
                        // and atypical surfaces. Other plot kinds still count toward the totals,
                        // the crops and the farms.
                        if (lookupPlot.PVPlotKindId == (int)PlotKinds.AgriculturalParcel || lookupPlot.PVPlotKindId == (int)PlotKinds.AtypicalSurface)
                        {
                            // The method code is read from the organic nitrogen result. A missing
                            // ferti description short-circuits the chain to null, which is then
                            // treated like an empty code.
                            string methodCode = lookupPlot.FertiDescription?.FertiPlotResults[FertiElements.OrgN]?.MethodCode;
                            if (string.IsNullOrEmpty(methodCode))
                            {
                                param.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot = 1;
                            }
                            else
                            {
                                // Each known code raises its own Has...FertiPlot flag. Flags are
                                // only ever set to 1 here, so one plot per method is enough and
                                // nothing clears a flag. Exact codes are tested before the
                                // IsCAUPrairieMethod and IsInclusiveDoseMethod rules, so a code
                                // caught by an earlier branch never reaches those rules.
                                if (methodCode.Equals(FertiMethodCode.MSW))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasMSWFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.CAPSW))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasCAPSWFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.LOR))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasLORFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.BRET))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasBRETFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.GBRET_GC))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETGCFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.GBRET_PRAIRIE))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETPrairieFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.GBRET_LEGINDUST))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETLegIndusFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.GBRET_FORFAITAIRE))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETForfaitaireFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.GBRET_DEROBEE))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETDerobeeFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.HNORMANDIE))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasHNORMANDIEFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.NF))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasNFFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.MRA))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasMRAFertiPlot = 1;
                                }
                                // Méthodes de calcul Forfaitaire et ForfaitaireBRET
                                else if (methodCode.Equals(FertiMethodCode.Forfaitaire) || methodCode.Equals(FertiMethodCode.ForfaitaireBRET))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasAutreFFertiPlot = 1;
                                }
                                else if (FertiMethodRule.IsCAUPrairieMethod(methodCode))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasCAUPrairieFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.PCN))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasPCNFertiPlot = 1;
                                }
                                else if (methodCode.Equals(FertiMethodCode.UnknownMethod))
                                {
                                    param.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot = 1;
                                }
                                else if (FertiMethodRule.IsInclusiveDoseMethod(methodCode))
                                {
                                    // Inclusive-dose methods share the HasAutreFFertiPlot flag
                                    // with the two flat-rate codes above.
                                    param.DocumentParameters.UniqueFieldsParameters.HasAutreFFertiPlot = 1;
                                }
                                else
                                {
                                    // A code matched by no branch counts as a plot without ferti
                                    // plot, the same as an empty code or UnknownMethod.
                                    param.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot = 1;
                                }
                            }

                            #region Déclaratif bio
                            // Impression d'assemblage agricole :

                            // Pour recuperer toutes les formules par exploitation:
                            if (isGroupPrintingSettings && isFarmPrintingAssembly)
                            {
                                // TryGetValue leaves listFormulaCodes null for a farm not seen
                                // yet, hence the new list. One code is appended per qualifying
                                // plot, so a list can hold duplicates; three MSW plots give three
                                // MSW entries.
                                dicFertiFormulaFromFarmId.TryGetValue(lookupPlot.FarmId, out var listFormulaCodes);
                                if (listFormulaCodes == null)
                                {
                                    listFormulaCodes = new List<string>();
                                }

                                if (string.IsNullOrEmpty(methodCode))
                                {
                                    // An empty code is stored as UnknownMethod, so every
                                    // qualifying plot leaves an entry in its farm's list.
                                    listFormulaCodes.Add(FertiMethodCode.UnknownMethod);
                                }
                                else
                                {
                                    listFormulaCodes.Add(methodCode);
                                }

                                // Writing the list back covers both a newly created list and an
                                // existing one.
                                if (dicFertiFormulaFromFarmId.ContainsKey(lookupPlot.FarmId))
                                {
                                    dicFertiFormulaFromFarmId[lookupPlot.FarmId] = listFormulaCodes;
                                }
                                else
                                {
                                    dicFertiFormulaFromFarmId.Add(lookupPlot.FarmId, listFormulaCodes);
                                }
                            }
                            #endregion
                        }
                    }

                    // Adds the main plot surface once per group, taken from the group's first
                    // plot. For example, a 10 ha main plot split into selected plots of 4 and 6 ha
                    // adds 10 here and 10 to totalSurface. Selecting only the 4 ha part adds 10
                    // here but only 4 to totalSurface.
                    foreach (List<LookupPlot> list in dictionaryMainPlot.Values)
                    {
                        surfaceMultiplePlot += list[0].MainPlotSurface;
                    }

                    // The one-farm flag and farm name are set only when all loaded plots belong to
                    // a single farm id.
                    if (lstFarmId.Count == 1)
                    {
                        hasOneFarmSelected = 1;
                        uniqueFarmName = farmNameIfOne;
                    }

                    // The selected farm count comes from the default filter's FarmIds, not from
                    // the farms of the loaded plots.
                    selectedFarmNumber = param.DocumentParameters.DefaultFilterSettings.FarmIds.Count;
                    if (cropNameFromPlots != null && cropNameFromPlots.Count == 1)
                    {
                        uniqueCropName = cropNameFromPlots.ElementAt(0).Value;
                    }
                }

                // These fields are assigned even when no plots loaded. That gives zero counts and
                // surfaces, an empty formula dictionary and empty names.
                param.DocumentParameters.UniqueFieldsParameters.SelectedFarmNumber = selectedFarmNumber;
                param.DocumentParameters.UniqueFieldsParameters.SauSelectionSurface = surfaceMultiplePlot;

                param.DocumentParameters.UniqueFieldsParameters.SelectedPlotNumber = selectedPlotNumber2;
                param.DocumentParameters.UniqueFieldsParameters.DicFertiFormulaFromFarmId = dicFertiFormulaFromFarmId;
                param.DocumentParameters.UniqueFieldsParameters.HasOneFarmSelected = hasOneFarmSelected;
                param.DocumentParameters.UniqueFieldsParameters.UniqueFarmName = uniqueFarmName;
                param.DocumentParameters.UniqueFieldsParameters.UniqueCropNameFromPlots = uniqueCropName;
                param.DocumentParameters.UniqueFieldsParameters.TotalSurfFromPlotsSelected = totalSurface;
            }

            // Runs only when action groups are selected. LoadActionPlotsData returns rows that are
            // read by column position, and the casts below expect the types each column is used
            // as.
            if (param.DocumentParameters.SelectedConceptDictionary != null && param.DocumentParameters.SelectedConceptDictionary.TryGetValue(ReportConceptKinds.SelectedActionGroups, out SelectedConceptParameters selectedActionGroupParams))
            {
                string surfaceFarmName = string.Empty;
                List<string> farmNameList = new List<string>();
                string farmName = string.Empty;
                #region SAU
                decimal totalArea = 0;
                decimal totalRealizedYield = 0;
                // The realized yield unit starts as the localized kilogram resource with a factor
                // of 0. It is replaced only if some row has a positive column 5 value.
                string actionRealizedYieldUnit = Lanlavik.ApplicationResources.Instance.GetString("Core.Printing.Message.Kg");
                decimal actionRealizedYieldUnitConversion = 0;
                int actionSelectionRealVineFeetNumber = 0;
                int actionSelectionHasOneFarm = 0;

                var result = ServiceInstanceHelper.LoadActionService.LoadActionPlotsData(selectedActionGroupParams.SelectedIds);

                if (result != null)
                {
                    if (result.Value != null)
                    {
                        foreach (var line in result.Value)
                        {
                            // Every row's column 0 goes into farmNameList, duplicates included;
                            // whether the names are distinct is checked after the loop.
                            farmNameList.Add((string)line[0]);

                            // Column 2 is summed into the area with a direct cast, while a null in
                            // column 5, 6 or 13 is read as 0.
                            totalArea += (decimal)line[2];

                            farmName = (string)line[4];
                            var value = line[5] == null ? 0 : (decimal)line[5];

                            actionSelectionRealVineFeetNumber += line[6] == null ? 0 : (int)line[6];

                            totalRealizedYield = line[13] == null ? 0 : (decimal)line[13];
                            // Keeps the row with the largest column 5 value: that value becomes
                            // the unit factor and that row's column 4 text becomes the unit label.
                            // For example, values 1, 1000 and 100 select the second row's label
                            // with factor 1000.
                            if (value > actionRealizedYieldUnitConversion)
                            {
                                actionRealizedYieldUnitConversion = value;
                                actionRealizedYieldUnit = farmName;
                            }
                        }

                        // Distinct farm names decide the one-farm case. The name is then taken
                        // from the first row.
                        var lstFarmId = farmNameList.Distinct().ToList();
                        if (lstFarmId.Count == 1)
                        {
                            surfaceFarmName = farmNameList[0];
                            actionSelectionHasOneFarm = 1;
                        }
                    }
                }
                #endregion

                // Assigned even when the service returned nothing, giving zeros, an empty farm
                // name and the default kilogram label.
                param.DocumentParameters.UniqueFieldsParameters.IsActionSelectionHasOneFarm = actionSelectionHasOneFarm;
                param.DocumentParameters.UniqueFieldsParameters.ActionSelectionUniqueFarmName = surfaceFarmName;
                param.DocumentParameters.UniqueFieldsParameters.ActionSelectionSurface = totalArea;
                param.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealizedYield = totalRealizedYield;
                param.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealizedYieldUnit = actionRealizedYieldUnit;
                param.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealizedYieldUnitConversion = actionRealizedYieldUnitConversion;

                param.DocumentParameters.UniqueFieldsParameters.ActionSelectionRealVineFeetNumber = actionSelectionRealVineFeetNumber;
            }

            // The activity label is the application resources' alias value for the "Activity" key.
            param.DocumentParameters.UniqueFieldsParameters.Activity = Lanlavik.ApplicationResources.Instance.GetResourcesAliasValue("Activity");

            // Affichage de la date d'édition ou non
            param.DocumentParameters.UniqueFieldsParameters.IsPrintingDateDisplayed = printingSettings.IsPrintingDateDisplayed;

            // Scans the process command line for the exact, case-sensitive switch
            // /R:SetSystemDateTime. When it is present the flag becomes 1; otherwise the field
            // keeps its previous value.
            string[] args = Environment.GetCommandLineArgs();

            if (args != null)
            {
                foreach (string arg in args)
                {
                    if (arg == "/R:SetSystemDateTime")
                    {
                        param.DocumentParameters.UniqueFieldsParameters.SetSystemDateTime = 1;
                    }
                }
            }
        }
        #endregion
    }
}
