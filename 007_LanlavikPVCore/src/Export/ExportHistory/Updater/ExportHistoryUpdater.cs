/*
 * Updates export history records by id within the current domain and rewrites their farm links.
 * Each item gets its own UPDATE, and only items whose update reports a positive CommandResult have
 * their FarmIds queued as new links. After the loop, the links of every item id are deleted
 * through ExportHistoryFarmDeleter and the queued links are inserted through
 * ExportHistoryFarmAdder. Both run on this session's connection and BR, so any failure keeps the
 * session from being completed.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Export.ExportHistory.Adder;
using Lanlavik.PV.Core.Export.ExportHistory.Deleter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Export.ExportHistory.Updater
{
    public sealed class ExportHistoryUpdater
    {
        #region Execute

        /// <summary>
        ///     Execute the query to update ExportHistory elements
        /// </summary>
        /// <exception cref="InvalidOperationException">If property 'Items' is not set</exception>
        public void Execute()
        {
            // Both checks run before a session opens, and they also guarantee that the id list
            // later given to the farm deleter is not empty.
            if (Items == null)
            {
                throw new InvalidOperationException("Items should be set !");
            }
            if (!Items.Any())
            {
                throw new InvalidOperationException("Items should not be empty !");
            }

            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistory>(Connect, BR);

            var exportHistoryFarms = new List<ExportHistoryFarm>();

            foreach (var item in Items)
            {
                // A fresh command is built for each item and disposed at the end of that
                // iteration.
                using var command = dataAccessSession.CreateSqlCommand(Query);
                command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@Date", item.Date));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ExportKindId", (int?)item.ExportKindId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", item.HarvestYearId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", item.ThirdId));

                // Where clause
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // In Sync, we don't want Header and Engine Triggers to be enabled !
                SyncSqlQueryService.UseContextInQuery(SyncConcept.ExportHistory, command);

                int cnt = 0;
                // Unlike ExportHistoryAdder, this reads CommandResult from the object
                // ExecuteNonQuery returns, and that object is itself disposed.
                using (var dataResult = command.ExecuteNonQuery())
                {
                    cnt = dataResult.CommandResult;
                }

                // An item with null or empty FarmIds adds nothing here, yet its existing links are
                // still deleted below.
                if (item.FarmIds != null && item.FarmIds.Count > 0 && cnt > 0)
                {
                    foreach (var farmId in item.FarmIds)
                    {
                        exportHistoryFarms.Add(new ExportHistoryFarm
                        {
                            FarmId = farmId,
                            ExportHistoryId = item.Id
                        });
                    }
                }
            }

            // Existing links are always deleted; new links are only added when at least one item
            // queued a farm.
            if (BR.IsSuccess)
            {
                // The delete must come before the add, because running it afterwards would remove
                // the links just inserted. Example: A is updated with farms {F1, F2}, while B
                // matches no row (CommandResult 0) with farm F3. This gives a delete for {A, B}
                // and inserts of (A,F1) and (A,F2) only.
                DeleteExportHistoryFarms(dataAccessSession.Connection, Items.Select(item => item.Id));

                // This is skipped when nothing was queued, because ExportHistoryFarmAdder throws
                // on an empty list.
                if (exportHistoryFarms.Count > 0)
                {
                    AddExportHistoryFarms(dataAccessSession.Connection, exportHistoryFarms);
                }
            }

            if (BR.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// It receives all item ids, including items whose update matched nothing.
        /// </summary>
        private void DeleteExportHistoryFarms(ConnectBase connect, IEnumerable<Guid> exportHistoryIds)
        {
            var deleter = new ExportHistoryFarmDeleter
            {
                Connect = connect,
                BR = BR,
                ExportHistoryIds = exportHistoryIds
            };

            deleter.Execute();
        }

        private void AddExportHistoryFarms(ConnectBase connect, IEnumerable<ExportHistoryFarm> ehf)
        {
            var adder = new ExportHistoryFarmAdder
            {
                Connect = connect,
                BR = BR,
                Items = ehf
            };

            adder.Execute();
        }
        #endregion
        #region Properties

        private BusinessResult _br;

        /// <summary>
        /// A BusinessResult is created on first read when none was assigned; the sync service
        /// leaves it unset and returns it after Execute.
        /// </summary>
        public BusinessResult BR
        {
            get => _br ?? (_br = new BusinessResult());
            set => _br = value;
        }

        public ConnectBase Connect { get; set; }

        public IEnumerable<Common.Export.ExportHistory> Items { get; set; }

        #endregion

        #region Query

        private const string Query = @"
UPDATE PV.ExportHistory SET Date = @Date
, ExportKindId = @ExportKindId
, HarvestYearId = @HarvestYearId
, ThirdId = @ThirdId
WHERE Id = @Id
    AND DomainId = @DomainId;
";

        #endregion

    }
}
