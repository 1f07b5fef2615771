/*
 * Builds the dialog that prints plot traceability reports. The constructor shows a plot-selection
 * subform in a content presenter and wraps that subform's module in a
 * PlotTraceabilityReportPrintingModule, which becomes the form's module. It then attaches a
 * default filter module and binds the printing-choice and filter controls. Parameter changes from
 * the form and filter changes from the filter module are both forwarded to the printing module.
 * The form refuses to close while the presenter cannot close its content.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using System.ComponentModel;

namespace Lanlavik.PV.Core.Printing.FieldTraceabilityReport
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents the plot traceability report printing form
    /// </summary>
    public partial class PlotTraceabilityReportPrintingForm
        : UIForm
    {
        #region Properties And fields
        /// <summary>
        /// Get the module
        /// </summary>
        public PlotTraceabilityReportPrintingModule Module
        {
            get
            {
                // This cast is null until InitializeModule assigns InternalModule, so every
                // constructor step that uses Module must come after that call; a module of another
                // type would throw InvalidCastException.
                return (PlotTraceabilityReportPrintingModule)this.InternalModule;
            }
        }

        /// <summary>
        /// The content presenter
        /// </summary>
        private UIContentPresenter _selectionPresenter;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public PlotTraceabilityReportPrintingForm()
            : this(null, null)
        {

        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainFormatState">Contextual element</param>
        /// <param name="defaultFilterSettings">The filter settings</param>
        public PlotTraceabilityReportPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
            : base()
        {
            InitializeComponent();
            // Focus is requested right after the controls exist, before any subform is shown.
            this.xDocumentPrintingButtonsControl.Focus();

            // This must run before InitializeModule, because the printing module is built from
            // this subform's Module; it also creates _selectionPresenter, which the Closing
            // handler calls.
            SelectedPlotForm selectedPlotPrintingForm = this.InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            this.InitializeModule(selectedPlotPrintingForm);

            this.DefaultDialogHostButton = Lanlavik.Windows.Host.DialogHostButton.OkButton;

            // Non-null settings give a Farm-level filter module built with the ReadOnly option.
            // Null, as passed by the parameterless constructor, gives a module created with no
            // arguments.
            if (defaultFilterSettings != null)
                this.Module.DefaultFilterModule = new Lanlavik.PV.Core.Settings.InputDefaultFilterSettingsModule(Common.Settings.PVContextLevel.Farm, defaultFilterSettings, Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly);
            else
                this.Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();

            this.xPrintingChoiceControl.DataContext = this.Module;

            // The handler belongs to Module, so this subscription only works after
            // InitializeModule has set it.
            this.PrepareParamChanged += new EventHandler<Lanlavik.Windows.ParamChangeEventArgs>(this.Module.PlotSelectionPrintingForm_PrepareParamChanged);
            this.Closing += new CancelEventHandler(PlotTraceabilityReportPrintingForm_Closing);
            // This runs last because it reads DefaultFilterModule, assigned just above, and
            // subscribes to its FilterChanging event.
            this.InitDefaultFilterModule();
        }
        #endregion

        /// <summary>
        /// Forbid closing
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void PlotTraceabilityReportPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //on force la fermeture des présenters
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        #region Privates Methods
        /// <summary>
        /// Initialize the Special printing form
        /// </summary>
        /// <returns>The special printing form created</returns>
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedPlotForm selectedPlotPrintingForm = null;
            SelectedPlotForm result = null;
            // On success the local is cleared, so the finally block skips disposal and the form
            // stays alive in the presenter. If Show throws, the form is disposed and the exception
            // propagates, so null is never returned.
            try
            {
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingForm);
                result = selectedPlotPrintingForm;
                selectedPlotPrintingForm = null;
            }
            finally
            {
                if (null != selectedPlotPrintingForm)
                {
                    selectedPlotPrintingForm.Dispose();
                }
            }

            return result;
        }
        /// <summary>
        /// Initialize the module
        /// </summary>
        /// <param name="selectedPlotPrintingForm">The selected plot printing form</param> 
		private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
		{
			// The subform's module is passed in, and the new printing module stamps its
			// DocumentKind onto it.
			this.InternalModule = new PlotTraceabilityReportPrintingModule(selectedPlotPrintingForm.Module);
		}

        #region DefaultFilter

        /// <summary>
        /// Initialize the default filter module
        /// </summary>
        private void InitDefaultFilterModule()
        {
            this.xDefaultFilterSettingsControl.DataContext = this.Module.DefaultFilterModule;
            // Company and farm-group choices in the filter control are forced read-only, whatever
            // options the filter module was built with.
            this.xDefaultFilterSettingsControl.CompaniesOverrideRightType = Rights.RightType.ReadOnly;
            this.xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Rights.RightType.ReadOnly;
            this.Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(this.DefaultFilterModule_FilterChanging);
        }

        /// <summary>
        /// Détection de changement d'une DefaultFilter
        /// </summary>
        /// <param name="sender">Qui a envoyé</param>
        /// <param name="e">Les données</param>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Only the proposed value is passed on to the printing module; the event args are not
            // modified here.
            this.Module.DefaultFilterChanging(e.ProposedValue);
        }

        #endregion
        #endregion
    }
}
