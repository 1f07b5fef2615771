/*
 * Low-level writers that every clause method uses to put text into Sb. They cover formatted text
 * in invariant culture, two-space indents and comma-separated expression lists, and they map join
 * kinds and comparison operators to their SQL keywords.
 */
using System.Globalization;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        public void Append(string format, params object[] args)
        {
            // Invariant culture keeps numbers and dates in one format whatever the thread culture
            // is. Literal braces in format must be doubled.
            Sb.AppendFormat(CultureInfo.InvariantCulture, format, args);
        }

        public void AppendLine()
        {
            Sb.AppendLine();
        }

        public void AppendLine(string format, params object[] args)
        {
            Sb.AppendFormat(CultureInfo.InvariantCulture, format, args);
            Sb.AppendLine();
        }

        public QueryBuilderHelper AppendIndent(int indent)
        {
            // Two spaces per level, and zero or a negative level writes nothing. The builder is
            // returned so that calls can be chained.
            for (int i = 0; i < indent; i++)
                Sb.Append("  ");
            return this;
        }

        private static string GetJoin(QueryBuilderJoinTypes join)
        {
            switch (join)
            {
                case QueryBuilderJoinTypes.Inner:
                    return "INNER JOIN";

                case QueryBuilderJoinTypes.LeftOuter:
                    return "LEFT OUTER JOIN";

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Any operator outside these six throws NotImplementedException.
        /// </summary>
        private static string GetOperator(QueryBuilderCompOperators op)
        {
            switch (op)
            {
                case QueryBuilderCompOperators.Equal:
                    return "=";

                case QueryBuilderCompOperators.NotEqual:
                    return "<>";

                case QueryBuilderCompOperators.Less:
                    return "<";

                case QueryBuilderCompOperators.LessOrEqual:
                    return "<=";

                case QueryBuilderCompOperators.Greater:
                    return ">";

                case QueryBuilderCompOperators.GreaterOrEqual:
                    return ">=";

                default:
                    throw new System.NotImplementedException();
            }
        }

        private static string GetDefaultParamName(string colName)
        {
            // For example, colName OrgId gives @OrgId.
            return string.Format(CultureInfo.InvariantCulture, "@{0}", colName);
        }

        /// <summary>
        /// Each item is held back one step so that the comma goes after every item but the last.
        /// For example, ["A", "B"] at indent 1 writes "  A," and then "  B" on two lines. An empty
        /// sequence writes nothing.
        /// </summary>
        private void AppendExpressions(int indent, IEnumerable<string> expressions)
        {
            using (var e = expressions.GetEnumerator())
                if (e.MoveNext())
                {
                    string current = e.Current;
                    while (e.MoveNext())
                    {
                        AppendIndent(indent);
                        Sb.Append(current);
                        AppendLine(",");
                        current = e.Current;
                    }
                    AppendIndent(indent);
                    Sb.AppendLine(current);
                }
        }
    }
}
