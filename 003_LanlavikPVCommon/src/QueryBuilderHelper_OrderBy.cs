/*
 * Writes an ORDER BY clause with one expression per line, and writes nothing at all when there are
 * no expressions.
 */
using System.Linq;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        public void OrderByClause(QueriedExpressionCollection fields)
        {
            OrderByClause(fields.Select(item => item.Expression));
        }

        public void OrderByClause(System.Collections.Generic.IEnumerable<string> expressions)
        {
            // Any() and the later write each enumerate the sequence, so a lazy Select over the
            // fields runs twice.
            if (!expressions.Any())
                return;
            AppendIndent(Indent);
            Append(KeywordsPrefix);
            AppendLine("ORDER BY ");
            AppendExpressions(Indent + 1, expressions);
        }
    }
}
