/*
 * Deletes export history records by id within the current domain, removing their farm links first.
 * ExportHistoryFarmDeleter runs on this session's connection with the same BR. The header DELETE
 * runs only if that step left BR successful, and the session is completed only if BR is still
 * successful afterwards. Ids that do not exist or belong to another domain are simply not matched.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Export.ExportHistory.Deleter
{
    public sealed class ExportHistoryDeleter
    {
        #region Execute

        /// <summary>
        ///     Execute the query to delete ExportHistory elements
        /// </summary>
        /// <exception cref="InvalidOperationException">If properties 'ExportHistoryIds' not set</exception>
        public void Execute()
        {
            // The check runs up front because both this class and the farm deleter reject a null
            // or empty id list.
            if (ExportHistoryIds == null)
            {
                throw new InvalidOperationException("ExportHistoryIds should be set !");
            }
            if (!ExportHistoryIds.Any())
            {
                throw new InvalidOperationException("ExportHistoryIds should not be empty !");
            }

            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistory>(Connect, BR);

            // Link rows go first, so no ExportHistory_Farm row is left referring to a removed
            // header.
            DeleteExportHistoryFarms(dataAccessSession.Connection);

            if (BR.IsSuccess)
            {
                using var command = dataAccessSession.CreateSqlCommand(Query);

                // All ids are sent as one table-valued parameter, so a single statement covers the
                // whole batch.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExportHistoryIds", ExportHistoryIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // In Sync, we don't want Header and Engine Triggers to be enabled !
                SyncSqlQueryService.UseContextInQuery(SyncConcept.ExportHistory, command);

                command.ExecuteNonQuery();
            }

            if (BR.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// The child gets the same id collection and BR, and a failure there skips the header
        /// delete.
        /// </summary>
        private void DeleteExportHistoryFarms(ConnectBase connect)
        {
            var deleter = new ExportHistoryFarmDeleter
            {
                Connect = connect,
                BR = BR,
                ExportHistoryIds = ExportHistoryIds
            };

            deleter.Execute();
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

        #endregion

        #region Query

        private const string Query = @"
DELETE EH 
FROM PV.ExportHistory EH 
WHERE EH.Id IN (SELECT Id FROM @ExportHistoryIds) 
    AND EH.DomainId = @DomainId;
";

        #endregion
    }
}
