using System.ComponentModel;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Progiciel.Windows.Host;

namespace Lanlavik.PV.Core.Printing.AverageLivestock
{
    /// <summary>
    /// formulaire d'impression d'éditions
    /// </summary>
    public partial class AverageLivestockPrintingForm
    {
        #region Fields

        /// <summary>
        /// Emplacement UI pour le formulaire des entités choisies
        /// </summary>
        private UIContentPresenter _selectionPresenter;

        #endregion

        #region Properties

        /// <summary>
        /// le module associé
        /// </summary>
        public new AverageLivestockPrintingModule Module => (AverageLivestockPrintingModule) InternalModule;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur du formulaire d'impression d'éditions
        /// </summary>
        public AverageLivestockPrintingForm() : this(null)
        {
        }

        /// <summary>
        /// Constructeur du formulaire d'impression d'éditions
        /// </summary>
        /// <param name="defaultFilterSettings">paramètres par défaut à afficher</param>
        public AverageLivestockPrintingForm(DefaultFilterSettings defaultFilterSettings)
        {
            // The named controls used below exist only after this call, so it must stay first.
            InitializeComponent();

            // Permet d'avoir le focus au chargement du formulaire avant que la préselection de l'exploitation soit terminée
            xDocumentPrintingButtonsControl.Focus();

            //création des formulaires contenu

            //formulaire des exploitations choisies
            SelectedFarmForm selectedFarmForm = InitializeSelectedFarmPrintingForm();

            // Initialisation du module principal avec les services spécifiés
            InitializeModule(selectedFarmForm);

            // valeur par défaut du bouton de la barre des tâche
            DefaultDialogHostButton = DialogHostButton.Close;

            // A supplied filter fixes the defaults at sector level and shows them read-only;
            // without one the module starts from no context and stays editable.
            if (defaultFilterSettings != null)
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(PVContextLevel.Sector, defaultFilterSettings, 
                    UIModuleBaseOptions.ReadOnly);
            }
            else
            {
                Module.DefaultFilterModule = new InputDefaultFilterSettingsModule(null);
            }

            // Set after DefaultFilterModule is assigned, so the printing choice binds to a module
            // that already holds its filter module.
            xPrintingChoiceControl.DataContext = Module;

            //évènement associés
            PrepareParamChanged += Module.FarmSelectionPrintingForm_PrepareParamChanged;
            // Closing is cancelled whenever the selection presenter refuses to close its content.
            Closing += AverageLivestockPrintingForm_Closing;

            // Affectation du module au formulaire 
            InitDefaultFilterModule();
        }

        #endregion // Constructors

        #region Events

        /// <summary>
        /// Lets the hosted selection form veto the close, for example while it still holds unsaved
        /// input.
        /// </summary>
        private void AverageLivestockPrintingForm_Closing(object sender, CancelEventArgs e)
        {
            // CloseAll returning false keeps the form open; _selectionPresenter is always set by
            // the constructor before this handler is attached.
            e.Cancel = !_selectionPresenter.CloseAll();
        }

        #endregion // Events

        #region Privates Methods

        /// <summary>
        /// Initialiser le formulaire des exploitations choisies (contenu)
        /// </summary>
        /// <returns>contenu du formulaire initialisé</returns>
        private SelectedFarmForm InitializeSelectedFarmPrintingForm()
        {
            // Must run before InitializeModule, because the main module is built from the module
            // of the form shown here.
            _selectionPresenter = new UIContentPresenter(xSelectedEntitiesContentPresenter);

            SelectedFarmForm selectedFarmPrintingForm = new SelectedFarmForm();
            // The selection form is shown before its module is handed over, so both the tab and
            // the printing module use the same instance.
            _selectionPresenter.Show(selectedFarmPrintingForm);
            return selectedFarmPrintingForm;
        }

        /// <summary>
        /// Initialiser le module principal du formulaire d'impression
        /// </summary>
        /// <param name="selectedFarmPrintingForm">Contenu de l'onglet 'exploitations/élevages'</param>
        private void InitializeModule(SelectedFarmForm selectedFarmPrintingForm)
        {
            // InternalModule is what the Module property casts, so Module is unusable until this
            // line has run.
            InternalModule = new AverageLivestockPrintingModule(selectedFarmPrintingForm.Module);
        }

        /// <summary>
        /// Initialisation du du module des filtres par défaut
        /// </summary>
        private void InitDefaultFilterModule()
        {            
            // Affectation du module au contenu des paramètres par défaut
            xDefaultFilterSettingsControl.DataContext = Module.DefaultFilterModule;

            // Surcharge des données affichées dans les paramètres par défaut
            xDefaultFilterSettingsControl.CompaniesOverrideRightType = RightType.NoRight;
            // Companies and farm groups are hidden from the default filter panel whatever the
            // user's rights are.
            xDefaultFilterSettingsControl.FarmsGroupOverrideRightType = RightType.NoRight;

            // Subscribed only after DataContext is set, so the module hears every change proposed
            // through the panel.
            Module.DefaultFilterModule.FilterChanging += DefaultFilterModule_FilterChanging;
        }

        /// <summary>
        /// Changement en cours des paramètres par défaut
        /// </summary>
        /// <param name="sender">Emetteur de l'évènement</param>
        /// <param name="e">Paramètres de l'évènement</param>
        private void DefaultFilterModule_FilterChanging(object sender, DefaultFilterSettingsChangingEventArgs e)
        {
            // Passes the proposed value, not the committed one, so the module can react before the
            // filter is applied.
            Module.DefaultFilterChanging(e.ProposedValue);
        } // DefaultFilterModule_FilterChanging

        #endregion
    } // AverageLivestockPrintingForm
}
