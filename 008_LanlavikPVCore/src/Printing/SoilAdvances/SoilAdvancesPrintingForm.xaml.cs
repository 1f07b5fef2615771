/*
 * Builds the soil-advance print dialog. The constructor shows a plot selection form inside a
 * presenter and builds the print module from that form's module and the economic ending date. It
 * then loads the global default filter, cuts it down to one farm and wraps it in a read-only
 * filter module, which InitDefaultFilterModule binds to the filter control. The Module property
 * only returns a value once InitializeModule has stored the module, so every step that uses Module
 * comes after it. Closing the dialog is cancelled while the presenter refuses to close its
 * content.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.SpreadingUnitList;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows;
using ServiceModelHelper = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Settings.ISettingsService>;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.SoilAdvances
{
    /// <summary>
    /// Formulaire d'impression des état d'avancement des sols
    /// </summary>
    public partial class SoilAdvancesPrintingForm : UIForm
    {
        /// <summary>
        /// Set by InitializeSelectedPlotPrintingForm and read again by the Closing handler.
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        public new SoilAdvancesPrintingModule Module
        {
            // Returns null until InitializeModule has assigned InternalModule.
            get { return (SoilAdvancesPrintingModule)base.InternalModule; }
        }

        public SoilAdvancesPrintingForm() : this(default(MainFormatState), default(DefaultFilterSettings), null)
        {
        }

        public SoilAdvancesPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings,
            DateTime? economicEndingDate)
        {
            this.InitializeComponent();

            xDocumentPrintingButtonsControl.Focus();

            //Initialisation du formulaire avec les paramètres
            SelectedPlotForm selectedPlotPrintingForm = InitializeSelectedPlotPrintingForm(mainFormatState, defaultFilterSettings);
            // Has to follow the plot form's creation because the module is built from that form's
            // Module. Every later use of Module depends on this call.
            InitializeModule(selectedPlotPrintingForm, economicEndingDate);

            DefaultDialogHostButton = DialogHostButton.OKButton;

            // L'utilisateur peut modifier le filtre qui lui a été passé. Il peut donc contenir plusieurs fermes. L'impression d'un état
            // d'avancement des sols ne peut pas se faire sur plusieurs fermes. Il faut modifier le filtre comme il se doit.
            Lanlavik.Data.BusinessResult businessResult;
            DefaultFilterSettings Filter = ServiceModelHelper.Instance.LoadDefaultFilter(PVContextLevel.GlobalFilter, out businessResult);
            Module.CheckBusinessResult(businessResult);
            // For example, a filter holding farms [A, B, C] becomes [A]. A filter with zero or one
            // farm is kept unchanged.
            if (Filter.FarmIds.Count > 1)
            {
                Filter.FarmIds = new System.Collections.Generic.List<Guid>() { Filter.FarmIds[0] };
            }

            // Crée le module du filtre dans son état courant.
            Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.GlobalFilter, Filter,
                new Lanlavik.Windows.Data.UIModuleOption[] { Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly });

            xPrintingChoiceControl.DataContext = Module;
            // Parameter changes on the dialog go straight to the module's handler rather than to a
            // handler on this form.
            base.PrepareParamChanged += Module.PlotSelectionPrintingForm_PrepareParamChanged;
            base.Closing += SoilAdvancesPrintingForm_Closing;

            // Runs only after the module, its filter module and the printing choice binding have
            // all been set.
            Module.SubscribeEvents();
            InitDefaultFilterModule();
        }

        /// <summary>
        /// Binds the filter control to the read-only filter module built in the constructor. It
        /// sets the company, farm group and harvest year override rights to None and limits the
        /// farm lookup to a single selection, matching the one-farm filter.
        /// </summary>
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.None;
            xDefaultFilterSettingsControl.HarvestYearOverrideRightType = RightType.None;

            xDefaultFilterSettingsControl.FarmsSelectionMode = Lanlavik.Windows.Controls.LookupSelectionMode.SingleSelection;

        }

        private void SoilAdvancesPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // Cancels the close when CloseAll returns false, so the dialog stays open while the
            // hosted selection content does not close.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        // Initialise la zone de sélection des parcelles
        private SelectedPlotForm InitializeSelectedPlotPrintingForm(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // The presenter wraps the selected-entities content element and is kept in the field
            // for the Closing handler.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedPlotForm selectedPlotPrintingForm = null;
            try
            {
                selectedPlotPrintingForm = new SelectedPlotForm(mainFormatState, defaultFilterSettings);
                _selectionPresenter.Show(selectedPlotPrintingForm);
            }
            catch
            {
                // The plot form is disposed only when showing it fails.
                if (selectedPlotPrintingForm != null)
                {
                    selectedPlotPrintingForm.Dispose();
                }
                // The rethrow lets the original exception escape the constructor, so no module is
                // ever built.
                throw;
            }
            return selectedPlotPrintingForm;
        }

        // Initialise le module d'impression de l'état d'avancement des sols
        private void InitializeModule(SelectedPlotForm selectedPlotPrintingForm, DateTime? economicEndingDate)
        {
            // Both the selection module and the date go to the module constructor, and the Module
            // property casts this value back.
            base.InternalModule = new SoilAdvancesPrintingModule(selectedPlotPrintingForm.Module, economicEndingDate);
        }
    }
}
