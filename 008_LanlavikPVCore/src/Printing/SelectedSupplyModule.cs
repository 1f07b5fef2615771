/*
 * Loads supply lookup entities for a chosen set of ids and builds the parameter object used to
 * print a document about them. LoadData reads the SelectedIds property and fills the module's
 * current entities from the supply load service. InitializeDocumentParametersBase takes the
 * caller's printing parameters, deep-copies their input filter into the field behind
 * StockPriceSupplyFilter, and resolves the harvest year and farm filter from that copy or, failing
 * that, from PVContextManager. It then turns plot settings, action settings and function rights
 * into the document's unique field flags.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.PV.Core.List.HarvestYear;
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// List module over LookupSupply entities shown through LookupSupplyView; CurrentEntities is
    /// filled by LoadData.
    /// </summary>
    public class SelectedSupplyModule : UIListModule<LookupSupply, LookupSupplyView>
    {
        /// <summary>
        /// Ids of the supplies LoadData asks the service for; must be set before LoadData runs.
        /// </summary>
        private List<Guid> _selectedIds;
        /// <summary>
        /// Backing field for DocumentParameters; InitializeDocumentParametersBase returns a new
        /// object and does not store it here.
        /// </summary>
        private DocumentParametersBase _documentParameters;
        /// <summary>
        /// Holds the deep copy made in InitializeDocumentParametersBase, so later edits to the
        /// caller's input filter do not reach this module.
        /// </summary>
        private StockPriceSupplyFilter _stockPriceSupplyFilter;


        /// <summary>
        /// Paramètres généraux d'actions
        /// </summary>
        public ActionSettings ActionSettings => SettingsManager.GetSettings<ActionSettings>();

        /// <summary>
        /// Objet qui filtre les intrants selon certain critère
        /// </summary>
        public StockPriceSupplyFilter StockPriceSupplyFilter
        {
            get { return _stockPriceSupplyFilter; }
            set { _stockPriceSupplyFilter = value; }
        }

        /// <summary>
        /// Détermine les droits du bloc des images de domaines
        /// </summary>
        public RightType DomainImageIdRightType
        {
            get
            {
                // Only a Pro customer kind gets ReadWrite on the domain image block; every other
                // kind gets Hidden.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Pro)
                    return RightType.ReadWrite;
                else
                    return RightType.Hidden;
            }
        }
        /// <summary>
        /// Paramètres d'entrée du document
        /// </summary>
        public DocumentParametersBase DocumentParameters
        {
            get { return _documentParameters; }
            set { _documentParameters = value; }
        }

        /// <summary>
        /// Unrelated to the SelectedIds carried by DocumentPrintingParameters; only LoadData reads
        /// this one.
        /// </summary>
        public List<Guid> SelectedIds
        {
            get { return _selectedIds; }
            set { _selectedIds = value; }
        }

        /// <summary>
        ///  Constructeur
        /// </summary>
        public SelectedSupplyModule()
        {
        }

        /// <summary>
        /// Recupère les intrants en fonction des filtres insérer par l'utilisateur
        /// </summary>
        public void LoadData()
        {
            // Builds the set of ids to load from SelectedIds, so duplicate ids collapse to one,
            // and a null list makes the HashSet constructor throw ArgumentNullException before any
            // service call.
            LookupSupplyFilter filter = new LookupSupplyFilter
            {
                LoadingLevel = LoadingLevel.Level2,
                IdsToLoad = new HashSet<Guid>(SelectedIds),
                DataKinds = DataKinds.Common,
                SupplyCategories = SupplyCategories.Care | SupplyCategories.Care | SupplyCategories.Manuring | SupplyCategories.Mineral
            };

            // Synchronous call to the supply load service resolved through ServiceProviderHelper.
            BusinessResult<LookupSupplyCollection> serviceResult
                = ServiceProviderHelper<ILoadSupplyService>.Instance.LoadSupplies(filter);

            // CurrentEntities is only replaced when the result carries no violations, so a failed
            // load leaves the previous entities in place.
            if (!serviceResult.HasViolations())
            {
                this.CurrentEntities.LoadFrom(serviceResult.Value);

            }
            else
            {
                // Violations are passed to ThrowBusinessResult instead of loading a partial value.
                ThrowBusinessResult(serviceResult);
            }
        }

        /// <summary>
        /// Initialise le paramètres generaux 
        /// </summary>
        /// <param name="documentPrintingParameters"> documentPrintingParameters </param>
        /// <returns>DocumentParametersBase </returns>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            // Registers the caller's selected ids under the DrugCostPerPassage concept, with no
            // sort columns.
            SelectedConceptParameters selectedConceptParameter = new SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.DrugCostPerPassage,
                SelectedIds = documentPrintingParameters.SelectedIds,
                SortedColumns = null
            };

            // Starts from empty collections so the concept dictionary and the unique field
            // parameters can be filled in below.
            DocumentParametersBase documentParameters = new DocumentParametersBase
            {
                SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>(),
                DataContext = null,
                DocumentIds = new List<Guid>(),
                UniqueFieldsParameters = new UniqueFieldsParameters()
            };

            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.DrugCostPerPassage, selectedConceptParameter);

            // The input filter is cast to StockPriceSupplyFilter, so any other filter type throws
            // InvalidCastException here.
            _stockPriceSupplyFilter = CloneableManager.DeepCopy(
                (StockPriceSupplyFilter)documentPrintingParameters.InputFilter
            );

            // The harvest year id comes from the copied filter's default settings when present,
            // otherwise from the global PVContextManager settings; the same choice is repeated in
            // the retry and in the filter settings below.
            LookupHarvestYear harvestYear;
            if (_stockPriceSupplyFilter != null && _stockPriceSupplyFilter.DefaultFilterSettings != null)
                harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                    .GetEntity(_stockPriceSupplyFilter.DefaultFilterSettings.HarvestYearId);
            else
                harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                    .GetEntity(PVContextManager.DefaultFilterSettings.HarvestYearId);
            // When the provider does not already hold the harvest year, it is loaded by id and
            // looked up again.
            if (harvestYear == null)
            {
                // Holds exactly one id, the same one chosen above, so harvestYearIds[0] below is
                // that id.
                List<Guid> harvestYearIds = new List<Guid>();
                if (_stockPriceSupplyFilter != null && _stockPriceSupplyFilter.DefaultFilterSettings != null)
                    harvestYearIds.Add(_stockPriceSupplyFilter.DefaultFilterSettings.HarvestYearId);
                else
                    harvestYearIds.Add(PVContextManager.DefaultFilterSettings.HarvestYearId);
                LookupHarvestYearDataProvider lookupHarvestYearDataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                var harvestYearFilter = new LookupHarvestYearFilter
                {
                    LoadingLevel = LoadingLevel.Level2,
                    IdsToLoad = new HashSet<Guid>(harvestYearIds)
                };
                // Loads the single harvest year into the provider at Level2; the business result
                // from this load is discarded.
                lookupHarvestYearDataProvider.InitEntities(harvestYearFilter, out BusinessResult _);

                // Second lookup after the load, using a fresh InstanceFor call on the same
                // provider description.
                harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                    .GetEntity(harvestYearIds[0]);
            }
            // The document receives the year value (YearId), not the harvest year's Guid.
            documentParameters.UniqueFieldsParameters.HarvestYear = harvestYear.YearId;

            // A new DefaultFilterSettings gets its farm, harvest year, company and farm group
            // values from the same source that chose the harvest year, so all four stay
            // consistent.
            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();
            if (_stockPriceSupplyFilter != null && _stockPriceSupplyFilter.DefaultFilterSettings != null)
            {
                defaultFilterSettings.FarmIds = _stockPriceSupplyFilter.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = _stockPriceSupplyFilter.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = _stockPriceSupplyFilter.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = _stockPriceSupplyFilter.DefaultFilterSettings.FarmGroupIds;
            }
            else
            {
                defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
            }
            documentParameters.DefaultFilterSettings = defaultFilterSettings;

            // Plot settings supply the undersown crop, SPE and later flags; action settings supply
            // the ending date flag.
            PlotSettings plotSettings = SettingsManager.GetSettings<PlotSettings>();
            ActionSettings actionSettings = SettingsManager.GetSettings<ActionSettings>();

            documentParameters.UniqueFieldsParameters.IsUndersownCropsManaged = plotSettings.IsUndersownCropsManaged;
            documentParameters.UniqueFieldsParameters.IsSPEManureManaged = plotSettings.IsSPEManureManaged;
            documentParameters.UniqueFieldsParameters.IsSPELiquidManureManaged = plotSettings.IsSPELiquidManureManaged;
            documentParameters.UniqueFieldsParameters.IsSPEOtherManaged = plotSettings.IsSPEOtherManaged;
            // The ZNT flag follows the plot setting only when function "95" exists and is not
            // Hidden; otherwise it is forced to 0.
            if (FunctionManager.Instance.GetFunction("95") != null && FunctionManager.Instance.GetFunction("95").RightType != RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsZNTManaged = plotSettings.IsZNTManaged;
            else
                documentParameters.UniqueFieldsParameters.IsZNTManaged = 0;

            // Same rule for function "10486", except the fallback value is false rather than 0.
            if (FunctionManager.Instance.GetFunction("10486") != null && FunctionManager.Instance.GetFunction("10486").RightType != RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged = plotSettings.IsDairyCowsGrazingPressureManaged;
            else
                documentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged = false;
            // The ending date input setting is stored as a 16-bit integer.
            documentParameters.UniqueFieldsParameters.IsActionEndingDateManaged = Convert.ToInt16(actionSettings.ActionDomainSettings.EndingDateInput);

            // Each single-function right below follows one rule: a missing or Hidden function
            // gives 0, any other right type gives 1; for example function "24" with ReadOnly gives
            // IsRightIslet 1.
            if (FunctionManager.Instance.GetFunction("24") == null || FunctionManager.Instance.GetFunction("24").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightIslet = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightIslet = 1;
            if (FunctionManager.Instance.GetFunction("6") == null || FunctionManager.Instance.GetFunction("6").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightSoilAnalysis = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightSoilAnalysis = 1;

            if (FunctionManager.Instance.GetFunction("35") == null || FunctionManager.Instance.GetFunction("35").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightHarvest = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightHarvest = 1;

            // IsRightSupply is 0 only when all seven functions exist and each is Hidden; if any
            // one is missing or not Hidden the flag is 1, so with "112" ReadWrite and the other
            // six Hidden it is 1.
            if ((FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType == RightType.Hidden) &&
                (FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType == RightType.Hidden) &&
                (FunctionManager.Instance.GetFunction("43") != null && FunctionManager.Instance.GetFunction("43").RightType == RightType.Hidden) &&
                (FunctionManager.Instance.GetFunction("44") != null && FunctionManager.Instance.GetFunction("44").RightType == RightType.Hidden) &&
                (FunctionManager.Instance.GetFunction("45") != null && FunctionManager.Instance.GetFunction("45").RightType == RightType.Hidden) &&
                (FunctionManager.Instance.GetFunction("111") != null && FunctionManager.Instance.GetFunction("111").RightType == RightType.Hidden) &&
                (FunctionManager.Instance.GetFunction("112") != null && FunctionManager.Instance.GetFunction("112").RightType == RightType.Hidden))
                documentParameters.UniqueFieldsParameters.IsRightSupply = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightSupply = 1;

            // Farm labor right follows the same missing-or-Hidden rule, using function "21".
            if (FunctionManager.Instance.GetFunction("21") == null || FunctionManager.Instance.GetFunction("21").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightFarmLabor = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightFarmLabor = 1;

            // Farm equipment right uses function "30" under the same rule.
            if (FunctionManager.Instance.GetFunction("30") == null || FunctionManager.Instance.GetFunction("30").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightFarmEquipment = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightFarmEquipment = 1;

            // Company equipment right uses function "29" under the same rule.
            if (FunctionManager.Instance.GetFunction("29") == null || FunctionManager.Instance.GetFunction("29").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightCompanyEquipment = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightCompanyEquipment = 1;

            // External third right uses function "23" under the same rule.
            if (FunctionManager.Instance.GetFunction("23") == null || FunctionManager.Instance.GetFunction("23").RightType == RightType.Hidden)
                documentParameters.UniqueFieldsParameters.IsRightExternalThird = 0;
            else
                documentParameters.UniqueFieldsParameters.IsRightExternalThird = 1;


            // The result is returned to the caller only; the DocumentParameters property is left
            // unchanged.
            return documentParameters;
        }
    }
}
