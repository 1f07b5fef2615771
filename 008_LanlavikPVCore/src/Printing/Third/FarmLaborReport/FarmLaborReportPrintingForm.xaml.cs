/*
 * Hosts an embedded farm-labor selection form inside a print dialog, builds the printing module
 * around that form's module, and wires up the default filter settings. The selection form is
 * created first, because the printing module is built from the selection form's own module. Module
 * is only usable after that, since it reads InternalModule. Filter changes push the harvest year
 * into a radio button label and into the selection module. Closing the dialog is cancelled when
 * the embedded presenter cannot close its content.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Printing.Third.FarmLaborSelection;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Linq;

namespace Lanlavik.PV.Core.Printing.Third.FarmLaborReport
{
    /// <summary>
    /// Interaction logic for FarmLaborReportPrintingForm.xaml
    /// </summary>
    public partial class FarmLaborReportPrintingForm : UIForm
    {
        #region Fields

        /// <summary>
        /// Presentateur du contenu de la sélection
        /// </summary>
        UIContentPresenter _selectionPresenter;

        #endregion

        #region Properties

        /// <summary>
        /// Get but active le module
        /// </summary>
        public FarmLaborReportPrintingModule Module
        {
            get
            {
                // Casting a null InternalModule gives null, so this returns null until
                // InitializeModule has run.
                return (FarmLaborReportPrintingModule)this.InternalModule;
            }
        }

        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur 
        /// </summary>
        public FarmLaborReportPrintingForm()
        {
            // With no format state and no settings, the filter module is created writable and
            // without a settings service.
            InitFarmLaborReportForm(null, null);
        }

        /// <summary>
        /// Constructeur initialisant les services utilisés par les modules de la fiche.
        /// </summary>
        /// <param name="mainFormatState">Main format state</param>
        /// <param name="defaultFilterSettings">Default filter settings</param>
        public FarmLaborReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitFarmLaborReportForm(mainFormatState, defaultFilterSettings);
        }

        #endregion

        /// <summary>
        /// InitializeComponent must run first so the named controls exist. The selection form must
        /// be built before the module, and the module before any use of Module.
        /// </summary>
        private void InitFarmLaborReportForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();
            // This also sets _selectionPresenter, which the Closing handler later relies on.
            var selectedFarmLaborPrintingForm = this.InitializeSelectedFarmLaborPrintingForm(mainFormatState);
            this.InitializeModule(selectedFarmLaborPrintingForm);

            this.DefaultDialogHostButton = DialogHostButton.Close;
            if (defaultFilterSettings != null)
            {
                // Supplied settings are shown read-only at document context level.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Document, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                // The null is cast so that the ISettingsService overload is chosen.
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule((ISettingsService)null);
            }

            this.xPrintingChoiceControl.DataContext = this.Module;
            this.PrepareParamChanged += this.Module.FarmLaborSelectionPrintingFormPrepareParamChanged;
            this.Closing += this.FarmLaborReportPrintingForm_Closing;

            // This must follow the assignment of DefaultFilterModule, because it binds the control
            // to that module and subscribes to its FilterChanged event.
            InitDefaultFilterModule();

            // Every selected farm group is used; an empty or missing FarmGroupIds list gives no farm. The farm
            // list is then narrowed to those groups' farms.
            Module.DefaultFilterModule.Entity.CurrentItem.FarmIds = (Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds ?? new List<Guid>()).SelectMany(id => GetFarmIdsForFarmGroupId(id, Module)).Distinct().ToList();
            Module.DefaultFilterModule.Entity.CurrentItem.DisplayOnlyFarmsOfFarmGroups = true;
        }

        /// <summary>
        /// Loads the farms of a single group, one query per call. For a group holding farms A and B
        /// it returns [A, B]. If the result fails CheckBusinessResult it returns an empty list. The
        /// caller's Distinct removes farms shared by several groups.
        /// </summary>
        internal static List<Guid> GetFarmIdsForFarmGroupId(Guid farmGroupId, FarmLaborSelectionPrintingModule module)
        {
            List<Guid> farmIds = new List<Guid>();
            LookupFarmFilter farmsFilter = new LookupFarmFilter()
            {
                FarmGroupIds = new List<Guid>() { farmGroupId },
                DataKinds = Common.DataKinds.Read,
                LoadingLevel = Common.LoadingLevel.ByType
            };

            BusinessResult<List<LookupFarm>> farmsLookup = module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(farmsFilter);

            // When the check fails, farmIds stays empty rather than the method throwing.
            if (module.CheckBusinessResult(farmsLookup))
            {
                farmIds.AddRange(farmsLookup.Value.Select(item => item.Id));
            }

            return farmIds;
        }

        private void FarmLaborReportPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // A false result from CloseAll keeps the dialog open.
            e.Cancel = !this._selectionPresenter.CloseAll();
        }

        /// <summary>
        /// Initialise la fiche de sélection des éléments à imprimer
        /// </summary>
        private SelectedFarmLaborForm InitializeSelectedFarmLaborPrintingForm(MainFormatState mainFormatState)
        {
            // The presenter shows its content in the xSelectedEntitiesContentPresenter host
            // declared in the XAML.
            this._selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);
            var selectedFarmLaborPrintingForm = new SelectedFarmLaborForm(mainFormatState);
            this._selectionPresenter.Show(selectedFarmLaborPrintingForm);

            return selectedFarmLaborPrintingForm;
        }

        /// <summary>
        /// Initialise le module de la fiche.
        /// </summary>
        /// <param name="selectedFarmLaborPrintingForm">La fiche de sélection des éléments à imprimer</param>
        private void InitializeModule(SelectedFarmLaborForm selectedFarmLaborPrintingForm)
        {
            // The printing module works on the same SelectedFarmLaborModule instance that the
            // embedded form displays.
            base.InternalModule = new FarmLaborReportPrintingModule(selectedFarmLaborPrintingForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            this.xDefaultFilterSettingsControl.DataContext = this.Module.DefaultFilterModule;
            this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;
            // Without this subscription, harvest-year changes would not reach the label or the
            // selection module.
            this.Module.DefaultFilterModule.FilterChanged += this.DefaultFilterModule_FilterChanged;
        }

        private void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // The harvest year is copied to three places: the radio label, the document
            // parameters' filter, and the selection module. All three must change together to stay
            // in sync.
            this.ExtendedRadioButton_1.Content = this.Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId);
            this.Module.SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId = e.ChangedFilters.HarvestYearId;
            this.Module.SelectedFarmLaborPrintingModule.HarvestYearId = e.ChangedFilters.HarvestYearId;
        }

    }
}
