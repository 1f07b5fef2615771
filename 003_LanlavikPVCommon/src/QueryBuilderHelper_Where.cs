/*
 * Appends AND predicates under a WHERE clause, one line each at Indent + 1, so a first predicate
 * such as the one WhereClause writes must come before them. The nullable and default-argument
 * overloads drop out on null, or fill in the "=" operator and a parameter name made of "@" plus
 * the column, and then reach a typed writer. Each typed writer either inlines the value as a
 * quoted literal (Default mode) or writes the parameter name and adds a SqlParameter to Params
 * (ScalarIfPossible), and any other mode throws. The list overloads build an optional IS NULL
 * branch and a values branch and hand both to CombineWhereCondition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        public void WhereCondition(string tblName, string colName, Guid? value)
        {
            WhereCondition(tblName, colName, value, QueryBuilderCompOperators.Equal, GetDefaultParamName(colName));
        }

        public void WhereCondition(string tblName, string colName, Guid? value, QueryBuilderCompOperators op, string paramName)
        {
            // A null value writes nothing, so the column stays unfiltered.
            if (value != null)
                WhereCondition(tblName, colName, value.Value, op, paramName);
        }

        public void WhereCondition(string tblName, string colName, DateTime? value)
        {
            WhereCondition(tblName, colName, value, QueryBuilderCompOperators.Equal, GetDefaultParamName(colName));
        }

        public void WhereCondition(string tblName, string colName, DateTime? value, QueryBuilderCompOperators op)
        {
            WhereCondition(tblName, colName, value, op, GetDefaultParamName(colName));
        }

        public void WhereCondition(string tblName, string colName, int? value)
        {
            WhereCondition(tblName, colName, value, QueryBuilderCompOperators.Equal, GetDefaultParamName(colName));
        }

        public void WhereCondition(string tblName, string colName, string value)
        {
            // The string is passed on as SQL text rather than as a value: it gets no quotes and no
            // parameter.
            WhereCondition(tblName, colName, value, QueryBuilderCompOperators.Equal);
        }

        /// <summary>
        /// Unlike the list overloads, a null value returns before the IS NULL branch is built, so
        /// nullReturn has no effect in that case.
        /// </summary>
        public void WhereCondition(string tblName, string colName, int? value, QueryBuilderCompOperators op, string paramName, bool nullReturn)
        {
            //Ignore null values
            if (!value.HasValue)
                return;

            //On veut ramener tous les enregistrements dont IdIndividuPhysique = les valeurs passés + ceux pour lesquels IdIndividuPhysique = null ...
            string nullCondition = null;
            if(nullReturn)
                nullCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IS NULL", tblName, colName);
            string valuesCondition = null;
            // Example in ScalarIfPossible mode with tblName T, colName C, value 4, paramName @C
            // and nullReturn true: this writes "AND ((T.C IS NULL) OR (T.C = @C))" and adds @C =
            // 4.
            switch (ParamsHandling)
            {
                case QueryBuilderParamsHandling.Default:
                    // Default mode writes the number in quotes, e.g. T.C = '4'.
                    valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} {3} '{2}'", tblName, colName, value, GetOperator(op));
                    break;

                case QueryBuilderParamsHandling.ScalarIfPossible:
                    valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} {3} {2}", tblName, colName, paramName, GetOperator(op));
                    // HasValue was checked above, so the int? boxes to its int value here.
                    Params.Add(new SqlParameter(paramName, value));
                    break;

                default:
                    throw new System.NotImplementedException();
            }
            CombineWhereCondition(nullCondition, valuesCondition);
        }

        public void WhereCondition(string tblName, string colName, DateTime? value, QueryBuilderCompOperators op, string paramName)
        {
            // A null date skips the filter entirely.
            if (value != null)
                WhereCondition(tblName, colName, value.Value, op, paramName);
        }

        public void WhereCondition(string tblName, string colName, int? value, QueryBuilderCompOperators op, string paramName)
        {
            if (value != null)
                WhereCondition(tblName, colName, value.Value, op, paramName);
        }

        public void WhereCondition(string tblName, string colName, Guid value)
        {
            WhereCondition(tblName, colName, value, QueryBuilderCompOperators.Equal, GetDefaultParamName(colName));
        }

        public void WhereCondition(string tblName, string colName, Guid value, QueryBuilderCompOperators op, string paramName)
        {
            // Indent + 1 lines these conditions up under the first WHERE predicate.
            AppendIndent(Indent + 1);
            switch (ParamsHandling)
            {
                case QueryBuilderParamsHandling.Default:
                    // Default mode inlines the Guid in its invariant text form, inside quotes.
                    AppendLine("AND {0}.{1} {3} '{2}'", tblName, colName, value, GetOperator(op));
                    break;

                case QueryBuilderParamsHandling.ScalarIfPossible:
                    AppendLine("AND {0}.{1} {3} {2}", tblName, colName, paramName, GetOperator(op));
                    // Each call adds its own parameter, so two conditions on the same column need
                    // distinct paramName values.
                    Params.Add(new SqlParameter(paramName, value));
                    break;

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Same shape as the Guid writer, but for int values.
        /// </summary>
        public void WhereCondition(string tblName, string colName, int value, QueryBuilderCompOperators op, string paramName)
        {
            AppendIndent(Indent + 1);
            switch (ParamsHandling)
            {
                case QueryBuilderParamsHandling.Default:
                    AppendLine("AND {0}.{1} {3} '{2}'", tblName, colName, value, GetOperator(op));
                    break;

                case QueryBuilderParamsHandling.ScalarIfPossible:
                    AppendLine("AND {0}.{1} {3} {2}", tblName, colName, paramName, GetOperator(op));
                    Params.Add(new SqlParameter(paramName, value));
                    break;

                default:
                    throw new System.NotImplementedException();
            }

        }

        public void WhereCondition(string tblName, string colName, string value, QueryBuilderCompOperators op)
        {
            AppendIndent(Indent + 1);
            // Example: T, C, "5" with Equal gives "AND T.C = (5)".
            AppendLine("AND {0}.{1} {3} ({2})", tblName, colName, value, GetOperator(op));
        }

        public void WhereCondition(string tblName, string colName, DateTime value, QueryBuilderCompOperators op, string paramName)
        {
            AppendIndent(Indent + 1);
            switch (ParamsHandling)
            {
                case QueryBuilderParamsHandling.Default:
                    // Both sides are cast to DATE, so the time of day is ignored. In Default mode
                    // the value is written as an eight-digit year-month-day string.
                    AppendLine("AND CAST({0}.{1} as DATE) {3} CAST('{2}' AS DATE)", tblName, colName, value.ToString("yyyyMMdd", CultureInfo.InvariantCulture), GetOperator(op));
                    break;

                case QueryBuilderParamsHandling.ScalarIfPossible:
                    AppendLine("AND CAST({0}.{1} as DATE) {3} CAST({2} AS DATE)", tblName, colName, paramName, GetOperator(op));
                    // The full DateTime goes into the parameter, and the CAST in SQL drops its
                    // time part.
                    Params.Add(new SqlParameter(paramName, value));
                    break;

                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// A null list adds nothing. An empty list with nullReturn false becomes "AND 1 = 0" and
        /// matches no row, while with nullReturn true only rows whose column is null match.
        /// </summary>
        public void WhereCondition(string tblName, string colName, IList<Guid> values, bool nullReturn)
        {
            //Ignore null list
            if (values == null)
                return;

            //On veut ramener tous les enregistrements dont col = valeur + ceux pour lesquels col = null ...
            string nullCondition = null;
            if(nullReturn)
                nullCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IS NULL", tblName, colName);
            string valuesCondition = null;
            switch (values.Count)
            {
                case 0:
                    break;

                // A single value gets a scalar parameter named "@" plus the column, e.g. @OrgId.
                case 1:
                    switch (ParamsHandling)
                    {
                        case QueryBuilderParamsHandling.Default:
                            valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} = '{2}'", tblName, colName, values[0]);
                            break;

                        case QueryBuilderParamsHandling.ScalarIfPossible:
                            var paramName = string.Format(CultureInfo.InvariantCulture, "@{0}", colName);
                            valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} = {2}", tblName, colName, paramName);
                            // SqlParameterHelper builds this parameter, whereas the typed writers
                            // call new SqlParameter directly.
                            Params.Add(SqlParameterHelper.GetParameter(paramName, values[0]));
                            break;

                        default:
                            throw new System.NotImplementedException();
                    }
                    break;

                default:
                    // Two or more values go into one table parameter named "@" plus the column
                    // plus "s", and are tested with IN against its Id column. For example, colName
                    // OrgId gives "T.OrgId IN (SELECT Id FROM @OrgIds)". This branch does not
                    // consult ParamsHandling.
                    var tableName = string.Format(CultureInfo.InvariantCulture, "@{0}s", colName);
                    valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IN (SELECT Id FROM {2})", tblName, colName, tableName);
                    Params.Add(SqlQueryService.CreateTableParameter(tableName, values));
                    break;
            }

            CombineWhereCondition(nullCondition, valuesCondition);
        }

        /// <summary>
        /// Same shape as the Guid list overload, but for int values.
        /// </summary>
        public void WhereCondition(string tblName, string colName, IList<int> values, bool nullReturn)
        {
            //Ignore null list
            if (values == null)
                return;

            //On veut ramener tous les enregistrements dont IdMorale = les valeurs passés + ceux pour lesquels IdMorale = null ...
            string nullCondition = null;
            if (nullReturn)
                nullCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IS NULL", tblName, colName);
            string valuesCondition = null;
            switch (values.Count)
            {
                case 0:
                        break;

                case 1:
                    switch (ParamsHandling)
                    {
                        case QueryBuilderParamsHandling.Default:
                            valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} = '{2}'", tblName, colName, values[0]);
                            break;

                        case QueryBuilderParamsHandling.ScalarIfPossible:
                            var paramName = string.Format(CultureInfo.InvariantCulture, "@{0}", colName);
                            valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} = {2}", tblName, colName, paramName);
                            Params.Add(SqlParameterHelper.GetParameter(paramName, values[0]));
                            break;

                        default:
                            throw new System.NotImplementedException();
                    }
                    break;

                default:
                    // As in the Guid case, even Default mode sends these values as a table
                    // parameter, so Params must exist.
                    var tableName = string.Format(CultureInfo.InvariantCulture, "@{0}s", colName);
                    valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IN (SELECT Id FROM {2})", tblName, colName, tableName);
                    Params.Add(SqlQueryService.CreateTableParameter(tableName, values));
                    break;
            }
            CombineWhereCondition(nullCondition, valuesCondition);
        }

        /// <summary>
        /// Same shape again, except that the table parameter is read through its Code column
        /// instead of Id.
        /// </summary>
        public void WhereCondition(string tblName, string colName, IList<string> values, bool nullReturn)
        {
            //Ignore null list
            if (values == null)
                return;

            //On veut ramener tous les enregistrements dont col = valeur + ceux pour lesquels col = null ...
            string nullCondition = null;
            if (nullReturn)
                nullCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IS NULL", tblName, colName);
            string valuesCondition = null;
            switch (values.Count)
            {
                case 0:
                    break;

                case 1:
                    switch (ParamsHandling)
                    {
                        case QueryBuilderParamsHandling.Default:
                            // Doubling each single quote keeps the value inside its quoted
                            // literal, e.g. it's becomes 'it''s'.
                            valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} = '{2}'", tblName, colName, values[0]?.Replace("'", "''"));
                            break;

                        case QueryBuilderParamsHandling.ScalarIfPossible:
                            var paramName = string.Format(CultureInfo.InvariantCulture, "@{0}", colName);
                            valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} = {2}", tblName, colName, paramName);
                            Params.Add(SqlParameterHelper.GetParameter(paramName, values[0]));
                            break;

                        default:
                            throw new System.NotImplementedException();
                    }
                    break;

                default:
                    var tableName = string.Format(CultureInfo.InvariantCulture, "@{0}s", colName);
                    valuesCondition = string.Format(CultureInfo.InvariantCulture, "{0}.{1} IN (SELECT Code FROM {2})", tblName, colName, tableName);
                    // The string list goes through the same CreateTableParameter call as the Guid
                    // and int lists.
                    Params.Add(SqlQueryService.CreateTableParameter(tableName, values));
                    break;
            }
            CombineWhereCondition(nullCondition, valuesCondition);
        }

        /// <summary>
        /// Writes one AND line from the two branches. When both are set it writes "AND ((null) OR
        /// (values))", when only one is set it writes that one, and when neither is set it writes
        /// "AND 1 = 0", so the query returns no rows.
        /// </summary>
        private void CombineWhereCondition(string nullCondition, string valuesCondition)
        {
            if (nullCondition != null)
            {
                AppendIndent(Indent + 1);
                if (valuesCondition != null)
                    AppendLine("AND (({0}) OR ({1})) ", nullCondition, valuesCondition);
                else
                    AppendLine("AND {0} ", nullCondition);
            }
            else if (valuesCondition != null)
            {
                AppendIndent(Indent + 1);
                // A lone values branch is written without extra parentheses.
                AppendLine("AND {0} ", valuesCondition);
            }
            else
            {
                AppendIndent(Indent + 1);
                AppendLine("AND 1 = 0 ");
            }
        }
    }
}
