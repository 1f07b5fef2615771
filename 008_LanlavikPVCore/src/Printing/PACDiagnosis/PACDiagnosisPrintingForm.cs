using System.ComponentModel;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Printing.PACDiagnosis
{
    #region class PACDiagnosisPrintingForm

    /// <summary>
    /// Interface graphique d'édition du diagnostic PAC
    /// </summary>
    public partial class PACDiagnosisPrintingForm : UIForm
    {
        #region Properties

        public new PACDiagnosisPrintingModule Module => (PACDiagnosisPrintingModule)InternalModule;

        #endregion
        #region private fields

        private UIContentPresenter _selectionPresenter;

        #endregion
        #region ctor

        public PACDiagnosisPrintingForm()
            : this(null)
        {
        }

        /// <summary>
        /// When settings are passed in, the filters are shown read-only; otherwise the module loads
        /// its own defaults for editing.
        /// </summary>
        public PACDiagnosisPrintingForm(DefaultFilterSettings defaultFilterSettings)
        {
            InitializeComponent();
            xDocumentPrintingButtonsControl.Focus();

            // initialise les composants fenetre des ilots/batiments
            SelectedFarmForm selectedFarmForm = InitializeSelectedFarmPrintingForm();

            // initialise le module
            InitializeModule(selectedFarmForm);

            this.DefaultDialogHostButton = DialogHostButton.Ok;

            if(defaultFilterSettings != null)
            {
                // Paramètre de filtre par défaut en lecture seulement pour l'interface principal
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Domain, defaultFilterSettings, UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                // Chargement des paramètres de filtre par défaut
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule();
            }

            this.xPrintingChoiceControl.DataContext = this.Module;

            // Evenement sur la prévisualisation / impression
            this.PrepareParamChanged += this.Module.FarmSelectionPrintingForm_PrepareParamChanged;
            // Closing is cancelled when the selection presenter refuses to close its content.
            this.Closing += PACDiagnosisPrintingForm_Closing;
            InitDefaultFilterModule();
        }

        void PACDiagnosisPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        #endregion
        #region private methods

        /// <summary>
        /// Initialise l'interface de sélection des îlots
        /// </summary>
        private SelectedFarmForm InitializeSelectedFarmPrintingForm()
        {
            _selectionPresenter = new UIContentPresenter(this.xSelectedEntitiesContentPresenter);
            SelectedFarmForm selectedFarmForm = new SelectedFarmForm();
            _selectionPresenter.Show(selectedFarmForm);

            return selectedFarmForm;
        }

        /// <summary>
        /// Initialise les informations du module
        /// </summary>
        private void InitializeModule(SelectedFarmForm selectedFarmForm)
        {
            // module courant
            this.InternalModule = new PACDiagnosisPrintingModule(selectedFarmForm.Module);
        }

        #region Filtre par défaut

        private void InitDefaultFilterModule()
        {
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            // Ne peut pas modifier les paramètres si l'utilisateur ne peut pas les modifier
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.ReadOnly;
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.ReadOnly;
            // Proposed filter changes go to the module before they apply, so it can react to the
            // new value.
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            Module.DefaultFilterChanging(e.ProposedValue);
        }

        #endregion

        #endregion
    }
    #endregion

    #region class PACDiagnosisPrintingModule

    /// <summary>
    /// Module de l'édition du diagnostic PAC
    /// </summary>
    public class PACDiagnosisPrintingModule : FarmSelectionPrintingModule
    {
        public PACDiagnosisPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
        {
            DocumentKind = DocumentKinds.PACDiagnosis;

            // Génère les rapports pour ce type de document
            selectedFarmPrintingModule.DocumentKind = DocumentKind;

            SelectedFarmPrintingModule = selectedFarmPrintingModule;
        }
    }
    #endregion
}
