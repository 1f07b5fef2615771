/*
 * Turns page, limit and sort input into a SQL ORDER BY / OFFSET-FETCH clause and matching
 * parameter values for queries over T. The constructor clamps page and limit, then parses the sort
 * string against T's public member names into SortedFields. Parsing problems are collected as
 * warnings in BusinessResult and are not thrown. The clause text refers to @Offset and @Limit, so
 * a caller that appends it through AppendPaginationQuery or AddPaginationToQuery must also bind
 * those values with AddSqlParameters or GetSqlParameters.
 */
namespace Lanlavik.PV.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Lanlavik.PV.Shared.Queries;
    using global::Lanlavik.Data;
    using global::Lanlavik.Data.SqlClient;
    using global::Lanlavik.PV.Shared.ErrorHandler;

    public class PaginationManager<T> where T : class
    {
        /// <summary>
        /// These are the values the parameterless constructor passes in. The limit default also
        /// replaces a zero or negative limit.
        /// </summary>
        private const int PageDefaultValue = 1;
        private const int LimitDefaultValue = 50;
        public int Page { get; }

        public int Limit { get; }

        /// <summary>
        /// Result is rebuilt from BusinessResult on every read, so warnings added later show up in
        /// it.
        /// </summary>
        public Result Result => BusinessResult.ToResult();

        public int Offset
        {
            get
            {
                // After construction Page is at least 1, so the offset is Limit × (Page − 1). For
                // example, page 3 with limit 50 gives 100.
                var offset = Limit * (Page > 0 ? Page - 1 : Page);
                // If the product wraps to a negative value, int.MaxValue is used instead, so the
                // query skips every row rather than receiving a negative offset.
                return offset < 0 ? int.MaxValue : offset;
            }
        }

        /// <summary>
        /// Keys keep the caller's spelling and are added in sort-string order, and that order
        /// becomes the ORDER BY order.
        /// </summary>
        public Dictionary<string, SortDirection> SortedFields { get; } = new Dictionary<string, SortDirection>();

        public BusinessResult BusinessResult { get; } = new BusinessResult();

        public PaginationManager(int page, int limit, string sort)
        {
            // A page of zero or less becomes 1 and a limit of zero or less becomes 50. There is no
            // upper cap on the limit here.
            page = page <= 0 ? 1 : page;
            limit = limit <= 0 ? LimitDefaultValue : limit;

            Page = page;
            Limit = limit;
            _ = BusinessResult.Merge(SetSortedFields(sort));
        }

        public PaginationManager(PaginationParameter paginationParameter)
            : this(paginationParameter.Page, paginationParameter.Limit, paginationParameter.Sort)
        {
        }

        public PaginationManager()
            : this(PageDefaultValue, LimitDefaultValue, string.Empty)
        {
        }

        public PaginationManager(int page, int limit, string sort, BusinessResult br)
            : this(page, limit, sort)
        {
            // The chained constructor has already merged the sort warnings into the initial
            // BusinessResult. This assignment then replaces that object with br, so Result
            // reflects br.
            BusinessResult = br;
        }

        private BusinessResult SetSortedFields(string sortString)
        {
            var br = new BusinessResult();
            if (string.IsNullOrWhiteSpace(sortString))
            {
                return br;
            }

            // Pieces such as "name.desc" or " id " are trimmed, and empty pieces left by ",," are
            // skipped below.
            var sorts = sortString.Split(',').Select(s => s.Trim()).ToList();

            foreach (var srt in sorts)
            {
                if (!string.IsNullOrEmpty(srt))
                {
                    var srtSpl = srt.Split('.');

                    // The match is case-insensitive against public members of any kind, methods
                    // included, so "name" is accepted for a member Name.
                    if (!typeof(T).GetMembers().Any(m => string.Equals(m.Name, srtSpl[0], StringComparison.OrdinalIgnoreCase)))
                    {
                        _ = br.AddWarning(0, "The sorted column doesn't exist.", srtSpl[0]);
                    }
                    else if (SortedFields.ContainsKey(srtSpl[0]))
                    {
                        _ = br.AddWarning(0, "Duplicate sorted column.", srtSpl[0]);
                    }
                    else
                    {
                        // One non-blank segment defaults to ASC, so "id" and "id." both become
                        // ASC. Otherwise the second segment is the direction, and any segments
                        // after it are ignored.
                        var sfs = srtSpl.Where(x => !string.IsNullOrWhiteSpace(x)).Count().Equals(1) ? new[] { srtSpl[0], "ASC" } : new[] { srtSpl[0], srtSpl[1] };

                        // Parsing ignores case. A direction that is not recognised adds a warning
                        // and leaves the field out of SortedFields.
                        if (Enum.TryParse<SortDirection>(sfs[1], true, out var sortDirection))
                        {
                            SortedFields.Add(sfs[0], sortDirection);
                        }
                        else
                        {
                            _ = br.AddWarning(0, "The sorted column has a wrong sorting direction. It should be 'asc' or 'desc'", sfs[0], sfs[1]);
                        }
                    }
                }
            }

            return br;
        }

        public string AddPaginationToQuery(string query)
        {
            var stringBuilder = new StringBuilder();
            this.AppendPaginationQuery(stringBuilder);
            // The clause is appended after a single space, for example "SELECT … ORDER BY Id ASC"
            // followed by the OFFSET/FETCH lines.
            return query + " " + stringBuilder;
        }

        public void AppendPaginationQuery(StringBuilder sb, string idColumnAlias = "Id")
        {
            sb.Append("ORDER BY ");
            // With no sort fields, the id column sorts ascending. The Join below then adds nothing
            // because the dictionary is empty.
            if (SortedFields.Count == 0)
            {
                sb.AppendFormat("{0} ASC", idColumnAlias);
            }

            // Each entry is written as the key and the enum name, such as "Name Desc". Only names
            // that matched a member of T were stored.
            sb.Append(string.Join(", ", SortedFields.Select(sf => $"{sf.Key} {sf.Value}")));
            sb.AppendLine();
            sb.Append("OFFSET @Offset ROWS\r\nFETCH NEXT @Limit ROWS ONLY;");
        }

        public void AppendPaginationQuery(StringBuilder sb, Dictionary<string, SortDirection> defaultSortedFields)
        {
            sb.Append("ORDER BY ");
            // The caller's default sort is used only when the sort string produced no valid field.
            if (SortedFields.Count == 0)
            {
                sb.Append(string.Join(", ", defaultSortedFields.Select(sf => $"{sf.Key} {sf.Value}")));
            }
            else
            {
                sb.Append(string.Join(", ", SortedFields.Select(sf => $"{sf.Key} {sf.Value}")));
            }

            sb.AppendLine();
            sb.Append("OFFSET @Offset ROWS\r\nFETCH NEXT @Limit ROWS ONLY;");
        }

        public DataAccessCommand AddSqlParameters(DataAccessCommand command)
        {
            // Both values are bound as nullable ints under the same names the clause text uses.
            _ = command.Parameters.Add(SqlParameterHelper.GetParameter("@Offset", (int?)Offset));

            _ = command.Parameters.Add(SqlParameterHelper.GetParameter("@Limit", (int?)Limit));

            return command;
        }

        public Dictionary<string, object> GetSqlParameters()
        {
            // These are the same two values keyed by parameter name, for callers that pass
            // parameters as a dictionary.
            return new Dictionary<string, object>()
            {
                { "@Offset", Offset },
                { "@Limit", Limit },
            };
        }
    }
}
