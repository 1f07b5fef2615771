// Stand-in for the maker's assembly Lanlavik.Windows: a page names from it the framework's UIControl, which stands in
// IW.Windows; the assembly forwards it there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.UIControl))]
