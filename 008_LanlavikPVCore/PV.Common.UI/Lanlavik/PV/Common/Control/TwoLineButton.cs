using System.Windows.Controls;

namespace Lanlavik.PV.Common.Control
{
    /// <summary>
    /// A button whose caption may run on two lines.
    /// </summary>
    public class TwoLineButton : Button
    {
    }
}
