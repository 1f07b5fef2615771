/*
 * Holds the builder's shared state: the StringBuilder that every writer appends to, the SQL
 * parameters the condition writers collect, the keyword prefix and the parameter mode. It also
 * provides a static check that every table a query uses is supported.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        public static bool AllTablesAreSupported(QueriedExpressionCollection selectFields, QueriedExpressionCollection orderFields, params string[] supported)
        {
            return AllTablesAreSupported(selectFields.GetUsedTables().Concat(orderFields.GetUsedTables()), supported);
        }

        public static bool AllTablesAreSupported(QueriedExpressionCollection fields, params string[] supported)
        {
            return AllTablesAreSupported(fields.GetUsedTables(), supported);
        }

        /// <summary>
        /// True when every distinct table also appears in supported, and an empty table list gives
        /// true. Example: {A, B} with supported {A} gives false.
        /// </summary>
        public static bool AllTablesAreSupported(IEnumerable<string> tables, params string[] supported)
        {
            return !tables
                .Distinct()
                .Except(supported)
                .Any();
        }

        public QueryBuilderHelper()
        {
            Sb = new StringBuilder();
            KeywordsPrefix = string.Empty;
            ParamsHandling = QueryBuilderParamsHandling.ScalarIfPossible;
        }

        public string KeywordsPrefix { get; set; }

        public StringBuilder Sb { get; private set; }

        public QueryBuilderParamsHandling ParamsHandling { get; set; }

        /// <summary>
        /// Null after construction. Reset creates the list, so call Reset before any writer that
        /// adds a parameter and before CopyParams.
        /// </summary>
        public List<SqlParameter> Params { get; private set; }

        public void CopyParams(IList dst)
        {
            foreach (var item in Params)
                dst.Add(item);
        }

        public void Reset()
        {
            Sb.Clear();
            // A new list replaces the old one, so a list handed out earlier keeps its parameters.
            Params = new List<SqlParameter>();
        }
    }
}
