// Stand-in for the maker's assembly IW.WPFToolkit: a page names from it the framework's ExtendedDataGrid and its text
// column, which stand in IW.Windows, and the code its grids' selection mode (kept in IW.Windows beside the lookups that
// use it) and the event of a column (which the framework's grid raises when sorted); the assembly forwards them there.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedDataGrid))]
[assembly: TypeForwardedTo(typeof(Lanlavik.Windows.Controls.ExtendedDataGridTextColumn))]
[assembly: TypeForwardedTo(typeof(Microsoft.Windows.Controls.DataGridSelectionMode))]
[assembly: TypeForwardedTo(typeof(Microsoft.Windows.Controls.DataGridColumnEventArgs))]
