/*
 * A module's default filter settings, the module that edits them, a navigator flag, and a builder
 * of its business filter.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.UIEntityForm
{
    public interface IBusinessModule
    {
        Core.Settings.InputDefaultFilterSettingsModule DefaultFilterModule { get; }
        DefaultFilterSettings DefaultFilter { get; set; }

        bool AppendNavigator { get; set; }

        FilterBase GetBusinessFilter();
    }

}
