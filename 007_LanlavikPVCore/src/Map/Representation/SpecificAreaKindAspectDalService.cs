/*
 * Copies, loads, adds and updates the link rows between specific area kinds and aspects in
 * PV.SpecificAreaKind_Aspect, together with the aspects they point to.
 * DuplicateSpecificAreaKindAspects reads the distinct aspect ids of the Lanlavik domain. For each
 * one it writes a new aspect, its link rows and its surface, point and line parts, all inside one
 * session. LoadSpecificAreaKindAspect builds its query through CompleteCommand and, in sync mode,
 * swaps the id-only aspects for full ones through LoadAspects. Adds write the aspects before the
 * link rows in one transaction scope, while updates touch only the aspects.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// DalService for <see cref="SpecificAreaKindAspect"/>.
    /// </summary>
    public static class SpecificAreaKindAspectDalService
    {
        /// <summary>
        /// Concept de synchronisation.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Passed with each link insert in AddSpecificAreaKindAspects and given to
            // AspectDalService in UpdateSpecificAreaKindAspects.
            get { return SyncConcept.AspectTypeReparti; }
        }

        /// <summary>
        /// Copies every aspect linked to a specific area kind in the Lanlavik domain into the
        /// current domain, giving each copy fresh ids. The session is completed only when no SQL
        /// error was recorded.
        /// </summary>
        internal static BusinessResult DuplicateSpecificAreaKindAspects(Connect connect)
        {
            // Declared once and overwritten on each pass of the loop, so every source aspect gets
            // its own three ids.
            Guid newAspectId;
            Guid newAspectPolylineId;
            Guid newAspectPolygonId;

            var aspectDalService = new AspectDalService();
            var result = new BusinessResult();

            // The session is handed result, and Complete is called at the end only if result shows
            // success, so an error recorded by any step below keeps Complete from being called.
            using (DataAccessSession<SqlDataExceptionHandler<SpecificAreaKindAspect>> session = new DataAccessSession<SqlDataExceptionHandler<SpecificAreaKindAspect>>(connect, result))
            {
                try
                {
                    // All ids are read into a list first, so the reader is closed before any
                    // insert runs in the same session.
                    List<Guid> aspectsId = LoadAspectToDuplicate(session);

                    foreach (Guid aspectId in aspectsId)
                    {
                        // Example: three distinct source aspects give three passes, each with a
                        // new aspect id and new polyline and polygon ids; the last two go only to
                        // DuplicateSurfaceAspect.
                        newAspectId = Guid.NewGuid();
                        newAspectPolylineId = Guid.NewGuid();
                        newAspectPolygonId = Guid.NewGuid();

                        // The new aspect is written first; each later call in this pass refers to
                        // newAspectId.
                        aspectDalService.DuplicateAspect(newAspectId, session.Connection);

                        DuplicateSpecificAreaKindAspect(aspectId, newAspectId, session);

                        aspectDalService.DuplicateSurfaceAspect(aspectId, newAspectId, newAspectPolylineId, newAspectPolygonId, session.Connection);
                        aspectDalService.DuplicatePointAspect(aspectId, newAspectId, session.Connection);
                        aspectDalService.DuplicateLineAspect(aspectId, newAspectId, session.Connection);
                    }
                }
                catch (SqlException exception)
                {
                    SqlExceptionHandler.Analyze(exception, result);
                }

                if (result.IsSuccess)
                {
                    // Reached only when every pass ran without a recorded error; otherwise the
                    // session is disposed without Complete.
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the link rows of one source aspect from the Lanlavik domain into the current
        /// domain, pointing them at newAspectId. If the source aspect has no link row, nothing is
        /// inserted.
        /// </summary>
        private static void DuplicateSpecificAreaKindAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<SpecificAreaKindAspect>> session)
        {
            // Instructions SQL.
            string SQL = @" INSERT INTO PV.SpecificAreaKind_Aspect (SpecificAreaKindId,AspectId,DomainId)
                                                    SELECT 
                                                        PV.SpecificAreaKind_Aspect.SpecificAreaKindId,
                                                        @NewAspectId,                                                
                                                        @DomainId
                                                FROM PV.SpecificAreaKind_Aspect
                                                WHERE PV.SpecificAreaKind_Aspect.DomainId = @LanlavikDomainId
                                                AND PV.SpecificAreaKind_Aspect.AspectId = @OldAspectId;";

            using (DataAccessCommand cmd = session.CreateSqlCommand(SQL))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("@NewAspectId", newAspectId);
                cmd.SetParam("@OldAspectId", aspectId);

                // The source rows are read from the Lanlavik domain, while the inserted rows take
                // the current domain id from @DomainId.
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                // Copies every link row of the old aspect, so an aspect linked to three area kinds
                // yields three new rows, all holding newAspectId and the current domain id.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the aspect ids linked in the Lanlavik domain. An id linked to several area kinds
        /// is returned only once, so it is copied only once.
        /// </summary>
        private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<SpecificAreaKindAspect>> session)
        {
            var result = new List<Guid>();

            string SQL = "  SELECT DISTINCT PV.SpecificAreaKind_Aspect.AspectId AS AspectId" +
                                        " FROM PV.SpecificAreaKind_Aspect" +
                                        " WHERE PV.SpecificAreaKind_Aspect.DomainId = @LanlavikDomainId;";

            using (DataAccessCommand command = session.CreateSqlCommand(SQL))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reads the column by its alias AspectId from the DISTINCT select above.
                        result.Add(reader.GetGuidValue("AspectId"));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Charge les <see cref="SpecificAreaKindAspect"/> pour une liste de id de <see cref="Aspect"/> indiquée, d'un même domaine.
        /// </summary>
        /// <param name="filter">Filtre de type <see cref="AspectFilter"/> représentant les types de répartition <see cref="SpecificAreaKindAspect"/> à charger.</param>
        /// <returns>Les <see cref="SpecificAreaKindAspect"/> chargés.</returns>
        /// <exception cref="NullParameterException">filter is null.</exception>
        public static BusinessResult<SpecificAreaKindAspectCollection> LoadSpecificAreaKindAspect(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.WithSyncFilter);

            var businessResult = new BusinessResult<SpecificAreaKindAspectCollection>();
            SpecificAreaKindAspectCollection specificAreaKindAspects = null;
            SpecificAreaKindAspect specificAreaKindAspect = null;
            SqlDataReader reader = null;
            // Read once before the query; it decides below whether each row gets an aspect.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The @SELECT, @FROM and @WHERE markers are not plain SQL; the text goes through
            // SqlQueryService.CompleteQuery in CompleteCommand before it runs.
            string SelectClause = @" @SELECT PV.SpecificAreaKind_Aspect.SpecificAreaKindId,
                                                    PV.SpecificAreaKind_Aspect.AspectId
                                            @FROM PV.SpecificAreaKind_Aspect";


            // The domain condition is added only outside sync mode, and CompleteCommand adds the
            // @DomainId parameter under the same test; the two tests must stay identical.
            if (filter.FilterInfoLevels != FilterInfoLevels.WithSyncFilter)
            {
                SelectClause += " @WHERE PV.SpecificAreaKind_Aspect.DomainId = @DomainId";
            }

            using (Connect connect = new Connect())
            {
                connect.Open();

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(SelectClause))
                    {
                        // Clears the parameters, adds the domain parameter when needed, completes
                        // the query text and widens its change tracking to both key columns.
                        CompleteCommand(command, filter);

                        using (reader = command.ExecuteReader())
                        {
                            // Created inside the reader block, so a query with no rows returns an
                            // empty collection, not null.
                            specificAreaKindAspects = new SpecificAreaKindAspectCollection();

                            while (reader.Read())
                            {
                                specificAreaKindAspect = new SpecificAreaKindAspect();

                                // The stored integer is cast to the SpecificAreaKind enum; in C#
                                // such a cast keeps a value that matches no named member.
                                specificAreaKindAspect.SpecificAreaKind = (SpecificAreaKind)SqlQueryService.GetIntFromDataReader(reader, "SpecificAreaKindId");

                                // For a delete sync action only the area kind is kept and Aspect
                                // stays null, so LoadAspects below skips these rows.
                                if (syncAction != SyncAction.DeleteSyncEntity)
                                {
                                    specificAreaKindAspect.Aspect = new Aspect();
                                    specificAreaKindAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                }

                                specificAreaKindAspects.Add(specificAreaKindAspect);
                            }
                        }

                        // Full aspects are loaded only in sync mode, when the sync filter asks for
                        // them and at least one row came back.
                        if (filter.FilterInfoLevels == FilterInfoLevels.WithSyncFilter
                            && filter.SyncFilter.LoadAspect
                            && specificAreaKindAspects.IsNotNullOrEmpty())
                        {
                            // LoadAspects fills the items of specificAreaKindAspects in place;
                            // only its messages are merged here, and its Value is not used.
                            businessResult.Merge(LoadAspects(specificAreaKindAspects, connect));
                        }
                    }

                    // Set even when LoadAspects recorded violations, in which case the rows keep
                    // their id-only aspects.
                    businessResult.Value = specificAreaKindAspects;
                }
                catch (SqlException exception)
                {
                    // On a SQL error the handler records it and the value is cleared, so callers
                    // get null instead of a partial collection.
                    new SqlDataExceptionHandler<SpecificAreaKindAspect>().Analyze(exception, businessResult);

                    businessResult.Value = null;
                    return businessResult;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Replaces the id-only Aspect of each row with the full aspect loaded by AspectDalService,
        /// working on the given collection in place over the caller's open connection.
        /// </summary>
        private static BusinessResult<SpecificAreaKindAspectCollection> LoadAspects(SpecificAreaKindAspectCollection specificAreaKindAspects, Connect connect)
        {
            var result = new BusinessResult<SpecificAreaKindAspectCollection>();

            // On récupère les ids des Aspects des types de lignes chargés.
            var aspectsId = specificAreaKindAspects.Where(item => (item.Aspect != null) && (item.Aspect.Id != Guid.Empty)).Select(item => item.Aspect.Id).ToList();

            if ((aspectsId != null) && (aspectsId.Any()))
            {
                // On charge les objets Aspects associés.
                var businessResult = new BusinessResult();
                var aspects = new AspectDalService().LoadAspects(connect, aspectsId, businessResult);

                // On merge le var businessResult dans le businessResult local.
                result.Merge(businessResult);

                // With violations or no aspects loaded, the rows are left unchanged and Value
                // stays null.
                if ((!businessResult.HasViolations()) && (aspects != null) && aspects.Any())
                {
                    // On lie les Aspect chargés aux lignes de type de zones correspondantes.
                    foreach (var item in specificAreaKindAspects)
                    {
                        if ((item.Aspect != null) && (item.Aspect.Id != Guid.Empty))
                        {
                            // Linear search over the loaded aspects for each row; when nothing
                            // matches, the row keeps its placeholder Aspect holding only the id.
                            var aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);

                            if (aspect != null)
                            {
                                item.Aspect = aspect;
                            }
                        }
                    }

                    result.Value = specificAreaKindAspects;
                }
            }

            return result;
        }

        /// <summary>
        /// Clears the parameters first, so only what this method adds is sent with the query.
        /// </summary>
        private static void CompleteCommand(SqlCommand command, FilterBase filter)
        {
            command.Parameters.Clear();

            if (filter.FilterInfoLevels != FilterInfoLevels.WithSyncFilter)
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            string orderByAttributes = "AspectId";
            SqlQueryService.CompleteQuery(command, "PV.SpecificAreaKind_Aspect", orderByAttributes);

            // Several rows can share an AspectId with different SpecificAreaKindId values, as the
            // copy above produces, so the change id and the join that CompleteQuery writes with
            // AspectId alone are widened to both columns. The replacements match exact text; if
            // CompleteQuery writes these fragments differently, nothing is replaced and no error
            // is raised.
            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // Example: CT.AspectId as CHANGE_ID becomes two columns, CHANGE_AspectID and
                // CHANGE_SpecificAreaKindID.
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.SpecificAreaKindId as CHANGE_SpecificAreaKindID ");
            }
            if (command.CommandText.Contains("CT.AspectId = PV.SpecificAreaKind_Aspect.AspectId"))
            {
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.SpecificAreaKind_Aspect.AspectId", "CT.AspectId = PV.SpecificAreaKind_Aspect.AspectId AND CT.SpecificAreaKindId = PV.SpecificAreaKind_Aspect.SpecificAreaKindId ");
            }
        }

        /// <summary>
        /// Ajoute tous les <see cref="SpecificAreaKindAspect"/> indiqués.
        /// </summary>
        /// <param name="aspectsToAdd">Les <see cref="SpecificAreaKindAspectCollection"/> à ajouter.</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Le <see cref="BusinessResult"/> résultat.</returns>
        /// <exception cref="NullParameterException">aspectToAdd is null.</exception>
        public static BusinessResult AddSpecificAreaKindAspects(SpecificAreaKindAspectCollection aspectsToAdd, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToAdd, "aspectsToAdd");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.WithSyncFilter);

            BusinessResult result = new BusinessResult();
            BusinessResult aspectBusinessResult = null;

            // ajout des aspects.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // ajout des aspects.
                    string SQL = @"INSERT INTO PV.SpecificAreaKind_Aspect
                                                    (
                                                        SpecificAreaKindId, 
                                                        AspectId,
                                                        DomainId
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @AspectId,
                                                        @DomainId
                                                    );";

                    var aspectDal = new AspectDalService();
                    var aspects = new AspectCollection(aspectsToAdd.Select(item => item.Aspect));
                    // Aspects are inserted before any link row, so each link can point to an
                    // existing aspect; the link loop still runs when this step recorded
                    // violations, but the scope is then not completed.
                    aspectBusinessResult = aspectDal.AddAspects(aspects, connect);
                    result.Merge(aspectBusinessResult);

                    foreach (SpecificAreaKindAspect item in aspectsToAdd)
                    {
                        if (item != null)
                        {
                            try
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(SQL))
                                {
                                    command.Parameters.Clear();

                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The area kind enum is stored as its int value in
                                    // SpecificAreaKindId, bound here as @Id.
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", (int)item.SpecificAreaKind));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", item.Aspect.Id));
                                    // Passes this class's sync concept, AspectTypeReparti, to the
                                    // command.
                                    SyncSqlQueryService.UseContextInQuery(SpecificAreaKindAspectDalService.SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException exception)
                            {
                                new SqlDataExceptionHandler<SpecificAreaKindAspect>().Analyze(exception, result);
                                // The first SQL error ends the loop, leaving later items
                                // unwritten; the violation it records blocks the scope completion
                                // below.
                                break;
                            }
                        }
                    }

                    // Violations from either the aspect insert or the link inserts keep the scope
                    // from completing.
                    if (!result.HasViolations())
                    {
                        scope.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Met à jour les <see cref="SpecificAreaKindAspect"/> indiqués.
        /// </summary>
        /// <param name="aspectsToUpdate">Les <see cref="SpecificAreaKindAspectCollection"/> à modifier.</param>
        /// <param name="filter">Filter.</param>
        /// <returns>Le <see cref="BusinessResult"/> résultat.</returns>
        /// <exception cref="NullParameterException">aspectsToUpdate is null.</exception>
        public static BusinessResult UpdateSpecificAreaKindAspects(SpecificAreaKindAspectCollection aspectsToUpdate, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToUpdate, "aspectsToUpdate");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.WithSyncFilter);

            BusinessResult result = new BusinessResult();

            // Only the aspects are updated; the area kind links in PV.SpecificAreaKind_Aspect are
            // not rewritten, and filter is used only for the sync check above.
            var aspects = new AspectCollection(aspectsToUpdate.Select(item => item.Aspect));
            new AspectDalService(SpecificAreaKindAspectDalService.SyncConcept).UpdateAspects(false, aspects, null, result);

            return result;
        }
    }
}
