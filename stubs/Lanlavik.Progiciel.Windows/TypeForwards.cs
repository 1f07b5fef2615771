// Stand-in for the maker's assembly IP.Windows: pages name from it the framework's text box, which stands in IW.Windows;
// the assembly forwards it there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedTextBox))]
