/*
 * A window for entering cadastral plots that builds an InputCadastralPlotModule, with its business
 * filter, and lets that module do the loading, copying and filtering. The constructor creates the
 * module first and then subscribes to its current items, so each change asks the printing command
 * to refresh. Many import and export controls get this window as their command target, and several
 * are set back to null when the window closes. Two rights checks decide whether text and map
 * display modes are offered and whether the cadastral section field is required.
 */
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.Printing.CadastralPlotSelection;
using System;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public partial class InputCadastralPlotForm : UIEntityForm.UIEntityForm
    {
        #region Module

        /// <summary>
        /// Builds the filter module from default input filter settings and passes it to the new
        /// module, so the module and the filter form from GetBusinessFilterForm share one filter
        /// module.
        /// </summary>
        private void InitializeModule()
        {
            CadastralPlotBusinessFilterModule oBusinessFilterCadastralPlot = new CadastralPlotBusinessFilterModule(new Settings.InputDefaultFilterSettingsModule(null));

            this.Module = new InputCadastralPlotModule(oBusinessFilterCadastralPlot);
        }

        // produce a strongly-typed Module
        public InputCadastralPlotModule Module
        {
            // Casts the base module back to the concrete type, which works as long as values are
            // only stored through the setter below.
            get { return (InputCadastralPlotModule)this.InternalModule; }
            // Stores the module both as the PV module, where map mode is switched on, and as the
            // generic module read by the getter.
            set { this.InternalPVModule = value; this.InternalPVModule.IsModeMapAllowed = true; this.InternalModule = value; }
        }

        #endregion
        
        #region Constructors
        public InputCadastralPlotForm() : base()
        {
            this.InitializeComponent();
            // Must run before the CollectionChanged subscription below, which reads Module and
            // would fail if it were still unset.
            this.InitializeModule();

            this.xImportWizardCadastralPlot.CommandTarget = this;
            this.xImportWizardIsletAction.CommandTarget = this;
            this.xImportWizardFieldAction.CommandTarget = this;
            this.xImportWizardSecondaryObject.CommandTarget = this;
            this.xImportWizardDXFCadastralPlot.CommandTarget = this;
            this.Closed += InputCadastralPlotForm_Closed;
            this.Module.CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;

            // The map mode right is checked for null, so a missing function gives neither display
            // mode.
            Rights.Function mapModeFunction = FunctionManager.Instance.GetFunction("114");
            if (mapModeFunction != null && mapModeFunction.RightType == Rights.RightType.Allowed)
            {
                this.AllowedDisplayDataModes.Add(Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables.Text);
                this.AllowedDisplayDataModes.Add(Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables.Map);
            }

            this.xImportCSVCadastralPlot.CommandTarget = this;
            this.xImportCSVPlotCadastralPlot.CommandTarget = this;
            this.xImportTelepacIsletField_Islet.CommandTarget = this;
            this.xImportSHPIslet.CommandTarget = this;
            this.xImportTelepacIsletField_Field.CommandTarget = this;
            this.xImportSHPField.CommandTarget = this;
            this.xImportAgroEDI.CommandTarget = this;
            this.xImportSHPRPAIslet.CommandTarget = this;
            this.xImportSHPFieldFull.CommandTarget = this;
            this.xImportDXFIslet.CommandTarget = this;
            this.xImportDXFPlot.CommandTarget = this;
            this.xImportGeofoliaPlotAction.CommandTarget = this;

            this.xImportSecondaryObjectSHP.CommandTarget = this;
            this.xImportSecondaryObjectDXF.CommandTarget = this;
            this.xExportSecondaryObjectSHPCadastralPlot.CommandTarget = this;

            this.xImportTelepacUpdatePlot_Plot.CommandTarget = this;
            this.xImportTelepacUpdatePlot_Islet.CommandTarget = this;

            this.xImportWizardELMID.CommandTarget = this;
            this.xImportELMID.CommandTarget = this;

            this.xImportWizardAgateSHP.CommandTarget = this;
            this.xImportWizardGelan.CommandTarget = this;

            // The section field is required only when this right is explicitly NotAllowed; any
            // other right type leaves it optional.
            this.xCadastralPlotSection.IsRequired = FunctionManager.Instance.GetFunction("237").RightType == Rights.RightType.NotAllowed;
        }

        /// <summary>
        /// Refreshes the printing command each time the module's current items are added, removed
        /// or replaced.
        /// </summary>
        private void CurrentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CadastralPlotPrintingCommand.PrintingCommand.Refresh();
        }

        /// <summary>
        /// Clears the command targets when the window closes, so these controls no longer route
        /// commands to it.
        /// </summary>
        private void InputCadastralPlotForm_Closed(object sender, EventArgs e)
        {
            this.xImportWizardCadastralPlot.CommandTarget = null;
            this.xImportWizardIsletAction.CommandTarget = null;
            this.xImportWizardFieldAction.CommandTarget = null;
            this.xImportTelepacIsletField_Islet.CommandTarget = null;
            this.xImportSHPIslet.CommandTarget = null;
            this.xImportTelepacIsletField_Field.CommandTarget = null;
            this.xImportSHPField.CommandTarget = null;
            this.xImportAgroEDI.CommandTarget = null;
            this.xImportSHPRPAIslet.CommandTarget = null;
            this.xImportSHPFieldFull.CommandTarget = null;
            this.xImportDXFIslet.CommandTarget = null;
            this.xImportDXFPlot.CommandTarget = null;
            this.xImportSecondaryObjectSHP.CommandTarget = null;
            this.xImportSecondaryObjectDXF.CommandTarget = null;

            this.xImportTelepacUpdatePlot_Plot.CommandTarget = null;
            this.xImportTelepacUpdatePlot_Islet.CommandTarget = null;

            this.xExportSecondaryObjectSHPCadastralPlot.CommandTarget = null;

            this.xImportWizardELMID.CommandTarget = null;
            this.xImportELMID.CommandTarget = null;

            this.xImportWizardAgateSHP.CommandTarget = null;
            this.xImportWizardGelan.CommandTarget = null;
        }
        #endregion

        protected override BusinessFilter.BusinessFilterForm GetBusinessFilterForm()
        {
            return new CadastralPlotBusinessFilterForm(this.Module.BusinessFilterModule);
        }

        /// <summary>
        /// Loads data through the module, then writes the surface unit symbol into the two column
        /// headers and the two detail labels. The module's result is returned whether or not
        /// loading succeeded.
        /// </summary>
        protected override bool LoadData()
        {
            bool loading = this.Module.LoadData();

            // The unit symbol is passed as an argument to the localized resource string, so each
            // header shows the unit currently set on the module.
            this.xCadastralPlotSurface.Header = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotSurfaceUnit", this.Module.SurfaceLookupUnit.Symbol);
            this.xCadastralPlotMapSurface.Header = ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.CadastralPlotPlanSurfaceUnit", this.Module.SurfaceLookupUnit.Symbol);

            this.xInputCadastralPlotDetailControl.xSurfaceUnit.Text = this.Module.SurfaceLookupUnit.Symbol;
            this.xInputCadastralPlotDetailControl.xMapSurfaceUnit.Text = this.Module.SurfaceLookupUnit.Symbol;

            return loading;
        }

        /// <summary>
        /// Opening the copy dialog is left entirely to the module.
        /// </summary>
        protected override void ShowCopyToCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Module.OpenCopyToModale();
        }

        protected override void CopyToCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {   
            // Enables the copy command only when the module says copying is possible.
            e.CanExecute = Module.CopyToCanbeExecuted();
        }
    }
}
