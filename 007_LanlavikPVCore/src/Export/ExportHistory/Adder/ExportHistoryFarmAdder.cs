/*
 * Inserts ExportHistory_Farm link rows, one INSERT per item, each tagged with the current domain
 * id, inside one data access session that is completed only when BR reports success. When
 * ExportHistoryAdder or ExportHistoryUpdater call it, they pass their own session connection and
 * their own BR, so its outcome flows back to them.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Export.ExportHistory.Adder
{
    public sealed class ExportHistoryFarmAdder
    {
        #region Execute

        /// <summary>
        ///     Execute the query to save ExportHistoryFarm elements
        /// </summary>
        /// <exception cref="InvalidOperationException">If properties 'Items' not set</exception>
        public void Execute()
        {
            // A null or empty Items throws before any session is opened, so callers check the
            // count first.
            if (Items == null)
            {
                throw new InvalidOperationException("Items should be set !");
            }
            if (!Items.Any())
            {
                throw new InvalidOperationException("Items should not be empty !");
            }

            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistoryFarm>(Connect, BR);

            // Duplicate pairs in Items are sent as separate inserts; nothing here removes
            // duplicates.
            foreach (var item in Items)
            {
                using var command = dataAccessSession.CreateSqlCommand(Query);
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", item.FarmId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExportHistoryId", item.ExportHistoryId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                command.ExecuteNonQuery();
            }

            // Completion depends on the shared BR, not only on what this loop did.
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

        public IEnumerable<ExportHistoryFarm> Items { get; set; }

        #endregion

        #region Query

        private const string Query = @"
INSERT INTO PV.ExportHistory_Farm (FarmId, ExportHistoryId, DomainId)
VALUES (@FarmId, @ExportHistoryId, @DomainId);
";

        #endregion
    }
}
