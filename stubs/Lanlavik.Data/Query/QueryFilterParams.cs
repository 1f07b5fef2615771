// Stand-in for the maker's framework class Lanlavik.Data.Query.QueryFilterParams: what the user typed to filter a
// lookup (the criteria).
namespace Lanlavik.Data.Query
{
    public class QueryFilterParams
    {
        public QueryFilterParams()
        {
            Criteria = string.Empty;
        }

        public QueryFilterParams(object criteria)
        {
            Criteria = criteria ?? string.Empty;
        }

        public object Criteria { get; set; }
    }
}
