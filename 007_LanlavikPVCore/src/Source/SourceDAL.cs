/*
 * Reads lookup sources of the current domain from PV_System.Source, always excluding
 * software-tracker sources, with optional kind and code filters. LoadLookups gets its SQL text
 * from BuildLookupQuery and adds the matching parameters under the same conditions, so the two
 * must stay in step. Errors are recorded in BR, which is created on first access when none was
 * assigned.
 */
using System.Collections.Generic;
using System.Text;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Source;

namespace Lanlavik.PV.Core.Source
{
    public sealed class SourceDAL
    {
        public ConnectBase Connect { get; set; }
        private BusinessResult _br;
        /// <summary>
        /// Created lazily so LoadLookups always has a result to record into; LoadSourceService
        /// assigns its own result so that errors reach its caller.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                    _br = new BusinessResult();

                return _br;
            }

            set { _br = value; }
        }

        //Loading
        public List<LookupSource> LoadLookups(LookupSourceFilter filter)
        {
            List<LookupSource> lookups = new List<LookupSource>();

            using (DataAccessSession<SqlDataExceptionHandler<LookupSource>> s =
                new DataAccessSession<SqlDataExceptionHandler<LookupSource>>(Connect, BR))
            {
                using (DataAccessCommand cmd = s.CreateSqlCommand(BuildLookupQuery(filter)))
                {
                    // These two parameters are always needed, because the domain and
                    // software-tracker clauses are always in the query text.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SoftwareTracker", (int)SourceKind.SoftwareTracker));

                    // Same conditions as in BuildLookupQuery, so every @ placeholder in the text
                    // gets a parameter; if one side changed alone, the query would reference an
                    // undefined parameter.
                    if (filter != null && filter.SourceKind != SourceKind.Unknown)
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SourceKindId", (int)filter.SourceKind));

                    if (filter != null && !string.IsNullOrEmpty(filter.Code))
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", filter.Code));

                    using (DataAccessReaderResult result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            LookupSource lookup = new LookupSource();
                            lookup.Id = SqlQueryService.GetSmallIntFromDataReader(result, ColumnNames.Id);
                            lookup.Code = SqlQueryService.GetStringFromDataReader(result, ColumnNames.Code);
                            lookup.Name = SqlQueryService.GetStringFromDataReader(result, ColumnNames.Name);
                            // SourceKindId is read as a small int and cast straight to SourceKind.
                            lookup.Kind = (SourceKind)SqlQueryService.GetSmallIntFromDataReader(result, ColumnNames.SourceKindId);
                            lookups.Add(lookup);
                        }
                    }
                }

                // Complete is called only when BR still reports success after all rows were read.
                if (BR.IsSuccess)
                    s.Complete();
            }

            return lookups;
        }

        private static string BuildLookupQuery(LookupSourceFilter filter)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT S.Id AS Id, S.Code AS Code, S.Name AS Name, S.SourceKindId AS SourceKindId" + @"
FROM PV_System.Source S" + @"
WHERE S.DomainId = @LanlavikDomainId" + @"
AND S.SourceKindId <> @SoftwareTracker");

            // A null filter or an Unknown kind adds no kind clause. An empty Code adds no code
            // clause either. For example, a filter with a known kind and Code "" adds only the
            // SourceKindId line.
            if (filter != null && filter.SourceKind != SourceKind.Unknown)
                sb.AppendLine("AND S.SourceKindId = @SourceKindId");

            if (filter != null && !string.IsNullOrEmpty(filter.Code))
                sb.AppendLine("AND S.Code = @Code");

            return sb.ToString();
        }
    }
}
