// Stand-in for the maker's framework class Lanlavik.Data.FormatState.DisplayDataControlFormatState: the saved layout of a display
// mode: master and detail sizes, the detail expanded or not, the layout (Vertical, Horizontal).
namespace Lanlavik.Data.FormatState
{
    public class DisplayDataControlFormatState : FormatStateElementBase
    {
        public bool IsSlaveExpanded { get; set; }

        public double MasterSize { get; set; }

        public double SlaveSize { get; set; }

        public string LayoutType { get; set; }
    }
}
