// Stand-in for the maker's framework class Lanlavik.Data.Query.QueryFilterParams: what the user typed to filter a
// lookup (the criteria) and the most items it returns.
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

        /// <summary>The most items the filter returns; 0 for no limit (a lookup choosing several items).</summary>
        public int CountMax { get; set; }
    }
}
