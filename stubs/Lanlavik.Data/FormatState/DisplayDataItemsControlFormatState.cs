// Stand-in for the maker's framework class Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState: the saved state of a
// control listing items: its columns.
using System.Collections.Generic;

namespace Lanlavik.Data.FormatState
{
    public class DisplayDataItemsControlFormatState : FormatStateElementBase
    {
        public List<ExtendedDataGridColumnFormatState> ColumnFormatStates { get; set; } = new List<ExtendedDataGridColumnFormatState>();
    }
}
