// Stand-in for the maker's framework class Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState: the saved state of a
// control listing items.
namespace Lanlavik.Data.FormatState
{
    public class DisplayDataItemsControlFormatState : FormatStateElementBase
    {
    }
}
