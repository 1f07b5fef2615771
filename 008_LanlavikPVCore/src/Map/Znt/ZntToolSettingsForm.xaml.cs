using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>A form for displaying the ZNT tool settings.</summary>
    public partial class ZntToolSettingsForm : UIForm
    {
        /// <summary>Initializes a new instance of the <see cref="ZntToolSettingsForm"/> class.</summary>
        public ZntToolSettingsForm()
        {
            // The module must be set before InitializeComponent so bindings created by the XAML
            // find it.
            this.Module = new ZntToolSettingsModule();
            this.InitializeComponent();
        }

        /// <summary>
        /// Hides the base Module with the typed module; the cast holds because the constructor
        /// always sets a ZntToolSettingsModule.
        /// </summary>
        public new ZntToolSettingsModule Module
        {
            get
            {
                return (ZntToolSettingsModule)this.InternalModule;
            }

            private set
            {
                this.InternalModule = value;
            }
        }
    }
}
