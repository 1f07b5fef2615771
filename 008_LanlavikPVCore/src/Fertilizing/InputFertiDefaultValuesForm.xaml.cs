using Lanlavik.PV.Core.UIEntityForm;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Saisie des valeurs par défaut des apports d'azote
    /// </summary>
    public partial class InputFertiDefaultValuesForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Module de la liste des default value apport N
        /// </summary>
        public InputFertiDefaultValuesModule Module
        {
            get
            {
                // The cast fails if InternalModule was assigned a module of another type.
                return (InputFertiDefaultValuesModule)InternalModule;
            }
            set
            {
                // Both base fields get the same instance, so the PV-level and generic form logic
                // work with one module; setting only one leaves them out of sync.
                InternalPVModule = value;
                InternalModule = value;
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public InputFertiDefaultValuesForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the module exists before any data load.
            InitializeModule();
        }

        /// <summary>
        /// Initialisation du module
        /// </summary>
        private void InitializeModule()
        {
            Module = new InputFertiDefaultValuesModule();
        }

        /// <summary>
        /// Chargement données de l'écran
        /// </summary>
        /// <returns></returns>
        protected override bool LoadData()
        {
            Module.LoadData();
            // Always reports success; a failure inside Module.LoadData surfaces only as an
            // exception.
            return true;
        }

    }
}
