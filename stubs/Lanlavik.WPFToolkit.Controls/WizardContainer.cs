// Stand-in for the maker's framework class Lanlavik.Windows.Controls.WizardContainer (assembly
// Lanlavik.WPFToolkit.Controls): a page of a WizardControl, shown when the wizard is at its step (the WizardPage of this
// assembly's wizard).
namespace Lanlavik.Windows.Controls
{
    public class WizardContainer : WizardPage
    {
    }
}
