// Stand-in for the maker's assembly Lanlavik.WPFToolkit.Controls: a page names from it the framework's wizard, which
// stands in IW.Windows; the assembly forwards it there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.WizardControl))]
