// Stand-in for the maker's framework class Lanlavik.Data.FormatState.UIFormFormatState: the saved state of a form, its current
// display mode.
namespace Lanlavik.Data.FormatState
{
    public class UIFormFormatState : FormatStateElementBase
    {
        public string CurrentDisplayDataMode { get; set; }
    }
}
