using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.UI;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// User interface of action settings view.
    /// </summary>
    public partial class InputActionSettingsForm : UIForm
    {
        #region Properties

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public InputActionSettingsModule Module
        {
            get { return (InputActionSettingsModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputActionSettingsForm"/> class.
        /// </summary>
        public InputActionSettingsForm()
        {
            // Components must exist before the module is created, as the module is attached to
            // this form.
            InitializeComponent();
            InitializeModule();
        }

        #endregion Constructors

        #region UIContainer methods

        private void InitializeModule()
        {
            // The module constructor already loads the current action settings, so no extra load
            // is needed here.
            Module = new InputActionSettingsModule();
        }

        #endregion UIContainer methods
    }
}
