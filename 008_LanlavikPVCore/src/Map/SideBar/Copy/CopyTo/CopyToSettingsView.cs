/*
 * Adds two properties, ConceptName and IsSaveOnlyTrace, to the generated CopyToSettingsView. Each
 * reads and writes through a static ViewValueProperty descriptor, unlike the EntityValueProperty
 * descriptors in the generated part.
 */
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.SideBar.Copy.CopyTo;

public partial class CopyToSettingsView
{
    public string ConceptName
    {
        get => GetValue<string>(ConceptNameProperty);
        set => SetValue(ConceptNameProperty, value);
    }

    public static readonly ViewValueProperty<CopyToSettings, CopyToSettingsView, TraceSaveMode> IsSaveOnlyTraceProperty = new(nameof(IsSaveOnlyTrace));

    public TraceSaveMode IsSaveOnlyTrace
    {
        get => GetValue(IsSaveOnlyTraceProperty);
        set => SetValue(IsSaveOnlyTraceProperty, value);
    }

    /// <summary>
    /// Because this field is static readonly, it is set when the type initialises, so ConceptName's
    /// accessors above can use it even though it is declared after them.
    /// </summary>
    public static readonly ViewValueProperty<CopyToSettings, CopyToSettingsView, string> ConceptNameProperty = new(nameof(ConceptName));
}
