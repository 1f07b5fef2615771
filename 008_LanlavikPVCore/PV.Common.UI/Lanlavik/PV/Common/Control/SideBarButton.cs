using System.Windows.Controls;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button of the map's side bar.
    /// </summary>
    public class SideBarButton : Button
    {
    }
}
