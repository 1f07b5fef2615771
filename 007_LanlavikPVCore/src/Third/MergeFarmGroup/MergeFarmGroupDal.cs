/*
 * Reads and writes merge farm group history rows for synchronization. Loading uses SQL Server
 * change tracking: rows changed since the caller's last sync version are bounded by a current
 * version, filtered to one operation kind, joined back to the live table and mapped into objects
 * inside a BusinessResult. Inserting writes each supplied history row under the current domain.
 * Both methods open a DataAccessSession on the given connection and call Complete on it at the
 * end.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.MergeFarmGroup;

namespace Lanlavik.PV.Core.Third.MergeFarmGroup
{
    public static class MergeFarmGroupDal
    {
        /// <summary>
        /// Delegates with the Create action, so only rows created between the two versions come
        /// back.
        /// </summary>
        public static BusinessResult<List<MergeFarmGroupHistory>> LoadAddedMergeFarmGroupHistories
        (
            long lastSyncVersion,
            long currentSyncVersion,
            ConnectBase connect
        )
        {
            return LoadDifferentialMergeFarmGroupHistories(lastSyncVersion, currentSyncVersion, SyncAction.Create, connect);
        }

        public static BusinessResult<List<MergeFarmGroupHistory>> LoadDifferentialMergeFarmGroupHistories
        (
            long lastSyncVersion,
            long currentSyncVersion,
            SyncAction syncAction,
            ConnectBase connect
        )
        {
            var result = new BusinessResult<List<MergeFarmGroupHistory>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // CHANGETABLE yields one row per key changed after @LastSyncVersion. The
                // creation-version bound drops rows created after @CurrentSyncVersion; with last
                // 10 and current 15, a row created at version 17 is left out of this call. The
                // inner join drops keys whose row no longer exists, and the DomainId filter keeps
                // only the current domain.
                const string sqlSelectMergeFarmGroupHistory = @"
                                    SELECT MFGH.Id
                                    , MFGH.MergeId
                                    , MFGH.SourceFarmGroupId
                                    , MFGH.DestinationFarmGroupId
                                    FROM CHANGETABLE(CHANGES PV.MergeFarmGroupHistory, @LastSyncVersion) CT
                                    INNER JOIN PV.MergeFarmGroupHistory MFGH ON (CT.Id = MFGH.Id)
                                    WHERE MFGH.DomainId = @DomainId
                                    AND CT.SYS_CHANGE_CREATION_VERSION <= @CurrentSyncVersion
                                    AND CT.SYS_CHANGE_OPERATION = @SyncAction;";

                using (var command = session.CreateSqlCommand(sqlSelectMergeFarmGroupHistory))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLongParameter("@LastSyncVersion", lastSyncVersion));
                    command.Parameters.Add(SqlQueryService.CreateLongParameter("@CurrentSyncVersion", currentSyncVersion));
                    // EnumHelper.GetDataValue turns the action into its stored code, which must
                    // equal the operation code change tracking writes in SYS_CHANGE_OPERATION, or
                    // no row matches.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SyncAction", EnumHelper.GetDataValue(syncAction), false));

                    using (var reader = command.ExecuteReader())
                    {
                        // The list is created once the reader is open, so a call with no matching
                        // changes returns an empty list rather than null.
                        result.Value = new List<MergeFarmGroupHistory>();

                        while (reader.Read())
                        {
                            var historical = new MergeFarmGroupHistory();
                            historical.Id = reader.GetGuidValue("Id");
                            historical.MergeId = reader.GetGuidValue("MergeId");
                            historical.SourceFarmGroupId = reader.GetGuidValue("SourceFarmGroupId");
                            historical.DestinationFarmGroupId = reader.GetGuidValue("DestinationFarmGroupId");

                            result.Value.Add(historical);
                        }
                    }
                }

                // The session is completed only when reading raised no violations.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Ajout des changements de groupe synchronisés.
        /// </summary>
        /// <param name="mergeFarmGroupHistories"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static BusinessResult AddMergeFarmGroupHistories(
            IEnumerable<MergeFarmGroupHistory> mergeFarmGroupHistories,
            ConnectBase connect)
        {
            var result = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                const string sqlInsertMergeFarmGroupHistories = @"
                                    INSERT INTO PV.MergeFarmGroupHistory
                                    (Id
                                    , MergeId
                                    , SourceFarmGroupId
                                    , DestinationFarmGroupId
                                    , TreatmentReportId
                                    , DomainId)
                                    VALUES
                                    (@Id
                                    , @MergeId
                                    , @SourceFarmGroupId
                                    , @DestinationFarmGroupId
                                    , @TreatmentReportId
                                    , @DomainId);";

                // One command is reused for every row, so its parameters are cleared at the start
                // of each iteration; adding them again to the same collection would otherwise
                // duplicate the names.
                using (var sqlCommand = session.CreateSqlCommand(sqlInsertMergeFarmGroupHistories))
                {

                    foreach (var mergeFarmGroupHistory in mergeFarmGroupHistories)
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mergeFarmGroupHistory.Id));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MergeId", mergeFarmGroupHistory.MergeId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SourceFarmGroupId", mergeFarmGroupHistory.SourceFarmGroupId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@DestinationFarmGroupId", mergeFarmGroupHistory.DestinationFarmGroupId));
                        // TreatmentReportId is the only value written through a nullable
                        // parameter.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@TreatmentReportId", mergeFarmGroupHistory.TreatmentReportId));

                        // The returned object is disposed at once; only the side effect of the
                        // insert matters.
                        using (sqlCommand.ExecuteNonQuery()) { }
                    }
                }

                // Complete is reached once every row has been inserted; an empty input issues no
                // statement before it.
                session.Complete();
            }

            return result;
        }
    }
}
