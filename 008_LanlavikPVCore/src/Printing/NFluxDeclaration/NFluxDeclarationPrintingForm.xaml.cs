/*
 * Builds the NFlux declaration print dialog. It shows a farm-selection form inside a content
 * presenter, wraps that form's module in an NFluxDeclarationPrintingModule used as the view model,
 * and binds the printing-choice and default-filter controls to it. The constructor order matters:
 * Module only returns a value after InitializeModule assigns InternalModule, and
 * InitDefaultFilterModule binds to the DefaultFilterModule assigned just before it. Filter changes
 * and prepare-parameter changes are forwarded to the module, and closing is refused when the
 * presenter cannot close its hosted content.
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

namespace Lanlavik.PV.Core.Printing.NFluxDeclaration
{
    /// <summary>
    /// Print window NFluxDeclaration
    /// </summary>
    public partial class NFluxDeclarationPrintingForm : UIForm
    {
        #region Properties

        /// <summary>
        /// View Model
        /// </summary>
        public NFluxDeclarationPrintingModule Module => (NFluxDeclarationPrintingModule)InternalModule;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor of the class <see cref="NFluxDeclarationPrintingForm"/>
        /// </summary>
        public NFluxDeclarationPrintingForm() : this(defaultFilterSettings: null)
        {
        }

        /// <summary>
        /// Constructor of the class <see cref="NFluxDeclarationPrintingForm"/>
        /// </summary>
        /// <param name="defaultFilterSettings">Settings of default filters</param>
        public NFluxDeclarationPrintingForm(DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();

            xDocumentPrintingButtonsControl.Focus();
            // The selection form is created first because the print module built in the next step
            // wraps its Module.
            SelectedFarmForm selectedFarmPrintingForm = InitializeSelectedFarmPrintingForm();
            InitializeModule(selectedFarmPrintingForm);
            DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.Cancel;

            // Settings passed in are shown read-only at company level; without them an editable
            // default filter module is used.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Company, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }

            xPrintingChoiceControl.DataContext = Module;
            PrepareParamChanged += Module.FarmSelectionPrintingForm_PrepareParamChanged;
            Closing += NFluxDeclarationPrintingForm_Closing;

            InitDefaultFilterModule();
        }

        private void NFluxDeclarationPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // Cancels the window close whenever CloseAll returns false, so the hosted selection
            // form can keep the dialog open.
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
            SelectedFarmForm ret = null;
            SelectedFarmForm selectedFarmPrintingForm = null;
            // The local is cleared only after Show succeeds. The finally block therefore disposes
            // the new form only when construction or display throws; on success the form is
            // returned to the caller while the presenter keeps showing it.
            try
            {
                _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
                selectedFarmPrintingForm = new SelectedFarmForm();
                _selectionPresenter.Show(selectedFarmPrintingForm);

                ret = selectedFarmPrintingForm;
                selectedFarmPrintingForm = null;
            }
            finally
            {
                selectedFarmPrintingForm?.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Initialization of the control <see cref="NFluxDeclarationPrintingModule"/>
        /// </summary>
        private void InitializeModule(SelectedFarmForm selectedFarmPrintingForm)
        {
            InternalModule = new NFluxDeclarationPrintingModule(selectedFarmPrintingForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;


            // Subscribed after the data context is set, so each proposed filter value from this
            // module reaches Module.DefaultFilterChanging.
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        #endregion

        #region Fields
        /// <summary>
        /// Presenter hosting the selection form; it is created in
        /// InitializeSelectedFarmPrintingForm and asked to close its content when the window
        /// closes.
        /// </summary>
        private UIContentPresenter _selectionPresenter;
        #endregion
    }
}
