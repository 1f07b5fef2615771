// Stand-in for the maker's assembly Lanlavik.Windows: pages name from it the framework's UIControl and data display
// controls, which stand in IW.Windows; the assembly forwards them there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.UIControl))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.DisplayDataItemsControl))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.DisplayDataTextColumn))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.DisplayDataCheckBoxColumn))]
