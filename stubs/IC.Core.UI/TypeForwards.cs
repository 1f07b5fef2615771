// Stand-in for the maker's assembly IC.Core.UI: pages name from it the framework's UIControl and Lookup, which stand in
// IW.Windows; the assembly forwards them there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.UIControl))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.Lookup))]
