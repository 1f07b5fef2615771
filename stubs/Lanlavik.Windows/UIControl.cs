// Stand-in for the maker's framework class Lanlavik.Windows.UIControl (assembly IW.Windows): a screen part of the client, the base of the product's user controls.
using System.Windows.Controls;

namespace Lanlavik.Windows
{
    public class UIControl : UserControl
    {
    }
}
