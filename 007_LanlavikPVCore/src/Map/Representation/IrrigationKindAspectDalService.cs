/*
 * Reads, duplicates, adds and updates rows of PV.IrrigationKind_Aspect, which link an
 * IrrigationKind enum value to an Aspect id within a domain. Duplication takes every aspect linked
 * in the domain given by CreateLanlavikDomainIdParameter and, for each one, creates new aspect
 * rows through AspectDalService and copies its links into the current domain, all in one
 * DataAccessSession that is completed only on success. Loading builds link objects from a query
 * that SqlQueryService.CompleteQuery finishes, and for a sync sender it can swap each placeholder
 * Aspect for a fully loaded one. Adding writes the aspects first and then the link rows inside a
 * RequiresNew transaction scope, while updating only delegates to AspectDalService.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Representation
{
    public static class IrrigationKindAspectDalService
    {
        /// <summary>
        /// Concept key for the sync helpers: AddIrrigationKindAspects passes it to
        /// UseContextInQuery, and UpdateIrrigationKindAspects passes it to the AspectDalService
        /// constructor.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.IrrigationKindAspect; }
        }

        /// <summary>
        /// Méthode permettant d'effectuer la duplication des relation Irrigation_Aspect.
        /// </summary>
        /// <param name="connect">Connexion à la base de données.</param>
        /// <returns>Retourne l'état de l'action.</returns>
        internal static BusinessResult DuplicateIrrigationKindAspects(Connect connect)
        {
            AspectDalService aspectDs = new AspectDalService();
            // Three fresh ids are made for each source aspect; surfaceAspectId and pointAspectId
            // are used only by DuplicateSurfaceAspect.
            Guid newAspectId, surfaceAspectId, pointAspectId;
            List<Guid> aspectsIdToDuplicate;
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<IrrigationKindAspect>> session = new
                DataAccessSession<SqlDataExceptionHandler<IrrigationKindAspect>>(connect, result))
            {
                try
                {
                    // The whole id list is read and its reader closed before the loop starts
                    // running inserts on the same session connection.
                    aspectsIdToDuplicate = LoadAspectToDuplicate(session);
                    foreach (Guid aspectId in aspectsIdToDuplicate)
                    {
                        newAspectId = Guid.NewGuid();
                        surfaceAspectId = Guid.NewGuid();
                        pointAspectId = Guid.NewGuid();

                        // The new aspect row is written first, before the link rows and the
                        // surface, point and line rows that refer to newAspectId.
                        aspectDs.DuplicateAspect(newAspectId, session.Connection);
                        DuplicateIrrigationKindAspect(aspectId, newAspectId, session);
                        aspectDs.DuplicateSurfaceAspect(aspectId, newAspectId, surfaceAspectId, pointAspectId, session.Connection);
                        aspectDs.DuplicatePointAspect(aspectId, newAspectId, session.Connection);
                        aspectDs.DuplicateLineAspect(aspectId, newAspectId, session.Connection);
                    }
                }
                catch (SqlException exception)
                {
                    // A SqlException is recorded in result instead of being thrown, so the loop
                    // stops at the first failing aspect and the method still returns normally.
                    SqlExceptionHandler.Analyze(exception, result);
                }

                // Complete is reached only when no error was recorded, so a failure partway
                // through leaves the session uncompleted when it is disposed.
                if (result.IsSuccess)
                    session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Copies every link of the old aspect in the reference domain onto the new aspect in the
        /// current domain; for example, if the old aspect is linked to kinds 1 and 3, two rows with
        /// newAspectId and the current DomainId are inserted.
        /// </summary>
        private static void DuplicateIrrigationKindAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<IrrigationKindAspect>> session)
        {
            String query = @" INSERT INTO PV.IrrigationKind_Aspect (IrrigationKindId,AspectId,DomainId)
                                                    SELECT 
                                                        PV.IrrigationKind_Aspect.IrrigationKindId,
                                                        @NewAspectId,                                                
                                                        @DomainId
                                                FROM PV.IrrigationKind_Aspect
                                                WHERE PV.IrrigationKind_Aspect.DomainId = @LanlavikDomainId
                                                AND PV.IrrigationKind_Aspect.AspectId = @OldAspectId;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@NewAspectId", newAspectId);
                command.SetParam("@OldAspectId", aspectId);
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// DISTINCT returns an aspect linked to several kinds only once; for example, aspect A
        /// linked to kinds 1 and 2 gives one id, so it is duplicated once, and
        /// DuplicateIrrigationKindAspect then copies both of its links.
        /// </summary>
        private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<IrrigationKindAspect>> session)
        {
            List<Guid> aspectIds = new List<Guid>();

            String query = @"  SELECT DISTINCT PV.IrrigationKind_Aspect.AspectId AS AspectId
                                        FROM PV.IrrigationKind_Aspect
                                        WHERE PV.IrrigationKind_Aspect.DomainId = @LanlavikDomainId;";

            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (DataAccessReaderResult reader = command.ExecuteReader())
                    while (reader.Read())
                        aspectIds.Add(reader.GetGuidValue("AspectId"));
            }

            return aspectIds;
        }

        /// <summary>
        /// Méthode permettant de charger une collection de relation Irrigation_Aspect.
        /// </summary>
        /// <param name="filter">Filtre de type FilterBase.</param>
        /// <returns>Retourne l'état de l'action avec une propriété Value contenant la liste des aspects appliquables à l'exploitation
        /// agricole(IrrigationKindAspectCollection).</returns>
        public static BusinessResult<IrrigationKindAspectCollection> LoadIrrigationKindAspect(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The flag tells the sync check whether this call is a sync sender, the one case where
            // the domain filter below is left out.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncProviderSender);

            BusinessResult<IrrigationKindAspectCollection> result = new BusinessResult<IrrigationKindAspectCollection>();
            IrrigationKindAspectCollection items = null;
            IrrigationKindAspect item = null;
            SqlDataReader reader = null;
            // The sync action is read once before the rows; when it is Delete, each item gets only
            // its IrrigationKind and its Aspect stays null.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            // The @SELECT, @FROM and @WHERE markers are kept in the text for
            // SqlQueryService.CompleteQuery, which CompleteCommand calls before the query runs.
            String query = @" @SELECT PV.IrrigationKind_Aspect.IrrigationKindId,
                                                    PV.IrrigationKind_Aspect.AspectId
                                            @FROM PV.IrrigationKind_Aspect";

            // A sync sender reads the links of every domain; CompleteCommand adds the @DomainId
            // parameter under exactly this same condition, so the clause and its parameter always
            // go together.
            if (filter.FilterInfoLevels != FilterInfoLevels.SyncProviderSender)
                query += " @WHERE PV.IrrigationKind_Aspect.DomainId = @DomainId";

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        CompleteCommand(command, filter);

                        using (reader = command.ExecuteReader())
                        {
                            items = new IrrigationKindAspectCollection();
                            while (reader.Read())
                            {
                                item = new IrrigationKindAspect();
                                // IrrigationKindId is stored as an integer and cast straight to
                                // the enum.
                                item.IrrigationKind = (IrrigationKind)SqlQueryService.GetIntFromDataReader(reader, "IrrigationKindId");
                                if (syncAction != SyncAction.Delete)
                                {
                                    // The Aspect made here holds only its Id; LoadAspects may
                                    // later replace it with the full aspect.
                                    item.Aspect = new Aspect();
                                    item.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                                }
                                items.Add(item);
                            }
                        }

                        // Full aspect details are loaded only for a sync sender that asks for
                        // them, and only when at least one link was read; their violations are
                        // merged into the result.
                        if (filter.FilterInfoLevels == FilterInfoLevels.SyncProviderSender && filter.SyncFilter.LoadAspect
                                && items.IsNotNullOrEmpty())
                            result.Merge(LoadAspects(items, connect));
                    }
                    // On success Value is always a collection, which is empty when no row matched.
                    result.Value = items;
                }
                catch (SqlException exception)
                {
                    SqlDataExceptionHandler<IrrigationKindAspect> error = new SqlDataExceptionHandler<IrrigationKindAspect>();
                    error.Analyze(exception, result);
                    // After a SQL error Value is set to null, so callers must check the result
                    // before using the collection.
                    result.Value = null;

                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Each link's placeholder Aspect, which holds only its Id, is replaced by the fully loaded
        /// aspect with the same Id. Links whose aspect is not found keep the placeholder. The
        /// collection is changed in place; LoadIrrigationKindAspect merges the returned result.
        /// </summary>
        private static BusinessResult<IrrigationKindAspectCollection> LoadAspects(IrrigationKindAspectCollection irrigationKindAspects, Connect connect)
        {
            // Value is set only when the replacement pass runs; when there are no ids, violations
            // or loaded aspects, it stays unset while the collection keeps its placeholders.
            BusinessResult<IrrigationKindAspectCollection> result = new BusinessResult<IrrigationKindAspectCollection>();

            List<Guid> aspectIds;
            // Links with a null Aspect, as in a Delete sync, or with an empty Id are left out and
            // are never sent to AspectDalService.
            aspectIds = irrigationKindAspects
                .Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty)
                .Select(item => item.Aspect.Id).ToList();
            if (aspectIds != null && aspectIds.Any())
            {
                BusinessResult businessResult = new BusinessResult();
                AspectCollection aspects = new AspectDalService().LoadAspects(connect, aspectIds, businessResult);
                result.Merge(businessResult);
                // Violations from loading stop the replacement, so no link is changed in that
                // case.
                if (businessResult.HasViolations() == false && aspects != null && aspects.Any())
                {
                    foreach (var item in irrigationKindAspects)
                    {
                        if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                        {
                            // Each link searches the loaded list one by one; for example, 3 links
                            // and 2 aspects take at most 6 Id comparisons.
                            var aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                            if (aspect != null)
                                item.Aspect = aspect;
                        }
                    }
                    result.Value = irrigationKindAspects;
                }
            }

            return result;
        }

        private static void CompleteCommand(SqlCommand command, FilterBase filter)
        {
            // Parameters are cleared first so that the domain parameter and whatever CompleteQuery
            // adds make up the full set.
            command.Parameters.Clear();
            if (filter.FilterInfoLevels != FilterInfoLevels.SyncProviderSender)
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // AspectId is given as the key column, but the table's rows are identified by both
            // AspectId and IrrigationKindId, which is why the text is widened below.
            SqlQueryService.CompleteQuery(command, "PV.IrrigationKind_Aspect", "AspectId");
            if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // The single CHANGE_ID column becomes two named columns, one per key part; this
                // works only if CompleteQuery writes exactly this text, and otherwise the text is
                // left unchanged without any error.
                command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.IrrigationKindId as CHANGE_IrrigationKindID ");
            }
            if (command.CommandText.Contains("CT.AspectId = PV.IrrigationKind_Aspect.AspectId"))
            {
                // The join on AspectId alone would match every kind linked to the same aspect;
                // adding IrrigationKindId makes it match one row, for example aspect A with kind 2
                // only.
                command.CommandText = command.CommandText.Replace("CT.AspectId = PV.IrrigationKind_Aspect.AspectId",
                    "CT.AspectId = PV.IrrigationKind_Aspect.AspectId AND CT.IrrigationKindId = PV.IrrigationKind_Aspect.IrrigationKindId ");
            }
        }

        /// <summary>
        /// Méthode permettant d'ajouter une collection de relation Irrigation_Aspect.
        /// </summary>
        /// <param name="aspectsToAdd">La liste des aspects à ajouter.</param>
        /// <param name="filter">Filtre de type FilterBase.</param>
        /// <returns>Retourne l'état de l'action.</returns>
        public static BusinessResult AddIrrigationKindAspects(IrrigationKindAspectCollection aspectsToAdd, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToAdd, "aspectsToAdd");
            // Unlike aspectsToAdd, filter itself is not checked before FilterInfoLevels is read.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncProviderSender);

            BusinessResult result = new BusinessResult();
            BusinessResult resultTmp;

            // RequiresNew runs this work in its own transaction, separate from any ambient one,
            // and the scope is completed only when there are no violations.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    String query = @"INSERT INTO PV.IrrigationKind_Aspect
                                                    (
                                                        IrrigationKindId, 
                                                        AspectId,
                                                        DomainId
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @AspectId,
                                                        @DomainId
                                                    );";

                    //Ajout des aspects.
                    AspectDalService aspectDalService = new AspectDalService();
                    // All aspects are added before any link row, on the same connection and inside
                    // the same scope.
                    AspectCollection aspects = new AspectCollection(aspectsToAdd.Select(item => item.Aspect));
                    resultTmp = aspectDalService.AddAspects(aspects, connect);
                    // Violations from AddAspects do not stop the link inserts below, but they do
                    // keep the scope from being completed.
                    result.Merge(resultTmp);

                    foreach (var item in aspectsToAdd)
                    {
                        // Null items are skipped in the insert loop.
                        if (item != null)
                        {
                            try
                            {
                                using (SqlCommand command = connect.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The IrrigationKind enum is stored as its Int32 value.
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", (Int32)item.IrrigationKind));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", item.Aspect.Id));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException exception)
                            {
                                SqlDataExceptionHandler<IrrigationKindAspect> error = new SqlDataExceptionHandler<IrrigationKindAspect>();
                                error.Analyze(exception, result);
                                // The first SQL error ends the loop, so the remaining links are
                                // not inserted and the scope is not completed.
                                break;
                            }
                        }
                    }
                    // The whole transaction is completed only when both the aspect inserts and the
                    // link inserts left no violations.
                    if (result.HasViolations() == false)
                        scope.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Méthode permettant d'updater une collection de relation Irrigation_Aspect.
        /// </summary>
        /// <param name="aspectsToUpdate">La liste des aspects à updater.</param>
        /// <param name="filter">Filtre de type FilterBase.</param>
        /// <returns>Retourne l'état de l'action.</returns>
        public static BusinessResult UpdateIrrigationKindAspects(IrrigationKindAspectCollection aspectsToUpdate, FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(aspectsToUpdate, "aspectsToUpdate");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.SyncProviderSender);

            BusinessResult result = new BusinessResult();

            //Update des aspects.
            AspectDalService aspectDalService = new AspectDalService(SyncConcept);
            // Only the aspects are updated; the link rows in PV.IrrigationKind_Aspect are not
            // touched here, so a changed IrrigationKind is not saved.
            var asp = new AspectCollection(aspectsToUpdate.Select(item => item.Aspect));
            // No connection is passed, and UpdateAspects writes its outcome directly into result,
            // which is returned as is.
            aspectDalService.UpdateAspects(false, asp, (Connect)null, result);

            return result;
        }
    }
}
