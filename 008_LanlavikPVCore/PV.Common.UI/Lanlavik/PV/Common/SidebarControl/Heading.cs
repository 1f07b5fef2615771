using System.Windows.Controls;

namespace Lanlavik.PV.Common.SidebarControl
{
    /// <summary>
    /// A section heading of a side bar: its content is the section's title.
    /// </summary>
    public class Heading : ContentControl
    {
    }
}
