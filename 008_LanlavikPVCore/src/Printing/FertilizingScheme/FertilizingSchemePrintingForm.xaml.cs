/*
 * Builds the dialog for printing a fertilizing scheme over a selection of plots. The constructor
 * first hosts a SelectedPlotForm in the xSelectedEntitiesContentPresenter area. It then wraps that
 * form's module in a FertilizingSchemePrintingModule, which becomes InternalModule and the data
 * context of the printing choice control. A default filter module is bound to the filter control,
 * and its FilterChanging notifications are forwarded to the printing module. Host parameter
 * changes go to the module's PrepareParamChanged handler, and closing is cancelled unless the
 * hosted selection content agrees to close.
 */
namespace Lanlavik.PV.Core.Printing.FertilizingScheme
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Reflection;
    using Lanlavik.Data;
    using Lanlavik.PV.Core;
    using Lanlavik.Progiciel;
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Progiciel.Windows.Host;
    using Lanlavik.Rights;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Host;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Engine.Printing;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Common.Settings;

    /// <summary>
    /// Printing form for fertilizing scheme Document
    /// </summary>
    public partial class FertilizingSchemePrintingForm : UIForm
    {
        /// <summary>
        /// Assigned during construction by InitializeSelectedPlotPrintingForm; the Closing handler
        /// relies on it being set.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        /// <summary>
        /// Gets a Printing module of Form
        /// </summary>
        public FertilizingSchemePrintingModule Module
        {
            // Casts InternalModule, which InitializeModule assigns; before that call this returns
            // null, so any use of Module must come after it.
            get { return (FertilizingSchemePrintingModule)InternalModule; }
        }

        /// <summary>
        /// Instantiates a new instance of FertilizingScheme printing form
        /// </summary>
        public FertilizingSchemePrintingForm()
            : this(null, null)
        {
        }

        /// <summary>
        /// Instantiates a new instance of FertilizingScheme printing form
        /// </summary>
        /// <param name="mainFormatState">Main format state to load</param>
        public FertilizingSchemePrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();

            // focus on the printing buttons control
            xDocumentPrintingButtonsControl.Focus();

            // The selection form must exist first, because the printing module is built around
            // that form's own module.
            SelectedPlotForm plotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);

            InitializeModule(plotPrintingForm);

            DefaultDialogHostButton = DialogHostButton.Print;

            // When settings are passed in, the filter module opens at task level with the ReadOnly
            // option; the parameterless constructor passes null and gets the default module.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Task, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }

            xPrintingChoiceControl.DataContext = Module;

            // Wired only once Module exists, so parameter changes are handled by the module rather
            // than the form.
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.PlotSelectionPrintingForm_PrepareParamChanged);
            Closing += new System.ComponentModel.CancelEventHandler(FertilizingSchemePrintingForm_Closing);

            // Must run after DefaultFilterModule is assigned above, because it binds to that
            // module and subscribes to its event.
            InitDefaultFilterModule();
        }



        void FertilizingSchemePrintingForm_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel is set when CloseAll reports false, which keeps the dialog open; true lets it
            // close.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // Wraps the XAML content area so the selection form can be shown there and later
            // closed by the Closing handler.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedPlotForm plotPrintingForm = null;

            try
            {
                plotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(plotPrintingForm);
            }
            catch
            {
                // The selection form is disposed when showing it fails; otherwise it stays alive
                // and its instance is returned so its module can be reused.
                if (plotPrintingForm != null)
                    plotPrintingForm.Dispose();
                throw;
            }

            return plotPrintingForm;
        }

        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            // Passes the selection form's module to the new printing module, whose constructor
            // stamps the document kind onto it.
            InternalModule = new FertilizingSchemePrintingModule(selectedPlotPrintingForm.Module);
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            // Company and farm group overrides are forced to read-only on the control, whichever
            // options the filter module was created with.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.ReadOnly;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.ReadOnly;

            // Each FilterChanging notification hands its ProposedValue to
            // Module.DefaultFilterChanging.
            Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }
    }
    /// <summary>
    /// Fertilizing scheme printing module
    /// </summary>
    public class FertilizingSchemePrintingModule : PlotSelectionPrintingModule
    {
        /// <summary>
        ///  Instantiates a FertilizingSchemePrintingModule
        /// </summary>
        /// <param name="selectedPlotPrintingModule">Selected plot printing module</param>
        public FertilizingSchemePrintingModule(SelectedPlotModule selectedPlotPrintingModule)
            : base()
        {
            // The kind is set here first and then copied to the selection module, so both describe
            // the same document; a null argument throws at that copy.
            DocumentKind = DocumentKinds.FertilizingScheme;

            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
        }
    }

}
