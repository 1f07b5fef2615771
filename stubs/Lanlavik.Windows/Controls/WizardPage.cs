// Stand-in for the maker's framework class Lanlavik.Windows.Controls.WizardPage (assembly IW.Windows): a page of a WizardControl.
using System.Windows.Controls;

namespace Lanlavik.Windows.Controls
{
    public class WizardPage : TabItem
    {
    }
}
