// Stand-in for the WPF Toolkit's enum Microsoft.Windows.Controls.DataGridSelectionMode: how many rows the grid lets the user
// select. Held by the Lanlavik.Windows stand-in, whose lookup modules name it, and seen through it by the WPF Toolkit's.
namespace Microsoft.Windows.Controls
{
    /// <summary>How many rows or cells the grid lets the user select.</summary>
    public enum DataGridSelectionMode
    {
        Single = 0,
        Extended = 1
    }
}
