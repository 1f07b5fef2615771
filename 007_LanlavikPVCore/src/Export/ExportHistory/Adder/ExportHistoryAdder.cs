/*
 * Inserts a batch of export history records and then their farm links, all through one data access
 * session. Each item gets its own INSERT command scoped to the current domain, and its FarmIds are
 * collected into link objects along the way. After the loop, a single ExportHistoryFarmAdder runs
 * on the same session connection and the same BusinessResult, so a failure there stops the session
 * from being completed. The session is marked complete only if BR still reports success at the
 * end.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Export.ExportHistory.Adder
{

    public sealed class ExportHistoryAdder
    {
        #region Execute

        /// <summary>
        ///     Execute the query to save ExportHistory elements
        /// </summary>
        /// <exception cref="InvalidOperationException">If properties 'Items' not set</exception>
        public void Execute()
        {
            // Both checks run before any session is opened, so a null or empty Items never reaches
            // the database.
            if (Items == null)
            {
                throw new InvalidOperationException("Items should be set !");
            }
            if (!Items.Any())
            {
                throw new InvalidOperationException("Items should not be empty !");
            }

            // The session is given Connect and BR; every later step is gated on BR.IsSuccess.
            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistory>(Connect, BR);
            var exportHistoryFarms = new List<ExportHistoryFarm>();

            foreach (var item in Items)
            {
                // A fresh command is built for each item and disposed at the end of that
                // iteration.
                using var command = dataAccessSession.CreateSqlCommand(Query);
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.Id));
                command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@Date", item.Date));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ExportKindId", (int?)item.ExportKindId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", item.HarvestYearId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", item.ThirdId));

                // In Sync, we don't want Header and Engine Triggers to be enabled !
                SyncSqlQueryService.UseContextInQuery(SyncConcept.ExportHistory, command);

                command.ExecuteNonQuery();

                // Links are only queued here and inserted after all headers. For example, item A
                // with FarmIds {F1, F2} and item B with null FarmIds give two header inserts and
                // one link batch of (A,F1) and (A,F2).
                if (item.FarmIds != null && item.FarmIds.Count > 0)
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

            // This is skipped when no item had farms, because ExportHistoryFarmAdder throws on an
            // empty list.
            if (BR.IsSuccess && exportHistoryFarms.Count > 0)
            {
                AddExportHistoryFarms(dataAccessSession.Connection, exportHistoryFarms);
            }

            if (BR.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }
        /// <summary>
        /// The child shares this instance's BR and the session connection, so its outcome decides
        /// whether Complete runs.
        /// </summary>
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
        /// A BusinessResult is created on first read when none was assigned; callers assign one to
        /// share a single result across several components.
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
INSERT INTO PV.ExportHistory (Id, Date, ExportKindId, DomainId, HarvestYearId, ThirdId)
VALUES (@Id, @Date, @ExportKindId, @DomainId, @HarvestYearId, @ThirdId);
";

        #endregion
    }
}
