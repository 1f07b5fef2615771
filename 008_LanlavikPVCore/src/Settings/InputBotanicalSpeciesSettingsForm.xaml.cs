using System.Windows;
using Lanlavik.Data;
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
    /// User interface of botanical species settings view.
    /// </summary>
    public partial class InputBotanicalSpeciesSettingsForm : UIForm
    {
        #region Properties

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public InputBotanicalSpeciesSettingsModule Module
        {
            get { return (InputBotanicalSpeciesSettingsModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InputBotanicalSpeciesSettingsForm"/> class.
        /// </summary>
        public InputBotanicalSpeciesSettingsForm()
        {
            // Order matters: controls, then module, then data, since LoadData runs on the module
            // created just before it.
            InitializeComponent();
            InitializeModule();
            // Data is loaded here explicitly, after the module has been assigned.
            Module.LoadData();
        }

        #endregion Constructors

        #region UIContainer methods

        private void InitializeModule()
        {
            Module = new InputBotanicalSpeciesSettingsModule();
        }

        #endregion UIContainer methods
    }
}
