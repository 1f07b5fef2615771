// Stand-in for the maker's framework class Lanlavik.Data.Query.QueryFilterParams: what the user typed to filter a
// lookup (the criteria, searched on the paths of its base) and the most items it returns.
namespace Lanlavik.Data.Query
{
    public class QueryFilterParams : QueryParamsBase
    {
        public QueryFilterParams()
        {
        }

        public QueryFilterParams(object criteria)
            : base(criteria)
        {
        }

        /// <summary>The most items the filter returns; 0 for no limit (a lookup choosing several items).</summary>
        public int CountMax { get; set; }
    }
}
