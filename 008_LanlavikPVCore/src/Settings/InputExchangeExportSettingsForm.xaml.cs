using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.UIContracts.Menus;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Defines the <see cref="InputExchangeExportSettingsForm" />.
    /// </summary>
    public partial class InputExchangeExportSettingsForm : Progiciel.Windows.UIForm
    {
        /// <summary>
        /// The module is built directly rather than through the factory, so its constructor loads
        /// the settings straight away.
        /// </summary>
        void InitializeModule()
        {
            this.Module = new InputExchangeExportSettingsModule();
        }

        /// <summary>
        /// Gets or sets the Module.
        /// </summary>
        public InputExchangeExportSettingsModule Module
        {
            // The cast fails at runtime if InternalModule is set to another module type.
            get { return ((InputExchangeExportSettingsModule)(this.InternalModule)); }
            set { this.InternalModule = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputExchangeExportSettingsForm"/> class.
        /// </summary>
        public InputExchangeExportSettingsForm()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the named controls exist when the module binds to
            // them.
            this.InitializeModule();
        }
    }
}
