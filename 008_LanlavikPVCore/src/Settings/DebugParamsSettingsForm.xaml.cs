using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Défini le formulaire de saisie des paramètres de débogage
    /// </summary>
    public partial class DebugParamsSettingsForm : Progiciel.Windows.UIForm
    {
        void InitializeModule()
        {
            // The constructor only wires the save handler, so the form must call LoadData itself.
            this.Module = new DebugParamsSettingsModule();
        }

        /// <summary>
        /// Obtient ou définit la DebugParamsSettingsModule
        /// </summary>
        public DebugParamsSettingsModule Module
        {
            get { return ((DebugParamsSettingsModule)(this.InternalModule)); }
            // Setting the module replaces InternalModule, so the new instance is what the form
            // binds to.
            set { this.InternalModule = value; }
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="DebugParamsSettingsForm"/>.
        /// </summary>
        public DebugParamsSettingsForm()
        {
            this.InitializeComponent();
            this.InitializeModule();
            // Required here because the module does not load in its constructor, unlike the other
            // settings modules.
            this.Module.LoadData();
        }
    }
}
