/*
 * Builds the phyto diary printing dialog. It hosts a plot selection form in a content presenter,
 * creates a PhytoDiaryPrintingModule around that form's module, and attaches a default filter
 * settings module that the filter control binds to. mainFormatState and defaultFilterSettings flow
 * into the plot selection form. When settings are given, they also flow into a read-only filter
 * module. Filter changes raised by the filter module go through DefaultFilterModule_FilterChanging
 * to Module.DefaultFilterChanging. Closing is cancelled when the presenter cannot close its hosted
 * content.
 */
#region Using
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Progiciel.Windows;
#endregion

namespace Lanlavik.PV.Core.Printing.PhytoDiary
{
    /// <summary>
    /// Logique d'interaction pour PhytoDiaryPrintingForm.xaml
    /// </summary>
    public partial class PhytoDiaryPrintingForm : UIForm
    {
        /// <summary>
        /// Holds the hosted plot selection form. It is set before the module exists and consulted
        /// on Closing.
        /// </summary>
        UIContentPresenter _selectionPresenter;
        public PhytoDiaryPrintingModule Module
        {
            get
            {
                return (PhytoDiaryPrintingModule)this.InternalModule;
            }
        }

        /// <summary>
        /// Passes null for both arguments, which takes the branch using the filter module's
        /// parameterless constructor.
        /// </summary>
        public PhytoDiaryPrintingForm()
            : this(null, null)
        { }

        public PhytoDiaryPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            this.InitializeComponent();
            this.xDocumentPrintingButtonsControl.Focus();
            var plotSelectionPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            // Must follow the plot form's creation, because the module is built from that form's
            // module.
            InitializeModule(plotSelectionPrintingForm);
            this.DefaultDialogHostButton = DialogHostButton.None;
            // With settings, the filter module is built at plot context level from those settings
            // in ReadOnly mode. Without settings, it is built with no arguments.
            if (defaultFilterSettings != null)
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(Lanlavik.PV.Common.Settings.PVContextLevel.Plot, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            else
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            // Binds to Module, so it must come after InitializeModule.
            xPrintingChoiceControl.DataContext = this.Module;
            this.PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.PlotSelectionPrintingForm_PrepareParamChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(PhytoDiaryPrintingForm_Closing);
            // Runs last because it binds to and subscribes on DefaultFilterModule, which is
            // assigned just above.
            InitDefaultFilterModule();
        }


        #region Event
        private void PhytoDiaryPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When CloseAll returns false, the dialog is kept open.
            e.Cancel = !_selectionPresenter.CloseAll();
        }
        #endregion
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            _selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);
            SelectedPlotForm plotSelectionPrintingForm = null;
            // If the SelectedPlotForm constructor throws, the variable is still null and nothing
            // is disposed. If Show throws, the built form is disposed before the exception is
            // rethrown.
            try
            {
                plotSelectionPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(plotSelectionPrintingForm);
            }
            catch
            {
                if (plotSelectionPrintingForm != null)
                    plotSelectionPrintingForm.Dispose();
                throw;
            }

            return plotSelectionPrintingForm;
        }
        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            // Links the diary module to the plot form's module, so they share selection state.
            this.InternalModule = new PhytoDiaryPrintingModule(selectedPlotPrintingForm.Module);
        }
        #region DefaultFilter
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            // Both override right types on the filter control are set to
            // NotConfiguratedButAuthorized.
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.NotConfiguratedButAuthorized;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.NotConfiguratedButAuthorized;
            Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
        }

        void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Passes only the proposed filter value on to the module.
            Module.DefaultFilterChanging(e.ProposedValue);
        }
        #endregion
    }
}
