using System.Windows.Controls.Primitives;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button that stays pressed (checked) until clicked again, used for the map's on/off tools.
    /// </summary>
    public class ToggleSplitButton : ToggleButton
    {
    }
}
