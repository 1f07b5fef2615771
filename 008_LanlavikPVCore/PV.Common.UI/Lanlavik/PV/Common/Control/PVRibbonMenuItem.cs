using System.Windows.Controls;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A menu item of the product's ribbon menus (checkable items for the map's display options...).
    /// </summary>
    public class PVRibbonMenuItem : MenuItem
    {
    }
}
