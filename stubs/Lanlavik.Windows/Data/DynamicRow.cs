// Stand-in for the maker's framework classes Lanlavik.Windows.Data.DynamicRow and DynamicRowCollection: the rows of a
// dynamic grid, each with its header and its cells (one per column, in the order they are added).
using System.Collections.ObjectModel;

namespace Lanlavik.Windows.Data
{
    public class DynamicRow
    {
        public DynamicRow(string header)
        {
            Header = header;
        }

        /// <summary>The header of the row.</summary>
        public string Header { get; }

        /// <summary>The cells of the row.</summary>
        public ObservableCollection<DynamicCellBase> Cells { get; } = new ObservableCollection<DynamicCellBase>();

        public void AddCell(DynamicCellBase cell)
        {
            Cells.Add(cell);
        }
    }

    /// <summary>The rows of a dynamic grid.</summary>
    public class DynamicRowCollection : ObservableCollection<DynamicRow>
    {
    }
}
