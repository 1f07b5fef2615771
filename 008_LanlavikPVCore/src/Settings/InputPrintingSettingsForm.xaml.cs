using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// InputPrintingSettingsForm -- Formulaire de saisie des paramètres d'impression utilisateur.
    /// </summary>
    public partial class InputPrintingSettingsForm : Progiciel.Windows.UIForm
    {
        void InitializeModule()
        {
            // Created through the factory; its constructor loads the printing settings from the
            // service.
            this.InternalModule = UIModuleFactory.CreateModule<InputPrintingSettingsModule>();
        }

        /// <summary>
        /// Module
        /// </summary>
        public InputPrintingSettingsModule Module
        {
            // Read only; the setter is absent because the module is fixed at creation.
            get { return (InputPrintingSettingsModule)(this.InternalModule); }
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputPrintingSettingsForm"/>.
        /// </summary>
        public InputPrintingSettingsForm()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent so the date checkbox exists before binding.
            this.InitializeModule();
        }

    }
}
