// Stand-in for the maker's framework enum Lanlavik.Data.Query.SearchOrientation: which way a search through rows goes from
// the current row: forward, backward, or as the user asks with the search box's buttons (Custom).
namespace Lanlavik.Data.Query
{
    public enum SearchOrientation
    {
        Forward = 0,
        Backward = 1,
        Custom = 2
    }
}
