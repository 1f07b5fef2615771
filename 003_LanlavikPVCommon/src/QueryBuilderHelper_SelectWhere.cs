/*
 * Writes the opening clauses of a query: SELECT with optional DISTINCT and TOP, FROM with an
 * optional alias and hint, and a WHERE clause whose first predicate filters one table on a domain
 * id. Each keyword line is indented by Indent and prefixed by KeywordsPrefix, and listed
 * expressions sit one level deeper. The WhereCondition methods then append their AND lines under
 * this WHERE.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        public void SelectClause(QueriedExpressionCollection fields)
        {
            // A maxRecord of -1 means no TOP is written.
            SelectClause(fields, -1, false);
        }

        public void SelectClause(QueriedExpressionCollection fields, int maxRecord)
        {
            SelectClause(fields.Select(item => item.ToString()), maxRecord, false);
        }

        public void SelectClause(QueriedExpressionCollection fields, int maxRecord, bool distinct)
        {
            SelectClause(fields.Select(item => item.ToString()), maxRecord, distinct);
        }

        public void SelectClause(IEnumerable<string> expressions, int maxRecord, bool distinct)
        {
            AppendIndent(Indent);
            Append(KeywordsPrefix);
            Append("SELECT ");
            if (distinct)
                Append("DISTINCT ");
            // Zero or a negative value leaves TOP out, e.g. 50 with distinct gives "SELECT
            // DISTINCT TOP 50 ".
            if (maxRecord > 0)
                Append("TOP {0} ", maxRecord);
            AppendLine();
            AppendExpressions(Indent + 1, expressions);
        }

        public void FromClause(string tblName)
        {
            FromClause(tblName, null, null);
        }

        public void FromClause(string tblName, string alias)
        {
            FromClause(tblName, alias, null);
        }

        public void FromClause(string tblName, TableHintCollection hints)
        {
            FromClause(tblName, null, hints.Get(tblName));
        }

        public void FromClause(string tblName, string alias, TableHint hint)
        {
            AppendIndent(Indent);
            Append(KeywordsPrefix);
            Append("FROM ");
            Append(tblName);
            if (alias != null)
                Append(" {0}", alias);
            if (hint != null)
                Append(" {0}", hint.GetSql());
            // The line break ends the FROM line so that the next clause or JOIN line starts fresh.
            Sb.AppendLine();
        }

        public void WhereClause(string tblName)
        {
            WhereClause(tblName, SqlQueryService.GetCurrentDomainId());
        }

        public void WhereClause(string tblName, int domainId)
        {
            AppendIndent(Indent);
            Append(KeywordsPrefix);
            AppendLine("WHERE ");
            AppendIndent(Indent + 1);
            // Default mode writes the id as a literal, e.g. "T.DomainId = 3". ScalarIfPossible
            // writes @DomainId and adds that parameter, so Params must already exist (see Reset).
            // Any other mode throws.
            switch (ParamsHandling)
            {
                case QueryBuilderParamsHandling.Default:
                    AppendLine("{0}.DomainId = {1}", tblName, domainId);
                    break;

                case QueryBuilderParamsHandling.ScalarIfPossible:
                    AppendLine("{0}.DomainId = @DomainId ", tblName);
                    Params.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    break;

                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
