using System;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map;
using System.Xml.Serialization;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Import.Raster {
    /// <summary>
    /// Logique d'interaction pour WizardImportRasterForm.xaml
    /// </summary>
    public partial class WizardImportRasterForm : Lanlavik.Progiciel.Windows.UIForm {
        /// <summary>
        /// Called before InitializeComponent so the module exists before any visual element or
        /// handler can reach it.
        /// </summary>
        private void InitializeModule(Lanlavik.PV.Core.Map.PVMapEngine mapEngine, Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet lookupSheet) {
            Module = new WizardImportRasterModule(mapEngine, lookupSheet);
        }

        /// <summary>
        /// Obtient ou définit le module associé à cette vue.
        /// </summary>
        /// <value>Module.</value>
        public WizardImportRasterModule Module {
            // The cast assumes the base module is always a WizardImportRasterModule; setting
            // another module type would make this getter throw.
            get { return (WizardImportRasterModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }


        /// <summary>
        /// Constructeur
        /// </summary>
        public WizardImportRasterForm(Lanlavik.PV.Core.Map.PVMapEngine mapEngine, Lanlavik.PV.Common.Map.Config.Sheet.LookupSheet lookupSheet) {
            //définition du module associé à cette vue
            InitializeModule(mapEngine, lookupSheet);

            // Chargement des éléments visuels
            InitializeComponent();

            // Finishing the wizard closes the window, so the wizard is used once per form
            // instance.
            xWizard.Finished += new EventHandler<Lanlavik.Windows.Controls.WizardFinishedRoutedEventArgs>(Wizard_Finished);

            // Starting the module on Loaded rather than in the constructor lets it drive the
            // wizard once the visual tree is built and shown.
            this.Loaded += new System.Windows.RoutedEventHandler(WizardImportRasterForm_Loaded);
        }

        /// <summary>
        /// Action de fin du wizard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Finished(object sender, WizardFinishedRoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// A l'affichage du wizard, démarrage du module
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WizardImportRasterForm_Loaded(object sender, RoutedEventArgs e) {
            // Runs each time Loaded is raised, so reattaching the form to the visual tree would
            // start the module again.
            Module.Start();
        }
    }
}
