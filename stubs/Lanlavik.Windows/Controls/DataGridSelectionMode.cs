// Stand-in for the WPF Toolkit's enum Microsoft.Windows.Controls.DataGridSelectionMode (assembly IW.WPFToolkit, which
// forwards it here, as it does the framework's grid): how many rows or cells a grid, or the list of a lookup, lets the user
// select.
namespace Microsoft.Windows.Controls
{
    public enum DataGridSelectionMode
    {
        Single = 0,
        Extended = 1
    }
}
