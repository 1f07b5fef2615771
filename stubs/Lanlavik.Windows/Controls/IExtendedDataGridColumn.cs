// Stand-in for the maker's framework interface Lanlavik.Windows.Controls.IExtendedDataGridColumn (assembly IW.Windows): a
// column of an ExtendedDataGrid, known by its name (the key of its saved layout), with its long header (its tool tip),
// whether the rows may be grouped on it, and the binding giving the right its cells are shown with.
using System.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public interface IExtendedDataGridColumn
    {
        string Name { get; set; }

        /// <summary>The full title of the column, shown as its header's tool tip.</summary>
        string LongHeader { get; set; }

        /// <summary>Whether the user may group the rows on the column.</summary>
        bool CanUserGroup { get; set; }

        /// <summary>The binding (on the row's item) of the right the column's cells are shown with, overriding the column's.</summary>
        Binding CellOverrideRightTypeBinding { get; set; }
    }
}
