/*
 * Builds the dialog for printing a plot list from a selection of plots. Construction hosts a
 * SelectedPlotForm in the xSelectedEntitiesContentPresenter area. It then builds a
 * PlotListPrintingModule around that form's module and binds it to the printing choice control. A
 * default filter module is created, read-only when settings are supplied, and bound to the filter
 * control. Its FilterChanging events are relayed to the printing module, host parameter changes go
 * to the module's handler, and closing waits on the hosted content.
 */
namespace Lanlavik.PV.Core.Printing.FieldList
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
    /// Printing form for plot list Document
    /// </summary>
    public partial class PlotListPrintingForm : UIForm
    {
        /// <summary>
        /// Set in InitializeSelectedPlotPrintingForm before the Closing handler is attached, so
        /// that handler never sees it unassigned.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        /// <summary>
        /// Gets a Printing module of Form
        /// </summary>
        public PlotListPrintingModule Module
        {
            // Returns null until InitializeModule has assigned InternalModule, so the
            // constructor's order of steps matters.
            get { return (PlotListPrintingModule)InternalModule; }
        }

        /// <summary>
        /// Instantiates a new instance of PlotList printing form
        /// </summary>
        public PlotListPrintingForm()
            : this(null, null)
        {
        }

        /// <summary>
        /// Instantiates a new instance of PlotList printing form
        /// </summary>
        /// <param name="mainFormatState">Main format state to load</param>
        public PlotListPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();

            // focus on the printing buttons control
            xDocumentPrintingButtonsControl.Focus();

            // Comes before InitializeModule because the printing module needs the selection form's
            // module.
            SelectedPlotForm plotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);

            InitializeModule(plotPrintingForm);

            DefaultDialogHostButton = DialogHostButton.Print;

            // Given settings, the filter module is task-level and ReadOnly; with null, as from the
            // parameterless constructor, the default module is used.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Task, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }

            xPrintingChoiceControl.DataContext = Module;

            // The handler lives on the module, so this subscription needs Module to be non-null
            // already.
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.PlotSelectionPrintingForm_PrepareParamChanged);
            Closing += new System.ComponentModel.CancelEventHandler(PlotListPrintingForm_Closing);

            // Kept last: it binds the control to DefaultFilterModule and subscribes to it, so that
            // property must be set first.
            InitDefaultFilterModule();
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            // Both overrides are forced to read-only on the control regardless of the filter
            // module's own options.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.ReadOnly;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.ReadOnly;

            Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Relays the proposed filter value to the printing module.
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        void PlotListPrintingForm_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When CloseAll returns false the close is cancelled and the dialog stays open.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // The presenter wraps the XAML area that displays the selection form.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedPlotForm plotPrintingForm = null;

            try
            {
                plotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(plotPrintingForm);
            }
            catch
            {
                // The selection form is disposed only when showing it fails; once shown it stays
                // alive and its instance is returned so its module can be reused.
                if (plotPrintingForm != null)
                    plotPrintingForm.Dispose();
                throw;
            }

            return plotPrintingForm;
        }

        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            // The module receives the selection form's module; its constructor also writes the
            // document kind into it.
            InternalModule = new PlotListPrintingModule(selectedPlotPrintingForm.Module);
        }
    }

    /// <summary>
    /// Plot list printing module
    /// </summary>
    public class PlotListPrintingModule : PlotSelectionPrintingModule
    {
        /// <summary>
        ///  Instantiates a PlotListPrintingModule
        /// </summary>
        /// <param name="selectedPlotPrintingModule">Selected plot printing module</param>
        public PlotListPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
            : base()
        {
            // Set before the copy below so that the selection module carries the same PlotList
            // kind; a null argument throws there.
            DocumentKind = DocumentKinds.PlotList;

            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
        }
    }
}
