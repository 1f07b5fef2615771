/*
 * Reads and writes rows of the PV.Naming table for the current domain, on behalf of
 * InputNamingService and SyncNamingService. A caller sets Connect and Br first. Each method then
 * opens a DataAccessSession on that connection, records errors in Br, and completes the session
 * only while Br reports success. Add inserts each naming's aspect before the naming row, then
 * hides rows whose Id matches an inserted national Id. Delete reads the aspect ids before removing
 * the naming rows and removes those aspects afterwards. Hide sets IsVisible to 0, and
 * InputNamingService.Delete also calls it for namings that are still in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.List.Naming
{
    public class NamingDalService
    {
        /// <summary>
        /// Passed to SyncSqlQueryService.UseContextInQuery on the insert, update and delete
        /// commands. Hide and the two reads do not pass it.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.Naming;

        /// <summary>
        /// Connection that every session in this class is opened on. It must be set before any
        /// call; InputNamingService and SyncNamingService assign it from their own session's
        /// connection.
        /// </summary>
        public Connect Connect { get; set; }
        /// <summary>
        /// Result shared by all methods. Sessions here complete only while Br.IsSuccess, so a
        /// violation recorded earlier, even by another service holding the same object, stops later
        /// sessions from completing.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        ///     Add the specified list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database.
        /// </summary>
        /// <param name="namings">
        ///     An <see cref="IEnumerable{T}" /> where T is <see cref="Lanlavik.PV.Common.List.Naming.Naming" />
        ///     that contains the Naming to add.
        /// </param>
        public void Add(IEnumerable<Common.List.Naming.Naming> namings)
        {
            // National Ids of the namings being inserted. Because it is a set, two namings with
            // the same national Id produce a single entry for Hide.
            HashSet<Guid> nationalIdsToHide = new HashSet<Guid>();
            
            // DomainId is never taken from the naming. It is bound from the current domain each
            // time the command is built.
            const string namingQuery = "  INSERT INTO PV.Naming\r\n" +
                                                    "                                                    (\r\n" +
                                                    "                                                        Id,\r\n" +
                                                    "                                                        NationalId,\r\n" +
                                                    "                                                        DomainId,\r\n" +
                                                    "                                                        Name,\r\n" +
                                                    "                                                        IsVisible, \r\n" +
                                                    "                                                        EDICode,\r\n" +
                                                    "                                                        AspectId\r\n" +
                                                    "\r\n" +
                                                    "                                                    )\r\n" +
                                                    "                                                VALUES\r\n" +
                                                    "                                                    (\r\n" +
                                                    "                                                    @Id,\r\n" +
                                                    "                                                    @NationalId,\r\n" +
                                                    "                                                    @DomainId,\r\n" +
                                                    "                                                    @Name,\r\n" +
                                                    "                                                    @IsVisible,\r\n" +
                                                    "                                                    @EDICode,\r\n" +
                                                    "                                                    @AspectId\r\n" +
                                                    "                                                    );";

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(Connect, Br))
            {
                // Each naming gets its own aspect insert and its own naming insert. The loop does
                // not check Br between namings, but any failure recorded in Br keeps the session
                // below from completing.
                foreach (Common.List.Naming.Naming naming in namings)
                {
                    // add Aspect
                    if (naming.Aspect == null || naming.Aspect.Id == Guid.Empty)
                    {
                        // A naming with no aspect, or with an aspect whose Id is Guid.Empty,
                        // receives a new aspect from AspectRule.GetRandomAspect, built with a
                        // fresh Guid and polygon geometry, so the AspectId column gets a value.
                        naming.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
                    }

                    AspectDalService aspectDalService = new AspectDalService();
                    // The aspect is inserted before the naming row, because that row stores its
                    // Id. AddAspects receives this session's connection, and its result is merged
                    // into Br.
                    Br.Merge(aspectDalService.AddAspects(naming.Aspect.Yield(), session.Connection));

                    using (var aspectCommand = session.CreateSqlCommand(namingQuery))
                    {
                        aspectCommand.SetParam("@Id", naming.Id);
                        aspectCommand.SetParam("@NationalId", naming.NationalId);
                        // The domain comes from SqlQueryService rather than from the naming, so
                        // the same naming object lands in whatever domain is current.
                        aspectCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        aspectCommand.SetParam("@Name", naming.Name);
                        // IsVisible is stored as an int; Load reads it back as a short.
                        aspectCommand.SetParam("@IsVisible", (int)naming.IsVisible);
                        aspectCommand.SetParam("@EDICode", naming.CodeEDI);
                        aspectCommand.SetParam("@AspectId", naming.Aspect.Id);

                        // Keep inserted national Id in order to update potential hidden matching element
                        if (naming.NationalId.HasValue)
                            nationalIdsToHide.Add(naming.NationalId.Value);

                        // Attaches the naming sync concept to this insert before it runs.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, aspectCommand);

                        aspectCommand.ExecuteNonQuery();
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Runs only after this session is disposed and only when every insert succeeded. Hide
            // opens its own session on the same Connect. It sets IsVisible to 0 on rows whose Id
            // equals one of the collected national Ids: adding a naming with NationalId N hides
            // the existing row with Id N in this domain.
            if (Br.IsSuccess && nationalIdsToHide.Any())
            {
                Hide(nationalIdsToHide);
            }
        }

        /// <summary>
        ///     Load the list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> from database.
        /// </summary>
        /// <returns>
        ///     A <see cref="List{T}" />
        ///     where T is <see cref="Lanlavik.PV.Common.List.Naming.Naming" />
        ///     that contains the loaded list of Namings.
        /// </returns>
        public List<Common.List.Naming.Naming> Load(NamingFilter namingFilter)
        {
            // The argument is true only when FilterInfoLevels equals Sync exactly.
            SyncSqlQueryService.CheckSyncNullParameter(namingFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            List<Common.List.Naming.Naming> namings = new List<Common.List.Naming.Naming>();
            // Read once before the loop. When it is SyncAction.Delete, each loaded naming gets
            // only its Id, and its other properties keep their defaults.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The @-prefixed SELECT, FROM and WHERE keywords are not plain SQL. The text is handed
            // to SqlQueryService.CompleteQuery, together with the table, key column and filter,
            // before it is executed.
            string namingQuery = "@SELECT\r\n" +
                                    "                                    PV.Naming.Id,\r\n\t" +
                                    "\t\t                            PV.Naming.NationalId,\r\n\t" +
                                    "\t\t                            PV.Naming.Name,\r\n\t" +
                                    "\t\t                            PV.Naming.IsVisible,\r\n\t" +
                                    "\t\t                            PV.Naming.DomainId,\r\n" +
                                    "                                    PV.Naming.EDICode\t\t\r\n" +
                                    "                                @FROM PV.Naming\r\n" +
                                    "                                @WHERE PV.Naming.DomainId = @DomainId";

            // Restricts the query to the requested Ids only when the Sync flag is set and
            // IdsToLoad is non-empty. The same test guards adding the @Ids parameter below, so the
            // clause and its parameter always appear together.
            if ((namingFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync &&
                namingFilter.SyncFilter.IdsToLoad != null && namingFilter.SyncFilter.IdsToLoad.Any())
            {
                namingQuery += " AND PV.Naming.Id IN (SELECT Id FROM @Ids)";
            }

            // The visible-only clause needs DisplayOnlyVisibleInList and a FilterInfoLevels value
            // other than exactly Sync. For example, Sync alone skips the clause, while Sync
            // combined with another flag keeps it.
            if (namingFilter.DefaultFilterSettings != null && namingFilter.DefaultFilterSettings.DisplayOnlyVisibleInList
                                                             && namingFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                namingQuery += " AND PV.Naming.IsVisible = 1 ";
            }

            namingQuery += ";";

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(Connect, Br))
            {
                using (var namingCommand = session.CreateSqlCommand(namingQuery))
                {
                    namingCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    if ((namingFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync &&
                        namingFilter.SyncFilter.IdsToLoad != null && namingFilter.SyncFilter.IdsToLoad.Any())
                    {
                        namingCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", namingFilter.SyncFilter.IdsToLoad));
                    }

                    // Called after all parameters are set, so the command it receives is complete
                    // apart from what it adds.
                    SqlQueryService.CompleteQuery(namingCommand, "PV.Naming", "Id", namingFilter);

                    using (var reader = namingCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Common.List.Naming.Naming naming = new Common.List.Naming.Naming();
                            naming.Id = reader.GetGuidValue("Id");

                            if (syncAction != SyncAction.Delete)
                            {
                                naming.NationalId = reader.GetNullableValue<Guid>("NationalId");
                                naming.Name = reader.GetStringValue("Name");
                                // IsVisible is read as a short, matching the int written by Add
                                // and Update.
                                naming.IsVisible = reader.GetValue<short>("IsVisible");
                                naming.CodeEDI = reader.GetStringValue("EDICode");
                            }

                            namings.Add(naming);
                        }

                        if (Br.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }

            // Returns an empty list when no row matches.
            return namings;
        }

        /// <summary>
        ///     Update the list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database.
        /// </summary>
        /// <param name="namings">
        ///     An <see cref="IEnumerable{T}" /> where T is <see cref="Lanlavik.PV.Common.List.Naming.Naming" />
        ///     that contains the Namings to update.
        /// </param>
        public void Update(IEnumerable<Common.List.Naming.Naming> namings)
        {
            // Rows are matched on Id and DomainId, so a naming of another domain is never changed.
            // Assigning Id = @Id leaves the key as it was. AspectId is not touched by updates.
            const string namingQuery = "  UPDATE PV.Naming\r\n" +
                                                "                                                SET\r\n" +
                                                "                                                    PV.Naming.Id = @Id,\r\n" +
                                                "                                                    PV.Naming.NationalId = @NationalId,\r\n" +
                                                "                                                    PV.Naming.DomainId = @DomainId,\r\n" +
                                                "                                                    PV.Naming.Name = @Name,\r\n" +
                                                "                                                    PV.Naming.IsVisible = @IsVisible,\r\n" +
                                                "                                                    PV.Naming.EDICode = @EDICode\r\n" +
                                                "                                                WHERE PV.Naming.Id = @Id\r\n" +
                                                "                                                AND PV.Naming.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(Connect, Br))
            {
                foreach (Common.List.Naming.Naming naming in namings)
                {
                    // A new command is built for each naming, so parameters never carry over
                    // between rows.
                    using (var namingCommand = session.CreateSqlCommand(namingQuery))
                    {
                        namingCommand.SetParam("@Id", naming.Id);
                        namingCommand.SetParam("@NationalId", naming.NationalId);
                        namingCommand.SetParam("@Name", naming.Name);
                        namingCommand.SetParam("@IsVisible", (int)naming.IsVisible);
                        namingCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        namingCommand.SetParam("@EDICode", naming.CodeEDI);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, namingCommand);
                        // Receives Br so it can record a violation for this row.
                        SqlQueryService.ExecuteUpdateQuery(namingCommand, Br);

                        // The first violation ends the method before Complete, and the remaining
                        // namings are not sent.
                        if (Br.HasViolations())
                            return;
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        ///     Delete the specified list of <see cref="Lanlavik.PV.Common.List.Naming.Naming" /> in database. 
        /// </summary>
        /// <param name="namingIds">
        ///     An <see cref="List{T}" /> where T is
        ///     <see cref="Lanlavik.PV.Common.List.Naming.Naming" />
        ///     that contains Ids of the Naming to delete from database.
        /// </param>
        public void Delete(List<Guid> namingIds)
        {
            const string namingQuery = "   DELETE FROM PV.Naming\r\n" +
                                                    "                                                    WHERE PV.Naming.Id IN (SELECT Id FROM @NamingIds)\r\n" +
                                                    "                                                        AND PV.Naming.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(Connect, Br))
            {
                // The aspect ids must be read before the DELETE runs, because afterwards the rows
                // that hold them are gone.
                HashSet<Guid> aspectIds = GetAspectIds(namingIds, session);
                
                // Collects errors from DeleteAspects; it is merged into Br before the success
                // check, so an aspect failure also stops Complete.
                Lanlavik.Data.BusinessResult localBr = new BusinessResult();

                using (var namingCommand = session.CreateSqlCommand(namingQuery))
                {
                    namingCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@NamingIds", namingIds));
                    // Ids travel as a table-valued parameter, so any number of namings are removed
                    // by one statement.
                    namingCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept, namingCommand);
                    namingCommand.ExecuteNonQuery();
                }

                // Aspects are removed only after the naming rows that referenced them have been
                // deleted.
                AspectDalService.DeleteAspects(aspectIds.ToList(), session.Connection as Connect, localBr);
                Br.Merge(localBr);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Returns the AspectId values of the given namings in the current domain, using the
        /// caller's session. Ids with no matching row add nothing, and the set keeps each aspect
        /// once even if several namings share it.
        /// </summary>
        private static HashSet<Guid> GetAspectIds(List<Guid> namingIds, DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session)
        {
            HashSet<Guid> aspectIds = new HashSet<Guid>();

            const string namingQuery = "   SELECT AspectId\r\n" +
                                                "                                FROM PV.Naming\r\n" +
                                                "                                WHERE PV.Naming.Id IN (SELECT Id FROM @namingIds)\r\n" +
                                                "                                AND PV.Naming.DomainId = @DomainId";

            using (var namingCommand = session.CreateSqlCommand(namingQuery))
            {
                namingCommand.Parameters.Clear();
                // This domain parameter comes from CreateDomainIdParameter, whereas the other
                // queries bind @DomainId from GetCurrentDomainId.
                namingCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                namingCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@namingIds", namingIds));

                using (var reader = namingCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        aspectIds.Add(reader.GetGuidValue("AspectId"));
                    }
                }
            }

            return aspectIds;
        }

        /// <summary>
        /// Hide Naming from naming list.
        /// Update IsVisible to 0.
        /// </summary>
        /// <param name="namingIds">Naming ids (guid)to update</param>
        public void Hide(HashSet<Guid> namingIds)
        {
            // Only IsVisible changes. Rows stay in the table and keep every other value, and rows
            // of other domains are left alone.
            const string namingQuery = " UPDATE PV.Naming\r\n" +
                                        "                                            SET PV.Naming.IsVisible = 0\r\n" +
                                        "                                            WHERE PV.Naming.Id IN (SELECT Id FROM @IdsUsed)\r\n" +
                                        "                                                AND PV.Naming.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>> session = new DataAccessSession<SqlDataExceptionHandler<Common.List.Naming.Naming>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(namingQuery))
                {
                    // Create and add parameter
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsUsed", namingIds));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));

                    // One statement hides every id in the set; ids that match no row are simply
                    // not updated.
                    cmd.ExecuteNonQuery();

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }

                }
            }
        }
    }
}
