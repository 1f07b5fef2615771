using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Defines the <see cref="InputSyncSettingsForm" />.
    /// </summary>
    public partial class InputSyncSettingsForm : Progiciel.Windows.UIForm
    {
        void InitializeModule()
        {
            // Built directly; the sync module loads its own data in its constructor, if it loads
            // any.
            this.Module = new InputSyncSettingsModule();
        }

        /// <summary>
        /// Gets or sets the Module.
        /// </summary>
        public InputSyncSettingsModule Module
        {
            get { return ((InputSyncSettingsModule)(this.InternalModule)); }
            // The setter stores the module in InternalModule, which the getter casts back.
            set { this.InternalModule = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputSyncSettingsForm"/> class.
        /// </summary>
        public InputSyncSettingsForm()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent so the form's elements exist before the module is
            // attached.
            this.InitializeModule();
        }
    }
}
