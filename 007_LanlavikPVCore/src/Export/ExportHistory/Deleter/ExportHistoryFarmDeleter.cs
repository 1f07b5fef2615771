/*
 * Deletes every ExportHistory_Farm link row whose ExportHistoryId is in the given list and whose
 * DomainId matches the current domain, using one statement in its own data access session.
 * ExportHistoryDeleter and ExportHistoryUpdater call it with their connection and BR before
 * removing or rewriting links.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Export.ExportHistory.Deleter
{
    public sealed class ExportHistoryFarmDeleter
    {
        #region Execute

        /// <summary>
        ///     Execute the query to delete ExportHistoryFarm elements
        /// </summary>
        /// <exception cref="InvalidOperationException">If property 'ExportHistoryIds' not set</exception>
        public void Execute()
        {
            // Empty input throws instead of running a delete that would match nothing.
            if (ExportHistoryIds == null)
            {
                throw new InvalidOperationException("ExportHistoryIds should be set !");
            }
            if (!ExportHistoryIds.Any())
            {
                throw new InvalidOperationException("ExportHistoryIds should not be empty !");
            }

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistoryFarm>(Connect, BR))
            {
                using var command = dataAccessSession.CreateSqlCommand(Query);

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExportHistoryIds", ExportHistoryIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // The count of removed rows is ignored, so an id with no links is not an error.
                command.ExecuteNonQuery();

                // Complete is reached only inside the using block, before the session is disposed.
                if (BR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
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

        #endregion

        #region Query

        private const string Query = @"
DELETE EHF
FROM PV.ExportHistory_Farm EHF
WHERE EHF.ExportHistoryId IN (SELECT Id FROM @ExportHistoryIds)
AND EHF.DomainId = @DomainId;
";

        #endregion
    }
}
