using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    /// <summary>
    /// The handler the leaf analysis module subscribes to the default filter settings' views.
    /// </summary>
    public partial class InputLeafAnalysisModule
    {
        /// <summary>
        /// The default filter settings were announced again (a contractor may change them): the analyses visible on the
        /// screen are reloaded for them.
        /// </summary>
        private void DefaultFilterSettingsViewInstance_PropertiesChanged(object sender, EntityInstancePropertyBaseEventArgs<DefaultFilterSettings, DefaultFilterSettingsView> e)
        {
            RefreshData(refreshAllVisibleEntities: true);
        }
    }
}
