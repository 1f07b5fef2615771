// Stand-in for the maker's framework enum Lanlavik.Windows.Data.ListViewAddRangeTriggerValidation: when a list view
// validates the items of a range added to it.
namespace Lanlavik.Windows.Data
{
    public enum ListViewAddRangeTriggerValidation
    {
        /// <summary>Once the whole range is added, each item shows its violations.</summary>
        AfterAdd = 1
    }
}
