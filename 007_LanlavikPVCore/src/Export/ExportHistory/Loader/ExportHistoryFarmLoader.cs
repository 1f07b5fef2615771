/*
 * Loads the farm links of a set of export history ids and groups them by id in Result. Result is
 * seeded with an empty list for each requested id before the query runs, so every requested id has
 * an entry even when it has no links. ExportHistoryLoader relies on this when it indexes Result by
 * each record's id. A single SELECT, filtered by a table-valued id parameter and the current
 * domain, then fills the lists row by row.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Export.ExportHistory.Loader
{
    public sealed class ExportHistoryFarmLoader
    {
        #region Execute

        /// <summary>
        ///     Execute the query to get ExportHistoryFarm list depend of ExportHistoryIds and also fill Result dictionary
        /// </summary>
        /// <exception cref="InvalidOperationException">If property 'ExportHistoryIds' is not set</exception>
        public void Execute()
        {
            if (ExportHistoryIds == null)
            {
                throw new InvalidOperationException("ExportHistoryIds should be set !");
            }
            if (!ExportHistoryIds.Any())
            {
                throw new InvalidOperationException("ExportHistoryIds should not be empty !");
            }

            // Result is replaced before the session opens, so it is non-null even when the query
            // fails.
            Result = new Dictionary<Guid, List<ExportHistoryFarm>>();

            // A duplicate id in ExportHistoryIds makes Dictionary.Add throw ArgumentException.
            foreach (var ehId in ExportHistoryIds)
            {
                Result.Add(ehId, new List<ExportHistoryFarm>());
            }

            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistoryFarm>(Connect, BR);
            using var command = dataAccessSession.CreateSqlCommand(Query);

            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExportHistoryIds", ExportHistoryIds));
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                var ehf = new ExportHistoryFarm();

                ehf.ExportHistoryId = SqlQueryService.GetGuidFromDataReader(reader, "ExportHistoryId");
                ehf.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");

                // Each row's ExportHistoryId passed the same id filter, so the key is always
                // present. For example, ids {X, Y} and rows (X,F1) and (X,F2) give X -> [F1, F2]
                // and Y -> [].
                Result[ehf.ExportHistoryId].Add(ehf);
            }

            if (BR.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }
        #endregion
        #region Properties

        private BusinessResult _br;

        public BusinessResult BR
        {
            get => _br ?? (_br = new BusinessResult());
            set => _br = value;
        }

        public ConnectBase Connect { get; set; }

        public IEnumerable<Guid> ExportHistoryIds { get; set; }

        public Dictionary<Guid, List<ExportHistoryFarm>> Result { get; set; }

        #endregion

        #region Query

        private const string Query = @"
SELECT ExportHistoryId
, FarmId
FROM PV.ExportHistory_Farm
WHERE ExportHistoryId IN (SELECT Id FROM @ExportHistoryIds)
AND DomainId = @DomainId;
";

        #endregion
    }
}
