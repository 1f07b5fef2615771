using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Windows;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Logique d'interaction pour InputSheetBusinessKindForm.xaml
    /// </summary>
    public partial class InputSheetBusinessKindForm : UIEntityForm.UIEntityForm
    {
        /// <summary>
        /// Initialise un nouveau module de type InputSheetBusinessKindModule.
        /// </summary>
        private void InitializeModule()
        {
            // The module is built through UIModuleFactory, not with new, and it is built in the
            // constructor after InitializeComponent.
            this.Module = UIModuleFactory.CreateModule<InputSheetBusinessKindModule>();
        }

        /// <summary>
        /// Obtient ou d&#233;fini le module de l'interface utilisateur courante.
        /// </summary>
        public InputSheetBusinessKindModule Module
        {
            get
            {
                return (InputSheetBusinessKindModule)this.InternalModule;
            }
            set
            {
                // Both base fields are set from the same value, because the getter reads
                // InternalModule and the setter also writes InternalPVModule; setting only one
                // would leave them pointing at different modules.
                this.InternalPVModule = value;
                this.InternalModule = value;
            }
        }

        /// <summary>
        /// Initialise une nouvelle instance d'InputSheetBusinessKindForm.
        /// </summary>
        public InputSheetBusinessKindForm()
        {
            InitializeComponent();
            InitializeModule();
        }
        /// <summary>
        ///   Logique d'obtention des données.
        /// </summary>
        /// <return>Retourne vrai si le chargement s'est déroulé normalement.</return>
        protected override bool LoadData()
        {
            // Loading is left entirely to the module; its result tells the base form whether
            // loading went normally.
            return this.Module.LoadData();
        }
    }
}
