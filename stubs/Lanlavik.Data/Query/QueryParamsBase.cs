// Stand-in for the maker's framework class Lanlavik.Data.Query.QueryParamsBase: what a query is searched with, the
// criteria and the paths of the properties it is searched on.
using System.Collections.Generic;

namespace Lanlavik.Data.Query
{
    public class QueryParamsBase
    {
        public QueryParamsBase()
            : this(string.Empty)
        {
        }

        public QueryParamsBase(object criteria)
        {
            Criteria = criteria ?? string.Empty;
        }

        public object Criteria { get; set; }

        /// <summary>The paths of the properties the criteria is searched on, the first one first; by default the value a
        /// lookup shows of its entities ("Value").</summary>
        public IList<string> Paths { get; set; } = new List<string> { "Value" };
    }
}
