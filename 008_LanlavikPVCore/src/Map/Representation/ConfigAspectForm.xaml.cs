using System.Windows;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.Representation
{
    public partial class ConfigAspectForm : UIForm
    {
        #region Methods
        /// <summary>
        /// Uses the caller's provider so the caller receives the modified aspect event, and shows
        /// only the requested aspect types.
        /// </summary>
        private void InitializeModule(Aspect aspect, bool needSaveData, AspectDataProvider aspectProvider, AspectType aspectTypesToDisplay)
        {
            Module = new ConfigAspectModule(aspectProvider);
            Module.NeedSaveData = needSaveData;
            Module.CurrentEntity = aspect;
            Module.AspectTypesToDisplay = aspectTypesToDisplay;
        }

        /// <summary>
        /// Without a provider, the module resolves its own and shows point, surface and line
        /// sections.
        /// </summary>
        private void InitializeModule(Aspect aspect, bool needSaveData)
        {
            Module = new ConfigAspectModule();
            Module.NeedSaveData = needSaveData;
            Module.CurrentEntity = aspect;
            Module.AspectTypesToDisplay = AspectType.Point | AspectType.Surface | AspectType.Line;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public ConfigAspectModule Module
        {
            // Null when the internal module is not a ConfigAspectModule.
            get
            {
                return this.InternalModule as ConfigAspectModule;
            }

            set
            {
                this.InternalModule = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigAspectForm"/> class.
        /// </summary>
        /// <param name="aspect">The aspect.</param>
        /// <param name="needSaveData">Whether the aspect is saved in the database.</param>
        public ConfigAspectForm(Aspect aspect, bool needSaveData)
        {
            // The module is created after InitializeComponent, so bindings see the module only
            // once it is assigned.
            InitializeComponent();
            InitializeModule(aspect,needSaveData);           
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigAspectForm"/> class.
        /// </summary>
        /// <param name="aspect">The aspect.</param>
        /// <param name="needSaveData">Whether the aspect is saved in the database.</param>
        /// <param name="aspectProvider">The aspect data provider.</param>
        /// <param name="aspectToDisplay">The aspect types to display.</param>
        public ConfigAspectForm(Aspect aspect, bool needSaveData, AspectDataProvider aspectProvider, AspectType aspectToDisplay)
        {
            InitializeComponent();
            InitializeModule(aspect, needSaveData, aspectProvider, aspectToDisplay);
        }

        #endregion

    }
}
