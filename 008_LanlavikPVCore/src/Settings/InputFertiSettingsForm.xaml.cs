using Lanlavik.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Defines the <see cref="InputFertiSettingsForm" />.
    /// </summary>
    public partial class InputFertiSettingsForm : Progiciel.Windows.UIForm
    {
        void InitializeModule()
        {
            // Created through the factory, unlike the exchange screen, which builds its module
            // directly.
            this.InternalModule = UIModuleFactory.CreateModule<InputFertiSettingsModule>();
        }

        /// <summary>
        /// Gets the Module.
        /// </summary>
        public InputFertiSettingsModule Module
        {
            // Read only; the module is set once in InitializeModule.
            get { return ((InputFertiSettingsModule)(this.InternalModule)); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputFertiSettingsForm"/> class.
        /// </summary>
        public InputFertiSettingsForm()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent so the checkbox exists before the module binds.
            this.InitializeModule();
        }
    }
}
