using System.Windows;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Interaction logic for InputDocumentCategoryForm.xaml
    /// </summary>
    public partial class InputDocumentCategoryForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Initialisation de Module.
        /// </summary>
        private void InitializeModule()
        {
            // Initialise le module
            Module = new InputDocumentCategoryModule();
        }

        /// <summary>
        /// Obtient ou définit le module.
        /// </summary>
        public InputDocumentCategoryModule Module
        {
            // InternalModule holds the same instance set below, so this cast holds as long as
            // assignment goes through this setter.
            get => (InputDocumentCategoryModule)InternalModule;
            set
            {
                // Both base fields must point at the same module; setting only one would leave the
                // form using two different modules.
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        public InputDocumentCategoryForm()
        {
            InitializeComponent();
            // The module is created after the XAML components exist.
            InitializeModule();
        }

        /// <summary>
        /// Appel les méthodes nécessaire au chargement des données.
        /// </summary>
        /// <returns>true si les données ont pu être chargées, false sinon.</returns>
        protected override bool LoadData()
        {
            Module.LoadData();

            // Always reports success; failures inside Module.LoadData are not reflected here.
            return true;
        }

        /// <summary>
        /// Evenemnt déclanché lors de la la pression any keyDown.
        /// </summary>
        /// <param name="e">Arguments de l'événement.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // F7 is swallowed here so the base form does not act on it; other keys bypass the base
            // handler because it is never called.
            if (e.Key == Key.F7)
            {
                e.Handled = true;
            }
        }
    }
}
