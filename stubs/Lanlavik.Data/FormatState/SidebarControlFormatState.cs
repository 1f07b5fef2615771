// Stand-in for the maker's framework class Lanlavik.Data.FormatState.SidebarControlFormatState: the saved state of a side bar in a
// display mode: open or not, its width and its current item.
namespace Lanlavik.Data.FormatState
{
    public class SidebarControlFormatState : FormatStateElementBase
    {
        public string DisplayDataMode { get; set; }

        public bool IsOpen { get; set; }

        public double Width { get; set; }

        public int IndexCurrentSidebarItem { get; set; }
    }
}
