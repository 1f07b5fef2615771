/*
 * Reads and writes the links between protection kinds and map aspects stored in
 * PV.ProtectionKind_Aspect, one row per protection kind, aspect and domain.
 * DuplicateProtectionKindAspects copies each aspect linked in the Lanlavik reference domain into
 * the current domain within one data access session, giving each copy new ids and pointing the
 * copied links at it. LoadProtectionKindAspect builds a query, lets CompleteCommand add the domain
 * parameter and complete the SQL, then reads the links. For sync-app calls that ask for it,
 * LoadAspects then swaps each Id-only aspect for the fully loaded one. AddProtectionKindAspects
 * writes the aspects and then the link rows in one new transaction, while
 * UpdateProtectionKindAspects only passes the aspects on to AspectDalService.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Classe dal des ProtectionKindAspect
    /// </summary>
    public static class ProtectionKindAspectDalService
    {
        /// <summary>
        /// SyncConcept
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.ParcelProtectionKindAspect;

        /// <summary>
        /// Duplique les associations protectionKind/Aspect de référence dans la base du domaine.
        /// </summary>
        /// <param name="connect">Connexion à la base</param>
        /// <returns>Le résultat de l'opération</returns>
        internal static BusinessResult DuplicateProtectionKindAspects(Connect connect)
        {
            // Reassigned on every pass of the loop below; the three new ids are drawn fresh for
            // each reference aspect, so no two copies share an id.
            Guid oldAspectId, newAspectId, newSurfaceAspectId, newLineAspectId;

            // One AspectDalService serves every aspect in the loop; each of its calls receives
            // session.Connection, the same session that runs the link inserts.
            AspectDalService aspectDal = new AspectDalService();

            // Collects any SQL error from the whole duplication and decides below whether the
            // session is completed.
            BusinessResult result = new BusinessResult();
            //on récupère les associations existantes pour le domaine un par un:
            //on crée une nouvelle liste d'association pour le domain:
            //on associe les nouvelles associations
            //on crée un nouvelle aspect pour le domaine:
            //on crée les aspect associé pour les surfaces, lignes et points comme sur les aspects de l'ancien domaine
            using (DataAccessSession<SqlDataExceptionHandler<ProtectionKindAspect>> session = new DataAccessSession<SqlDataExceptionHandler<ProtectionKindAspect>>(connect, result))
            {
                // Only SqlException is caught; any other exception leaves the using block without
                // reaching Complete.
                try
                {
                    // The distinct aspect ids are read into a list and the reader is closed before
                    // the loop runs its inserts on the same session.
                    List<Guid> idsOfAspectsTodDuplicate = LoadAspectToDuplicate(session);
                    // A reference aspect used by several protection kinds appears once in the list,
                    // so it is copied once, and its copy inserts links for every
                    // protection kind on that aspect.
                    foreach (Guid id in idsOfAspectsTodDuplicate)
                    {
                        // Example: reference aspect A gives a new aspect N, a new surface id S and
                        // a new line id L; the links of A are then copied onto N.
                        oldAspectId = id;
                        newAspectId = Guid.NewGuid();
                        newSurfaceAspectId = Guid.NewGuid();
                        // newLineAspectId is passed only to DuplicateSurfaceAspect, together with
                        // newSurfaceAspectId; DuplicateLineAspect below receives just the old and
                        // new aspect ids.
                        newLineAspectId = Guid.NewGuid();
                        //on duplique aspect.
                        aspectDal.DuplicateAspect(newAspectId, session.Connection);
                        //on duplique association ProtectionKind_aspect
                        DuplicateProtectionKindAspect(oldAspectId, newAspectId, session);
                        // on duplique surface aspect associé 
                        aspectDal.DuplicateSurfaceAspect(oldAspectId, newAspectId, newSurfaceAspectId, newLineAspectId, session.Connection);
                        // Point and line copies are keyed by the old and new aspect ids only and
                        // run after the surface copy.
                        aspectDal.DuplicatePointAspect(oldAspectId, newAspectId, session.Connection);
                        aspectDal.DuplicateLineAspect(oldAspectId, newAspectId, session.Connection);
                    }
                }
                catch (SqlException ex)
                {
                    // The first failing statement ends the loop, and the error is recorded in
                    // result instead of being thrown.
                    SqlExceptionHandler.Analyze(ex, result);
                }

                // Complete is reached only when no error was recorded, so one failure leaves all
                // copies of this call uncompleted.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Duplicate protectionKindAspect
        /// </summary>
        /// <param name="aspectId">Id de l'aspect d'origine</param>
        /// <param name="newAspectId">Id du nouvel aspect</param>
        /// <param name="session">Session d'accès aux données</param>
        private static void DuplicateProtectionKindAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<ProtectionKindAspect>> session)
        {
            // Copies every reference-domain link of the old aspect in one INSERT ... SELECT: each
            // source row keeps its ProtectionKindId and gets the new aspect id and the current
            // domain id. Example: rows (K1, A) and (K2, A) become (K1, N) and (K2, N) in the
            // current domain.
            string query = " INSERT INTO PV.ProtectionKind_Aspect (ProtectionKindId,AspectId,DomainId)\r\n" +
                                                "                                                    SELECT \r\n" +
                                                "                                                        PV.ProtectionKind_Aspect.ProtectionKindId,\r\n" +
                                                "                                                        @NewAspectId,                                                \r\n" +
                                                "                                                        @DomainId\r\n" +
                                                "                                                FROM PV.ProtectionKind_Aspect\r\n" +
                                                "                                                WHERE PV.ProtectionKind_Aspect.DomainId = @LanlavikDomainId\r\n" +
                                                "                                                AND PV.ProtectionKind_Aspect.AspectId = @OldAspectId;";
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                // The target domain comes from the current context, while the source rows are
                // filtered by the Lanlavik domain parameter added below.
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@NewAspectId", newAspectId);
                command.SetParam("@OldAspectId", aspectId);
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // An old aspect with no matching source rows inserts nothing and raises no error.
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Retourne la liste des id d'aspects à dupliquer
        /// </summary>
        /// <param name="session">Session d'accès aux données</param>
        /// <returns>La liste des id d'aspects</returns>
        private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<ProtectionKindAspect>> session)
        {
            List<Guid> result = new List<Guid>();
            // No ORDER BY is given, so the order in which aspects are copied is not fixed.
            string readerQuery = "  SELECT DISTINCT PV.ProtectionKind_Aspect.AspectId AS AspectId\r\n" +
                                        "                                        FROM PV.ProtectionKind_Aspect\r\n" +
                                        "                                        WHERE PV.ProtectionKind_Aspect.DomainId = @LanlavikDomainId;";
            using (DataAccessCommand command = session.CreateSqlCommand(readerQuery))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (DataAccessReaderResult reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // An empty reference domain gives an empty list, and the caller's loop
                        // then does nothing.
                        result.Add(reader.GetGuidValue("AspectId"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Charge des associations protectionKind/aspect pour le filtre donné.
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <returns>Le résultat de l'opération</returns>
        public static BusinessResult<ProtectionKindAspectCollection> LoadProtectionKindAspect(FilterBase filter)
        {
            // filter is checked first because every later branch reads its FilterInfoLevels.
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncApp);
            BusinessResult<ProtectionKindAspectCollection> result = new BusinessResult<ProtectionKindAspectCollection>();
            ProtectionKindAspectCollection protectionKindAspects = null;
            ProtectionKindAspect protectionKindAspect = null;

            SqlDataReader reader = null;

            // Read once before the query; with SendLotsDetails the links are returned with a null
            // Aspect.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The @SELECT, @FROM and @WHERE tokens are not runnable SQL as written; the text is
            // executed only after CompleteCommand has passed it through
            // SqlQueryService.CompleteQuery.
            string query = " @SELECT PV.ProtectionKind_Aspect.ProtectionKindId,\r\n" +
                                                "                                                    PV.ProtectionKind_Aspect.AspectId\r\n" +
                                                "                                            @FROM PV.ProtectionKind_Aspect";

            // Sync-app calls get no domain clause here, and CompleteCommand adds no DomainId
            // parameter for them, so the clause and the parameter must change together.
            if (filter.FilterInfoLevels != FilterInfoLevels.SyncApp)
            {
                query += " @WHERE PV.ProtectionKind_Aspect.DomainId = @DomainId";
            }
            
            // The connection lives for the whole load; LoadAspects reuses it, so the aspect load
            // runs on the same connection.
            using (Connect connect = new Connect())
            {
                connect.Open();

                try
                {
                    // CompleteCommand may rewrite CommandText after creation, so the final SQL is
                    // only known after that call.
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        CompleteCommand(command, filter);
                        using (reader = command.ExecuteReader())
                        {
                            // Created only once the reader opens; if the query fails, the catch
                            // below returns a null Value.
                            protectionKindAspects = new ProtectionKindAspectCollection();

                            while (reader.Read())
                            {
                                protectionKindAspect = new ProtectionKindAspect();
                                // The ProtectionKindId column is cast directly to the enum by its
                                // integer value.
                                protectionKindAspect.ProtectionKind = (ProtectionKind)SqlQueryService.GetIntFromDataReader(reader, "ProtectionKindId");
                                // With SendLotsDetails, Aspect stays null, and LoadAspects skips
                                // links with a null aspect.
                                if (syncAction != SyncAction.SendLotsDetails)
                                {
                                    // The aspect holds only its Id here and is filled in by
                                    // LoadAspects when that load is requested.
                                    protectionKindAspect.Aspect = new Common.Map.Representation.Aspect();
                                    protectionKindAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                }

                                protectionKindAspects.Add(protectionKindAspect);
                            }
                        }

                        // Aspects are loaded only for sync-app calls that set LoadAspect and only
                        // when at least one link was read; other callers get Id-only aspects.
                        if (filter.FilterInfoLevels == FilterInfoLevels.SyncApp && filter.SyncFilter.LoadAspect && protectionKindAspects.IsNotNullOrEmpty())
                        {
                            // A failure while loading aspects leaves the links with Id-only
                            // aspects and is merged, so it fails the load.
                            result.Merge(LoadAspects(protectionKindAspects, connect));
                        }
                    }

                    // LoadAspects replaced the Aspect of each link in place, so this collection
                    // already holds the loaded aspects.
                    result.Value = protectionKindAspects;
                }
                catch (SqlException ex)
                {
                    // The error is mapped with the ProtectionKindAspect handler, and the partly
                    // read collection is dropped by setting Value to null.
                    SqlDataExceptionHandler<ProtectionKindAspect> handler = new SqlDataExceptionHandler<ProtectionKindAspect>();
                    handler.Analyze(ex, result);
                    result.Value = null;
                    return result;
                }
            }
            // Reached when no SqlException occurred; violations merged from LoadAspects are still
            // carried in result.
            return result;
        }

        /// <summary>
        /// Charge les aspects des associations protectionKindAspect données.
        /// </summary>
        /// <param name="protectionKindAspects">toutes les protectionKindAspect à charger</param>
        /// <param name="connect">connexion à la base</param>
        /// <returns>Retour du résultat de la demande de chargement</returns>
        private static BusinessResult<ProtectionKindAspectCollection> LoadAspects(ProtectionKindAspectCollection protectionKindAspects, Connect connect)
        {
            // Value stays at its default unless the aspects were loaded without violations.
            BusinessResult<ProtectionKindAspectCollection> result = new BusinessResult<ProtectionKindAspectCollection>();
            // Ids are not made distinct: links (K1, A), (K2, A), (K3, B) give [A, A, B]. An empty
            // list skips the load entirely.
            List<Guid> idsOfAspectToLoad = protectionKindAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
            if (idsOfAspectToLoad != null && idsOfAspectToLoad.Any())
            {
                BusinessResult resultLoading = new BusinessResult();
                // Errors of this load go into resultLoading instead of being thrown, and are
                // merged into result on the next step.
                Common.Map.Representation.AspectCollection aspects = new AspectDalService().LoadAspects(connect, idsOfAspectToLoad, resultLoading);

                result.Merge(resultLoading);

                // Matching is skipped when the load reported violations or returned nothing,
                // leaving every link with its Id-only aspect.
                if (!resultLoading.HasViolations() && aspects.IsNotNullOrEmpty())
                {
                    foreach(ProtectionKindAspect item in protectionKindAspects)
                    {
                        if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                        {
                            // A linear search is made per link. Links sharing an aspect id end up
                            // holding the same loaded Aspect instance; with the example above, K1
                            // and K2 both point at the one loaded A.
                            Common.Map.Representation.Aspect aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);

                            // An id with no loaded aspect keeps its Id-only placeholder instead of
                            // becoming null.
                            if (aspect != null)
                            {
                                item.Aspect = aspect;
                            }
                        }
                    }
      
                    result.Value = protectionKindAspects;
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the parameters and finishes the SQL of a load command. It clears any existing
        /// parameters and adds DomainId except for sync-app calls. SqlQueryService.CompleteQuery
        /// then completes the text for PV.ProtectionKind_Aspect keyed on AspectId, and two
        /// generated fragments are patched. The patches are needed because a link is the pair
        /// ProtectionKindId/AspectId, not AspectId alone: one aspect can carry several protection
        /// kinds, as DuplicateProtectionKindAspect shows.
        /// </summary>
        private static void CompleteCommand(SqlCommand command, FilterBase filter)
        {
            command.Parameters.Clear();
            if (filter.FilterInfoLevels != FilterInfoLevels.SyncApp)
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            SqlQueryService.CompleteQuery(command, "PV.ProtectionKind_Aspect", "AspectId");
            // Each Replace acts only when CompleteQuery produced exactly that fragment; any other
            // text is left unchanged, with no error.
            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // The single CHANGE_ID column on AspectId becomes two columns, one for each part
                // of the pair, so a change can be told apart per protection kind.
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.ProtectionKindId as CHANGE_ProtectionKindID ");
            }

            if (command.CommandText.Contains("CT.AspectId = PV.ProtectionKind_Aspect.AspectId"))
            {
                // Joining CT on AspectId alone would match one CT row with every link of that
                // aspect; adding ProtectionKindId makes the match link by link. Example: CT row
                // (K1, A) against links (K1, A) and (K2, A) now matches only (K1, A).
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.ProtectionKind_Aspect.AspectId", "CT.AspectId = PV.ProtectionKind_Aspect.AspectId AND CT.ProtectionKindId = PV.ProtectionKind_Aspect.ProtectionKindId ");
            }
        }

        /// <summary>
        /// Ajout des associations protectionKind/Aspect pour le domaine idDomain
        /// </summary>
        /// <param name="aspectsToAdd">Liste des associations protectionKind/Aspect à ajouter</param>
        /// <param name="filter">Filtre sur le domaine cible</param>
        /// <returns>Le résultat de l'opération</returns>
        public static BusinessResult AddProtectionKindAspects(ProtectionKindAspectCollection aspectsToAdd, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToAdd, "aspectsToAdd");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncApp);
            BusinessResult result = new BusinessResult();
            BusinessResult resultLoadAspects;
            // RequiresNew opens a transaction of its own, apart from any ambient one, so the
            // aspects and links added here are committed or aborted together, independently of the
            // caller.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // @Id carries the protection kind as an int, not a row id.
                    string queryAdd = "INSERT INTO PV.ProtectionKind_Aspect\r\n" +
                                                    "                                                    (\r\n" +
                                                    "                                                        ProtectionKindId, \r\n" +
                                                    "                                                        AspectId,\r\n" +
                                                    "                                                        DomainId\r\n" +
                                                    "                                                    )\r\n" +
                                                    "                                                    VALUES\r\n" +
                                                    "                                                    (\r\n" +
                                                    "                                                        @Id,\r\n" +
                                                    "                                                        @AspectId,\r\n" +
                                                    "                                                        @DomainId\r\n" +
                                                    "                                                    );";
                    AspectDalService aspectDalService = new AspectDalService();
                    // The aspects of all links are gathered into one collection and written before
                    // any link row, inside the same transaction.
                    var aspects = new Common.Map.Representation.AspectCollection(aspectsToAdd.Select(item => item.Aspect));
                    resultLoadAspects = aspectDalService.AddAspects(aspects, connect);
                    // Aspect errors are merged but do not stop the loop; any violations merged
                    // here also count in the HasViolations check below.
                    result.Merge(resultLoadAspects);
                    foreach (ProtectionKindAspect item in aspectsToAdd)
                    {
                        // Null entries are skipped in the insert loop.
                        if (item != null)
                        {
                            try
                            {
                                // One command is created per link, and its parameters are cleared
                                // and rebuilt each time.
                                using (SqlCommand command = connect.CreateSqlCommand(queryAdd))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", (int)item.ProtectionKind));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", item.Aspect.Id));
                                    // Attaches the sync context for SyncConcept to each insert
                                    // before it runs.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                SqlDataExceptionHandler<ProtectionKindAspect> handler = new SqlDataExceptionHandler<ProtectionKindAspect>();
                                handler.Analyze(ex, result);
                                // The first SQL error ends the loop, and the links after it are
                                // not attempted.
                                break;
                            }
                        }
                    }
                    // Complete is skipped on any violation; disposing a TransactionScope that was
                    // not completed aborts its transaction, so no row written by this call is
                    // kept.
                    if (!result.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Mise à jour des associations protectionKind/Aspect pour le domaine idDomain
        /// </summary>
        /// <param name="aspectsToUpdate">Liste des associations protectionKind/Aspect à mettre à jour</param>
        /// <param name="filter">Filtre sur le domaine cible</param>
        /// <returns>Le résultat de l'opération</returns>
        public static BusinessResult UpdateProtectionKindAspects(ProtectionKindAspectCollection aspectsToUpdate, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToUpdate, "aspectsToUpdate");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncApp);
            BusinessResult result = new BusinessResult();
            
            // Only the aspects behind the links are passed on. No row of PV.ProtectionKind_Aspect
            // is written, so a changed ProtectionKind is not saved by this method.
            var aspects = new Common.Map.Representation.AspectCollection(aspectsToUpdate.Select(item => item.Aspect));
            // Built with SyncConcept, so the update runs under the ParcelProtectionKindAspect
            // concept; result is passed in for UpdateAspects to fill and is returned as is.
            new AspectDalService(SyncConcept).UpdateAspects(false, aspects, null, result);

            return result;
        }

    }
}
