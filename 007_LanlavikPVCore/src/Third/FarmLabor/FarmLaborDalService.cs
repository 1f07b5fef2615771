/*
 * Reads and writes farm-labor records and their links to farms in SQL Server through parameterized
 * ADO.NET commands, most of them filtered or stamped by the current domain. Adding a batch runs
 * three passes (default image, third row, then the FarmLabor row with its farm links). Updating
 * runs three stages (thirds, farm links decided from the stored kind, then FarmLabor columns) and
 * then invalidates economic results. Deleting splits ids into used ones, which are hidden, and
 * unused ones, which are removed with their dependent rows. The public Add, Update and Delete
 * methods open their own connection and a RequiresNew scope, while helpers such as AddFarmers and
 * UpdateFarmLaborImage take the caller's connection and join its transaction; failures travel as
 * violations on a shared BusinessResult that decides whether a scope is completed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Printing;
using PrintingSettingsService = Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.PV.Core.Economic.FarmLabor;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Threshold;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Each farm labor is also stored as a third: the base class writes the third row through
    /// AddThird, UpdateThird and DeleteThirds, and the PV.FarmLabor row uses the same Id, as the
    /// join on FL.FarmLaborId = T.Id in GetFarmerIdentificationQuery shows.
    /// </summary>
    public class FarmLaborDalService : ThirdDalService, IFarmLaborDataAccess
    {
        #region Properity

        /// <summary>
        /// Passed to SyncSqlQueryService for the PV.FarmLabor insert, update, hide and delete
        /// commands and for the row lock, so each of them carries the farm-labor sync context; it
        /// is static so the static update helpers can use it too.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.FarmLabor; }
        }

        #endregion Properity

        /// <summary>
        /// Links one farm to each given farmer in PV.Farm_FarmLabor, one INSERT per farmer on the
        /// caller's connection. The first SqlException is analyzed into businessResult and ends the
        /// loop, so later farmers are not tried. Example: farmerIds {A, empty, B} inserts rows
        /// (farmId, A) and (farmId, B); if the insert for A throws, B is never attempted.
        /// </summary>
        public void AddFarmers(Guid farmId, List<Guid> farmerIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(farmerIds, "farmerIds");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // A null result is replaced by a local one, so the caller cannot see any violations,
            // but the method still uses it to decide whether to complete the scope.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            String insertRelationSubQuery;
            SqlCommand relationCommand;
            // Required joins the caller's transaction when one exists; Complete then only votes,
            // and the rows commit or roll back with the outer scope. Leaving this scope without
            // Complete aborts that ambient transaction as well.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // DomainId is bound from SqlQueryService on every insert, so each link row is
                // stamped with the domain that helper supplies.
                insertRelationSubQuery = @"INSERT INTO PV.Farm_FarmLabor (FarmId, FarmLaborId, DomainId)
                                   VALUES (@FarmId, @FarmLaborId, @DomainId);";
                foreach (Guid farmerId in farmerIds)
                {
                    // Empty ids are skipped silently, without a violation.
                    if (!GuidHelper.IsNullOrEmpty(farmerId))
                    {
                        try
                        {
                            using (relationCommand = connect.CreateSqlCommand(insertRelationSubQuery))
                            {
                                relationCommand.Parameters.Clear();
                                relationCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                relationCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                                relationCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborId", farmerId));
                                relationCommand.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandlerFarmLabor = new SqlDataExceptionHandlerFarmLabor();
                            sqlDataExceptionHandlerFarmLabor.Analyze(sqlException, businessResult);
                            // If Analyze recorded a violation, the check below skips Complete, so
                            // inserts already done for earlier farmers roll back together with the
                            // ambient transaction.
                            break;
                        }
                    }
                }
                // Violations present in businessResult on entry also block completion, not only
                // those raised by this loop.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Removes rows from PV.Farm_FarmLabor in the current domain, narrowed by farm ids, farmer
        /// ids or both; with both lists the filters combine with AND. Passing null for one list
        /// removes every link of the other, e.g. (null, [X]) unlinks farmer X from all farms, which
        /// is how FarmersManager and DeleteFarmLabors call it.
        /// </summary>
        public void DeleteFarmers(List<Guid> farmIds, List<Guid> farmerIds, Connect connect, BusinessResult businessResult)
        {
            // At least one list must be non-null; otherwise the statement would keep only the
            // domain filter and remove every link in the domain.
            if (farmIds == null && farmerIds == null)
            {
                throw new ArgumentException("Can't have farmIds and farmerIds as null parameters. Can't delete all farmers for all farms.");
            }

            String query = String.Empty;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            SqlCommand command;
            Connect connectLocal;
            // DalHelper picks both the scope option and the connection from connect, so the method
            // can run on a connection supplied by the caller or on one it obtains itself; the
            // finally block hands both back to DalHelper for disposal.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    query = @"DELETE Farm_FarmLabor
                                          FROM PV.Farm_FarmLabor
                                          WHERE PV.Farm_FarmLabor.DomainId = @DomainId";

                    // Each filter clause is appended only for a non-empty list, and the matching
                    // table-valued parameter is added under the same condition below, so the SQL
                    // text and the parameter set always stay in step.
                    if (farmIds != null && farmIds.Count > 0)
                    {
                        query += " AND PV.Farm_FarmLabor.FarmId IN (SELECT Id FROM @FarmIds)";
                    }
                    if (farmerIds != null && farmerIds.Count > 0)
                    {
                        query += " AND PV.Farm_FarmLabor.FarmLaborId IN (SELECT Id FROM @FarmerIds)";
                    }
                    query += ";";
                    using (command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (farmIds != null && farmIds.Count > 0)
                        {
                            // The ids are sent as a table-valued parameter, so any number of ids
                            // fits in one statement and is read through SELECT Id FROM @FarmIds.
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                        }
                        if (farmerIds != null && farmerIds.Count > 0)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmerIds", farmerIds));
                        }
                        command.ExecuteNonQuery();
                    }
                    // Complete sits inside the try, so a SqlException skips it and the scope rolls
                    // back; violations already in businessResult on entry also prevent completion.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // The exception is not rethrown here; it reaches the caller only through what
                    // Analyze records in businessResult.
                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Assure la gestion des agriculteurs des exploitations rataché à une main d'oeuvre.
        /// </summary>
        /// <param name="farmLabor"></param>
        /// <param name="farmLaborFilter"></param>
        /// <param name="wasFarmerBeforeUpdate">Permet de savoir si la main d'oeuvre était déjà un agriculteur avant</param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        private void FarmersManager(Common.Third.FarmLabor.FarmLabor farmLabor, FarmLaborFilter farmLaborFilter, Boolean wasFarmerBeforeUpdate, Connect connect, BusinessResult businessResult)
        {
            //On regarde si l'agriculteur est toujours rattaché à une exploitation
            var farmerIds = new List<Guid>();
            // The list holds only this labor's id, so the DeleteFarmers and AddFarmers calls below
            // act on this single labor.
            farmerIds.Add(farmLabor.Id);
            var query = @" SELECT COUNT(PV.Farm.FarmId)
                                        FROM PV.Farm
                                        WHERE PV.Farm.FarmGroupId = @FarmGroupId
                                        AND PV.Farm.DomainId = @DomainId;";
            using (var command = connect.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLabor.Description.FarmGroupId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                var farmsNb = (int)command.ExecuteScalar();
            }

            //On traite la gestion des AGs dans le cas où on est dans le filtre qui ramène toutes les infos et que cette main d'oeuvre doit être rattachée aux exploitations sélectionnées
            if (farmLaborFilter.MergeLevel == Common.Third.MergeFarmGroup.MergeLevel.AllFarms)
            {
                //On cherche d'abord à supprimer tous les agriculteurs
                if (wasFarmerBeforeUpdate && farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization))
                {
                    // Runs only for the AllFarms merge level with the Synchronization flag: when
                    // the labor was already a farmer, all its farm links are removed first, so the
                    // links are rebuilt from SyncFarmIds rather than merged with the old ones.
                    DeleteFarmers(null, farmerIds, connect, businessResult);
                }
                //Puis on recrée les agriculteurs liés aux exploitations sélectionnées
                if (!businessResult.HasViolations() && farmLabor.Description.FarmLaborKind.HasFlag(FarmLaborKinds.IsOwner) && farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization))
                {
                    // Links are recreated only when the kind has the IsOwner flag, so a labor that
                    // was a farmer and no longer is ends with no farm links. Each farm is a
                    // separate AddFarmers call on the same connection whose Required scope joins
                    // the caller's transaction. Example: SyncFarmIds {F1, F2} yields rows (F1, id)
                    // and (F2, id).
                    foreach (var farmId in farmLabor.Description.SyncFarmIds)
                    {
                        this.AddFarmers(farmId, farmerIds, connect, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Ajout d'une collection d'objets métiers
        /// </summary>
        /// <param name="farmLaborFilter"></param>
        /// <param name="farmLabors"></param>
        /// <param name="businessResult"></param>
        public void AddFarmLabors(FarmLaborFilter farmLaborFilter, FarmLaborCollection farmLabors, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");
            ParameterHelper.CheckNullParameter(farmLaborFilter, "farmLaborFilter");
            ParameterHelper.CheckNullParameter(farmLaborFilter.FarmLaborInfoLevels, "farmLaborFilter.FarmLaborInfoLevels");
            //Controle des paramètres liés à la synchro
            SyncSqlQueryService.CheckSyncNullParameter(farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization));
            // The result is required here, because the method relies on it to decide between the
            // passes and to complete the scope.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // RequiresNew plus a fresh connection make the whole batch commit or roll back on its
            // own, regardless of any transaction the caller has open.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();

                    // FarmLaborId receives the same Id that the second pass gives to AddThird, so
                    // the FarmLabor row and the third row share their key.
                    var query = @"INSERT INTO PV.FarmLabor (FarmLaborId, DomainId, FarmGroupId,FarmLaborKindId,
                                            StartingDate,EndingDate,Identification,IsVisible,FarmLaborOrder,ROPONumber,ExpirationDate, DeliveryName, DeliveryDate)
                                          VALUES (@FarmLaborId, @DomainId, @FarmGroupId, @FarmLaborKindId, 
                                            @StartingDate, @EndingDate, @Identification, @IsVisible,@FarmLaborOrder,@ROPONumber,@ExpirationDate, @DeliveryName, @DeliveryDate);";

                    // First of three passes over the collection: default images, then third rows,
                    // then FarmLabor rows; each later pass runs only when the earlier ones left no
                    // violations, and null entries are skipped in every pass.
                    foreach (var farmLabor in farmLabors)
                    {
                        if (farmLabor != null)
                        {
                            // Pour ajouter une nouvelle main d'oeuvre, il faut une image par défaut qui va être affiché par rapport au type de main d'oeuvre
                            if (GuidHelper.IsNullOrEmpty(farmLabor.ThirdDescription.ImageId))
                            {
                                // A labor without an image receives the image mapped to its kind,
                                // on this same connection and inside this transaction, before
                                // AddThird runs in the next pass.
                                UpdateFarmLaborImage(farmLabor, connect, businessResult);
                            }
                            if (!businessResult.IsSuccess)
                            {
                                // Stops the image pass at the first unsuccessful result instead of
                                // looking up images for the remaining labors.
                                break;
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        foreach (var farmLabor in farmLabors)
                        {
                            if (farmLabor != null)
                            {
                                // Every third row is written before any FarmLabor row, so a
                                // failing third stops the batch before the third pass inserts
                                // anything into PV.FarmLabor.
                                ThirdDalService.AddThird(farmLabor, connect, businessResult);
                                if (!businessResult.IsSuccess)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (!businessResult.HasViolations())
                    {
                        foreach (var farmLabor in farmLabors)
                        {
                            if (farmLabor != null)
                            {
                                try
                                {
                                    if (farmLabor.Description != null && farmLabor.ThirdDescription != null)
                                    {
                                        farmLabor.ThirdDescription.ThirdKind.IsOwner = farmLabor.Description.FarmLaborKind == FarmLaborKinds.IsOwner ? true : false;
                                    }
                                    using (var command = connect.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborId", farmLabor.Id));
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        // The kind's string value from EnumHelperPV is parsed as
                                        // an invariant-culture integer for FarmLaborKindId; a
                                        // value that is not numeric raises a FormatException,
                                        // which the SqlException catch below does not handle.
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@FarmLaborKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(farmLabor.Description.FarmLaborKind), CultureInfo.InvariantCulture)));
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLabor.Description.FarmGroupId));
                                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", farmLabor.Description.StartingDate));
                                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", farmLabor.Description.EndingDate));
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Identification", farmLabor.Description.Identification, false));
                                        // IsVisible is an enum stored as its integer value, while
                                        // Order goes through the nullable helper because the
                                        // description allows no order.
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)farmLabor.Description.IsVisible));
                                        command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FarmLaborOrder", farmLabor.Description.Order));
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@ROPONumber", farmLabor.Description.ROPONumber, false));
                                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@ExpirationDate", farmLabor.Description.ExpirationDate));
                                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@DeliveryName", farmLabor.Description.DeliveryName, false));
                                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@DeliveryDate", farmLabor.Description.DeliveryDate));

                                        // The sync context is attached after all parameters are
                                        // bound and just before execution, so the insert is tagged
                                        // for the farm-labor concept.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                        command.ExecuteNonQuery();
                                    }

                                    // The default filter is set up only for a labor linked to a
                                    // user and when the filter is not exactly Synchronization; a
                                    // combined value such as Synchronization plus another flag
                                    // still passes this test.
                                    if (farmLabor.AttachedUser != null && farmLaborFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                                    {
                                        // A new labor always uses Contact and Synchronization as
                                        // third levels here, whatever levels the filter itself
                                        // requests.
                                        InitializeDefaultFilter(farmLabor, ThirdInfoLevels.Contact | ThirdInfoLevels.Synchronization, connect, businessResult);
                                    }

                                    //On vérifie que les agriculteurs ont bien été mis à jour en fonction de l'etat de la main d'oeuvre sélectionnée
                                    FarmersManager(farmLabor, farmLaborFilter, false, connect, businessResult);

                                }
                                catch (SqlException sqlException)
                                {
                                    // Analyze records the failure against this labor and the pass
                                    // stops; when that leaves a violation, the scope is not
                                    // completed and the images, thirds and rows written for
                                    // earlier labors roll back too.
                                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                                    sqlDataExceptionHandler.Analyze(sqlException, farmLabor, businessResult);
                                    break;
                                }
                            }
                        }
                    }
                }
                // Checked after the connection is disposed but still inside the scope: Complete
                // commits all three passes together, and leaving the scope without it discards all
                // of them.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Chargement d'une collection d'objets métiers depuis la base de données
        /// </summary>
        /// <param name="farmLaborFilter"></param>
        /// <param name="businessResult"></param>
        public FarmLaborCollection LoadFarmLabors(FarmLaborFilter farmLaborFilter, List<Guid> ids, BusinessResult businessResult)
        {
            // contrôle des paramètres obligatoires 
            LoadFarmLaborUtility.CheckParameters(farmLaborFilter, ids, businessResult);
            // Opens its own connection and creates no transaction scope, since this method only
            // reads.
            using (var connect = new Connect())
            {
                connect.Open();

                // Construction query SQL
                string query = LoadFarmLaborUtility.GetQuery(farmLaborFilter);
                try
                {
                    FarmLaborCollection farmLabors;
                    // Préparation des paramètres pour la query
                    using (var command = connect.CreateSqlCommand(query))
                    {
                        // Stays 0 unless the threshold is read below; the value is then used by
                        // CompleteQuery, by the read loop and by SaveLastEntityId.
                        Int32 thresholdValue = 0;

                        // The threshold is read only for synchronization or when the filter asks
                        // to respect it; its result is merged first, so a failed threshold read
                        // returns null before the query runs.
                        if (farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization) || farmLaborFilter.RespectThreshold)
                        {
                            var thresholdBusinessResult = new BusinessResult();
                            thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.FarmLabor, connect, thresholdBusinessResult);
                            businessResult.Merge(thresholdBusinessResult);
                            if (!businessResult.IsSuccess)
                            {
                                return null;
                            }
                        }

                        // Parameters for the filter and id list are bound before CompleteQuery,
                        // which receives the table, key column, threshold and filter to finish the
                        // command.
                        LoadFarmLaborUtility.AddCommandParameters(farmLaborFilter, ids, command);
                        SqlQueryService.CompleteQuery(command, "PV.FarmLabor", "FarmLaborId", thresholdValue, farmLaborFilter);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            //On créé une collection d'objet métier dans laquelle on va stocker les résultats
                            farmLabors = new FarmLaborCollection();

                            // Each row takes the first matching branch: a filter that is not
                            // exactly Synchronization adds the row while no threshold applies or
                            // the count so far is at most the threshold; a filter with the
                            // Synchronization flag adds every row; otherwise the collection is
                            // dropped with a warning. Example: RespectThreshold, threshold 2, four
                            // rows: rows 1 to 3 are added at counts 0, 1 and 2, and row 4 at count
                            // 3 discards the result.
                            while (reader.Read())
                            {
                                //ajout d'une sécurité pour éviter le chargement de tout..
                                if (farmLaborFilter.FilterInfoLevels != FilterInfoLevels.Synchronization
                                    && (!farmLaborFilter.RespectThreshold || farmLabors.Count <= thresholdValue))
                                {
                                    farmLabors.Add(LoadFarmLaborUtility.ReadFarmLabor(farmLaborFilter, businessResult, reader));
                                    continue;
                                }
                                else if (farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization))
                                {
                                    farmLabors.Add(LoadFarmLaborUtility.ReadFarmLabor(farmLaborFilter, businessResult, reader));
                                    continue;
                                }
                                else if (farmLaborFilter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                                {
                                    break;
                                }

                                // Dropping the collection makes the method return null with only a
                                // HasTooManyItems warning, so a null return means either too many
                                // items or a SQL failure, told apart by the violations.
                                farmLabors = null;
                                businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Warning);

                                break;
                            }

                            // Only an exactly-Synchronization filter records the last loaded
                            // entity; the selector tells SaveLastEntityId which key to read from
                            // each labor, and the threshold is passed along with them.
                            if (farmLaborFilter.FilterInfoLevels == FilterInfoLevels.Synchronization)
                            {
                                SyncSqlQueryService.SaveLastEntityId<Common.Third.FarmLabor.FarmLabor, Guid>(farmLabors, (item) => { return item.Id; }, thresholdValue);
                            }
                        }
                        // Runs after the reader's using block has closed it, so LoadAspects can
                        // issue its own command on the same connection.
                        if (farmLaborFilter.FilterInfoLevels == FilterInfoLevels.Synchronization && farmLaborFilter.SyncFilter.LoadAspect)
                        {
                            if (farmLabors != null && farmLabors.Any())
                            {
                                LoadAspects(businessResult, farmLabors, connect);
                            }
                        }
                    }
                    return farmLabors;
                }
                catch (SqlException sqlException)
                {
                    // A SqlException is turned into violations and the method returns null, the
                    // same value as in the too-many-items case.
                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    return null;
                }
            }
        }

        /// <summary>
        /// Permet de charger les Aspects des mains d'oeuvre
        /// </summary>
        /// <param name="businessResult"></param>
        /// <param name="farmLabors"></param>
        /// <param name="connect"></param>
        private static void LoadAspects(BusinessResult businessResult, FarmLaborCollection farmLabors, Connect connect)
        {
            // Collects the non-empty aspect ids of all labors, keeping duplicates when several
            // labors share an aspect, and loads them in one call; when no labor references an
            // aspect nothing is queried.
            var idAspects = farmLabors.Where(item => item.ThirdDescription.Aspect != null && item.ThirdDescription.Aspect.Id != Guid.Empty).Select(item => item.ThirdDescription.Aspect.Id).ToList();
            if (idAspects.Count == 0)
            {
                return;
            }
            // The aspect load reports into its own result, which is merged into the caller's so
            // its messages travel up, while only its own violations decide whether aspects are
            // replaced.
            var label = new BusinessResult();
            AspectCollection aspects = new AspectDalService().LoadAspects(connect, idAspects, label);
            businessResult.Merge(label);
            if (!label.HasViolations() && aspects != null && aspects.Any())
            {
                foreach (var item in farmLabors)
                {
                    if (item.ThirdDescription.Aspect != null && item.ThirdDescription.Aspect.Id != Guid.Empty)
                    {
                        // The aspect read with each labor is replaced by the matching loaded one;
                        // an id with no loaded match keeps the original object rather than raising
                        // an error.
                        var aspect = aspects.FirstOrDefault(asp => asp.Id == item.ThirdDescription.Aspect.Id);
                        //Erreur non critique
                        if (aspect != null)
                        {
                            item.ThirdDescription.Aspect = aspect;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mise à jour d'une collection d'objets métiers en base de données
        /// </summary>
        /// <param name="farmLaborFilter"></param>
        /// <param name="farmLabors"></param>
        public BusinessResult UpdateFarmLabors(FarmLaborFilter farmLaborFilter, FarmLaborCollection farmLabors)
        {
            // Checked before anything is opened, so a null argument fails before a transaction or
            // connection exists.
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");
            ParameterHelper.CheckNullParameter(farmLaborFilter, "farmLaborFilter");
            ParameterHelper.CheckNullParameter(farmLaborFilter.FarmLaborInfoLevels, "farmLaborFilter.FarmLaborInfoLevels");
            //Controle des paramètres liés à la synchro
            SyncSqlQueryService.CheckSyncNullParameter(farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization));

            // The result is created here and returned; unlike the add and delete methods, the
            // caller does not supply it.
            BusinessResult businessResult = new BusinessResult();
            // RequiresNew plus a fresh connection keep the three update stages in one transaction
            // independent of any caller transaction.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();
                    /*On gère les ThirdInfoLevels dans un objet que l'on passera en paramètre à ThirdDalService
                     * pour avoir les bonnes informations du 3ème. Ainsi on ne s'emmêle pas avec MainLabor*/
                    ThirdInfoLevels thirdInfoLevels = ThirdInfoLevels.None;

                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }

                    // Maps each of the three farm-labor levels Description, Contact and
                    // Synchronization to the same-named third level; MainLabor has no third
                    // counterpart and is handled by the later stages. Example: Description |
                    // MainLabor gives ThirdInfoLevels.Description, and a filter with none of the
                    // three gives None, which makes UpdateThirds lock instead of update.
                    if (farmLaborFilter.FarmLaborInfoLevels.HasFlag(FarmLaborInfoLevels.Description))
                    {
                        thirdInfoLevels = thirdInfoLevels | ThirdInfoLevels.Description;
                    }
                    if (farmLaborFilter.FarmLaborInfoLevels.HasFlag(FarmLaborInfoLevels.Contact))
                    {
                        thirdInfoLevels = thirdInfoLevels | ThirdInfoLevels.Contact;
                    }
                    if (farmLaborFilter.FarmLaborInfoLevels.HasFlag(FarmLaborInfoLevels.Synchronization))
                    {
                        thirdInfoLevels = thirdInfoLevels | ThirdInfoLevels.Synchronization;
                    }
                    // The stages run in a fixed order on one connection: thirds, then farm links,
                    // whose check reads the stored kind before UpdateFarmLaborsData overwrites it,
                    // then the FarmLabor columns. Each early return leaves the scope without
                    // Complete, which rolls back every earlier stage.
                    businessResult.Merge(UpdateThirds(farmLabors, thirdInfoLevels, connect));
                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }
                    businessResult.Merge(UpdateFarm_FarmLabor(farmLaborFilter, farmLabors, connect));
                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }
                    businessResult.Merge(UpdateFarmLaborsData(farmLaborFilter, farmLabors, thirdInfoLevels, connect));
                }
                // Reached only when every stage left no violations, including the warnings added
                // for missing rows in UpdateFarmLaborsData.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Mise à jour data d'une main d'oeuvre en base de données
        /// </summary>
        /// <param name="farmLaborFilter"></param>
        /// <param name="farmLabors"></param>
        /// <param name="thirdInfoLevels"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static BusinessResult UpdateFarmLaborsData(FarmLaborFilter farmLaborFilter, FarmLaborCollection farmLabors, ThirdInfoLevels thirdInfoLevels, Connect connect)
        {
            // A local result per call; UpdateFarmLabors merges it into its own after this returns.
            BusinessResult businessResult = new BusinessResult();
            var query = @"UPDATE PV.FarmLabor SET
                                                PV.FarmLabor.FarmGroupId = @FarmGroupId,
                                                PV.FarmLabor.FarmLaborKindId = @FarmLaborKindId,
                                                PV.FarmLabor.StartingDate = @StartingDate,
                                                PV.FarmLabor.EndingDate = @EndingDate,
                                                PV.FarmLabor.Identification = @Identification,
                                                PV.FarmLabor.IsVisible = @IsVisible,
                                                PV.FarmLabor.FarmLaborOrder = @FarmLaborOrder,
                                                PV.FarmLabor.ROPONumber = @ROPONumber,
                                                PV.FarmLabor.ExpirationDate = @ExpirationDate,
                                                PV.FarmLabor.DeliveryName = @DeliveryName,
                                                PV.FarmLabor.DeliveryDate = @DeliveryDate
                                            WHERE PV.FarmLabor.FarmLaborId = @Id
                                            AND PV.FarmLabor.DomainId = @DomainId;";
            foreach (var farmLabor in farmLabors)
            {
                if (farmLabor != null)
                {
                    try
                    {
                        // The FarmLabor columns are written only with the MainLabor level;
                        // otherwise the existing row is just locked through the sync service and
                        // its columns stay unchanged.
                        if (farmLaborFilter.FarmLaborInfoLevels.HasFlag(FarmLaborInfoLevels.MainLabor))
                        {
                            //Aucune erreur détectée, on peut continuer
                            if (!businessResult.IsSuccess)
                            {
                                // Once an earlier labor left the local result unsuccessful, the
                                // remaining labors are neither updated nor locked, and because
                                // this returns directly InvalidateEconomic is not called.
                                return businessResult;
                            }

                            using (var command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", farmLabor.Id));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLabor.Description.FarmGroupId));
                                // Same kind conversion as the insert: the enum's string value
                                // parsed as an invariant-culture integer.
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@FarmLaborKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(farmLabor.Description.FarmLaborKind), CultureInfo.InvariantCulture)));
                                command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", farmLabor.Description.StartingDate));
                                command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", farmLabor.Description.EndingDate));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Identification", farmLabor.Description.Identification, false));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)farmLabor.Description.IsVisible));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ROPONumber", farmLabor.Description.ROPONumber, false));
                                command.Parameters.Add(SqlQueryService.CreateDateParameter("@ExpirationDate", farmLabor.Description.ExpirationDate));
                                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FarmLaborOrder", farmLabor.Description.Order));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@DeliveryName", farmLabor.Description.DeliveryName, false));
                                command.Parameters.Add(SqlQueryService.CreateDateParameter("@DeliveryDate", farmLabor.Description.DeliveryDate));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                // The update matches on both id and domain, so zero affected rows
                                // means no such labor exists in this domain; that is reported as a
                                // warning on the entity instead of an exception.
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    // The warning is keyed by the labor through EntitiesRef, so
                                    // the caller can tell which item of the batch was missing.
                                    businessResult.EntitiesRef[farmLabor].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Warning, "Common.Message.ErrorEntityNotExist");
                                }
                            }
                        }
                        else
                        {
                            // The key column and its value are passed as a list so the sync
                            // service can build the lock for PV.FarmLabor without a dedicated
                            // statement here.
                            SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.FarmLabor", new List<TableKeyColumn>() { new TableKeyColumn { Name = "FarmLaborId", Value = farmLabor.Id.ToString() } }, connect, businessResult);
                        }

                        // on initialise le filtre avec la liste de TOUS tiers attachés uniquement si l'on ne veut pas lock toute la liste
                        if (farmLabor.AttachedUser != null && farmLaborFilter.FilterInfoLevels != FilterInfoLevels.Synchronization)
                        {
                            // Uses the third levels the caller derived from the filter, unlike the
                            // add path, which always passes Contact and Synchronization.
                            InitializeDefaultFilter(farmLabor, thirdInfoLevels, connect, businessResult);
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerFarmLabor sqlException2 = new SqlDataExceptionHandlerFarmLabor();
                        sqlException2.Analyze(sqlException, farmLabor, businessResult);
                        // A SQL failure records a violation against this labor and ends the loop;
                        // InvalidateEconomic below still runs for the whole collection.
                        break;
                    }
                }
            }
            // Passes every labor's id, so the economic results of all farm groups in the batch are
            // invalidated, not only those whose rows were actually changed.
            InvalidateEconomic(farmLabors.Select(item => item.Id), connect, businessResult);
            return businessResult;
        }

        /// <summary>
        /// Mise à jour d'une main d'oeuvre comme agriculteur
        /// </summary>
        /// <param name="farmLaborFilter"></param>
        /// <param name="farmLabors"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private BusinessResult UpdateFarm_FarmLabor(FarmLaborFilter farmLaborFilter, FarmLaborCollection farmLabors, Connect connect)
        {
            // Reassigned for each labor before it is used, so one labor's answer never carries
            // over to the next.
            Boolean wasFarmerBeforeUpdate = false;
            BusinessResult businessResult = new BusinessResult();
            // Returns 1 when the stored row for this id and domain has exactly the IsOwner kind id
            // and 0 otherwise, which tells whether the labor was a farmer before this update.
            var query = @"IF EXISTS (SELECT PV.FarmLabor.FarmLaborId
			                                                    FROM PV.FarmLabor
			                                                    WHERE PV.FarmLabor.FarmLaborId = @FarmLaborId
			                                                    AND PV.FarmLabor.FarmLaborKindId = @FarmLaborFarmerKind
			                                                    AND PV.FarmLabor.DomainId = @DomainId
			                                                    )
			                                             SELECT 1
                                                          ELSE
                                                            SELECT 0;";
            foreach (var farmLabor in farmLabors)
            {
                // Only labors updated with the MainLabor level are checked; for the others their
                // farm links are left untouched.
                if (farmLabor != null && farmLaborFilter.FarmLaborInfoLevels.HasFlag(FarmLaborInfoLevels.MainLabor))
                {
                    using (var command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborId", farmLabor.Id));
                        // The IsOwner kind id is derived the same way as the stored
                        // FarmLaborKindId, so the comparison in the query uses matching integer
                        // values.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@FarmLaborFarmerKind", Convert.ToInt32(EnumHelperPV.StringValueOf(FarmLaborKinds.IsOwner), CultureInfo.InvariantCulture)));
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            wasFarmerBeforeUpdate = true;
                        }
                        else
                        {
                            wasFarmerBeforeUpdate = false;
                        }
                    }

                    // FarmersManager deletes the old links when the labor was a farmer and
                    // recreates them from SyncFarmIds when the new kind has the IsOwner flag.
                    this.FarmersManager(farmLabor, farmLaborFilter, wasFarmerBeforeUpdate, connect, businessResult);
                    // The first unsuccessful labor ends the loop, leaving the remaining labors'
                    // links unchanged; the caller then returns without completing its scope.
                    if (!businessResult.IsSuccess)
                    {
                        break;
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Mise à jour des tiers en base de données et MAJ de l'info sur le propiétaire
        /// </summary>
        /// <param name="farmLabors"></param>
        /// <param name="thirdInfoLevels"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static BusinessResult UpdateThirds(FarmLaborCollection farmLabors, ThirdInfoLevels thirdInfoLevels, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();

            foreach (var farmLabor in farmLabors)
            {
                if (farmLabor != null)
                {
                    // IsOwner on the third is set before UpdateThird so the written third reflects
                    // whether the new kind equals IsOwner; a missing description leaves the flag
                    // as it was.
                    if (farmLabor.Description != null && farmLabor.ThirdDescription != null)
                    {
                        if (farmLabor.Description.FarmLaborKind == FarmLaborKinds.IsOwner)
                        {
                            farmLabor.ThirdDescription.ThirdKind.IsOwner = true;
                        }
                        else
                        {
                            farmLabor.ThirdDescription.ThirdKind.IsOwner = false;
                        }
                    }

                    // With no third level requested the third is only locked, not updated.
                    if (thirdInfoLevels != ThirdInfoLevels.None)
                    {
                        ThirdDalService.UpdateThird(farmLabor, thirdInfoLevels, connect, businessResult);
                    }
                    else
                    {
                        // Only the id is needed for the lock, so the labor's third data is never
                        // read here.
                        ThirdDalService.LockThird(farmLabor.Id, connect, businessResult);
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Suppression d'une collection d'objets métiers en base de données
        /// </summary>
        /// <param name="farmLaborFilter"></param>
        /// <param name="farmLaborIds">collection des id des ojets métiers </param>
        /// <param name="deleteScope"></param>
        /// <param name="businessResult"></param>
        public void DeleteFarmLabors(FarmLaborFilter farmLaborFilter, List<Guid> farmLaborIds, DeleteScope deleteScope, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLaborIds, "farmLaborIds");
            ParameterHelper.CheckNullParameter(deleteScope, "deleteScope");
            ParameterHelper.CheckNullParameter(farmLaborFilter, "farmLaborFilter");
            // A result is required because usage information and failures are reported only
            // through it.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            //Controle des paramètres liés à la synchro
            SyncSqlQueryService.CheckSyncNullParameter(farmLaborFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.Synchronization));

            // An empty id list returns at once, before any connection or scope is opened.
            if (farmLaborIds.Count == 0)
            {
                return;
            }

            String query;
            SqlCommand command;
            List<Guid> usedFarmLaborsIds = null;
            // Both lists stay null unless a scope branch below sets them; a DeleteScope other than
            // the two handled values leaves the unused list null, so nothing is hidden or deleted.
            List<Guid> unUsedFarmLaborsIds = null;

            //Recupération des id correspondants en fonction des tiers considerés comme utilisés
            if (deleteScope == DeleteScope.IdIfUsedInOtherTablesAndDeleteScopeEqualsId)
            {
                // The usage lookup has its own RequiresNew scope and connection, separate from the
                // hide and delete steps, so each of the three steps commits independently of the
                // others.
                using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();
                        try
                        {
                            /*On filtre les identifiants par rapport à differentes tables. Du coup on récupère deux resultats :
                             * 1. la liste des identifiants que l'on a passée  
                             * 2. la liste d'identifiants utilisés dans les tables 
                             * On fait donc la différence des deux résultats que l'on supprime */
                            query = @"
SELECT DISTINCT ThirdId AS FarmLaborId
FROM PV.Operation_Third
WHERE PV.Operation_Third.ThirdId IN (SELECT id FROM @farmLaborIds)
AND PV.Operation_Third.DomainId = @DomainId

UNION

SELECT DISTINCT ThirdId AS FarmLaborId
FROM PV.ActionSupport_Third
WHERE PV.ActionSupport_Third.ThirdId IN (SELECT id FROM @farmLaborIds)
AND PV.ActionSupport_Third.DomainId = @DomainId

UNION

SELECT DISTINCT TechnicianId AS FarmLaborId
FROM PV.OADPhytoValidating
WHERE PV.OADPhytoValidating.TechnicianId IN (SELECT id FROM @farmLaborIds)
AND PV.OADPhytoValidating.DomainId = @DomainId
    
UNION

SELECT DISTINCT LaunchingId AS FarmLaborId
FROM IP.ScheduledTaskSetting STS
INNER JOIN PV.IESettings IES ON IES.IEId = STS.TaskId AND STS.DomainId = IES.DomainId
AND STS.DomainId = @DomainId
AND IES.LaunchingId IN (SELECT Id FROM @farmLaborIds)
    
UNION

SELECT DISTINCT EMFL.FarmLaborId AS FarmLaborId
FROM PV.EquipmentMaintenanceFarmLabor EMFL
INNER JOIN @farmLaborIds T ON EMFL.FarmLaborId = T.Id AND EMFL.DomainId = @DomainId
WHERE EMFL.DomainId = @DomainId
    
UNION

SELECT DISTINCT FLTC.ThirdId AS FarmLaborId
FROM PV.FarmLaborTeamComposition FLTC
WHERE FLTC.DomainId = @DomainId AND FLTC.ThirdId IN (SELECT id FROM @farmLaborIds)
    
UNION

SELECT DISTINCT FOAD.MainTechnicianId AS FarmLaborId
FROM PV.FarmOAD FOAD
WHERE FOAD.DomainId = @DomainId AND FOAD.MainTechnicianId IN (SELECT id FROM @farmLaborIds)
    
UNION

SELECT DISTINCT FOAD.SecondTechnicianId AS FarmLaborId
FROM PV.FarmOAD FOAD
WHERE FOAD.DomainId = @DomainId AND FOAD.SecondTechnicianId IN (SELECT id FROM @farmLaborIds)
; ";
                            // The query is a UNION of eight lookups over tables that reference a
                            // labor as third, technician, launcher, maintenance worker or team
                            // member; UNION also removes ids found in more than one table, so each
                            // used id appears once.
                            using (command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmLaborIds", farmLaborIds));
                                using (var reader = command.ExecuteReader())
                                {
                                    // Each used id gets an Information-level UsingError on its
                                    // entity, which tells the caller which labors were hidden
                                    // instead of deleted.
                                    usedFarmLaborsIds = new List<Guid>();
                                    while (reader.Read())
                                    {
                                        var farmLabor = new Common.Third.FarmLabor.FarmLabor();
                                        farmLabor.Id = SqlQueryService.GetGuidFromDataReader(reader, "FarmLaborId");
                                        businessResult.EntitiesRef[farmLabor].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Information);
                                        usedFarmLaborsIds.Add(farmLabor.Id);
                                    }
                                }
                            }
                            // UsingError entries are expected here and ignored; any other
                            // violation, including ones already in businessResult on entry, blocks
                            // completion.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                transaction.Complete();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                            sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        }
                    }
                }

                //Mise à jour de InUse dans le cas ou on a réussi à transférer les tiers utilisés dans des tables
                if (!EnumerableHelper.IsNullOrEmpty(usedFarmLaborsIds))
                {
                    // Used labors are never deleted; they are hidden by setting IsVisible to 0, in
                    // a transaction of their own.
                    using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                    {
                        using (var connect = new Connect())
                        {
                            connect.Open();
                            try
                            {
                                query = @"UPDATE PV.FarmLabor
                                                                SET IsVisible = 0
                                                                WHERE PV.FarmLabor.FarmLaborId IN (SELECT id FROM @usedFarmLaborIds)
                                                                AND PV.FarmLabor.DomainId = @DomainId;";
                                using (command = connect.CreateSqlCommand(query))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedFarmLaborIds", usedFarmLaborsIds));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The sync context is attached so the hide is tagged as a
                                    // farm-labor change like the other writes to PV.FarmLabor.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }
                                // Same completion rule as the lookup: only UsingError is
                                // tolerated.
                                if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                                {
                                    transaction.Complete();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                            }
                        }
                    }
                }

                // Except also removes duplicates, so an id passed twice is deleted once. If the
                // usage query failed before usedFarmLaborsIds was assigned, the list is null and
                // nothing is deleted.
                unUsedFarmLaborsIds = usedFarmLaborsIds == null ? null : farmLaborIds.Except(usedFarmLaborsIds).ToList();
            }
            else if (deleteScope == DeleteScope.IdOnly)
            {
                // IdOnly skips the usage lookup and deletes every given id, using the caller's
                // list as it is.
                unUsedFarmLaborsIds = farmLaborIds;
            }

            //Suppression des tiers qui ne sont pas utilisés
            if (!EnumerableHelper.IsNullOrEmpty(unUsedFarmLaborsIds))
            {
                // Every removal for unused labors shares one RequiresNew scope and connection, so
                // they succeed or roll back together; the order is print settings, farm links,
                // prices, action support links, team membership, the FarmLabor row, the third row,
                // then the IEDalService associations.
                using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (var connect = new Connect())
                    {
                        connect.Open();
                        try
                        {
                            // Helpers that return their own result are merged into businessResult,
                            // so their violations count toward the completion check at the end.
                            BusinessResult businesResultPrintSettingsDelete = new PrintingSettingsService.WorkSheetPrintingSettingsDalService().DeleteIfDecisionMakerAssociated(unUsedFarmLaborsIds, connect);
                            businessResult.Merge(businesResultPrintSettingsDelete);

                            var farmers = new BusinessResult();
                            // Null farm ids with these labor ids remove every farm link of these
                            // labors; it runs on this connection, inside this scope.
                            this.DeleteFarmers(null, unUsedFarmLaborsIds, connect, farmers);
                            businessResult.Merge(farmers);

                            // Prices write straight into businessResult instead of a separate
                            // result.
                            FarmLaborPriceDalService.DeleteFarmLaborPrices(unUsedFarmLaborsIds, connect, businessResult);
                            //On supprime les freelancers parmi les main d oeuvre utilisées renseignés pour les produits phyto
                            query = @"DELETE ActionSupport_Third 
                                                                FROM PV.ActionSupport_Third 
                                                                WHERE PV.ActionSupport_Third.ThirdId IN (SELECT id FROM @unusedFarmLaborIds)
                                                                AND PV.ActionSupport_Third.DomainId = @DomainId;";
                            using (command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedFarmLaborIds", unUsedFarmLaborsIds));
                                command.ExecuteNonQuery();
                            }

                            // Supprimer dans fleet member 
                            query = @"DELETE PV.FarmLaborTeamComposition 
                                                                WHERE ThirdId IN (SELECT Id FROM @unusedFarmLaborIds)
                                                                AND DomainId = @DomainId;";

                            using (command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedFarmLaborIds", unUsedFarmLaborsIds));
                                command.ExecuteNonQuery();
                            }

                            // The FarmLabor row is deleted after the rows above that reference
                            // these labors and before DeleteThirds removes the third rows sharing
                            // the same ids.
                            query = @"DELETE FarmLabor 
                                                    FROM PV.FarmLabor 
                                                    WHERE PV.FarmLabor.FarmLaborId IN (SELECT id FROM @unusedFarmLaborIds)
                                                    AND PV.FarmLabor.DomainId = @DomainId;";
                            using (command = connect.CreateSqlCommand(query))
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedFarmLaborIds", unUsedFarmLaborsIds));
                                // The sync context is attached to the FarmLabor delete, while the
                                // link and team deletes above run without it.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }

                            //On supprime les tiers associés si il s'agit d'une suppression de tiers
                            var businessResult2 = new BusinessResult();
                            DeleteThirds(unUsedFarmLaborsIds, connect, businessResult2);
                            businessResult.Merge(businessResult2);

                            var businessResultIE = new BusinessResult();
                            IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, unUsedFarmLaborsIds, Common.Concept.FarmLabor, connect, businessResultIE);
                            businessResult.Merge(businessResultIE);
                            // Same completion rule: only UsingError is tolerated, so any other
                            // violation from a helper rolls back every deletion in this scope.
                            if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                transaction.Complete();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // An exception skips Complete, so every deletion in this scope rolls
                            // back, while hides from the earlier scope stay committed.
                            SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                            sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Méthode pour définir l'image de la main d'oeuvre créée en fonction de son type
        /// </summary>
        /// <param name="farmLabor"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        private void UpdateFarmLaborImage(Common.Third.FarmLabor.FarmLabor farmLabor, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmLabor, "farmLabor");
            ParameterHelper.CheckNullParameter(connect, "connect");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Required joins the caller's transaction, which is the RequiresNew scope of
            // AddFarmLabors; the query only reads, and the scope is completed unless
            // businessResult has violations.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    // Reads the image mapped to the labor's kind by joining
                    // PV_System.FarmLaborKind to PV.FarmLaborKind_Image on kind id and on the kind
                    // row's DomainId.
                    var query = @"
SELECT 
    PV_System.FarmLaborKind.Id as Id,
    PV.FarmLaborKind_Image.ImageId as ImageId                         
FROM PV_System.FarmLaborKind 
INNER JOIN PV.FarmLaborKind_Image ON (PV.FarmLaborKind_Image.FarmLaborKindId = PV_System.FarmLaborKind.Id
                                    AND PV.FarmLaborKind_Image.DomainId = PV_System.FarmLaborKind.DomainId)
WHERE PV_System.FarmLaborKind.Id = @FarmLaborKindId;";

                    using (var command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // Same kind conversion as elsewhere in the file: the enum's string value
                        // parsed as an invariant-culture integer.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@FarmLaborKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(farmLabor.Description.FarmLaborKind), CultureInfo.InvariantCulture)));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // When several rows match, the last one read wins; when none match,
                            // ImageId keeps its earlier value.
                            while (reader.Read())
                            {
                                Guid imageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");
                                farmLabor.ThirdDescription.ImageId = imageId;
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The failure is recorded in businessResult, which blocks completion below and
                    // makes AddFarmLabors skip its later passes.
                    SqlDataExceptionHandlerFarmLabor sqlDataExceptionHandler = new SqlDataExceptionHandlerFarmLabor();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Invalidation du résultats économiques get calcul manuel 
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="conn"></param>
        /// <param name="br"></param>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            // Selects the distinct farm groups of the given labors; the query text and its
            // parameters are handed to EconomicDalService, which runs them on the given
            // connection.
            String query = @"
SELECT DISTINCT PV.FarmLabor.FarmGroupId
FROM PV.FarmLabor
WHERE PV.FarmLabor.DomainId = @DomainId AND PV.FarmLabor.FarmLaborId IN (SELECT Id FROM @Ids)
";
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Ids go in as a table-valued parameter matching SELECT Id FROM @Ids in the query
            // text.
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
            EconomicDalService.InvalidateEconomicFarmGroups(query, false, parameters, conn, br);
        }

        private const string GetFarmerIdentificationQuery =
@"SELECT FFL.FarmId AS FarmId, FFL.FarmLaborId AS FarmerId, T.Name AS FarmerName, FL.Identification AS FarmerIdentification
FROM PV.Farm_FarmLabor FFL
INNER JOIN PV.FarmLabor FL ON FFL.FarmLaborId = FL.FarmLaborId AND FFL.DomainId = FL.DomainId
INNER JOIN PV.Third T ON FL.FarmLaborId = T.Id AND FL.DomainId = T.DomainId
INNER JOIN @FarmIds FIds ON FIds.Id = FFL.FarmId AND FFL.DomainId = @DomainId
WHERE FFL.DomainId = @DomainId;";
        /// <summary>
        /// Returns one dictionary entry per requested farm, pre-filled with an empty list so farms
        /// without farmers still appear; a farm id given twice makes ToDictionary throw an
        /// ArgumentException.
        /// </summary>
        public BusinessResult<Dictionary<Guid, List<FarmerIdentification>>> GetFarmerIdentifications(IEnumerable<Guid> farmIds, ConnectBase connect)
        {
            // Null or empty input throws instead of returning an empty dictionary.
            if (farmIds == null || !farmIds.Any())
            {
                throw new ArgumentException("farmIds");
            }
            var result = new BusinessResult<Dictionary<Guid, List<FarmerIdentification>>>();
            result.Value = farmIds.ToDictionary(id => id, y => new List<FarmerIdentification>());
            // The session binds the connection and the result; the error handler type it is built
            // with decides how SQL failures reach the result.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var command = session.CreateSqlCommand(GetFarmerIdentificationQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid farmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            Guid farmerId = SqlQueryService.GetGuidFromDataReader(reader, "FarmerId");
                            String farmerName = SqlQueryService.GetStringFromDataReader(reader, "FarmerName");
                            String farmerIdentification = SqlQueryService.GetStringFromDataReader(reader, "FarmerIdentification");
                            // Indexing by farmId is safe because the join returns only requested
                            // farms, each already a key. Example: farms {F1, F2} with one farmer
                            // linked to F1 give F1 to [farmer] and F2 to an empty list.
                            result.Value[farmId].Add(new FarmerIdentification() { Id = farmerId, Name = farmerName, Identification = farmerIdentification });
                        }
                    }
                }
                // The session is completed only when the result is successful after reading.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
