/*
 * The form builds a plot-selection sub-form and hosts it in a content presenter. It then wraps
 * that sub-form's module in a ComparisonOperationsPrintingModule and binds the printing-choice and
 * default-filter controls to it. The module keeps the period kind, dates, amount kind, supply cost
 * kind and decimal format as view properties. When the selected document changes, it reloads that
 * document's saved settings from the printing settings service, then either resets or restores the
 * dates, depending on whether a preview refresh is running. SaveSpecificParameters writes the
 * values back, putting computed defaults in place of unset dates. The form's closing is cancelled
 * unless its hosted sub-form closes.
 */
using System;
using System.Windows;
using IP = Lanlavik.Progiciel;
using ICD = Lanlavik.ComponentModel;
using ICDat = Lanlavik.Data;
using ICDPD = Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Common.Economic;
using System.Globalization;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.ServiceModel;
using PeriodKindComparisonOperations = Lanlavik.PV.Common.PeriodKind;



namespace Lanlavik.PV.Core.Printing.ComparisonOperations
{
    // Inside the namespace: the namespace Lanlavik.PV.Core.UI would hide an alias declared outside it.
    using UI = Lanlavik.Windows;

    /// <summary>
    /// Formulaire de formulaire d'impression du relevé des opérations culturales comparées
    /// </summary>
    public partial class ComparisonOperationsPrintingForm : IP.Windows.UIForm
    {
        #region Attributs
        /// <summary>
        /// Set in InitializeSelectedPlotPrintingForm during construction; the Closing handler
        /// relies on it through CloseAll.
        /// </summary>
        private IP.Windows.Host.UIContentPresenter _selectionPresenter;
        #endregion

        #region Propriétés
        /// <summary>
        /// Module du formulaire
        /// </summary>
        public ComparisonOperationsPrintingModule Module
        {
            // Holds this type only once InitializeModule has assigned InternalModule in the
            // constructor; every use of Module in the constructor comes after that call.
            get { return (ComparisonOperationsPrintingModule)InternalModule; }
        }
        #endregion

        #region Constructeur

        /// <summary>
        /// Initialise une nouvelle instance de la classe
        /// <see cref="ComparisonOperationsPrintingForm" />.
        /// </summary>
        public ComparisonOperationsPrintingForm()
            : this(null, null)
        {

        }

        /// <summary>
        /// Either argument may be null, and the parameterless constructor passes null for both. The
        /// sub-form must exist before InitializeModule, because the printing module is built around
        /// the sub-form's module.
        /// </summary>
        public ComparisonOperationsPrintingForm(ICDat.FormatState.MainFormatState mainFormatState, Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            // Module module du formulaire de sélection de la parcelle
            SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);

            // Module du formulaire
            InitializeModule(selectedPlotPrintingForm);
            DefaultDialogHostButton = UI.Host.DialogHostButton.Print;

            //Instanciation du module des filtres de debfaults
            if (defaultFilterSettings != null)
            {
                // With settings given, the filter module is built read-only at campaign level from
                // the same settings object the sub-form received.
                Module.DefaultFilterModule = new Settings.InputDefaultFilterSettingsModule(PVContextLevel.Campaign, defaultFilterSettings, UI.Data.UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                // Without settings, a default-constructed filter module is used instead.
                Module.DefaultFilterModule = new Settings.InputDefaultFilterSettingsModule();
            }

            // liaison du module au formulaire
            xPrintingChoiceControl.DataContext = Module;

            // Ajout de l'enregistrement de la période de type relevé avant impression
            PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;

            //Evenements Closing
            Closing += new System.ComponentModel.CancelEventHandler(ComparisonOperationsReportPrintingForm_Closing);

            // Must follow the assignment of DefaultFilterModule just above, since it binds the
            // control to that module and subscribes to its events.
            InitDefaultFilterModule();

        }

