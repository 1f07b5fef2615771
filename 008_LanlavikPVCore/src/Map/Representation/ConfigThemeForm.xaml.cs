/*
 * Hosts the theme configuration screen: it resolves its ConfigThemeModule from the object
 * provider, keeps it in the base class's InternalModule, and loads the module only once the window
 * raises Loaded. The caller must assign Sheet before the form is loaded, because the Loaded
 * handler passes it to Module.Load, which reads the sheet's settings and theme identifiers.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using ConfigMap = Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.Representation.ConfigTheme;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Formulaire de configuration d'un thème (étiquettes et index numérique)
    /// </summary>
    public partial class ConfigThemeForm : UIForm
    {
        /// <summary>
        /// Module associé au formulaire
        /// </summary>
        public ConfigThemeModule Module
        {
            private set
            {
                InternalModule = value;
            }
            get
            {
                // The cast assumes InternalModule holds a ConfigThemeModule; the private setter
                // above is the only assignment shown here.
                return (ConfigThemeModule)InternalModule;
            }

        }

        /// <summary>
        /// Constructeur du formulaire
        /// </summary>

        public ConfigThemeForm(IObjectProvider objectProvider)
            : base()
        {
            Module = objectProvider.InstanceFor<ConfigThemeModule>(ConfigThemeModule.Description);
            InitializeComponent();
            this.Loaded += ConfigThemeForm_Loaded;
        }


        /// <summary>
        /// Must be set before Loaded fires, because ConfigThemeForm_Loaded hands it to Module.Load,
        /// which dereferences it.
        /// </summary>
        public ConfigMap.MapCategorySheetView Sheet { get; set; }

        void ConfigThemeForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The numeric legend tab gets focus first, and the module then loads its data from the
            // sheet.
            xNumericLegendTabItem.Focus();
            Module.Load(Sheet);
        }
    }
}
