// Stand-in for the maker's framework class Lanlavik.Windows.Controls.WizardControl (assembly IW.Windows): a wizard: its pages are shown one after the other.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class WizardControl : TabControl
    {
    }
}
