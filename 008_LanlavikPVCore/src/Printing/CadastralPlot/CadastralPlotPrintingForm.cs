/*
 * Builds the cadastral plot printing dialog. The constructor first shows a
 * SelectedCadastralPlotForm inside a content presenter. It then wraps that form's module in a
 * CadastralPlotPrintingModule and stores it as InternalModule. Last, it attaches a default-filter
 * settings module. Bindings and event handlers are wired only after these objects exist, because
 * they read Module and DefaultFilterModule. Filter changes are forwarded to the printing module,
 * and closing is cancelled when the selection presenter will not close its content.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.CadastralPlotSelection;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Lookups;
using System.ComponentModel;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing.CadastralPlot
{
    /// <summary>
    /// Interaction logic for CadastralPlotPrintingForm.xaml
    /// </summary>
    public partial class CadastralPlotPrintingForm : UIForm
    {
        private UIContentPresenter _selectionPresenter;

        /// <summary>
        /// Printing module
        /// </summary>
        public CadastralPlotPrintingModule Module
        {
            get
            {
                // Casts InternalModule, which InitializeModule sets in the constructor; before
                // that step this returns null, and a module of another type throws
                // InvalidCastException.
                return (CadastralPlotPrintingModule)InternalModule;
            }
        }

        /// <summary>
        /// Passing null for both arguments gives a null main format state and a default filter
        /// module built with its parameterless constructor.
        /// </summary>
        public CadastralPlotPrintingForm() : this(null, null)
        {
        }

        public CadastralPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            // The selection form and the module are created after InitializeComponent, because
            // both need the named controls from the XAML.
            xDocumentPrintingButtonsControl.Focus();
            //Selection Form
            SelectedCadastralPlotForm selectedCadastralPlotPrintingForm = InitializeSelectedCadastralPlotPrintingForm(mainFormatState);

            //Module
            InitializeModule(selectedCadastralPlotPrintingForm);

            DefaultDialogHostButton = DialogHostButton.None;
            // When settings are supplied, the filter module is built read-only at the Future
            // context level from them.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.Future, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule();
            }

            //Control Datacontext
            xPrintingChoiceControl.DataContext = Module;

            // The printing module handles PrepareParamChanged raised by this form, so parameter
            // preparation reaches the module without the form knowing its details.
            this.PrepareParamChanged += Module.CadastralPlotSelectionPrintingForm_PrepareParamChanged;

            //Form Closing
            Closing += CadastralPlotPrintingForm_Closing;

            //Init DefaultFilterModule
            InitDefaultFilterModule();
        }

        private void CadastralPlotPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // A false result from CloseAll cancels the close, so the window stays open while the
            // selection content refuses to close.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        private SelectedCadastralPlotForm InitializeSelectedCadastralPlotPrintingForm(MainFormatState mainFormatState)
        {
            // The presenter is kept in a field because the Closing handler later asks it to close
            // the selection form it shows.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            //CadastralPlotSelectionForm
            SelectedCadastralPlotForm selectedCadastralPlotPrintingForm = new SelectedCadastralPlotForm(mainFormatState);
            _selectionPresenter.Show(selectedCadastralPlotPrintingForm);
            return selectedCadastralPlotPrintingForm;
        }
        private void InitializeModule(SelectedCadastralPlotForm selectedCadastralPlotPrintingForm)
        {
            //InternalModule
            InternalModule = new CadastralPlotPrintingModule(selectedCadastralPlotPrintingForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            // This must run after DefaultFilterModule is assigned in the constructor, because it
            // binds the control to that module and subscribes to its events.
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            //Gestion Propriété pour la définition de l'accès des controles

            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;

            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        private void DefaultFilterModule_FilterChanging(object sender, Settings.DefaultFilterSettingsChangingEventArgs e)
        {
            // Only the proposed filter is passed on, so the printing module can react to the new
            // value.
            Module.DefaultFilterChanging(e.ProposedValue);
        }
    }
}
