// Stand-in for the maker's framework class Lanlavik.Data.FormatState.ExtendedDataGridFormatState: the saved state of a grid: its
// columns (held by its base) and the properties it is grouped by, in order.
using System.Collections.Generic;

namespace Lanlavik.Data.FormatState
{
    public class ExtendedDataGridFormatState : DisplayDataItemsControlFormatState
    {
        public List<string> GroupDescriptions { get; set; } = new List<string>();
    }
}
