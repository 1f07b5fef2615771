// Stand-in for the maker's framework enum Lanlavik.Windows.Data.DynamicDataType: the kind of data of a dynamic cell.
namespace Lanlavik.Windows.Data
{
    /// <summary>The kind of data of a dynamic cell.</summary>
    public enum DynamicDataType
    {
        Text = 0,
        Decimal = 1,
        Date = 2,
        Boolean = 3,
        List = 4,
        Lookup = 5
    }
}
