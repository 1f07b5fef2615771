/*
 * Builds the average-yield printing window: a plot-selection sub-form is shown in a content
 * presenter, and its module becomes part of an AverageYieldPrintingModule, which sets the
 * AVERAGE_YIELD document kind. The constructor then attaches a default filter module, read-only
 * when settings are supplied, and binds both the printing-choice and filter controls. Proposed
 * filter values and PrepareParamChanged are passed to the module. Closing is cancelled while the
 * hosted selection refuses to close. Module casts InternalModule, so every step after
 * InitializeModule relies on it having already run.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.AverageYield
{
    /// <summary>Logique d'interaction pour averageYieldPrintingForm.xaml</summary>
    public partial class AverageYieldPrintingForm : Lanlavik.Progiciel.Windows.UIForm
    {
        /// <summary>
        /// Created while the sub-form is set up; the Closing handler later asks it to close its
        /// content.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        /// <summary>Le module de la fenêtre</summary>
        public AverageYieldPrintingModule Module
        {
            // Reads InternalModule back as the concrete module type; InitializeModule assigns it
            // in the constructor.
            get { return (AverageYieldPrintingModule)InternalModule; }
        }

        /// <summary>
        /// Constructeur sans arguments. Permet d'initialiser la fenêtre de l'onglet des parcelles et le module de l'impression.
        /// </summary>
        public AverageYieldPrintingForm() : this(null, null) {}

        /// <summary>
        /// Constructeur avec paramètre mainFormatState pour le format state de la grille de la linking.
        /// </summary>
        /// <param name="mainFormatState">Format state de la grille de la linking.</param>
        public AverageYieldPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            // The sub-form must exist first because InitializeModule takes its module.
            SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            InitializeModule(selectedPlotPrintingForm);

            this.DefaultDialogHostButton = DialogHostButton.Validate;

            // With settings, the filter is shown read-only at document level; without them, the
            // parameterless path gets a default module.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Document, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }

            xPrintingChoiceControl.DataContext = Module;

            // Relies on Module already being assigned above.
            this.PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;
            this.Closing += AverageYieldPrintingForm_Closing;

            // Kept last because it binds and subscribes to the DefaultFilterModule assigned just
            // above.
            InitDefaultFilterModule();
        }

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = Lanlavik.Rights.RightType.Forbidden;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Lanlavik.Rights.RightType.Forbidden;
            Module.DefaultFilterModule.FilterChanging += new System.EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Only ProposedValue reaches the module; nothing else from the event arguments is
            // used.
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        // Dans le cas où les parcelles sont ouvertes, elles doivent être fermées.
        private void AverageYieldPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A false result from CloseAll cancels the close and the window stays open.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // Set before the try, so the field holds a presenter even when the sub-form fails to
            // build.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedPlotForm selectedPlotPrintingForm = null;
            try
            {
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingForm);
            }
            catch
            {
                // Null if SelectedPlotForm's constructor threw; otherwise Show threw, so the
                // created sub-form is disposed before the original exception is rethrown.
                if (selectedPlotPrintingForm != null)
                {
                    selectedPlotPrintingForm.Dispose();
                }
                throw;
            }
            return selectedPlotPrintingForm;
        }

        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm)
        {
            // The new module sets AVERAGE_YIELD on the sub-form's module as well.
            this.InternalModule = new AverageYieldPrintingModule(selectedPlotPrintingForm.Module);
        }
    }
}
