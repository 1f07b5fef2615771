/*
 * Reads, inserts, updates and duplicates rows of PV.FarmingKind_Aspect, each linking an integer
 * FarmingKindId to an aspect Guid under a DomainId. Duplication lists the aspect ids linked in the
 * Lanlavik domain. For each id it creates fresh Guids, asks AspectDalService to copy the aspect
 * and its surface, point and line parts, and copies the link rows into the current domain, all
 * inside one transaction scope. Loading builds query text with @-prefixed keywords, hands the
 * command to SqlQueryService.CompleteQuery, then patches the change-tracking text so both key
 * columns are matched. In sync mode it can also swap each bare aspect for the fully loaded one.
 * Adding writes the aspects before the link rows that point to them; updating touches only the
 * aspects.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Representation;

/// <summary>
/// Classe de service d'accès aux données de <see cref="FarmingKindAspect"/>.
/// </summary>
public static class FarmingKindAspectDalService
{
    #region SyncConcept

    /// <summary>
    /// Identifies this table to the sync layer. AddFarmingKindAspects passes it to
    /// UseContextInQuery on each insert, and UpdateFarmingKindAspects gives it to the
    /// AspectDalService constructor.
    /// </summary>
    public static SyncConcept SyncConcept => SyncConcept.DomainAspectFarmingKind;

    #endregion SyncConcept

    #region Duplicate

    /// <summary>
    /// Copies every Lanlavik-domain aspect linked to a farming kind, with its links and geometry
    /// parts, into the current domain. The scope completes only when no SqlException escapes the
    /// loop. If one does, it is recorded in the result, and the scope is disposed without Complete,
    /// so the whole copy is rolled back.
    /// </summary>
    internal static BusinessResult DuplicateFarmingKindAspects(Connect connect)
    {
        // Starts as null outside the try, so the finally block can still call DisposeConnectLocal
        // if getting the connection throws.
        Connect connectLocal = null;
        BusinessResult result = new BusinessResult();

        // The scope option is whatever DalHelper derives from the caller's connect.
        using (var duplicateScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
        {
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                AspectDalService aspectDalService = new AspectDalService();
                // The whole id list is read, and its reader closed, before the loop issues any
                // insert on the same connection.
                var aspectIdLst = LoadAspectToDuplicate(connectLocal);
                //Dupliquer les aspects de systéme de culture param pour les nouveaux culture param importées
                foreach (Guid aspectId in aspectIdLst)
                {
                    // Each source aspect gets three new ids. The first is the copied aspect's id,
                    // shared by the link copy and every part copy below; the other two go only to
                    // DuplicateSurfaceAspect, for the surface and its geometry.
                    Guid newLandCultureAspectId = Guid.NewGuid();
                    Guid newSurfaceId = Guid.NewGuid();
                    Guid newAspectGeometryId = Guid.NewGuid();

                    //Duplicate Asupectt
                    aspectDalService.DuplicateAspect(newLandCultureAspectId, connectLocal);
                    //Duplication FarmingKind_Aspect
                    DuplicateFarmingKindAspect(aspectId, newLandCultureAspectId, connectLocal);
                    // Duplication SurfaceAspect
                    aspectDalService.DuplicateSurfaceAspect(aspectId, newLandCultureAspectId, newSurfaceId,
                        newAspectGeometryId, connectLocal);
                    //Duplication PointAspect
                    aspectDalService.DuplicatePointAspect(aspectId, newLandCultureAspectId, connectLocal);
                    // Duplication LineAspect
                    aspectDalService.DuplicateLineAspect(aspectId, newLandCultureAspectId, connectLocal);
                }

                if (!result.HasViolations())
                {
                    duplicateScope.Complete();
                }
            }
            catch (SqlException sqlException)
            {
                // The exception is not rethrown; the caller learns of it only through the
                // violations in the returned result.
                SqlExceptionHandler.Analyze(sqlException, result);
            }
            finally
            {
                // Receives both the local and the caller's connection, and also runs when
                // connectLocal is still null.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }

        return result;
    }

    /// <summary>
    /// INSERT…SELECT attaches every FarmingKindId linked to the old aspect in the Lanlavik domain
    /// to the new aspect, under the current domain. For example, if old aspect A is linked to kinds
    /// 3 and 7, two rows (3, new, domain) and (7, new, domain) are inserted. If A has no link,
    /// nothing is inserted and no error is raised.
    /// </summary>
    private static void DuplicateFarmingKindAspect(Guid aspectId, Guid newAspectId, Connect connectLocal)
    {
        string queryString = @" INSERT INTO PV.FarmingKind_Aspect (FarmingKindId,AspectId,DomainId)
                                            SELECT 
                                                PV.FarmingKind_Aspect.FarmingKindId,
                                                @NewAspectId,                                                
                                                @DomainId
                                        FROM PV.FarmingKind_Aspect
                                        WHERE PV.FarmingKind_Aspect.DomainId = @LanlavikDomainId
                                        AND PV.FarmingKind_Aspect.AspectId = @OldAspectId;";

        using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
        {
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewAspectId", newAspectId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
            // The domain id fills DomainId of the new rows, while the Lanlavik domain id below
            // selects only the source rows.
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// DISTINCT makes an aspect linked to several farming kinds come back once, so it is duplicated
    /// once. An empty domain gives an empty list, and the caller's loop does nothing.
    /// </summary>
    private static List<Guid> LoadAspectToDuplicate(Connect connectLocal)
    {
        List<Guid> result = new List<Guid>();

        string queryString = @"  SELECT DISTINCT PV.FarmingKind_Aspect.AspectId AS AspectId
                                FROM PV.FarmingKind_Aspect
                                WHERE PV.FarmingKind_Aspect.DomainId = @LanlavikDomainId;";

        using (SqlCommand command = connectLocal.CreateSqlCommand(queryString))
        {
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(SqlQueryService.GetGuidFromDataReader(reader, "AspectId"));
                }

            }
        }

        return result;
    }

    #endregion

    #region SELECT

    /// <summary>
    /// Chargement des associations entre systèmes de culture et aspects
    /// </summary>
    /// <param name="filter">filtre de chargement</param>
    /// <returns>result</returns>
    public static BusinessResult<FarmingKindAspectCollection> LoadFarmingKindAspect(
        FilterBase filter)
    {
        #region VERIFICATION of the IN PARAMATERS
        ParameterHelper.CheckNullParameter(filter, nameof(filter));
        SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);
        #endregion
        BusinessResult<FarmingKindAspectCollection> instance = new BusinessResult<FarmingKindAspectCollection>();

        FarmingKindAspectCollection farmingKindAspectCollection = null;
        FarmingKindAspect farmingKindAspect = null;
        SqlDataReader reader = null;
        // With DeleteSafe, rows carry only FarmingKindId and Aspect stays null. LoadAspects later
        // skips such rows.
        SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

        // The @-prefixed SELECT, FROM and WHERE keywords are left as they are for
        // SqlQueryService.CompleteQuery.
        string queryString = @" @SELECT PV.FarmingKind_Aspect.FarmingKindId,
                                                    PV.FarmingKind_Aspect.AspectId
                                            @FROM PV.FarmingKind_Aspect";

        // Outside sync, rows are limited to the current domain. In sync mode no domain clause is
        // added here, and CompleteCommand adds no domain parameter, so text and parameters stay in
        // step.
        if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
        {
            queryString = queryString + " @WHERE PV.FarmingKind_Aspect.DomainId = @DomainId";
        }

        using (Connect connect = new Connect())
        {
            connect.Open();

            try
            {
                using (SqlCommand farmingKindAspectCommand = connect.CreateSqlCommand(queryString))
                {
                    CompleteCommand(farmingKindAspectCommand, filter);

                    using (reader = farmingKindAspectCommand.ExecuteReader())
                    {
                        farmingKindAspectCollection = new FarmingKindAspectCollection();

                        while (reader.Read())
                        {
                            farmingKindAspect = new FarmingKindAspect();
                            farmingKindAspect.FarmingKindId = SqlQueryService.GetIntFromDataReader(reader, "FarmingKindId");
                            if (syncAction != SyncAction.DeleteSafe)
                            {
                                farmingKindAspect.Aspect = new Aspect();
                                farmingKindAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            }
                            farmingKindAspectCollection.Add(farmingKindAspect);
                        }
                    }

                    // Aspects are fetched only in sync mode, when the sync filter asks for them,
                    // and when at least one row was read.
                    if (filter.FilterInfoLevels == FilterInfoLevels.Sync
                         && filter.SyncFilter.LoadAspect
                         && farmingKindAspectCollection.IsNotNullOrEmpty())
                    {
                        // Any violation LoadAspects reports is merged and reaches the caller;
                        // rows whose aspect is not found keep the bare Aspect holding only its Id.
                        instance.Merge(LoadAspects(farmingKindAspectCollection, connect));
                    }

                }

                // The collection is returned whether or not LoadAspects ran or found anything.
                instance.Value = farmingKindAspectCollection;
            }
            catch (SqlException sqlException)
            {
                // On a SqlException the violations go into the result, and Value is set to null so
                // no partial collection reaches the caller. The Connect is still disposed by its
                // using block.
                SqlDataExceptionHandler<FarmingKindAspect> SqlDataExceptionHandler =
                    new SqlDataExceptionHandler<FarmingKindAspect>();
                SqlDataExceptionHandler.Analyze(sqlException, instance);
                instance.Value = null;
                return instance;
            }
        }
        return instance;
    }

    /// <summary>
    /// Chargement les aspects associés à la collection des FarmingKindAspect
    /// </summary>
    private static BusinessResult<FarmingKindAspectCollection> LoadAspects(
        FarmingKindAspectCollection farmingKindAspects, Connect connect)
    {
        // Value is set only when aspects were loaded without violation and at least one came back;
        // in every other case it stays null. LoadFarmingKindAspect merges the result but does not
        // read its Value.
        BusinessResult<FarmingKindAspectCollection> instance = new BusinessResult<FarmingKindAspectCollection>();

        // Ids may repeat when one aspect is linked to several farming kinds. Rows without an
        // aspect, or with an empty id, are left out here and left untouched below.
        List<Guid> aspectIds = farmingKindAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
        if (aspectIds != null && aspectIds.Any())
        {
            var businessResult = new BusinessResult();
            AspectCollection aspects = new AspectDalService().LoadAspects(connect, aspectIds, businessResult);
            instance.Merge(businessResult);
            // Rows are swapped only after a load with no violations that returned something.
            // Otherwise every row keeps its bare Aspect.
            if (!businessResult.HasViolations() && aspects != null && aspects.Any())
            {
                Aspect aspect;
                foreach (var item in farmingKindAspects)
                {
                    if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                    {
                        // Each row looks up its own aspect. For example, rows (1, A), (2, A), (3,
                        // B) give ids [A, A, B]. If only A comes back, rows 1 and 2 receive the
                        // loaded A, and row 3 keeps the bare B.
                        aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                        if (aspect != null)
                        {
                            item.Aspect = aspect;
                        }
                    }
                }

                instance.Value = farmingKindAspects;
            }
        }
        return instance;
    }

    /// <summary>
    /// Resets parameters, adds the domain id outside sync, and lets CompleteQuery finish the text
    /// with AspectId as the key column. It then rewrites the change-tracking fragments that
    /// CompleteQuery emitted for AspectId alone.
    /// </summary>
    private static void CompleteCommand(SqlCommand farmingKindAspectCommand, FilterBase filter)
    {
        farmingKindAspectCommand.Parameters.Clear();
        if (filter.FilterInfoLevels != FilterInfoLevels.Sync)
        {
            farmingKindAspectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        }

        SqlQueryService.CompleteQuery(farmingKindAspectCommand, "PV.FarmingKind_Aspect", "AspectId");
        // Splits the single CHANGE_ID alias into two columns, CHANGE_AspectID and
        // CHANGE_FarmingKindID, so both parts of the link are returned for each change. The match
        // is an exact string. If CompleteQuery spells the fragment differently, nothing is
        // replaced.
        if (farmingKindAspectCommand.CommandText.Contains("CT.AspectId as CHANGE_ID"))
        {
            farmingKindAspectCommand.CommandText =
                farmingKindAspectCommand.CommandText.Replace("CT.AspectId as CHANGE_ID",
                    "CT.AspectId as CHANGE_AspectID , CT.FarmingKindId as CHANGE_FarmingKindID ");
        }

        // Adds FarmingKindId to the join so a change row matches only its own link row. For
        // example, with aspect A linked to kinds 1 and 2, a change on (A, 1) would otherwise match
        // both rows.
        if (farmingKindAspectCommand.CommandText.Contains("CT.AspectId = PV.FarmingKind_Aspect.AspectId"))
        {
            farmingKindAspectCommand.CommandText =
                farmingKindAspectCommand.CommandText.Replace("CT.AspectId = PV.FarmingKind_Aspect.AspectId",
                    "CT.AspectId = PV.FarmingKind_Aspect.AspectId AND CT.FarmingKindId = PV.FarmingKind_Aspect.FarmingKindId ");
        }
    }

    #endregion

    #region Add

    /// <summary>
    /// Méthode permettant d'ajouter une collection d'FarmingKindAspects
    /// </summary>
    /// <param name="farmingKindAspects">FarmingKindAspect à enregistrer</param>
    /// <param name="farmingKindAspectFilter">filtre complet ou syncrhonisation</param>
    /// <returns>résultat</returns>
    public static BusinessResult AddFarmingKindAspects(FarmingKindAspectCollection farmingKindAspects,
        FilterBase farmingKindAspectFilter)
    {
        #region VERIFICATION of the IN PARAMATERS
        ParameterHelper.CheckNullParameter(farmingKindAspects, nameof(farmingKindAspects));
        SyncSqlQueryService.CheckSyncNullParameter(farmingKindAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);
        #endregion

        BusinessResult result = new BusinessResult();

        // RequiresNew gives this method its own transaction. The aspect inserts and the link
        // inserts therefore commit or roll back together, apart from any ambient transaction.
        using (var utkRegisterScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
        {
            using (Connect connect = new Connect())
            {
                connect.Open();

                string farmingKindAspectQueryString = @"INSERT INTO PV.FarmingKind_Aspect
                                                    (
                                                        FarmingKindId, 
                                                        AspectId,
                                                        DomainId
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @AspectId,
                                                        @DomainId
                                                    );";
                AspectDalService aspectDalService = new AspectDalService();
                // All aspects are inserted in one call before any link row refers to them.
                AspectCollection aspectsCollection = new AspectCollection( farmingKindAspects.Select(item => item.Aspect));
                var aspectsResult = aspectDalService.AddAspects(aspectsCollection, connect);
                // Violations from AddAspects are merged, and the link inserts are still attempted.
                // The scope will not complete, though, so everything is rolled back.
                result.Merge(aspectsResult);
                foreach (FarmingKindAspect item in farmingKindAspects)
                {
                    // Null items are skipped in the insert loop.
                    if (item != null)
                    {
                        try
                        {
                            using (SqlCommand command = connect.CreateSqlCommand(farmingKindAspectQueryString))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", item.FarmingKindId));
                                // The link points to the Id of the aspect just added through
                                // AddAspects.
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId",item.Aspect.Id));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            var exceptionHandler =
                                new SqlDataExceptionHandler<FarmingKindAspect>();
                            exceptionHandler.Analyze(sqlException, result);
                            // Stops at the first failing insert. Later items are not attempted,
                            // and the recorded violation keeps the scope from completing, so the
                            // aspects added above are rolled back too.
                            break;
                        }
                    }
                }

                // Completes only when neither AddAspects nor any link insert reported a violation.
                if (!result.HasViolations())
                {
                    utkRegisterScope.Complete();
                }
            }
        }

        return result;
    }

    #endregion

    #region Update

    /// <summary>
    /// Méthode permettant de mettre à jour une collection d'FarmingKindAspects
    /// </summary>
    /// <param name="farmingKindAspects">FarmingKindAspect à enregistrer</param>
    /// <param name="farmingKindAspectFilter">filtre complet ou syncrhonisation</param>
    /// <returns>résultat</returns>
    public static BusinessResult UpdateFarmingKindAspects(FarmingKindAspectCollection farmingKindAspects,
        FilterBase farmingKindAspectFilter)
    {
        #region VERIFICATION of the IN PARAMATERS
        // Only the aspects are updated; the FarmingKind_Aspect rows are left unchanged.
        ParameterHelper.CheckNullParameter(farmingKindAspects, nameof(farmingKindAspects));
        SyncSqlQueryService.CheckSyncNullParameter(farmingKindAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);
        #endregion

        BusinessResult result = new BusinessResult();

        AspectCollection aspectCollection = new AspectCollection(farmingKindAspects.Select( item => item.Aspect));

        AspectDalService aspectDalService = new AspectDalService(SyncConcept);
        // A null Connect is passed. The result object is handed to UpdateAspects and returned
        // unchanged, so whatever UpdateAspects records in it reaches the caller.
        aspectDalService.UpdateAspects(false, aspectCollection,(Connect)null, result);
        return result;
    }

    #endregion

}
