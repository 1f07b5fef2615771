// Stand-in for the maker's framework class Lanlavik.Data.Query.QueryFilterOptions: how a lookup filters (whether its
// control tells the user when nothing matches).
namespace Lanlavik.Data.Query
{
    public class QueryFilterOptions
    {
        public bool WithErrorMessage { get; set; } = true;
    }
}