        /// <summary>
        /// Initialize le formulaire formulaire de sélection de la parcelle
        /// </summary>
        /// <param name="mainFormatState">Contexte du formulaire parent</param>
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(ICDat.FormatState.MainFormatState mainFormatState, Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            // Instanciation du module de saise de la selection
            _selectionPresenter = new Lanlavik.Progiciel.Windows.Host.UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedPlotForm selectedPlotPrintingFormDisplay = null;
            // If Show throws after the sub-form was built, the sub-form is disposed before the
            // exception is rethrown. If its constructor throws, the variable is still null and
            // there is nothing to dispose.
            try
            {
                selectedPlotPrintingFormDisplay = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingFormDisplay);
            }
            catch
            {
                if (selectedPlotPrintingFormDisplay != null)
                    selectedPlotPrintingFormDisplay.Dispose();
                // A bare throw keeps the original exception and stack for the caller of the
                // constructor.
                throw;
            }

            // The returned sub-form stays shown in the presenter, which is asked to close it when
            // this form closes.
            return selectedPlotPrintingFormDisplay;
        }

        /// <summary>
        /// Méthode d'initialisation du module du formulaire
        /// </summary>
        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            // The printing module keeps the sub-form's module as SelectedPlotPrintingModule, whose
            // HarvestYearId feeds HarvestLabel and DateToDateLabel.
            InternalModule = new ComparisonOperationsPrintingModule(selectedPlotPrintingForm.Module);
        }

        /// <summary>
        /// Evenement de fermeture du formulaire
        /// </summary>
        private void ComparisonOperationsReportPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A false result from CloseAll cancels this form's closing; a true result lets it
            // proceed.
            e.Cancel = !_selectionPresenter.CloseAll();

        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.None; //on ne peut pas changer
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.None; //on ne peut pas changer

            // FilterChanging passes the proposed filters to the module before the change applies;
            // FilterChanged then refreshes the two period labels.
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
            Module.DefaultFilterModule.FilterChanged += DefaultFilterModule_FilterChanged;
        }

        private void DefaultFilterModule_FilterChanged(object sender, Settings.DefaultFilterSettingsChangedEventArgs e)
        {
            // Both buttons use the new HarvestYearId: the first gets the harvest text, the second
            // the date-to-date text. If the harvest year is not found, both receive an empty year.
            ExtendedRadioButton_1.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, false);
            ExtendedRadioButton_2.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId, true);
        }

        private void DefaultFilterModule_FilterChanging(object sender, Settings.DefaultFilterSettingsChangingEventArgs e)
        {
            // DefaultFilterChanging is inherited from the base printing module and receives the
            // proposed filter values.
            Module.DefaultFilterChanging(e.ProposedValue);
        }
        #endregion
    }

    /// <summary>
    /// Holds the comparison-report printing choices on top of the plot-selection printing module.
    /// Stored properties hold the raw values, computed properties adapt them for binding, and the
    /// document-change handler and SaveSpecificParameters move them to and from the printing
    /// settings service.
    /// </summary>
    public class ComparisonOperationsPrintingModule : PlotSelectionPrintingModule
    {
        #region Propriétés
        /// <summary>
        /// Declared with new to hide a same-named static member of the base. The registered name
        /// comes from nameof, so it matches the property and the DependOn attributes below.
        /// </summary>
        public static new readonly UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, int> PeriodKindIdProperty = new UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, int>(nameof(PeriodKindId));
        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }
        /// <summary>
        /// Null means no start date was chosen; StartingDateToDate then supplies a default without
        /// storing it.
        /// </summary>
        public static new readonly UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, DateTime?> StartingDateProperty = new UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, DateTime?>(nameof(StartingDate));
        public DateTime? StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }
        /// <summary>
        /// Null means no end date was chosen; EndingDateToDate then supplies today without storing
        /// it.
        /// </summary>
        public static new readonly UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, DateTime?> EndingDateProperty = new UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, DateTime?>(nameof(EndingDate));
        public DateTime? EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }
        /// <summary>
        /// Also the only id the amount-kind lookup is asked to load in DocumentIdProperty_Changed.
        /// </summary>
        public static new readonly UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, int> AmountKindIdProperty = new UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, int>(nameof(AmountKindId));
        public int AmountKindId
        {
            get { return GetValue(AmountKindIdProperty); }
            set { SetValue(AmountKindIdProperty, value); }
        }
        /// <summary>
        /// Filled from economic user settings, either reloaded on a preview refresh or taken from
        /// the document's saved settings.
        /// </summary>
        public static new readonly UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, int> SupplyCostKindIdProperty = new UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, int>(nameof(SupplyCostKindId));
        public int SupplyCostKindId
        {
            get { return GetValue(SupplyCostKindIdProperty); }
            set { SetValue(SupplyCostKindIdProperty, value); }
        }
        /// <summary>
        /// Chosen in DocumentIdProperty_Changed, from the solution's activities or from the saved
        /// settings when a third id is present.
        /// </summary>
        public static readonly UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, DecimalFormatEconomicPrinting> DecimalEconomicFormatIdProperty = new UI.Data.Internal.ViewBase<Engine.Printing.DocumentParametersBase>.ViewValueProperty<ComparisonOperationsPrintingModule, DecimalFormatEconomicPrinting>(nameof(DecimalEconomicFormatId));
        public DecimalFormatEconomicPrinting DecimalEconomicFormatId
        {
            get { return GetValue(DecimalEconomicFormatIdProperty); }
            set { SetValue(DecimalEconomicFormatIdProperty, value); }
        }
        /// <summary>
        /// Recomputed when PeriodKindId changes. Only the date-to-date period kind gives
        /// ModifyOperation; every other value, including Harvest, gives Read.
        /// </summary>
        [ICDat.DependOn(nameof(PeriodKindId))]
        public Lanlavik.Rights.RightType DateToDateRightType
        {
            get
            {
                if (PeriodKindId == (int)PeriodKindComparisonOperations.DateToDate)
                    return Lanlavik.Rights.RightType.ModifyOperation;
                else
                    return Lanlavik.Rights.RightType.Read;
            }
        }
        /// <summary>
        /// IsDateToDate and IsHarvest set PeriodKindId in mirror fashion: true selects their own
        /// kind, false selects the other one. Setting IsHarvest to false therefore gives
        /// DateToDate. A PeriodKindId that is neither value makes both getters false.
        /// </summary>
        [ICDat.DependOn(nameof(PeriodKindId))]
        public bool IsDateToDate
        {
            get { return PeriodKindId == (int)PeriodKindComparisonOperations.DateToDate; }
            set { PeriodKindId = (value) ? (int)PeriodKindComparisonOperations.DateToDate : (int)PeriodKindComparisonOperations.Harvest; }
        }
        [ICDat.DependOn(nameof(PeriodKindId))]
        public bool IsHarvest
        {
            get { return PeriodKindId == (int)PeriodKindComparisonOperations.Harvest; }
            set { PeriodKindId = (value) ? (int)PeriodKindComparisonOperations.Harvest : (int)PeriodKindComparisonOperations.DateToDate; }
        }
        /// <summary>
        /// With no stored start date, returns the same month and day one year back, at midnight.
        /// Today 10 May gives 10 May of last year. Today 29 February gives 28 February, since the
        /// year before a leap year is never a leap year.
        /// </summary>
        [ICDat.DependOn(nameof(StartingDate))]
        public DateTime? StartingDateToDate
        {
            get
            {
                if (!StartingDate.HasValue)
                {
                    // Initialisation de la date de début  à date du jour -1 an
                    //Changement de rendu depuis l'date du jour
                    //Demande clientes 11491
                    int year = DateTime.Now.Year - 1;
                    int month = DateTime.Now.Month;
                    // si le jour actuelle est bixtexter on change la date
                    int day = (DateTime.Now.Month == 2 && DateTime.Now.Day == 29) ? 28 : DateTime.Now.Day;
                    // retourne la date
                    return new DateTime(year, month, day);
                }
                else
                    return StartingDate;
            }
            // Writes straight to StartingDate, so assigning null brings the computed default back.
            set { StartingDate = value; }
        }
        [ICDat.DependOn(nameof(EndingDate))]
        public DateTime? EndingDateToDate
        {
            // Returns today's date at midnight while EndingDate is null; the setter below writes
            // through to EndingDate.
            get
            {
                // Initialisation de la date de fin à date du jour
                if (!EndingDate.HasValue)
                    return DateTime.Today;
                else
                    return EndingDate;
            }
            set { EndingDate = value; }
        }

        /// <summary>
        /// Label text for the harvest period option, built from the sub-form module's harvest year.
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, false);
            }
        }
        /// <summary>
        /// Label text for the date-to-date option, built from the same harvest year with the other
        /// resource string.
        /// </summary>
        public string DateToDateLabel
        {
            get
            {
                return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, true);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// DocumentKind is set here and copied to the sub-form's module, so both modules target the
        /// comparison-operations document. The constructor also subscribes to document changes,
        /// which drive the loading of settings.
        /// </summary>
        public ComparisonOperationsPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            DocumentKind = PV.Common.Printing.DocumentKinds.ComparisonOperations;

            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;

            #region Proprietes sur liste déroulantes

            // When the amount-kind and supply-cost lookup modules initialize, their handlers set a
            // third-party loading level on the lookup filters.
            LookupAmountKindModule.LookupEvents[AmountKindIdProperty].Initialize += ComparisonOperationsPrintingModule_Initialize;

            // dépend de printingEconomicUserSettings
            LookupSupplyCostKindModule.LookupEvents[SupplyCostKindIdProperty].Initialize += ComparisonOperationsPrintingModule_Initialize1;
            #endregion

            //changement du document
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }
        #endregion

        #region Evenement

        /// <summary>
        /// Fetches the new document through the document lookup provider, then loads the document's
        /// comparison settings. During a preview refresh, it first reloads the economic user
        /// settings to update SupplyCostKindId. When the settings load succeeds, it applies the
        /// period, amount kind, dates and decimal format, then loads the two lookup providers.
        /// </summary>
        private void DocumentIdProperty_Changed(object sender, ICDPD.UpdatablePropertyChangedEventArgs<Engine.Printing.DocumentParametersBase, DocumentPrintingModuleBase<Engine.Printing.DocumentParametersBase>, Guid> e)
        {
            //Reset du document provider
            InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);

            // charge les paramètres du document
            var response = ServiceProviderHelper<Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.LoadComparisonOperationsPrintingSettings(e.CurrentValue, PVContextLevel.Campaign);

            //On enrgistre les valeurs des filtres économiques
            //Si pression d'ctualisation
            if (ChangeFilterPreviewExecuting)
            {
                // Initialisation du module de SelectedEconomicSettings
                var settingsEconomicResult = ServiceProviderHelper<Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.LoadPrintingEconomicUserSettings(e.CurrentValue, PVContextLevel.Campaign);
                // SupplyCostKindId changes only when the result passes CheckBusinessResult and
                // holds a non-null settings object.
                if (CheckBusinessResult(settingsEconomicResult))
                {
                    PrintingEconomicUserSettings selectedEconomicUserSettings = settingsEconomicResult.Value;
                    if (selectedEconomicUserSettings != null)
                        SupplyCostKindId = selectedEconomicUserSettings.SupplyCostKindId;
                }
            }

            // vérifie le résultat de la requête
            if (response?.Value != null && CheckBusinessResult(response))
            {
                // Récupération des paramètres donnés par l'utilisateur
                Lanlavik.PV.Engine.Printing.PrintingSettingsService.ComparisonOperationsPrintingSettings comparisonOperationsReportPrintingSettings = response.Value;

                // les valeurs du module permanent
                PeriodKindId = comparisonOperationsReportPrintingSettings.PeriodKindId;
                // Must be set before the amount-kind filter below, which loads only this id.
                AmountKindId = comparisonOperationsReportPrintingSettings.AmountKindId;

                #region Gestion des filtres par defauts

                
                // Outside a preview refresh, clearing both dates makes the ToDate properties
                // return their defaults: one year back to today. SupplyCostKindId then comes from
                // the document's economic settings. During a refresh, the saved dates are restored
                // and the supply cost set above is kept.
                if (!ChangeFilterPreviewExecuting)
                {
                    //On reset les dates (On affiche le relevé pour le millésème en cours)
                    this.StartingDate = null;
                    this.EndingDate = null;
                    // on recupère les valeurs des filtres économiques dans le filtre de default
                    SupplyCostKindId = comparisonOperationsReportPrintingSettings.EconomicUserSettings.SupplyCostKindId;

                }
                else
                {
                    //On recupère le parpasse dernier dans le cas d'un actaulisation d'aperçu
                    StartingDate = comparisonOperationsReportPrintingSettings.StartingDate;
                    EndingDate = comparisonOperationsReportPrintingSettings.EndingDate;
                }

                #endregion

                #region Gestion des filtres économiques

                // Gestion des décimales
                //Suuvant les activté du grand compte décimal 2 ou 0\
                //Si tous les log d'activité sont de type Délégation de santé ou de porc on met l'édition en faciès et décimal 2
                if (GuidHelper.IsNullOrEmpty(comparisonOperationsReportPrintingSettings.ThirdId))
                {
                    //Changement de rendu on passe sur les activité de la solution
                    IP.Data.Licence.ActivityCollection solutionActivityKinds = PV.Common.Right.FunctionManagerClientHelper.GetSolutionActivityKinds();
                    //Par defaut valeur = 0
                    DecimalEconomicFormatId = DecimalFormatEconomicPrinting.Integer;

                    // With no third id, the format starts as Integer and switches to
                    // SolutionFormat at the first activity that is neither DepartmentHealth nor
                    // PigSector. Activities {DepartmentHealth, PigSector} keep Integer, and adding
                    // any other activity gives SolutionFormat. An empty collection keeps Integer.
                    foreach (IP.Data.Licence.Activity item in solutionActivityKinds)
                    {
                        //Si exploitation supplémentaire valeur = 2
                        if (item.Code != PV.Common.EnumHelperPV.StringValueOf(PV.Common.ActivityKinds.DepartmentHealth) && item.Code != PV.Common.EnumHelperPV.StringValueOf(PV.Common.ActivityKinds.PigSector))
                        {
                            DecimalEconomicFormatId = DecimalFormatEconomicPrinting.SolutionFormat;
                            break;
                        }
                    }
                }
                else
                    DecimalEconomicFormatId = comparisonOperationsReportPrintingSettings.DecimalFormatId;

                //Initialisation du filtre AmouuntKind
                LookupAmountKindFilter filter = new LookupAmountKindFilter();
                // The amount-kind lookup loads just the current AmountKindId at common-referential
                // level. The supply-cost filter sets no ids and uses the third-party level.
                filter.IdsToLoad = new System.Collections.Generic.HashSet<int>(new int[] { AmountKindId });
                filter.LoadingLevel = PV.Common.LoadingLevel.CommonReferential;

                LookupSupplyCostKindFilter filter1 = new LookupSupplyCostKindFilter();
                filter1.LoadingLevel = PV.Common.LoadingLevel.ThirdParty;

                ICDat.BusinessResult server;
                //On charge les modules du lookups
                InstanceFor<LookupAmountKindDataProvider>(LookupAmountKindDataProvider.ContextDescription).InitEntities(filter, out server);
                // Each provider's BusinessResult is merged into response, so the final
                // CheckBusinessResult reports settings and lookup problems together.
                response.Merge(server);
                InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).GetEntities(filter1, out server);
                response.Merge(server);

                #endregion
            }

            // Runs whether or not the settings were applied, so a load that returned no value
            // still goes through the business-result check.
            CheckBusinessResult(response);
        }

        /// <summary>
        /// Uses StartingDateToDate and EndingDateToDate, so unset dates are saved as the defaults
        /// computed at save time rather than as null.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            // Récupération des paramètres donnés par l'utilisateur
            Lanlavik.PV.Engine.Printing.PrintingSettingsService.ComparisonOperationsPrintingSettings comparisonOperationsReportPrintingSettings = new Lanlavik.PV.Engine.Printing.PrintingSettingsService.ComparisonOperationsPrintingSettings();

            comparisonOperationsReportPrintingSettings.DocumentId = DocumentId;
            comparisonOperationsReportPrintingSettings.PeriodKindId = PeriodKindId;
            comparisonOperationsReportPrintingSettings.StartingDate = StartingDateToDate;
            comparisonOperationsReportPrintingSettings.EndingDate = EndingDateToDate;
            comparisonOperationsReportPrintingSettings.AmountKindId = AmountKindId;
            comparisonOperationsReportPrintingSettings.DecimalFormatId = DecimalEconomicFormatId;
            comparisonOperationsReportPrintingSettings.EconomicUserSettings = new EconomicUserSettings() { SupplyCostKindId = SupplyCostKindId, HarvestPriceKindId = 1 };

            // enregistre les derniers paramètres du document
            ICDat.BusinessResult result;
            // The service fills result through the out parameter, and CheckBusinessResult then
            // inspects it.
            ServiceProviderHelper<Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.SaveComparisonOperationsPrintingSettings(comparisonOperationsReportPrintingSettings, out result);

            //Vérification des services
            CheckBusinessResult(result);
        }

        #endregion

        #region Lookups

        /// <summary>
        /// Lookup filter for supply cost kinds gets the third-party loading level, matching the
        /// filter built in DocumentIdProperty_Changed.
        /// </summary>
        private void ComparisonOperationsPrintingModule_Initialize1(object sender, UI.Lookups.InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            e.Params.LoadingLevel = PV.Common.LoadingLevel.ThirdParty;
        }

        /// <summary>
        /// Lookup filter for amount kinds gets the third-party level, while
        /// DocumentIdProperty_Changed builds its own amount filter at common-referential level.
        /// </summary>
        private void ComparisonOperationsPrintingModule_Initialize(object sender, UI.Lookups.InitializeLookupModuleEventArgs<LookupAmountKindFilter> e)
        {
            e.Params.LoadingLevel = PV.Common.LoadingLevel.ThirdParty;
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Renvoi la chaine de caractère correspondant à la période en date year
        /// </summary>
        /// <returns></returns>
        public string GetHarvestLabelYear(Guid harvestId, bool dateToDate)
        {
            // Stays empty when no harvest year matches harvestId, so the resource text is built
            // with an empty year.
            string year = string.Empty;

            // Récupération du lookup de la récolte
            LookupHarvestYear lookupHarvest = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
            // The harvest-year lookup is read from the application-level provider, and a miss
            // returns null here.
            if (lookupHarvest != null)
            {
                // Invariant culture keeps the year as plain digits, without culture-specific
                // formatting.
                year = lookupHarvest.YearId.ToString(CultureInfo.InvariantCulture);
            }

            // dateToDate picks between two resource keys; the same year string is passed with
            // each.
            if (!dateToDate)
                return ApplicationResources.Instance.GetString("Core.Printing.ComparisonOperations.ComparisonOperationsPrintingForm.HarvestLabel", year);
            else
                return ApplicationResources.Instance.GetString("Core.Printing.ComparisonOperations.ComparisonOperationsPrintingForm.DateToDate", year);
        }

        #endregion
    }


}
