// Stand-in for the maker's framework class Lanlavik.Data.FormatState.UIComboBoxControlFormatState: the saved state of a combo box
// whose drop-down lists its items in columns.
using System.Collections.Generic;

namespace Lanlavik.Data.FormatState
{
    public class UIComboBoxControlFormatState : FormatStateElementBase
    {
        public List<ExtendedDataGridColumnFormatState> ColumnFormatStates { get; set; } = new List<ExtendedDataGridColumnFormatState>();
    }
}
