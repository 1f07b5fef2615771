using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using System;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Printing.EffluentStock
{
    /// <summary>Logique d'interaction pour EffluentStockPrintingForm.xaml</summary>
    public partial class EffluentStockPrintingForm : UIForm
    {
        /// <summary>Présentateur du formulaire de la liste des exploitations sélectionnées.</summary>
        private UIContentPresenter _selectionPresenter;
        /// <summary>Module d'impression du stock d'effluents.</summary>
        public EffluentStockPrintingModule Module { get { return (EffluentStockPrintingModule)InternalModule; } }

        /// <summary>Nouvelle instance de la boîte de dialogue d'impression du stock d'effluents.</summary>
        public EffluentStockPrintingForm() : this(null) { }

        /// <summary>Nouvelle instance de la boîte de dialogue d'impression du stock d'effluents.</summary>
        public EffluentStockPrintingForm(DefaultFilterSettings defaultFilterSettings)
        {
            // Builds the named XAML elements; every step below reads them, so it stays first.
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();
            // The selection form is built before the module because the module's constructor takes
            // the selection form's own module.
            SelectedFarmForm plottingDoneSelectionForm = InitializeSelectedFarmPrintingForm();
            InitializeModule(plottingDoneSelectionForm);

            // The module must exist before this line: Module casts InternalModule, and the filter
            // module is assigned onto it.
            DefaultDialogHostButton = DialogHostButton.Cancel;
            // With filters passed in, the filter module is fixed to the farm level and read-only;
            // with none, it is built from null and left editable.
            if (defaultFilterSettings != null)
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Exploitation, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            else
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);

            xPrintingChoiceControl.DataContext = this.Module;
            // Parameter preparation goes to the module's farm-selection handler.
            PrepareParamChanged += new EventHandler<ParamChangeEventArgs>(Module.FarmSelectionPrintingForm_PrepareParamChanged);
            Closing += new System.ComponentModel.CancelEventHandler(EffluentStockPrintingForm_Closing);
            // Runs last because it binds the control to the filter module set just above.
            InitDefaultFilterModule();
        }

        private void EffluentStockPrintingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window stays open when the selection presenter refuses to close what it shows.
            e.Cancel = !_selectionPresenter.CloseAll();
        }


        /// <summary>Initialise la fenêtre du choix des exploitations.</summary>
        /// <returns>fenêtre du choix des exploitations</returns>
        private SelectedFarmForm InitializeSelectedFarmPrintingForm()
        {
            // The presenter is stored in a field so the Closing handler can close what it hosts.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);
            SelectedFarmForm selectedFarmPrintingForm = new SelectedFarmForm();
            _selectionPresenter.Show(selectedFarmPrintingForm);
            return selectedFarmPrintingForm;
        }

        /// <summary>Initialise le Module du stock d'effluents.</summary>
        /// <param name="selectedFarmPrintingForm">Formulaire de la liste des exploitations sélectionnées.</param>
        private void InitializeModule(SelectedFarmForm selectedFarmPrintingForm)
        {
            InternalModule = new EffluentStockPrintingModule(selectedFarmPrintingForm.Module);
        }

        /// <summary>Permet d'initialiser le module de filtres.</summary>
        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = Rights.RightType.NoRight;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = Rights.RightType.NoRight;
            Module.DefaultFilterModule.FilterChanging += new EventHandler<DefaultFilterSettingsChangingEventArgs>(DefaultFilterModule_FilterChanging);
        }

        /// <summary>Validation avec les attentes de filtres valides arrivant du module de filtres</summary>
        /// <param name="sender"></param>
        /// <param name="e">les attentes de valeurs de filtres</param>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Each proposed filter value goes to the module before it is applied.
            this.Module.DefaultFilterChanging(e.ProposedValue);
        }
    }
}
