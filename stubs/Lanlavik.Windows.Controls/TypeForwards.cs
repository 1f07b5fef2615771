// Stand-in for the maker's assembly Lanlavik.Windows.Controls: a page names from it the framework's data grid and lookup
// column, which stand in IW.Windows; the assembly forwards them there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedDataGrid))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedDataGridLookupColumn))]
