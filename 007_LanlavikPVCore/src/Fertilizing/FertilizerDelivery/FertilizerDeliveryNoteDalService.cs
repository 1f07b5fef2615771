/*
 * Reads and writes fertilizer delivery notes and their spreading rows in PV.FertilizerDeliveryNote
 * and PV.FertilizerDeliveryNote_Spreading, with each statement filtering on or writing the current
 * domain id. Quantities and worked surfaces are kept in the database in reference units. Writers
 * look up the fertilizer's unit in PV.Supply, either by fertilizer id or by note id, and convert
 * into the reference unit with the plot-maintenance unit conversions; loaders convert back out of
 * it. Methods open a DataAccessSession and call Complete only when their merged BusinessResult is
 * successful, and most nested calls get the session's connection. Note writers store the note row
 * before its spreadings, and deletes remove spreadings before notes.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    /// <summary>
    /// Fertilizer Delivery note DAL service.
    /// </summary>
    public static class FertilizerDeliveryNoteDalService
    {
        /// <summary>Gets sync concept associated to fertilizer delivery notes. This is used to determine used context in queries.</summary>
        public static SyncConcept SyncConcept
        {
            // Handed to SyncSqlQueryService.UseContextInQuery by several write commands below, so
            // those commands carry the fertilizer delivery note sync context.
            get { return SyncConcept.FertilizerDeliveryNote; }
        }

        /// <summary>
        /// Loads fertilizer delivery notes.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Result.</returns>
        public static Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteCollection> LoadFertilizerDeliveryNotes(FertilizerDeliveryNoteFilter filter, Lanlavik.Data.ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The sync check receives whether the filter's FilterInfoLevels includes
            // IncludeDeleted; this runs before any database work, right after the null check on
            // the filter itself.
            SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & FilterInfoLevels.IncludeDeleted) == FilterInfoLevels.IncludeDeleted);

            // Read once and reused for every row: under SyncAction.Remove only note ids are read,
            // and the spreading load further down is skipped.
            var currentSyncAction = SyncSqlQueryService.GetSyncAction();

            // Later steps merge into this result, and its success decides whether the session
            // completes.
            Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteCollection> result = new Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteCollection>();

            // The SQL text is built before the session opens. Its optional joins and conditions
            // test the same filter members as SetLoadFertilizerDeliveryNotesParameters, so the two
            // methods must change together or the query will name a parameter that was never
            // added.
            string query = BuildLoadFertilizerDeliveryNotesQuery(filter);

            using DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote>(connect, result);

            // Load unit conversions.
            Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, session.Connection, result);

            using (Lanlavik.Data.SqlClient.DataAccessCommand selectFertilizerDeliveryNoteCommand = session.CreateSqlCommand(query))
            {
                // Parameters go onto the command before ExecuteReader; the query built above
                // already refers to each one it needs.
                SetLoadFertilizerDeliveryNotesParameters(filter, selectFertilizerDeliveryNoteCommand);

                using Lanlavik.Data.SqlClient.DataAccessReaderResult reader = selectFertilizerDeliveryNoteCommand.ExecuteReader();

                // Created after the reader opens; when no row matches, Value is an empty
                // collection, not null.
                result.Value = new FertilizerDeliveryNoteCollection();

                while (reader.Read())
                {
                    // Each row is converted with the conversion table fetched once above instead
                    // of a lookup per row.
                    FertilizerDeliveryNote fertilizerDeliveryNote = ReadFertilizerDeliveryNote(currentSyncAction, unitConversions, reader);
                    result.Value.Add(fertilizerDeliveryNote);
                }
            }

            // Load fertilizer delivery note spreadings.
            if (currentSyncAction != SyncAction.Remove && result.IsSuccess && result.Value.Any() && filter.FertilizerDeliveryNoteInfoLevels.HasFlag(FertilizerDeliveryNoteInfoLevels.IncludeSpreadings))
            {
                // All spreadings of the loaded notes come back in one query on the session's
                // connection, also limited by filter.PlotIds when set. The Any() test above keeps
                // this from running with an empty id list, which would add no note condition and
                // load every spreading of the domain.
                Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteSpreadingCollection> fertilizerDeliveryNoteSpreadingResult = LoadFertilizerDeliveryNoteSpreadings(filter, result.Value.Select(x => x.Id).ToList(), session.Connection);
                result.Merge(fertilizerDeliveryNoteSpreadingResult);

                foreach (FertilizerDeliveryNote deliveryNote in result.Value)
                {
                    // Spreadings are matched to notes by FertilizerDeliveryNoteId. With notes A
                    // and B and spreadings a1, a2 and b1, A receives a1 and a2 and B receives b1.
                    // A spreading whose note id matches no loaded note is not attached anywhere.
                    // SpreadingCollection exists because ReadFertilizerDeliveryNote creates it
                    // when the action is not Remove.
                    deliveryNote.SpreadingCollection.AddRange(fertilizerDeliveryNoteSpreadingResult.Value.Where(x => GuidHelper.IsEqual(x.FertilizerDeliveryNoteId, deliveryNote.Id)));
                }
            }

            // Complete is reached only when the note read, the unit conversions and any spreading
            // load all left the result successful.
            if (result.IsSuccess)
            {
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Sets the load fertilizer delivery notes parameters.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="selectFertilizerDeliveryNoteCommand">The select fertilizer delivery note command.</param>
        private static void SetLoadFertilizerDeliveryNotesParameters(FertilizerDeliveryNoteFilter filter, Lanlavik.Data.SqlClient.DataAccessCommand selectFertilizerDeliveryNoteCommand)
        {
            // Always set, because every form of the built query filters on
            // PV.FertilizerDeliveryNote.DomainId.
            selectFertilizerDeliveryNoteCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

            if (filter.DefaultFilterSettings != null)
            {
                // Same test as the FarmGroup join in the query builder: either FarmGroupIds or
                // CompanyIds being non-empty adds the table parameter, which is filled from
                // FarmGroupIds.
                if (!EnumerableHelper.IsNullOrEmpty(filter.DefaultFilterSettings.FarmGroupIds) || !EnumerableHelper.IsNullOrEmpty(filter.DefaultFilterSettings.CompanyIds))
                {
                    selectFertilizerDeliveryNoteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));
                }

                // Set only for a non-empty id, matching the HarvestYearId condition the builder
                // appends under the same test.
                if (!GuidHelper.IsNullOrEmpty(filter.DefaultFilterSettings.HarvestYearId))
                {
                    selectFertilizerDeliveryNoteCommand.SetParam("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId);
                }
            }

            // Matches the spreading join and PlotId condition the builder adds when filter.PlotIds
            // is non-empty.
            if (!EnumerableHelper.IsNullOrEmpty(filter.PlotIds))
            {
                selectFertilizerDeliveryNoteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
            }

            // Runs last, once the parameters this method owns are on the command, and receives the
            // note table name, its key column and the filter.
            SqlQueryService.CompleteQuery(selectFertilizerDeliveryNoteCommand, "PV.FertilizerDeliveryNote", "Id", filter);
        }

        /// <summary>
        /// Reads the fertilizer delivery notes.
        /// </summary>
        /// <param name="syncAction">The synchronize action.</param>
        /// <param name="unitConversions">The unit conversions.</param>
        /// <param name="reader">The reader.</param>
        /// <returns>FertilizerDeliveryNotes.</returns>
        private static FertilizerDeliveryNote ReadFertilizerDeliveryNote(SyncAction syncAction, Dictionary<Guid, decimal> unitConversions, Lanlavik.Data.SqlClient.DataAccessReaderResult reader)
        {
            // A new note object is built for every row, so notes read from separate rows never
            // share state.
            FertilizerDeliveryNote fertilizerDeliveryNote = new FertilizerDeliveryNote();
            fertilizerDeliveryNote.Id = reader.GetGuidValue("Id");

            // For a removal sync only Id is read. The other columns stay unread and
            // SpreadingCollection stays unset, which is why LoadFertilizerDeliveryNotes skips the
            // spreading load in that case.
            if (syncAction != SyncAction.Remove)
            {
                fertilizerDeliveryNote.DeliveryDate = reader.GetNullableValue<DateTime>("DeliveryDate");
                fertilizerDeliveryNote.FarmGroupId = reader.GetNullableValue<Guid>("FarmGroupId");
                fertilizerDeliveryNote.HarvestYearId = reader.GetGuidValue("HarvestYearId");
                fertilizerDeliveryNote.Code = reader.GetStringValue("Code");
                fertilizerDeliveryNote.ProducerId = reader.GetGuidValue("ProducerId");
                fertilizerDeliveryNote.ReceiverId = reader.GetGuidValue("ReceiverId");
                fertilizerDeliveryNote.FertilizerId = reader.GetNullableValue<Guid>("FertilizerId");
                fertilizerDeliveryNote.DomainId = reader.GetValue<int>("DomainId");
                fertilizerDeliveryNote.Comment = reader.GetStringValue("Comment");

                // UnitId comes from the LEFT JOIN on PV.Supply, so a note with no fertilizer still
                // produces a row. Its stored reference-unit quantity is converted back into that
                // unit, and a null conversion result is exposed as 0.
                Guid unitId = reader.GetGuidValue("UnitId");
                decimal? quantity = reader.GetNullableValue<decimal>("Quantity");
                quantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitId, quantity, unitConversions);
                fertilizerDeliveryNote.Quantity = quantity ?? 0;

                // An empty collection here lets LoadFertilizerDeliveryNotes AddRange into it
                // without a null check.
                fertilizerDeliveryNote.SpreadingCollection = new FertilizerDeliveryNoteSpreadingCollection();
            }

            return fertilizerDeliveryNote;
        }

        /// <summary>
        /// Builds the load fertilizers delivery notes query.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>Query as string.</returns>
        private static string BuildLoadFertilizerDeliveryNotesQuery(FertilizerDeliveryNoteFilter filter)
        {
            // The base query always left-joins PV.Supply on fertilizer and domain so UnitId is
            // available for quantity conversion. Later fragments are appended in SQL order: joins
            // first, then the WHERE on DomainId, then AND conditions. Each fragment starts with a
            // space so it does not fuse with the previous token.
            string query = @"@SELECT  PV.FertilizerDeliveryNote.Id
                                                        ,PV.FertilizerDeliveryNote.DomainId
                                                        ,PV.FertilizerDeliveryNote.FarmGroupId
                                                        ,PV.FertilizerDeliveryNote.Code
                                                        ,PV.FertilizerDeliveryNote.DeliveryDate                                                        
                                                        ,PV.FertilizerDeliveryNote.HarvestYearId
                                                        ,PV.FertilizerDeliveryNote.ProducerId
                                                        ,PV.FertilizerDeliveryNote.ReceiverId
                                                        ,PV.FertilizerDeliveryNote.FertilizerId
                                                        ,PV.FertilizerDeliveryNote.Comment
                                                        ,PV.FertilizerDeliveryNote.Quantity
                                                        ,PV.Supply.UnitId
                                                @FROM
                                                    PV.FertilizerDeliveryNote 
                                                    LEFT OUTER JOIN PV.Supply ON PV.FertilizerDeliveryNote.FertilizerId = PV.Supply.Id AND PV.FertilizerDeliveryNote.DomainId = PV.Supply.DomainId ";

            // The spreading join exists only for the plot filter appended further down. Because
            // that filter tests the spreading's PlotId, notes with no spreading on a requested
            // plot drop out even though the join is LEFT.
            if (!EnumerableHelper.IsNullOrEmpty(filter.PlotIds))
            {
                query += @" LEFT JOIN PV.FertilizerDeliveryNote_Spreading ON
                                                            PV.FertilizerDeliveryNote_Spreading.FertilizerDeliveryNoteId = PV.FertilizerDeliveryNote.Id AND
                                                            PV.FertilizerDeliveryNote_Spreading.DomainId = PV.FertilizerDeliveryNote.DomainId";
            }

            if (filter.DefaultFilterSettings != null)
            {
                // The inner join keeps only notes whose FarmGroupId exists in PV.FarmGroup; the IN
                // condition added after WHERE then limits them to the @FarmGroupIds table.
                if (!EnumerableHelper.IsNullOrEmpty(filter.DefaultFilterSettings.FarmGroupIds) || !EnumerableHelper.IsNullOrEmpty(filter.DefaultFilterSettings.CompanyIds))
                {
                    query += @" INNER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.FertilizerDeliveryNote.FarmGroupId ";
                }
            }

            // Every query form reaches this clause, so the domain filter is never omitted.
            query += " @WHERE PV.FertilizerDeliveryNote.DomainId = @DomainId ";

            if (filter.DefaultFilterSettings != null)
            {
                // Must stay paired with the join above: this condition names PV.FarmGroup, which
                // exists in the query only when that join was added.
                if (!EnumerableHelper.IsNullOrEmpty(filter.DefaultFilterSettings.FarmGroupIds) || !EnumerableHelper.IsNullOrEmpty(filter.DefaultFilterSettings.CompanyIds))
                {
                    query += " AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)";
                }
            }

            // Appended only when default settings exist and carry a non-empty harvest year id, the
            // same test that sets @HarvestYearId.
            if (filter.DefaultFilterSettings != null && !GuidHelper.IsNullOrEmpty(filter.DefaultFilterSettings.HarvestYearId))
            {
                query += " AND PV.FertilizerDeliveryNote.HarvestYearId = @HarvestYearId";
            }

            // This is the condition that filters through the spreading join added above.
            if (!EnumerableHelper.IsNullOrEmpty(filter.PlotIds))
            {
                query += " AND PV.FertilizerDeliveryNote_Spreading.PlotId IN (SELECT Id FROM @PlotIds)";
            }

            return query;
        }

        /// <summary>Loads the fertilizer delivery note spreadings.</summary>
        /// <param name="filter">The filter.</param>
        /// <param name="fertilizerDeliveryNoteIds">The id of delivery notes.</param>
        /// <param name="connect">The connect.</param>
        /// <returns><see cref="Lanlavik.Data.BusinessResult"/> with delivery spreadingCollection or error type.</returns>
        public static Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteSpreadingCollection> LoadFertilizerDeliveryNoteSpreadings(FertilizerDeliveryNoteFilter filter, List<Guid> fertilizerDeliveryNoteIds, Lanlavik.Data.ConnectBase connect)
        {
            // Only the filter is checked; a null or empty id list is accepted and simply adds no
            // note condition.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Create query.
            string query = string.Empty;
            // Value is created up front, so callers can enumerate it even when no row is read.
            Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteSpreadingCollection> result = new Lanlavik.Data.BusinessResult<FertilizerDeliveryNoteSpreadingCollection>();
            result.Value = new FertilizerDeliveryNoteSpreadingCollection();

            // Spreading values are converted from reference units, so the conversion table and the
            // reference plot-kind surface unit are loaded before the query runs; failures of
            // either are merged into the result.
            var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, connect as Lanlavik.Progiciel.Data.Connect, result);
            Lanlavik.Data.BusinessResult unitResult;
            Lanlavik.PV.Common.List.Unit.Unit plotKindSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.Reference, connect as Lanlavik.Progiciel.Data.Connect, out unitResult);
            result.Merge(unitResult);

            query += @"
                                                SELECT PV.FertilizerDeliveryNote_Spreading.FertilizerDeliveryNoteId
                                                        ,PV.FertilizerDeliveryNote_Spreading.Id as FertilizerDeliveryNoteSpreadingId
                                                        ,PV.FertilizerDeliveryNote_Spreading.Date
                                                        ,PV.FertilizerDeliveryNote_Spreading.PlotId
                                                        ,PV.FertilizerDeliveryNote_Spreading.CropId
                                                        ,PV.FertilizerDeliveryNote_Spreading.SPEKindId
                                                        ,PV.FertilizerDeliveryNote_Spreading.ZNTKindId
                                                        ,PV.FertilizerDeliveryNote_Spreading.WorkedSurface
                                                        ,PV.FertilizerDeliveryNote_Spreading.Quantity
                                                        ,PV.FertilizerDeliveryNote_Spreading.PlotName
                                                        ,PV.FertilizerDeliveryNote_Spreading.IsletName
                                                        ,S.UnitId
                                                FROM PV.FertilizerDeliveryNote_Spreading
                                                INNER JOIN PV.FertilizerDeliveryNote FDN ON FDN.Id = PV.FertilizerDeliveryNote_Spreading.FertilizerDeliveryNoteId AND FDN.DomainId = PV.FertilizerDeliveryNote_Spreading.DomainId
                                                LEFT OUTER JOIN PV.Supply S ON FDN.FertilizerId = S.Id AND FDN.DomainId = S.DomainId
                                                WHERE PV.FertilizerDeliveryNote_Spreading.DomainId = @DomainId ";

            // With an empty or null list, only the domain and the optional plot filter restrict
            // the rows.
            if (!EnumerableHelper.IsNullOrEmpty(fertilizerDeliveryNoteIds))
            {
                query += " AND PV.FertilizerDeliveryNote_Spreading.FertilizerDeliveryNoteId IN (SELECT Id FROM @FertilizerDeliveryNoteIds)";
            }

            // Uses the same filter.PlotIds as the note query, so a spreading on another plot is
            // not returned even when its note is.
            if (!EnumerableHelper.IsNullOrEmpty(filter.PlotIds))
            {
                query += " AND PV.FertilizerDeliveryNote_Spreading.PlotId IN (SELECT Id FROM @PlotIds)";
            }

            // Rows of one note come out grouped together; LoadFertilizerDeliveryNotes matches by
            // id, so it does not depend on this order.
            query += " ORDER BY PV.FertilizerDeliveryNote_Spreading.FertilizerDeliveryNoteId";

            // Execute query.
            using DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result);

            using Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query);

            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

            // Each table parameter is added under exactly the same test as its IN clause above;
            // the two tests have to stay in step.
            if (!EnumerableHelper.IsNullOrEmpty(fertilizerDeliveryNoteIds))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNoteIds", fertilizerDeliveryNoteIds));
            }

            if (!EnumerableHelper.IsNullOrEmpty(filter.PlotIds))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
            }

            using (Lanlavik.Data.SqlClient.DataAccessReaderResult reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    FertilizerDeliveryNoteSpreading fertilizerDeliveryNoteSpreading = new FertilizerDeliveryNoteSpreading();

                    // Read from the aliased column, since the select also returns the parent note
                    // id under FertilizerDeliveryNoteId.
                    fertilizerDeliveryNoteSpreading.Id = reader.GetGuidValue("FertilizerDeliveryNoteSpreadingId");
                    fertilizerDeliveryNoteSpreading.CropId = reader.GetNullableValue<Guid>("CropId");
                    fertilizerDeliveryNoteSpreading.PlotId = reader.GetNullableValue<Guid>("PlotId");
                    fertilizerDeliveryNoteSpreading.PlotName = reader.GetStringValue("PlotName");
                    fertilizerDeliveryNoteSpreading.SPEKindId = reader.GetNullableValue<Guid>("SPEKindId");
                    fertilizerDeliveryNoteSpreading.ZNTKindId = reader.GetNullableValue<Guid>("ZNTKindId");
                    fertilizerDeliveryNoteSpreading.FertilizerDeliveryNoteId = reader.GetGuidValue("FertilizerDeliveryNoteId");
                    fertilizerDeliveryNoteSpreading.Date = reader.GetNullableValue<DateTime>("Date");
                    fertilizerDeliveryNoteSpreading.IsletName = reader.GetStringValue("IsletName");

                    // The worked surface is stored in the reference plot-kind surface unit and
                    // converted back with the conversion table; a null result becomes 0.
                    decimal? workedSurface = reader.GetValue<decimal>("WorkedSurface");
                    workedSurface = CommonUnitRuleDalService.ConvertFromReferenceUnit(plotKindSurfaceUnit.Id, workedSurface, unitConversions);
                    fertilizerDeliveryNoteSpreading.WorkedSurface = workedSurface ?? 0;

                    // The quantity uses the unit of the parent note's fertilizer from PV.Supply,
                    // joined through FDN; a null conversion result becomes 0.
                    Guid unitId = reader.GetGuidValue("UnitId");
                    decimal? quantity = reader.GetValue<decimal>("Quantity");
                    quantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(unitId, quantity, unitConversions);
                    fertilizerDeliveryNoteSpreading.Quantity = quantity ?? 0;

                    // Every read row is added; no deduplication is done.
                    result.Value.Add(fertilizerDeliveryNoteSpreading);
                }
            }

            if (result.IsSuccess)
            {
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Adds the fertilizer delivery note.
        /// </summary>
        /// <param name="fertilizerDeliveryNote">The fertilizer delivery note.</param>
        /// <param name="connect">The connect.</param>
        /// <returns><see cref="Lanlavik.Data.BusinessResult"/> with delivery note id or error type.</returns>
        public static Lanlavik.Data.BusinessResult AddFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote, Lanlavik.Data.ConnectBase connect = null)
        {
            // The note and its Id are checked before any session opens, so a null note fails
            // before database work.
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNote, "fertilizerDeliveryNote");
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNote.Id, "fertilizerDeliveryNoteId");
            // Typed with Guid so the new note's id can be returned; Value is set only on success.
            Lanlavik.Data.BusinessResult<Guid> result = new Lanlavik.Data.BusinessResult<Guid>();

            string query;
            List<Guid> fertilizerIds = new List<Guid>();
            Guid unitId;
            decimal? quantity = null;

            using DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote>(connect, result);

            query = "INSERT INTO PV.FertilizerDeliveryNote (Id, DeliveryDate, FarmGroupId, HarvestYearId, Code, ProducerId, ReceiverId, FertilizerId, DomainId, Comment, Quantity)\r\n                                            VALUES (@Id, @DeliveryDate, @FarmGroupId, @HarvestYearId, @Code, @ProducerId, @ReceiverId, @FertilizerId, @DomainId, @Comment, @Quantity)";

            // The unit lookup is keyed by fertilizer id, so it works for a note that is not yet
            // stored. A note without a fertilizer sends an empty list.
            if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FertilizerId))
            {
                fertilizerIds.Add(fertilizerDeliveryNote.FertilizerId.Value);
            }

            // Runs on the session's connection, and its errors are merged so that a failed lookup
            // keeps the session from completing.
            var getFertilizerUnitIdsFromFertilizerIdsResult = GetFertilizerUnitIdsFromFertilizerIds(fertilizerIds, session.Connection);
            result.Merge(getFertilizerUnitIdsFromFertilizerIdsResult);

            Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, session.Connection as Lanlavik.Progiciel.Data.Connect, result);

            using (Lanlavik.Data.SqlClient.DataAccessCommand insertFertilizerDeliveryNoteCommand = session.CreateSqlCommand(query))
            {
                insertFertilizerDeliveryNoteCommand.SetParam("@Id", fertilizerDeliveryNote.Id);
                insertFertilizerDeliveryNoteCommand.SetParam("@DeliveryDate", fertilizerDeliveryNote.DeliveryDate);
                insertFertilizerDeliveryNoteCommand.SetParam("@FarmGroupId", fertilizerDeliveryNote.FarmGroupId);
                insertFertilizerDeliveryNoteCommand.SetParam("@HarvestYearId", fertilizerDeliveryNote.HarvestYearId);
                insertFertilizerDeliveryNoteCommand.SetParam("@Code", fertilizerDeliveryNote.Code);
                insertFertilizerDeliveryNoteCommand.SetParam("@ProducerId", fertilizerDeliveryNote.ProducerId);
                insertFertilizerDeliveryNoteCommand.SetParam("@ReceiverId", fertilizerDeliveryNote.ReceiverId);
                insertFertilizerDeliveryNoteCommand.SetParam("@FertilizerId", fertilizerDeliveryNote.FertilizerId);
                insertFertilizerDeliveryNoteCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                insertFertilizerDeliveryNoteCommand.SetParam("@Comment", fertilizerDeliveryNote.Comment);

                // The entered quantity is converted into the reference unit of its fertilizer's
                // unit before insert. With no fertilizer, or no unit found for it, quantity stays
                // null and 0 is stored.
                if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FertilizerId))
                {
                    if (getFertilizerUnitIdsFromFertilizerIdsResult.Value.TryGetValue(fertilizerDeliveryNote.FertilizerId.Value, out unitId))
                    {
                        quantity = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId, fertilizerDeliveryNote.Quantity, unitConversions);
                    }
                }

                insertFertilizerDeliveryNoteCommand.SetParam("@Quantity", quantity ?? 0);

                // The note row must exist before the spreadings below, because their quantity unit
                // is looked up by joining on the stored note.
                insertFertilizerDeliveryNoteCommand.ExecuteNonQuery();
            }

            // Spreadings go in on the same connection, and their outcome is merged, so a failed
            // spreading insert keeps the session from completing.
            // AddFertilizerDeliveryNoteSpreadings null-checks the collection, so
            // SpreadingCollection must be set.
            result.Merge(AddFertilizerDeliveryNoteSpreadings(fertilizerDeliveryNote.SpreadingCollection, session.Connection));

            if (result.IsSuccess)
            {
                session.Complete();
                // The id is returned only on success; on failure Value keeps its default.
                result.Value = fertilizerDeliveryNote.Id;
            }

            return result;
        }

        /// <summary>
        /// Adds the fertilizer delivery note spreadings.
        /// </summary>
        /// <param name="spreadings">The fertilizer delivery note spreading collection.</param>
        /// <param name="connect">The connect.</param>
        /// <returns><see cref="Lanlavik.Data.BusinessResult"/> with success or error type.</returns>
        public static Lanlavik.Data.BusinessResult AddFertilizerDeliveryNoteSpreadings(FertilizerDeliveryNoteSpreadingCollection spreadings, Lanlavik.Data.ConnectBase connect)
        {
            // Only the collection is checked; an empty collection loads units and then returns
            // without opening a session or writing anything.
            ParameterHelper.CheckNullParameter(spreadings, "fertilizerDeliveryNoteSpreading");
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            string query = string.Empty;
            Guid unitId;
            decimal? quantity = null;
            decimal? workedSurface = null;
            // Worked surface and quantity are both stored in reference units, so the conversions
            // and the reference plot-kind surface unit are loaded first; failures of either are
            // merged.
            var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, connect as Lanlavik.Progiciel.Data.Connect, result);

            Lanlavik.Data.BusinessResult unitResult;
            Lanlavik.PV.Common.List.Unit.Unit plotKindSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.Reference, connect as Lanlavik.Progiciel.Data.Connect, out unitResult);
            result.Merge(unitResult);

            // Distinct parent note ids, built with a linear Contains check, feed a single unit
            // lookup: spreadings for notes N1, N1 and N2 give the ids [N1, N2].
            List<Guid> fertilizerDeliveryNoteIds = new List<Guid>();
            if (spreadings.Count > 0)
            {
                foreach (var deliverySpreading in spreadings)
                {
                    if (!fertilizerDeliveryNoteIds.Contains(deliverySpreading.FertilizerDeliveryNoteId))
                    {
                        fertilizerDeliveryNoteIds.Add(deliverySpreading.FertilizerDeliveryNoteId);
                    }
                }

                // Units are found by joining the stored notes to PV.Supply, so the parent notes
                // must already be inserted on a connection this lookup can see. A note without a
                // fertilizer gets no entry.
                var getFertilizerUnitIdsResult = GetFertilizerUnitIds(fertilizerDeliveryNoteIds, connect);
                result.Merge(getFertilizerUnitIdsResult);

                // All rows are inserted by one INSERT ... SELECT from a table-valued parameter
                // instead of one statement per spreading.
                query += @"
                INSERT INTO 
                    PV.FertilizerDeliveryNote_Spreading 
                    (Id, FertilizerDeliveryNoteId, DomainId, Date, PlotId, CropId, SPEKindId, ZNTKindId, WorkedSurface, Quantity, PlotName, IsletName) 
                SELECT 
                    Id, FertilizerDeliveryNoteId, DomainId, Date, PlotId, CropId, SPEKindId, ZNTKindId, WorkedSurface, Quantity, PlotName, IsletName
                FROM 
                    @fertilizerDeliveryNoteSpreadingsTable
                ";

                using Lanlavik.PV.Common.DalTools.DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading>(connect, result);

                // Each spreading becomes one row of this data table, which is then sent as the
                // table parameter.
                using var fertilizerDeliveryNoteSpreadingDataTable = FertilizerDeliveryNoteSpreadingsTable.Create();
                foreach (FertilizerDeliveryNoteSpreading spreading in spreadings)
                {
                    FertilzerDeliveryNoteSpreadingsTableData fertilizerDeliveryNoteSpreadingData = new FertilzerDeliveryNoteSpreadingsTableData();

                    fertilizerDeliveryNoteSpreadingData.Id = spreading.Id;
                    fertilizerDeliveryNoteSpreadingData.FertilizerDeliveryNoteId = spreading.FertilizerDeliveryNoteId;
                    // Taken from the current domain, not from the spreading.
                    fertilizerDeliveryNoteSpreadingData.DomainId = SqlQueryService.GetCurrentDomainId();
                    fertilizerDeliveryNoteSpreadingData.Date = spreading.Date;
                    fertilizerDeliveryNoteSpreadingData.PlotName = spreading.PlotName;
                    fertilizerDeliveryNoteSpreadingData.PlotId = spreading.PlotId;
                    fertilizerDeliveryNoteSpreadingData.SPEKindId = spreading.SPEKindId;
                    fertilizerDeliveryNoteSpreadingData.ZNTKindId = spreading.ZNTKindId;
                    fertilizerDeliveryNoteSpreadingData.IsletName = spreading.IsletName;

                    // An empty or null CropId is written as null.
                    if (GuidHelper.IsNullOrEmpty(spreading.CropId))
                    {
                        fertilizerDeliveryNoteSpreadingData.CropId = null;
                    }
                    else
                    {
                        fertilizerDeliveryNoteSpreadingData.CropId = spreading.CropId;
                    }

                    // When no reference surface unit was loaded, no conversion happens and 0 is
                    // stored.
                    if (plotKindSurfaceUnit != null)
                    {
                        workedSurface = CommonUnitRuleDalService.ConvertToReferenceUnit(plotKindSurfaceUnit.Id, spreading.WorkedSurface, unitConversions);
                    }

                    fertilizerDeliveryNoteSpreadingData.WorkedSurface = workedSurface ?? 0;
                    // Reset after each row so the next row does not carry this row's converted
                    // value.
                    workedSurface = null;

                    // The quantity converts with the unit of the parent note's fertilizer. When
                    // the note has no unit entry, 0 is stored, and resetting quantity afterwards
                    // keeps the next spreading from inheriting this row's value.
                    if (getFertilizerUnitIdsResult.Value.TryGetValue(spreading.FertilizerDeliveryNoteId, out unitId))
                    {
                        quantity = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId, spreading.Quantity, unitConversions);
                    }

                    fertilizerDeliveryNoteSpreadingData.Quantity = quantity ?? 0;
                    quantity = null;

                    FertilizerDeliveryNoteSpreadingsTable.Insert(fertilizerDeliveryNoteSpreadingDataTable, fertilizerDeliveryNoteSpreadingData);
                }

                using Lanlavik.Data.SqlClient.DataAccessCommand spreadingCommand = session.CreateSqlCommand(query);
                // The table type name must match the database type
                // PV.FertilizerDeliveryNote_SpreadingTableType, and the INSERT reads the parameter
                // by this name.
                spreadingCommand.Parameters.Add(SqlQueryService.CreateDataTableParameter("@fertilizerDeliveryNoteSpreadingsTable", "PV.FertilizerDeliveryNote_SpreadingTableType", fertilizerDeliveryNoteSpreadingDataTable));
                spreadingCommand.ExecuteNonQuery();

                // This session exists only inside the non-empty branch, so Complete is reached
                // only when there were rows to insert.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the fertilizer delivery note.
        /// </summary>
        /// <param name="fertilizerDeliveryNote">The fertilizer delivery note.</param>
        /// <param name="connect">The connect.</param>
        /// <returns><see cref="Lanlavik.Data.BusinessResult"/> with success or error type.</returns>
        public static Lanlavik.Data.BusinessResult UpdateFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote, Lanlavik.Data.ConnectBase connect = null)
        {
            // The note and its Id are checked before any conversion lookups or session work.
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNote, "fertilizerDeliveryNote");
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNote.Id, "fertilizerDeliveryNoteId");

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            List<Guid> fertilizerDeliveryNoteIds = new List<Guid>();
            // Conversions are fetched on the caller's connection before the session exists;
            // connect is replaced by the session's connection further down.
            var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, connect as Lanlavik.Progiciel.Data.Connect, result);
            Guid unitId;
            decimal? quantity = null;

            // Create query.
            string query = @"UPDATE PV.FertilizerDeliveryNote SET
                                                    DeliveryDate = @DeliveryDate,
                                                    FarmGroupId = @FarmGroupId,
                                                    HarvestYearId = @HarvestYearId,
                                                    Code = @Code,
                                                    ProducerId = @ProducerId,
                                                    ReceiverId = @ReceiverId,
                                                    FertilizerId = @FertilizerId,
                                                    DomainId = @DomainId,
                                                    Comment = @Comment,
                                                    Quantity = @Quantity
                                                WHERE Id = @Id
                                                AND DomainId = @DomainId";

            // The unit is looked up from the FertilizerId being written now, not from the
            // fertilizer saved previously.
            if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FertilizerId))
            {
                fertilizerDeliveryNoteIds.Add(fertilizerDeliveryNote.FertilizerId.Value);
            }

            // The lookup runs on the caller's connection and is keyed by fertilizer id, so a
            // changed fertilizer takes effect in this same update.
            var getFertilizerUnitIdsResult = GetFertilizerUnitIdsFromFertilizerIds(fertilizerDeliveryNoteIds, connect);
            result.Merge(getFertilizerUnitIdsResult);

            using DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote>(connect, result);
            // From here on, the spreading delete and add run on the session's connection, in the
            // same session as the note update.
            connect = session.Connection;

            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@Id", fertilizerDeliveryNote.Id);
                command.SetParam("@DeliveryDate", fertilizerDeliveryNote.DeliveryDate);
                command.SetParam("@FarmGroupId", fertilizerDeliveryNote.FarmGroupId);
                command.SetParam("@HarvestYearId", fertilizerDeliveryNote.HarvestYearId);
                command.SetParam("@Code", fertilizerDeliveryNote.Code);
                command.SetParam("@ProducerId", fertilizerDeliveryNote.ProducerId);
                command.SetParam("@ReceiverId", fertilizerDeliveryNote.ReceiverId);
                command.SetParam("@FertilizerId", fertilizerDeliveryNote.FertilizerId);
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@Comment", fertilizerDeliveryNote.Comment);

                // If the note has no fertilizer unit, the quantity is saved as 0.
                if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FertilizerId) && getFertilizerUnitIdsResult.Value.TryGetValue(fertilizerDeliveryNote.FertilizerId.Value, out unitId))
                {
                    // Quantity is stored in the reference unit of the fertilizer's unit.
                    quantity = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId, fertilizerDeliveryNote.Quantity, unitConversions);
                }

                command.SetParam("@Quantity", quantity ?? 0);
                // Adds the note sync context to the UPDATE before it runs.
                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                command.ExecuteNonQuery();
            }

            // Delete spreadings.
            result.Merge(DeleteFertilizerDeliveryNoteSpreadings(fertilizerDeliveryNote.Id, null, connect));

            // Add spreadings.
            if (result.IsSuccess && fertilizerDeliveryNote.SpreadingCollection != null && fertilizerDeliveryNote.SpreadingCollection.Any())
            {
                // Spreadings are replaced wholesale. All existing rows of the note were deleted
                // just above and the current collection is inserted again, so a note saved with a
                // null or empty collection ends with no spreadings. Insertion is skipped once the
                // delete has failed.
                result.Merge(AddFertilizerDeliveryNoteSpreadings(fertilizerDeliveryNote.SpreadingCollection, connect));
            }

            if (result.IsSuccess)
            {
                // Reached only when the note update, the spreading delete and any spreading insert
                // all succeeded.
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Deletes the fertilizer delivery notes.
        /// </summary>
        /// <param name="fertilizerDeliveryNoteIds">The fertilizer delivery notes to delete.</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The result of the operation.</returns>
        public static Lanlavik.Data.BusinessResult DeleteFertilizerDeliveryNotes(List<Guid> fertilizerDeliveryNoteIds, Lanlavik.Data.ConnectBase connect = null)
        {
            // A null list fails the check; an empty list runs the statements, which then match no
            // rows.
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNoteIds, "FertilizerDeliveryNoteIds");

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            // Spreadings are deleted before the notes they belong to, in one command batch that
            // shares the @FertilizerDeliveryNoteIds table, so no spreading is left pointing to a
            // removed note.
            string query = @"DELETE PV.FertilizerDeliveryNote_Spreading 
                                                        WHERE DomainId = @DomainId
                                                        AND FertilizerDeliveryNoteId IN (SELECT Id FROM @FertilizerDeliveryNoteIds);

                                                        DELETE PV.FertilizerDeliveryNote
                                                        WHERE DomainId = @DomainId
                                                        AND Id IN (SELECT Id FROM @FertilizerDeliveryNoteIds);";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNoteIds", fertilizerDeliveryNoteIds));
                    // Both deletes carry the note sync context.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>Update fertilizer delivery note spreading.</summary>
        /// <param name="spreading">The spreading.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Result of the operation.</returns>
        public static Lanlavik.Data.BusinessResult UpdateFertilizerDeliveryNoteSpreading(FertilizerDeliveryNoteSpreading spreading, Lanlavik.Data.ConnectBase connect)
        {
            // The spreading and its Id are checked before conversions, units and parent-note units
            // are loaded.
            ParameterHelper.CheckNullParameter(spreading, "fertilizerDeliveryNoteSpreading");
            ParameterHelper.CheckNullParameter(spreading.Id, "fertilizerDeliveryNoteSpreadingId");

            Lanlavik.Data.BusinessResult<Guid> result = new Lanlavik.Data.BusinessResult<Guid>();
            var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, connect as Lanlavik.Progiciel.Data.Connect, result);
            Lanlavik.Data.BusinessResult unitResult;
            Lanlavik.PV.Common.List.Unit.Unit plotKindSurfaceUnit = LoadUnitService.LoadPlotKindSurfaceUnit(Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.Reference, connect as Lanlavik.Progiciel.Data.Connect, out unitResult);
            result.Merge(unitResult);
            // Units are looked up through the stored parent note, so that note's current
            // fertilizer decides which unit the quantity converts from.
            var getFertilizerUnitIdsResult = GetFertilizerUnitIds(new List<Guid> { spreading.FertilizerDeliveryNoteId }, connect);
            result.Merge(getFertilizerUnitIdsResult);
            Guid unitId;
            decimal? workedSurface = null;
            decimal? quantity = null;

            // Only the row matching both Id and the current domain changes.
            // FertilizerDeliveryNoteId is not in the SET list, so this cannot move a spreading to
            // another note.
            string query = @"UPDATE PV.FertilizerDeliveryNote_Spreading SET
                                                            Date = @Date,
                                                            PlotId = @PlotId,
                                                            CropId = @CropId,
                                                            SPEKindId = @SPEKindId,
                                                            ZNTKindId = @ZNTKindId,
                                                            WorkedSurface = @WorkedSurface,
                                                            Quantity = @Quantity,
                                                            PlotName = @PlotName,
                                                            IsletName = @IsletName
                                                        WHERE Id = @Id
                                                        AND DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@Id", spreading.Id);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Date", spreading.Date);
                    command.SetParam("@PlotId", spreading.PlotId);
                    command.SetParam("@CropId", spreading.CropId);
                    command.SetParam("@SPEKindId", spreading.SPEKindId);
                    command.SetParam("@ZNTKindId", spreading.ZNTKindId);
                    // Without a reference surface unit, 0 is stored for WorkedSurface.
                    if (plotKindSurfaceUnit != null)
                    {
                        workedSurface = CommonUnitRuleDalService.ConvertToReferenceUnit(plotKindSurfaceUnit.Id, spreading.WorkedSurface, unitConversions);
                    }

                    command.SetParam("@WorkedSurface", workedSurface ?? 0);

                    // When the parent note has no fertilizer unit, 0 is stored for Quantity.
                    if (getFertilizerUnitIdsResult.Value.TryGetValue(spreading.FertilizerDeliveryNoteId, out unitId))
                    {
                        quantity = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId, spreading.Quantity, unitConversions);
                    }

                    command.SetParam("@Quantity", quantity ?? 0);
                    command.SetParam("@PlotName", spreading.PlotName);
                    command.SetParam("@IsletName", spreading.IsletName);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>Delete fertilizer delivery note spreading.</summary>
        /// <param name="fertilizerDeliveryNoteId">The id of fertilizer delivery note to delete spreadings.</param>
        /// <param name="spreadingIdsToDelete">The spreading ids to delete.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Result of the operation.</returns>
        public static Lanlavik.Data.BusinessResult DeleteFertilizerDeliveryNoteSpreadings(Guid? fertilizerDeliveryNoteId, List<Guid> spreadingIdsToDelete, Lanlavik.Data.ConnectBase connect)
        {
            // The arguments are not null-checked: either may be null or empty, and the test below
            // handles the case where both are.
            Lanlavik.Data.BusinessResult<Guid> result = new Lanlavik.Data.BusinessResult<Guid>();

            // With neither filter the method returns a successful empty result without touching
            // the database; otherwise the DELETE would keep only its DomainId condition and remove
            // every spreading of the domain.
            if (GuidHelper.IsNullOrEmpty(fertilizerDeliveryNoteId) && EnumerableHelper.IsNullOrEmpty(spreadingIdsToDelete))
            {
                return result;
            }

            string query = @"DELETE PV.FertilizerDeliveryNote_Spreading 
                                                        WHERE DomainId = @DomainId ";

            // When both filters are given they are ANDed. For note N and ids [s1, s9], where s9
            // belongs to another note, only s1 is deleted.
            if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNoteId))
            {
                query += " AND FertilizerDeliveryNoteId = @FertilizerDeliveryNoteId ";
            }

            if (!EnumerableHelper.IsNullOrEmpty(spreadingIdsToDelete))
            {
                query += " AND Id IN (SELECT Id FROM @IdsToDelete) ";
            }

            using (DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Each parameter below is added under the same test as the clause it serves.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNoteId))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerDeliveryNoteId", fertilizerDeliveryNoteId.Value));
                    }

                    if (!EnumerableHelper.IsNullOrEmpty(spreadingIdsToDelete))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToDelete", spreadingIdsToDelete));
                    }

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>Deletes fertilizer delivery note spreadings using plot ids.</summary>
        /// <param name="plotIdsToDelete">The plot ids which spreadings will be deleted.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Result of the operation.</returns>
        public static Lanlavik.Data.BusinessResult DeleteFertilizerDeliveryNoteSpreadingsPlot(HashSet<Guid> plotIdsToDelete, Lanlavik.Data.ConnectBase connect)
        {
            // A null set fails the check; an empty set runs the DELETE, which then matches
            // nothing.
            ParameterHelper.CheckNullParameter(plotIdsToDelete, "plotIdsToDelete");

            Lanlavik.Data.BusinessResult<Guid> result = new Lanlavik.Data.BusinessResult<Guid>();

            // Removes spreadings of any note whose PlotId is in the set, within the current
            // domain.
            string query = @"DELETE PV.FertilizerDeliveryNote_Spreading 
                                                        WHERE DomainId = @DomainId
                                                        AND PlotId IN (SELECT Id FROM @IdsPlot)";

            using (DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsPlot", plotIdsToDelete));

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the plot of all fertilizer delivery notes spreadings for the specified plot identifier.
        /// </summary>
        /// <param name="oldPlotId">The old plot identifier.</param>
        /// <param name="newPlot">The new plot.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>The result of the operation.</returns>
        public static Lanlavik.Data.BusinessResult UpdateFertilizerDeliveryNoteSpreadingPlot(List<Guid> oldPlotId, Plot newPlot, Lanlavik.Data.ConnectBase connect)
        {
            // Both arguments are checked before the session opens; an empty old-id list runs the
            // update, which then changes nothing.
            ParameterHelper.CheckNullParameter(oldPlotId, "oldPlotId");
            ParameterHelper.CheckNullParameter(newPlot, "newPlot");

            Lanlavik.Data.BusinessResult<Guid> result = new Lanlavik.Data.BusinessResult<Guid>();

            // Every spreading in the domain whose PlotId is in the old list moves to the new plot,
            // taking its id, crop and name. Several old plots can therefore be merged into one.
            string query = @"UPDATE PV.FertilizerDeliveryNote_Spreading SET
                                                            PlotId = @PlotId,
                                                            CropId = @CropId,
                                                            PlotName = @PlotName
                                                        WHERE PlotId IN (SELECT Id FROM @PlotIds)
                                                        AND DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNoteSpreading>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@PlotId", newPlot.Id);
                    // newPlot.PlotCrop and newPlot.PlotDescription are dereferenced here, so both
                    // must be set.
                    command.SetParam("@CropId", newPlot.PlotCrop.CropId);
                    command.SetParam("@PlotName", newPlot.PlotDescription.Name);
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", oldPlotId));

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the fertilizer unit ids.
        /// </summary>
        /// <param name="fertilizerDeliveryNoteIds">The fertilizer delivery note ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Dictionary with FertilizerDeliveryNoteId and UnitId.</returns>
        private static Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> GetFertilizerUnitIds(List<Guid> fertilizerDeliveryNoteIds, Lanlavik.Data.ConnectBase connect)
        {
            // Starts as an empty dictionary so callers can call TryGetValue even when nothing
            // matched.
            Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> result = new Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>>();
            result.Value = new Dictionary<Guid, Guid>();
            Guid fertilizerDeliveryNoteId, unitId;

            using DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result);

            // Keyed by delivery-note id. The inner join drops notes with no fertilizer, or whose
            // fertilizer has no PV.Supply row in the domain, and callers then store a quantity of
            // 0 for their spreadings.
            string query = @" SELECT 
                                                        FDN.Id as FertilizerDeliveryNoteId
                                                        ,S.UnitId 
                                                    FROM 
                                                        PV.Supply S
                                                    INNER JOIN 
                                                        PV.FertilizerDeliveryNote FDN ON FDN.FertilizerId = S.Id AND FDN.DomainId = S.DomainId
                                                    WHERE 
                                                        S.DomainId = @DomainId AND
                                                        FDN.Id IN (SELECT ID FROM @FertilizerDeliveryNoteIds);";

            using (Lanlavik.Data.SqlClient.DataAccessCommand selectFertilizerIdsCommand = session.CreateSqlCommand(query))
            {
                selectFertilizerIdsCommand.Parameters.Clear();
                selectFertilizerIdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNoteIds", fertilizerDeliveryNoteIds));
                // The domain id parameter comes from a dedicated helper rather than SetParam,
                // after the note id table.
                selectFertilizerIdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                using Lanlavik.Data.SqlClient.DataAccessReaderResult reader = selectFertilizerIdsCommand.ExecuteReader();

                while (reader.Read())
                {
                    fertilizerDeliveryNoteId = reader.GetGuidValue("FertilizerDeliveryNoteId");
                    unitId = reader.GetGuidValue("UnitId");

                    // Rows with an empty note id or unit id add no entry.
                    if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNoteId) && !GuidHelper.IsNullOrEmpty(unitId))
                    {
                        result.Value.Add(fertilizerDeliveryNoteId, unitId);
                    }
                }
            }

            if (result.IsSuccess)
            {
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Gets the fertilizer unit ids.
        /// </summary>
        /// <param name="fertilizerIds">The fertilizer ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Dictionary with FertilizerId and UnitId.</returns>
        private static Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> GetFertilizerUnitIdsFromFertilizerIds(List<Guid> fertilizerIds, Lanlavik.Data.ConnectBase connect)
        {
            // Keyed by fertilizer id rather than note id, so it serves notes not yet stored or
            // whose fertilizer is being changed.
            Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> result = new Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>>();
            result.Value = new Dictionary<Guid, Guid>();
            Guid fertilizerId, unitId;

            using DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result);

            string query = @" SELECT 
                                                        Id,
                                                        UnitId 
                                                    FROM 
                                                        PV.Supply
                                                    WHERE 
                                                        DomainId = @DomainId
                                                        AND
                                                        Id IN (SELECT ID FROM @FertilizerIds);";

            using (Lanlavik.Data.SqlClient.DataAccessCommand selectFertilizerIdsCommand = session.CreateSqlCommand(query))
            {
                selectFertilizerIdsCommand.Parameters.Clear();
                // The fertilizer id list may be empty, in which case the IN matches nothing and
                // Value stays empty.
                selectFertilizerIdsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", fertilizerIds));
                selectFertilizerIdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                using Lanlavik.Data.SqlClient.DataAccessReaderResult reader = selectFertilizerIdsCommand.ExecuteReader();

                while (reader.Read())
                {
                    fertilizerId = reader.GetGuidValue("Id");
                    unitId = reader.GetGuidValue("UnitId");

                    // The Keys check keeps Dictionary.Add from throwing if the same fertilizer id
                    // comes back twice; rows with an empty id or unit add nothing.
                    if (!GuidHelper.IsNullOrEmpty(fertilizerId) && !GuidHelper.IsNullOrEmpty(unitId) && !result.Value.Keys.Contains(fertilizerId))
                    {
                        result.Value.Add(fertilizerId, unitId);
                    }
                }
            }

            if (result.IsSuccess)
            {
                session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Adds the fertilizer delivery notes.
        /// </summary>
        /// <param name="fertilizerDeliveryNoteCollection">The fertilizer delivery note collection.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>Result.</returns>
        public static Lanlavik.Data.BusinessResult AddFertilizerDeliveryNotes(FertilizerDeliveryNoteCollection fertilizerDeliveryNoteCollection, FertilizerDeliveryNoteFilter filter)
        {
            // Only the filter is checked.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            string query;
            Guid unitId;
            decimal? quantity = null;
            List<Guid> fertilizerIds = new List<Guid>();

            // Create query.
            query = @"INSERT INTO PV.FertilizerDeliveryNote (Id, DeliveryDate, FarmGroupId, HarvestYearId, Code, ProducerId, ReceiverId, FertilizerId, DomainId, Comment, Quantity)
                                            VALUES (@Id, @DeliveryDate, @FarmGroupId, @HarvestYearId, @Code, @ProducerId, @ReceiverId, @FertilizerId, @DomainId, @Comment, @Quantity)";

            // Distinct fertilizer ids from all notes feed one unit lookup instead of one per note:
            // notes using F1, F1 and F2 give [F1, F2].
            foreach (FertilizerDeliveryNote fertilizerDeliveryNote in fertilizerDeliveryNoteCollection)
            {
                if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FertilizerId))
                {
                    if (!fertilizerIds.Contains(fertilizerDeliveryNote.FertilizerId.Value))
                    {
                        fertilizerIds.Add(fertilizerDeliveryNote.FertilizerId.Value);
                    }
                }
            }

            // Null is passed as the connection, and every note insert, unit lookup and spreading
            // insert then goes through session.Connection. Complete runs once, only when all of
            // them succeeded.
            using (DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote>(null, result))
            {
                Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PlotMaintenanceUnit, session.Connection as Lanlavik.Progiciel.Data.Connect, result);
                var fertilizerUnitIdsResult = GetFertilizerUnitIdsFromFertilizerIds(fertilizerIds, session.Connection);
                result.Merge(fertilizerUnitIdsResult);

                foreach (FertilizerDeliveryNote fertilizerDeliveryNote in fertilizerDeliveryNoteCollection)
                {
                    // A fresh command with the same SQL text is created per note.
                    using (Lanlavik.Data.SqlClient.DataAccessCommand insertFertilizerDeliveryNoteCommand = session.CreateSqlCommand(query))
                    {
                        insertFertilizerDeliveryNoteCommand.SetParam("@Id", fertilizerDeliveryNote.Id);
                        insertFertilizerDeliveryNoteCommand.SetParam("@DeliveryDate", fertilizerDeliveryNote.DeliveryDate);
                        insertFertilizerDeliveryNoteCommand.SetParam("@FarmGroupId", fertilizerDeliveryNote.FarmGroupId);
                        insertFertilizerDeliveryNoteCommand.SetParam("@HarvestYearId", fertilizerDeliveryNote.HarvestYearId);
                        insertFertilizerDeliveryNoteCommand.SetParam("@Code", fertilizerDeliveryNote.Code);
                        insertFertilizerDeliveryNoteCommand.SetParam("@ProducerId", fertilizerDeliveryNote.ProducerId);
                        insertFertilizerDeliveryNoteCommand.SetParam("@ReceiverId", fertilizerDeliveryNote.ReceiverId);
                        insertFertilizerDeliveryNoteCommand.SetParam("@FertilizerId", fertilizerDeliveryNote.FertilizerId);
                        insertFertilizerDeliveryNoteCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        insertFertilizerDeliveryNoteCommand.SetParam("@Comment", fertilizerDeliveryNote.Comment);

                        if (!GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FertilizerId))
                        {
                            if (fertilizerUnitIdsResult.Value.TryGetValue(fertilizerDeliveryNote.FertilizerId.Value, out unitId))
                            {
                                // Converted into the reference unit of the fertilizer's unit; with
                                // no fertilizer or no unit found, 0 is stored.
                                quantity = CommonUnitRuleDalService.ConvertToReferenceUnit(unitId, fertilizerDeliveryNote.Quantity, unitConversions);
                            }
                        }

                        insertFertilizerDeliveryNoteCommand.SetParam("@Quantity", quantity ?? 0);
                        // Reset so that a following note without a fertilizer unit stores 0
                        // instead of this note's converted quantity.
                        quantity = null;

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, insertFertilizerDeliveryNoteCommand);

                        insertFertilizerDeliveryNoteCommand.ExecuteNonQuery();
                    }

                    // Spreadings of each note go in right after it, so GetFertilizerUnitIds can
                    // find the freshly inserted parent on the same connection.
                    result.Merge(AddFertilizerDeliveryNoteSpreadings(fertilizerDeliveryNote.SpreadingCollection, session.Connection));
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the fertilizer delivery notes.
        /// </summary>
        /// <param name="fertilizerDeliveryNoteCollection">The fertilizer delivery note collection.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>Result.</returns>
        public static Lanlavik.Data.BusinessResult UpdateFertilizerDeliveryNotes(FertilizerDeliveryNoteCollection fertilizerDeliveryNoteCollection, FertilizerDeliveryNoteFilter filter)
        {
            // Only the filter is checked.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            List<Guid> fertilizerDeliveryNoteIds = new List<Guid>();

            // Delete spreadings.
            using (DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>> session = new DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(null, result))
            {
                // First phase: all spreadings of the listed notes are removed in a session of
                // their own, which completes before any note is updated.
                string query = @" DELETE PV.FertilizerDeliveryNote_Spreading 
                                                        WHERE DomainId = @DomainId AND FertilizerDeliveryNoteId IN (SELECT Id FROM @FertilizerDeliveryNoteIds) ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // The ids are gathered inside the command block, just before the table
                    // parameter is built from them.
                    foreach (FertilizerDeliveryNote fertilizerDeliveryNote in fertilizerDeliveryNoteCollection)
                    {
                        fertilizerDeliveryNoteIds.Add(fertilizerDeliveryNote.Id);
                    }

                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNoteIds", fertilizerDeliveryNoteIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The spreading delete carries the note sync context.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Update and add spreadings.
            foreach (FertilizerDeliveryNote fertilizerDeliveryNote in fertilizerDeliveryNoteCollection)
            {
                // Second phase: each note goes through UpdateFertilizerDeliveryNote with a null
                // connection, so each runs in its own session, deletes that note's spreadings
                // again and inserts its current collection. The loop continues after a failing
                // note, and every result is merged.
                result.Merge(UpdateFertilizerDeliveryNote(fertilizerDeliveryNote, null));
            }

            return result;
        }

        /// <summary>
        /// Deleted fertilizer delivery notes based on third ids.
        /// </summary>
        /// <param name="thirdIds">The third ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Result.</returns>
        public static Lanlavik.Data.BusinessResult DeleteFertilizerDeliveryNotesFromThirdIds(List<Guid> thirdIds, Lanlavik.Data.ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");

            // A note matches when its ReceiverId or its ProducerId is in @thirdIds. Its spreadings
            // are found through the join and deleted first, then the notes themselves, in one
            // batch sharing the same table parameter.
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            // Create query.
            string query = @"DELETE FDN_S FROM PV.FertilizerDeliveryNote_Spreading FDN_S
                                                        INNER JOIN PV.FertilizerDeliveryNote FDN ON FDN.Id = FDN_S.FertilizerDeliveryNoteId
                                                        WHERE FDN.DomainId = @DomainId
                                                        AND (FDN.ReceiverId IN (SELECT Id FROM @thirdIds)
                                                        OR FDN.ProducerId IN (SELECT Id FROM @thirdIds));

                                                        DELETE FDN FROM PV.FertilizerDeliveryNote FDN
                                                        WHERE FDN.DomainId = @DomainId
                                                        AND (FDN.ReceiverId IN (SELECT Id FROM @thirdIds)
                                                        OR FDN.ProducerId IN (SELECT Id FROM @thirdIds));";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                    // Both deletes carry the note sync context.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the quantity of fertilizer delivery note.
        /// </summary>
        /// <param name="fertilizerDeliveryNoteId">The fertilizer delivery note id.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>Result.</returns>
        public static Lanlavik.Data.BusinessResult UpdateFertilizerDeliveryNoteQuantity(Guid fertilizerDeliveryNoteId, Lanlavik.Data.ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNoteId, "fertilizerDeliveryNoteIds");

            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            // Sets the note's Quantity to the sum of its spreading quantities. The writers here
            // store both in reference units, so no conversion is applied. With no spreadings, SUM
            // yields NULL, and that is what gets written.
            string query = @"
UPDATE PV.FertilizerDeliveryNote 
SET Quantity = (SELECT SUM(Quantity) FROM PV.FertilizerDeliveryNote_Spreading WHERE FertilizerDeliveryNoteId = @Id)
WHERE Id = @Id
AND DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote> session = new DataAccessSession<SqlDataExceptionHandlerFertilizerDeliveryNote>(connect, result))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The same @Id feeds the subquery and the WHERE, so the sum is always taken
                    // for the note being updated.
                    command.SetParam("@Id", fertilizerDeliveryNoteId);

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
