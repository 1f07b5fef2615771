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
    /// User interface of attraction settings view.
    /// </summary>
    public partial class InputAttractionSettingsForm : UIForm
    {
        #region Properties

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public InputAttractionSettingsModule Module
        {
            get { return (InputAttractionSettingsModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputAttractionSettingsForm"/> class.
        /// </summary>
        public InputAttractionSettingsForm()
        {
            // Components are initialized first so the module can bind to existing controls.
            InitializeComponent();
            InitializeModule();
        }

        #endregion Constructors

        #region UIContainer methods

        private void InitializeModule()
        {
            Module = new InputAttractionSettingsModule();
            // Loads a second time, as the constructor already loaded; this reloads from the
            // service and replaces CurrentEntity.
            Module.LoadData();
        }

        #endregion UIContainer methods
    }
}
