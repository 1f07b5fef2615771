/*
 * Builds the PAC eco plan print dialog. A farm-selection form is shown in a content presenter, its
 * module is wrapped in a PACEcoPlanPrintingModule used as the view model, and the printing-choice
 * and default-filter controls are bound to that module. The constructor must create the selection
 * form before the module, and must assign DefaultFilterModule before InitDefaultFilterModule binds
 * to it and subscribes to it. Filter and prepare-parameter changes are forwarded to the module,
 * and the window cannot close while the presenter refuses to close its content.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Rights;
using Lanlavik.Windows;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.PACEcoPlan
{
    /// <summary>
    /// Print window PACEcoPlan
    /// </summary>
    public partial class PACEcoPlanPrintingForm : UIForm
    {
        #region Properties

        /// <summary>
        /// View Model
        /// </summary>
        public PACEcoPlanPrintingModule Module => (PACEcoPlanPrintingModule)InternalModule;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the class <see cref="PACEcoPlanPrintingForm"/>
        /// </summary>
        public PACEcoPlanPrintingForm() : this(defaultFilterSettings: null)
        {
        }

        /// <summary>
        /// Constructor of the class <see cref="PACEcoPlanPrintingForm"/>
        /// </summary>
        /// <param name="defaultFilterSettings">Settings of default filters</param>
        public PACEcoPlanPrintingForm(DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();

            xDocumentPrintingButtonsControl.Focus();
            SelectedFarmForm selectedFarmPrintingForm = InitializeSelectedFarmPrintingForm();
            InitializeModule(selectedFarmPrintingForm);
            DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.Cancel;

            // Given settings are displayed read-only at company level; null yields a fresh
            // editable filter module.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Company, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }

            xPrintingChoiceControl.DataContext = Module;
            // The module receives the prepare-parameter notifications raised by this form.
            PrepareParamChanged += Module.FarmSelectionPrintingForm_PrepareParamChanged;
            Closing += PACEcoPlanPrintingForm_Closing;

            InitDefaultFilterModule();
        }

        private void PACEcoPlanPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled whenever CloseAll returns false.
            e.Cancel = !_selectionPresenter.CloseAll();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialization of the control <see cref="SelectedFarmForm"/>
        /// </summary>
        /// <returns>The <see cref="SelectedFarmForm"/> instance</returns>
        private SelectedFarmForm InitializeSelectedFarmPrintingForm()
        {
            // The presenter is stored before the form is shown so the Closing handler can later
            // ask it to close that form.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedFarmForm selectedFarmPrintingForm = new SelectedFarmForm();
            _selectionPresenter.Show(selectedFarmPrintingForm);
            return selectedFarmPrintingForm;
        }

        /// <summary>
        /// Initialization of the control <see cref="PACEcoPlanPrintingModule"/>
        /// </summary>
        private void InitializeModule(SelectedFarmForm selectedFarmPrintingForm)
        {
            // The print module wraps the selection form's own module, so the selection form must
            // already exist when this runs.
            InternalModule = new PACEcoPlanPrintingModule(selectedFarmPrintingForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;


            // Each proposed default filter value is passed on to Module.DefaultFilterChanging
            // through the handler below.
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        #endregion

        #region Fields
        /// <summary>
        /// Created during construction and used by the Closing handler.
        /// </summary>
        private UIContentPresenter _selectionPresenter;
        #endregion
    }
}
