/*
 * Builds a print dialog that shows an equipment selection form inside a content presenter and
 * wraps that form's module in an EquipmentMaintenancePrintingModule. Setup runs in a fixed order:
 * the controls, the hosted selection form, the module, the default filter module, the handlers
 * that depend on it, and then the farm ids derived from the selected farm groups. Harvest-year
 * changes in the filter are pushed into the selection module. Closing is refused while the hosted
 * presenter cannot close its content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Printing.EquipmentMaintenance
{
    /// <summary>
    /// Forme d'impression pour la sélection des équipements
    /// </summary>
    public partial class EquipmentMaintenancePrintingForm : UIForm
    {
        #region Fields

        /// <summary>
        /// Created in InitializeSelectedEquipmentPrintingForm during construction; the Closing
        /// handler relies on it being set by then.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        #endregion

        #region Properties

        public EquipmentMaintenancePrintingModule Module
        {
            // Casts InternalModule, which InitializeModule assigns, so reading this before that
            // step of the initialization yields null.
            get { return (EquipmentMaintenancePrintingModule)InternalModule; }
        }
        #endregion

        #region Constructors

        public EquipmentMaintenancePrintingForm()
        {
            // Passing null for both arguments builds the default filter module from null instead
            // of from supplied settings.
            InitEquipmentMaintenanceForm(null, null);
        }

        public EquipmentMaintenancePrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitEquipmentMaintenanceForm(mainFormatState, defaultFilterSettings);
        }

        #endregion

        #region Defaults filter

        private void InitDefaultFilterModule()
        {
            // Requires Module.DefaultFilterModule to be assigned already, which is why
            // InitEquipmentMaintenanceForm calls this only after creating that module.
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;

            Module.DefaultFilterModule.FilterChanged += new EventHandler<DefaultFilterSettingsChangedEventArgs>(DefaultFilterModule_FilterChanged);
        }

        void DefaultFilterModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // Only the harvest year is propagated: the radio button label, the selected module's
            // document parameters and its HarvestYearId all receive the same id, and other changed
            // filters are ignored here.
            xHarvestYearExtendedRadioButton.Content = Module.GetHarvestLabelYear(e.ChangedFilters.HarvestYearId);
            Module.SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId = e.ChangedFilters.HarvestYearId;
            Module.SelectedEquipmentPrintingModule.HarvestYearId = e.ChangedFilters.HarvestYearId;
        }

        #endregion

        #region Init

        private void InitEquipmentMaintenanceForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // Must run first so that named controls such as xDocumentPrintingButtonsControl exist
            // before they are used.
            InitializeComponent();

            //Permet de masquer la barre bouton et de centrer la selection des elts avec le clavier
            xDocumentPrintingButtonsControl.Focus();

            // The hosted form is built before the module because the module is constructed from
            // the hosted form's module.
            SelectedEquipmentForm selectedEquipmentPrintingForm = InitializeSelectedEquipmentPrintingForm(mainFormatState);

            InitializeModule(selectedEquipmentPrintingForm);

            //La barre de fonction est sur l'onglet choix des équipements
            DefaultDialogHostButton = DialogHostButton.Apply;
            // With supplied settings the filter module is seeded from them and made read-only;
            // otherwise it is created from null.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.DebugTesting, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            { Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null); }
            xPrintingChoiceControl.DataContext = Module;

            // Each PrepareParamChanged event raised on this form is forwarded to the module's
            // handler.
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.EquipmentSelectionPrintingFormPrepareParamChanged);

            //Appel de la méthode de validation de saisie lors de la Fermeture de la fenêtre
            Closing += EquipmentMaintenancePrintingForm_Closing;

            // Runs after DefaultFilterModule is assigned because it binds to and subscribes on
            // that instance.
            InitDefaultFilterModule();

            // Every selected farm group is used to compute the farm ids; an empty or missing FarmGroupIds
            // list gives no farm. Archived farms are excluded.
            Module.DefaultFilterModule.Entity.CurrentItem.FarmIds = (Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds ?? new List<Guid>()).SelectMany(id => GetFarmIdsForFarmGroupId(id)).Distinct().ToList();
            Module.DefaultFilterModule.Entity.CurrentItem.DisplayOnlyFarmsOfFarmGroups = true;

            // Hands the hosted selection module the farm group ids the filter holds at this point.
            selectedEquipmentPrintingForm.Module.FarmGroupIds = Module.DefaultFilterModule.Entity.CurrentItem.FarmGroupIds;
        }

        /// <summary>
        /// Runs one lookup per farm group for non-archived farms at mandatory loading level; if
        /// CheckBusinessResult rejects the result, the list stays empty and that group adds no
        /// farm. Example: groups A (farms 1, 2) and B (farms 2, 3) give 1, 2, 2, 3 in the caller,
        /// which Distinct reduces to 1, 2, 3.
        /// </summary>
        private List<Guid> GetFarmIdsForFarmGroupId(Guid farmGroupId)
        {
            List<Guid> listFarmId = new List<Guid>();

            LookupFarmFilter filter = new LookupFarmFilter();
            filter.FarmGroupIds = new List<Guid>() { farmGroupId };
            filter.DataKinds = PV.Common.DataKinds.NotArchived;
            filter.LoadingLevel = LoadingLevel.MandatoryLoading;

            BusinessResult<List<LookupFarm>> result = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(filter);
            if (Module.CheckBusinessResult(result))
            {
                listFarmId.AddRange(result.Value.Select(item => item.Id));
            }
            return listFarmId;
        }

        private void EquipmentMaintenancePrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the close when CloseAll returns false, so the dialog stays open while the
            // hosted content refuses to close.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        /// <summary>
        /// Initialise la forme de sélection d'équipements
        /// </summary>
        /// <param name="mainFormatState">Le MainFormatState disponible pour la forme de sélection.</param>
        /// <returns>La forme de sélection d'équipements</returns>
        private SelectedEquipmentForm InitializeSelectedEquipmentPrintingForm(MainFormatState mainFormatState)
        {
            // Wraps the XAML presenter so the selection form can be shown in it and later closed
            // through CloseAll.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedEquipmentForm selectedEquipmentPrintingForm = new SelectedEquipmentForm(mainFormatState);

            _selectionPresenter.Show(selectedEquipmentPrintingForm);

            return selectedEquipmentPrintingForm;
        }

        /// <summary>
        /// Initialise le module d'impression pour les sélections des équipements
        /// </summary>
        /// <param name="selectedEquipmentPrintingForm"></param>
        private void InitializeModule(SelectedEquipmentForm selectedEquipmentPrintingForm)
        {
            InternalModule = new EquipmentMaintenancePrintingModule(selectedEquipmentPrintingForm.Module);
        }

        #endregion
    }
}
