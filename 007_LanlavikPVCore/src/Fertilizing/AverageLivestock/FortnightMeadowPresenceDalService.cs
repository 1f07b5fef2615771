using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    /// <summary>
    ///     Class charged of the FortnightMeadowPresence data access
    /// </summary>
    internal static class FortnightMeadowPresenceDalService
    {
        /// <summary>
        ///     Method to insert a list of FortnightMeadowPresence, for a specific AverageLivestockId, for present day
        /// </summary>
        /// <param name="fortnightMeadowPresences">List of FortnightMeadowPresence to insert</param>
        /// <param name="averageLiveStockId">The Id of AverageLiveStock</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">BusinessResult</param>
        internal static void Add(List<FortnightMeadowPresence> fortnightMeadowPresences, Guid averageLiveStockId, ConnectBase connect, BusinessResult businessResult)
        {
            // Exit if the list is empty
            if (fortnightMeadowPresences.IsNullOrEmpty())
            {
                // A null or empty list inserts nothing and leaves businessResult untouched.
                return;
            }

            // Read once before the loop so every inserted row carries the same domain.
            int domainId = SqlQueryService.GetCurrentDomainId();

            const string query = @"
INSERT INTO PV.FortnightMeadowPresence (AverageLivestockId, DomainId, FortnightOrder, DailyDurationMeadowPresence, CourseTime)
VALUES (@AverageLivestockId, @DomainId, @FortnightOrder, @DailyDurationMeadowPresence, @CourseTime);";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    // Loop through the fortnight meadow presences to insert
                    foreach (FortnightMeadowPresence fortnightMeadowPresence in fortnightMeadowPresences)
                    {
                        // The one command is reused for every row, so parameters from the previous
                        // row must be cleared before they are set again.
                        dataAccessCommand.Parameters.Clear();

                        dataAccessCommand.SetParam("@AverageLivestockId", averageLiveStockId);
                        // Rows are tagged with the current domain; Load and Delete filter on the
                        // same domain, so rows from another domain stay invisible to them.
                        dataAccessCommand.SetParam("@DomainId", domainId); 
                        // The order is stored as an int; Load reads it back as a short.
                        dataAccessCommand.SetParam("@FortnightOrder", (int)fortnightMeadowPresence.FortnightOrder);
                        dataAccessCommand.SetParam("@DailyDurationMeadowPresence", fortnightMeadowPresence.DailyDurationMeadowPresence);
                        dataAccessCommand.SetParam("@CourseTime", fortnightMeadowPresence.CourseTime);

                        dataAccessCommand.ExecuteNonQuery();
                    }

                    // Complete the session if successful
                    if (businessResult.IsSuccess)
                    {
                        // Without Complete the session is not committed, so a failure on any row
                        // leaves all rows of this call uncommitted.
                        dataAccessSession.Complete();
                    }
                }
            }
        }

        /// <summary>
        ///     Method to get a list of FortnightMeadowPresence, from a specific AverageLivestockId, for present day
        /// </summary>
        /// <param name="averageLiveStockId">The Id of the AverageLiveStock</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>List of FortnightMeadowPresence</returns>
        internal static List<FortnightMeadowPresence> Load(Guid averageLiveStockId, ConnectBase connect, BusinessResult businessResult)
        {
            List<FortnightMeadowPresence> fortnightMeadowPresences = new List<FortnightMeadowPresence>();

            const string query = @"
SELECT
    FortnightOrder,
    DailyDurationMeadowPresence,
    CourseTime
FROM PV.FortnightMeadowPresence
WHERE
    AverageLivestockId = @AverageLivestockId
    AND DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AverageLivestockId", averageLiveStockId));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult dataReader = dataAccessCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Every row read is marked present on the farm, since a stored row
                            // means the livestock group is in the meadow for that fortnight.
                            fortnightMeadowPresences.Add(new FortnightMeadowPresence
                            {
                                FortnightOrder = dataReader.GetValue<short>("FortnightOrder"),
                                IsPresentOnFarm = true, // FortnightMeadowPresence is not marked for deletion, so it is in meadow.
                                DailyDurationMeadowPresence = dataReader.GetValue<decimal>("DailyDurationMeadowPresence"),
                                CourseTime = dataReader.GetValue<decimal>("CourseTime")
                            });
                        }
                    }

                    // Complete the session if successful
                    if (businessResult.IsSuccess)
                    {
                        // Completed only on success, in the same pattern as the writes; an empty
                        // result still returns an empty list, never null.
                        dataAccessSession.Complete();
                    }
                }
            }
            return fortnightMeadowPresences;
        }

        /// <summary>
        ///     Method to update a list of FortnightMeadowPresence, for a specific AverageLivestockId, 
        ///     for present day. First delete all existing records, then insert the new ones.
        /// </summary>
        /// <param name="fortnightMeadowPresences">List of FortnightMeadowPresence to insert</param>
        /// <param name="averageLiveStockId">The Id of AverageLiveStock</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">BusinessResult</param>
        internal static void Update(List<FortnightMeadowPresence> fortnightMeadowPresences, Guid averageLiveStockId, ConnectBase connect, BusinessResult businessResult)
        {
            // Exit if the list is null
            if (fortnightMeadowPresences == null)
            {
                // Only null skips the update; an empty list still deletes every existing row and
                // then inserts nothing, which clears the fortnights.
                return;
            }

            // First, delete all existing records.
            Delete(averageLiveStockId, connect, businessResult);

            // Proceed to insert the new records if the deletion was successful.
            if (businessResult.IsSuccess)
            {
                // Runs only after a successful delete, so old and new rows for the same fortnight
                // never exist together.
                Add(fortnightMeadowPresences, averageLiveStockId, connect, businessResult);

                // Lock the AverageLiveStock record to track changes when synchronizing with mobile.
                if (businessResult.IsSuccess)
                {
                    // The livestock record is locked only after both delete and insert succeeded,
                    // so mobile synchronisation sees a change only for a full replacement.
                    businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.AverageLivestock, 
                        "PV.AverageLivestock", new List<TableKeyColumn> { new TableKeyColumn { Name = "Id", Value = averageLiveStockId.ToString() } }, connect));
                }
            }
        }

        /// <summary>
        ///     Method to delete all FortnightMeadowPresence for a specific AverageLivestockId, for present day
        /// </summary>
        /// <param name="averageLiveStockId">The Id of the AverageLivestock</param>
        /// <param name="connect">Connection</param>
        /// <param name="businessResult">BusinessResult</param>
        internal static void Delete(Guid averageLiveStockId, ConnectBase connect, BusinessResult businessResult)
        {
            // Removes every fortnight of the livestock group in the current domain; rows of other
            // domains are kept.
            const string query = @"
DELETE FROM PV.FortnightMeadowPresence
WHERE
    PV.FortnightMeadowPresence.AverageLiveStockId = @AverageLiveStockId
    AND PV.FortnightMeadowPresence.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(query))
                {
                    dataAccessCommand.SetParam("@AverageLiveStockId", averageLiveStockId);
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Deleting when no rows exist is not an error, which lets Update run on a
                    // group with no fortnights yet.
                    dataAccessCommand.ExecuteNonQuery();

                    // Complete the session if successful
                    if (businessResult.IsSuccess)
                    {
                        // Each step opens its own session on the shared connection, so whether
                        // delete and insert commit together depends on that connection.
                        dataAccessSession.Complete();
                    }
                }
            }
        }

    }
}
