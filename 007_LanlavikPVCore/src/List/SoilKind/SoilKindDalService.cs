/*
 * Stores and reads soil kinds in the PV schema with parameterised SQL over the Connect wrapper.
 * Each soil kind is a PV.SoilKind row, tied to one Aspect through PV.SoilKind_Aspect and to region
 * codes through PV.RegionLevel2_SoilKind. Write methods open their own RequiresNew
 * TransactionScope and connection, walk the input collection, and pass aspect rows to
 * AspectDalService and region links to AddSoilKindRegionLevels2 on that same connection. They
 * commit only when the shared BusinessResult holds no violations that block them, and each turns
 * SqlException into violations through SqlDataExceptionHandler instead of rethrowing. Reads merge
 * rows of the current domain with rows of the Lanlavik domain, DuplicateSoilKindAspects copies
 * that domain's aspect links into the current one, and the SoilKindAspect methods serve sync
 * through SyncConcept and the sync query helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.List.SoilKind
{
    using SoilKind = Lanlavik.PV.Common.List.SoilKind.SoilKind;

    /// <summary>
    /// Acces aux données SoilKind.
    /// </summary>
    public class SoilKindDalService
    {
        /// <summary>
        /// La concept utilisée pour un enregistrement.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                // Returns a fixed value. UpdateSoilKinds, AddSoilKindAspects and
                // UpdateSoilKindAspects pass it to AspectDalService and SyncSqlQueryService, so
                // their aspect and link writes are tagged with this concept.
                return Lanlavik.PV.Common.Sync.SyncConcept.SoilKind;
            }
        }

        /// <summary>
        /// Enregistrer les informations des soilKinds dans la base de données.
        /// </summary>
        public void AddSoilKinds(SoilKindCollection soilKinds, BusinessResult businessResult)
        {
            // A null collection is rejected by the helper. A null businessResult is replaced by a
            // local one, which still decides whether the transaction commits, but the caller then
            // has no way to read the outcome.
            ParameterHelper.CheckNullParameter(soilKinds, "soilKinds");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlQuery;
            SqlCommand sqlCommand;
            // RequiresNew gives the batch its own transaction even when the caller already has an
            // ambient one, so every soil kind in the collection is committed or rolled back
            // together, apart from the caller's own work.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // The connection is opened inside the scope, so every command below, including
                // those run by AspectDalService and AddSoilKindRegionLevels2 on it, takes part in
                // the new transaction.
                using (Connect connect = new Connect())
                {
                    // Ouverture de la connexion.
                    connect.Open();

                    // Insérer un enregistrement SoilKind spécifique.
                    sqlQuery = "INSERT INTO PV.SoilKind " + Environment.NewLine +
                                            "(   Id," + Environment.NewLine +
                                                "Name," + Environment.NewLine +
                                                "Code," + Environment.NewLine +
                                                "EDISoilKindId," + Environment.NewLine +
                                                "IsVisible," + Environment.NewLine +
                                                "DomainId)" + Environment.NewLine +
                                        "VALUES " + Environment.NewLine +
                                            "(   @Id," + Environment.NewLine +
                                                "@Name," + Environment.NewLine +
                                                "@Code," + Environment.NewLine +
                                                "@EDISoilKindId," + Environment.NewLine +
                                                "@IsVisible," + Environment.NewLine +
                                                "@DomainId);";


                    // Insérer le Spatial Aspect spécifique.
                    string sqlQuery2 = "INSERT INTO PV.SoilKind_Aspect" + Environment.NewLine +
                                                    "(" + Environment.NewLine +
                                                        "SoilKindId, " + Environment.NewLine +
                                                        "AspectId," + Environment.NewLine +
                                                        "DomainId" + Environment.NewLine +
                                                    ")" + Environment.NewLine +
                                                    "VALUES" + Environment.NewLine +
                                                    "(" + Environment.NewLine +
                                                        "@Id," + Environment.NewLine +
                                                        "@AspectId," + Environment.NewLine +
                                                        "@DomainId" + Environment.NewLine +
                                                    ");";

                    // On parcourt les soilKinds à ajouter
                    AspectDalService aspectDalServices = new AspectDalService();
                    // Each soil kind goes through four writes on the one connection: its aspect
                    // row, its PV.SoilKind row, its region links, and last the PV.SoilKind_Aspect
                    // row that pairs the two ids. The link row comes last so that both rows it
                    // names have already been written.
                    foreach (SoilKind soilKind in soilKinds)
                    {
                        // Null entries are skipped without any violation being recorded.
                        if (soilKind != null)
                        {
                            try
                            {
                                // vérifier si un Spatial Aspect était affecté au soilKind
                                // si non en affecte un par défault 
                                if (soilKind.Aspect == null)
                                {
                                    // A soil kind with no aspect gets a polygon aspect with a
                                    // fresh Guid, assigned to the entity itself. The link insert
                                    // below therefore always has an AspectId, and the caller's
                                    // object now carries that aspect.
                                    soilKind.Aspect = PV.Core.Map.Representation.AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
                                }
                                // On ajoute l'Aspect spécifique
                                businessResult.Merge(aspectDalServices.AddAspects(new AspectCollection() { soilKind.Aspect }, connect));

                                // Insere le SoilKind et ses Aspects spécifiques
                                using (sqlCommand = connect.CreateSqlCommand(sqlQuery))
                                {
                                    // Violations merged from AddAspects do not stop this soil
                                    // kind's insert, but they block the final Complete, so the
                                    // whole batch is rolled back. The DomainId parameter comes
                                    // from SqlQueryService and not from the soil kind.
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilKind.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", soilKind.Name, false));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", soilKind.Code, false));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EDISoilKindId", soilKind.EDISoilKindId));
                                    // IsVisible is cast to int for the parameter. LoadSoilKinds
                                    // reads it back with GetSmallIntFromDataReader, and
                                    // DeleteSoilKinds sets it to 0 for soil kinds that are in use.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)soilKind.IsVisible));
                                    sqlCommand.ExecuteNonQuery();

                                    // seulement s'il y a des régions associées au soilKind
                                    if (soilKind.SoilKindRegionLevels2.Any())
                                    {
                                        // The region links go through the same connection and
                                        // ambient transaction. AddSoilKindRegionLevels2 writes its
                                        // violations into this same businessResult, so a failed
                                        // link also stops the batch from committing.
                                        AddSoilKindRegionLevels2(soilKind.Id, soilKind.SoilKindRegionLevels2, connect, businessResult);
                                    }
                                }

                                // Here @Id is the soil kind id, paired with the aspect id that was
                                // either given or created above.
                                using (sqlCommand = connect.CreateSqlCommand(sqlQuery2))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilKind.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", soilKind.Aspect.Id));
                                    sqlCommand.ExecuteNonQuery();
                                }

                            }
                            catch (SqlException sqlException)
                            {
                                // A SQL error is analysed against the failing soil kind, and break
                                // ends the loop, so later soil kinds are not tried. If the
                                // analysis recorded violations, Complete is skipped and the rows
                                // already written for earlier soil kinds are undone when the scope
                                // is disposed.
                                SqlDataExceptionHandler<SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKind>();
                                sqlDataExceptionHandler.Analyze(sqlException, soilKind, businessResult);
                                break;
                            }
                        }
                    }

                    // si aucune violation complete
                    if (!businessResult.HasViolations())
                    {
                        // Disposing the scope without this call rolls back every insert of the
                        // batch, including the aspects written through AspectDalService on the
                        // same connection.
                        transactionScope.Complete();
                    }
                } // Fermeture de la connexion.
            }
        }

        /// <summary>
        /// Supprimer les soilKinds non utilisés dans les parcelles; les soilKinds utilisés sont masqués.
        /// </summary>
        public void DeleteSoilKinds(List<Guid> soilKindIds, BusinessResult businessResult)
        {
            // Soil kinds that are in use are hidden, and the others are deleted along with their
            // region links and aspects, all in one RequiresNew transaction. The used ones are
            // reported to the caller as UsingError violations.
            ParameterHelper.CheckNullParameter(soilKindIds, "soilKindIds");

            string sqlDelete;
            SqlCommand sqlCommand;
            // Collects the ids found in PV.Plot or PV.FertiPlot. These are hidden rather than
            // deleted.
            List<Guid> usedSoilKindIds = new List<Guid>();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty id list returns at once, and no transaction or connection is opened.
            if (soilKindIds.Any())
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            // Ouvrir la connexion;
                            connect.Open();

                            // on vérifie si le soilKind est utilisé dans une parcelle ou un fertiplot
                            string sqlString = "  SELECT DISTINCT SoilKindId\r\n" +
                                                            "                                                        FROM PV.Plot\r\n" +
                                                            "                                                        WHERE PV.Plot.SoilKindId IN (SELECT Id FROM @SoilKindIds)\r\n" +
                                                            "\r\n" +
                                                            "                                                        UNION ALL\r\n" +
                                                            "                                                        \r\n" +
                                                            "                                                        SELECT DISTINCT PV.FertiPlot.SoilKindId\r\n" +
                                                            "                                                        FROM PV.FertiPlot\r\n" +
                                                            "                                                        WHERE PV.FertiPlot.SoilKindId IN (SELECT Id FROM @SoilKindIds);";

                            // All requested ids are checked in both tables in one round trip
                            // through a Guid table parameter. UNION ALL keeps duplicates, so an id
                            // used in both PV.Plot and PV.FertiPlot comes back twice: ids {A, B}
                            // with A in both tables yields rows A, A.
                            using (sqlCommand = connect.CreateSqlCommand(sqlString))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SoilKindIds", soilKindIds));
                                using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                                {
                                    // on ajoute les Ids retournés par requête à la liste des SoilKinds utilisés.
                                    while (sqlDataReader.Read())
                                    {
                                        // Only the Id is filled. The object is just the key under
                                        // which a UsingError violation is recorded for each
                                        // returned row, which tells the caller this soil kind is
                                        // in use.
                                        SoilKind soilKindText = new SoilKind();
                                        soilKindText.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "SoilKindId");
                                        businessResult.EntitiesRef[soilKindText].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);
                                        // The Contains check collapses the duplicate rows from
                                        // UNION ALL, so in the {A, A} example usedSoilKindIds
                                        // holds A only once.
                                        if (!usedSoilKindIds.Contains(soilKindText.Id))
                                        {
                                            usedSoilKindIds.Add(soilKindText.Id);
                                        }
                                    }
                                }
                            }

                            // Used soil kinds stay in the table with IsVisible set to 0.
                            // LoadSoilKinds then leaves them out when it is asked for visible soil
                            // kinds only.
                            if (usedSoilKindIds.Any())
                            {
                                //   on met à jour le champ visible des soilKinds utilisées par le champ 
                                // IsVisible à 0
                                sqlString = "  UPDATE PV.SoilKind\r\n" +
                                                                "                                                                    SET IsVisible = 0\r\n" +
                                                                "                                                                    WHERE Id IN (SELECT Id FROM @UsedSoilKindIds)";

                                using (sqlCommand = connect.CreateSqlCommand(sqlString))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UsedSoilKindIds", usedSoilKindIds));
                                    sqlCommand.ExecuteNonQuery();
                                }
                            }

                            // on cherche les soilKinds non utilisés
                            List<Guid> notUsedSoilKinds = soilKindIds.Except(usedSoilKindIds).ToList();

                            // Except keeps the requested ids not found in use. Requested {A, B, C}
                            // with A used leaves {B, C}. Except also yields each id once, so an id
                            // repeated in the request is deleted once.
                            if (notUsedSoilKinds.Any())
                            {
                                // supprimer les liens entre SoilKinds and Departements
                                sqlDelete = "DELETE PV.RegionLevel2_SoilKind \r\n" +
                                                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM PV.RegionLevel2_SoilKind\r\n" +
                                                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHERE PV.RegionLevel2_SoilKind.SoilKindId IN (SELECT Id FROM @soilKindIds) \r\n" +
                                                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND DomainId = @DomainId;";

                                // Region links go first, then aspects, then the soil kind rows, so
                                // rows that name a soil kind are removed before the soil kind
                                // itself. Each DELETE is limited to the current DomainId, so ids
                                // of other domains match no rows.
                                using (sqlCommand = connect.CreateSqlCommand(sqlDelete))
                                {
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilKindIds", notUsedSoilKinds));
                                    sqlCommand.ExecuteNonQuery();
                                }

                                // on récupère les Ids des spatial aspect des soilKinds à supprimer
                                List<Guid> aspectIds = GetAspectIds(notUsedSoilKinds, connect);

                                // Supprimer les aspects liés aux soilKinds
                                if (aspectIds != null && aspectIds.Any() && !businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                                {
                                    // Aspects are deleted only if nothing but UsingError has been
                                    // recorded so far. The deletion writes into a fresh result
                                    // that is then merged in, so any violation it raises stops the
                                    // final Complete.
                                    BusinessResult businessResult2 = new BusinessResult();
                                    AspectDalService.DeleteAspects(aspectIds, connect, businessResult2);
                                    businessResult.Merge(businessResult2);
                                }

                                // Supprimer les SoilKinds non utilisés.
                                sqlDelete = "DELETE PV.SoilKind \r\n" +
                                                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tFROM PV.SoilKind \r\n" +
                                                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tWHERE PV.SoilKind.Id IN (SELECT Id FROM @soilKindIds) \r\n" +
                                                                                    "\t\t\t\t\t\t\t\t\t\t\t\t\t\tAND DomainId = @DomainId;";

                                // The soil kind rows are deleted whether or not the aspect
                                // deletion ran. After this, the transaction commits when every
                                // violation is a UsingError, so hiding used soil kinds counts as
                                // success; any other violation rolls back both the hiding and the
                                // deletions.
                                using (sqlCommand = connect.CreateSqlCommand(sqlDelete))
                                {
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilKindIds", notUsedSoilKinds));
                                    sqlCommand.ExecuteNonQuery();
                                }

                            }
                            // si tout est supprimé ou des soilKinds sont uniquement en référence pas de violation en erreur
                            if (!businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                            {
                                // complete the transaction
                                transactionScope.Complete();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // Any SQL error in the steps above lands here, and the scope is then
                            // disposed without Complete, which undoes the hide and every deletion.
                            // This overload of Analyze gets no entity, so the violation is not
                            // tied to one soil kind.
                            SqlDataExceptionHandler<SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKind>();
                            sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        }
                    } // Fermer la connexion;
                }
            }
        }

        /// <summary>
        /// Charger la liste des spatial aspects utilisé par les soilKinds.
        /// </summary>
        /// <param name="soilKindIds">Les soilKind dont on veut la liste des Spatial aspect.</param>
        /// <param name="connect">La connexion.</param>
        private List<Guid> GetAspectIds(List<Guid> soilKindIds, Connect connect)
        {
            // Reads the aspect ids linked to the given soil kinds in the current domain. A soil
            // kind with no link row adds nothing, so the list can be empty, which DeleteSoilKinds
            // checks before deleting aspects.
            List<Guid> aspectIds;

            // requête de charger les Spatial Aspect ids
            string sqlString = "SELECT PV.SoilKind_Aspect.AspectId FROM PV.SoilKind_Aspect\r\n" +
                                            "WHERE PV.SoilKind_Aspect.SoilKindId IN (SELECT Id FROM @soilKindIds)\r\n" +
                                                         "AND PV.SoilKind_Aspect.DomainId = @DomainId;";

            // GetConnectLocal is paired with DisposeConnectLocal in the finally block, so whatever
            // it returns for the given connection is released whether the query succeeds or
            // throws.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlString))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilKindIds", soilKindIds));
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        aspectIds = new List<Guid>();
                        while (sqlDataReader.Read())
                        {
                            aspectIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "AspectId"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Ids that GuidHelper reports as null or empty are dropped, so {X, Guid.Empty} becomes
            // {X} and no empty id reaches AspectDalService.DeleteAspects.
            return aspectIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
        }

        /// <summary>
        /// MàJ de la liste des soilKinds.
        /// </summary>
        public void UpdateSoilKinds(SoilKindCollection soilKinds, BusinessResult businessResult)
        {
            // Each soil kind is updated by overwriting its aspect, its PV.SoilKind columns and its
            // whole set of region links, in one RequiresNew transaction that commits only when no
            // violations were recorded.
            ParameterHelper.CheckNullParameter(soilKinds, "soilKinds");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlQuery;
            string sqlQuery2;
            SqlCommand sqlCommand;
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    // Ouverture de la connexion;
                    connect.Open();

                    // Requête de mise à jour d'un SoilKind spécifique (all fields except SoilKindId)
                    sqlQuery = "UPDATE PV.SoilKind\r\n" +
                                                        "SET \r\n" +
                                                        "Name = @Name, \r\n" +
                                                        "Code = @Code, \r\n" +
                                                        "EDISoilKindId = @EDISoilKindId,\r\n" +
                                                        "IsVisible = @IsVisible\r\n" +
                                                        "WHERE Id = @Id \r\n" +
                                                        "AND DomainId = @DomainId;";

                    // requête pour effacer les regions d'un SoilKind
                    sqlQuery2 = "   DELETE FROM PV.RegionLevel2_SoilKind \r\n" +
                                 "                                                    WHERE SoilKindId=@SoilKindId \r\n" +
                                 "                                                    AND DomainId = @DomainId;";

                    // on parcourt les sollKinds a modifier
                    foreach (SoilKind soilKind in soilKinds)
                    {
                        // Null entries are skipped. Because the UPDATE also filters on DomainId, a
                        // soil kind of another domain matches no row and is left unchanged,
                        // without raising an error.
                        if (soilKind != null)
                        {
                            try
                            {
                                // MàJ le Spatial Aspect spécifique
                                AspectDalService aspectDalServices = new AspectDalService(SyncConcept);
                                // The aspect is updated with loadPrecisionPoints false and the
                                // soil kind's SyncConcept. Its violations go into businessResult
                                // and, as in AddSoilKinds, they don't stop the loop but do block
                                // Complete.
                                bool loadPrecisionPoints = false;
                                aspectDalServices.UpdateAspects(loadPrecisionPoints, new AspectCollection() { soilKind.Aspect }, connect, businessResult);

                                // MàJ du soilKind spécifique
                                using (sqlCommand = connect.CreateSqlCommand(sqlQuery))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", soilKind.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", soilKind.Name, false));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", soilKind.Code, false));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EDISoilKindId", soilKind.EDISoilKindId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)soilKind.IsVisible));
                                    // The DomainId parameter, together with @Id, picks the row to
                                    // update, so the same Id in another domain is not touched.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.ExecuteNonQuery();
                                }

                                // Effacer tout les liens RegionLevels2 liés au soilKind
                                using (sqlCommand = connect.CreateSqlCommand(sqlQuery2))
                                {
                                    // Links are replaced, not diffed. Every link row of this soil
                                    // kind in the current domain is deleted, then the collection
                                    // is inserted again, so an empty SoilKindRegionLevels2 leaves
                                    // the soil kind with no region links at all.
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SoilKindId", soilKind.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.ExecuteNonQuery();
                                }

                                // on réajoute les liens soilKind/regionLevels2 
                                if (soilKind.SoilKindRegionLevels2.Any())
                                {
                                    // Re-insertion goes through the same helper as AddSoilKinds,
                                    // which drops repeated codes and resolves each code to a
                                    // region location.
                                    AddSoilKindRegionLevels2(soilKind.Id, soilKind.SoilKindRegionLevels2, connect, businessResult);
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The first SQL error ends the loop, so later soil kinds are not
                                // updated. If violations were recorded, the updates already made
                                // to earlier soil kinds are rolled back as well.
                                SqlDataExceptionHandler<SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKind>();
                                sqlDataExceptionHandler.Analyze(sqlException, soilKind, businessResult);
                                break;
                            }
                        }
                    }

                    // si aucune violation complete
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                } // Fermeture de la connexion.
            }
        }

        /// <summary>
        /// Charger la liste des soilKinds.
        /// </summary>
        /// <param name="displayOnlyVisibleInList"></param>
        /// <returns></returns>
        public SoilKindCollection LoadSoilKinds(bool displayOnlyVisibleInList, BusinessResult businessResult)
        {
            // Stays null until the reader opens. On a SqlException the method returns null instead
            // of the rows read so far.
            SoilKindCollection soilKinds = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            SoilKind soilKind;
            string sqlQuery;
            string sqlString;

            using (Connect connect = new Connect())
            {
                // Ouverture de la connexion;
                connect.Open();

                // Requête pour charger les soilKinds
                // name, code, visible, EDISoilKindId
                sqlQuery = "SELECT    PV.SoilKind.Id,\r\n" +
                                                "PV.SoilKind.Name,\r\n" +
                                                "PV.SoilKind.Code, \r\n" +
                                                "PV.SoilKind.EDISoilKindId,  \r\n" +
                                                "PV.SoilKind.IsVisible,\r\n" +
                                                "PV.SoilKind.DomainId,\r\n" +
                                                "PV.SoilKind_Aspect.AspectId                                                \r\n" +
                                    "FROM PV.SoilKind\r\n" +
                                        "INNER JOIN PV.SoilKind_Aspect ON (PV.SoilKind.Id = PV.SoilKind_Aspect.SoilKindId) and (PV.SoilKind_Aspect.DomainId = @DomainId) \r\n" +
                                    "WHERE (PV.SoilKind.DomainId = @DomainId OR PV.SoilKind.DomainId = @LanlavikDomainId)";

                // charger les soilKinds uniquement visible 
                if (displayOnlyVisibleInList)
                {
                    // This is appended after the domain filter, so it narrows it. With false,
                    // hidden soil kinds, such as those DeleteSoilKinds marked as in use, are
                    // returned too.
                    sqlQuery += " AND PV.SoilKind.IsVisible = 1";
                }

                sqlQuery += ";";

                try
                {
                    // The INNER JOIN keeps only soil kinds that have a PV.SoilKind_Aspect row in
                    // the current domain. A soil kind with several such rows comes back once per
                    // row. Soil kinds owned by the Lanlavik domain are included through
                    // @LanlavikDomainId.
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            soilKinds = new SoilKindCollection();
                            while (sqlDataReader.Read())
                            {
                                soilKind = new SoilKind();
                                soilKind.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "Id");
                                soilKind.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
                                soilKind.Code = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");
                                soilKind.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");
                                // EDISoilKindId is read as nullable, so a NULL column is kept as
                                // no value and not turned into a number.
                                soilKind.EDISoilKindId = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "EDISoilKindId");

                                // GetLanlavikDomain is called once per row. Its out parameter goes
                                // to a separate local, merged into the caller's businessResult.
                                BusinessResult domainBusinessResult;
                                // IsSystem is 1 when the row's DomainId equals the Lanlavik
                                // domain, and 0 otherwise. A row stored under that domain gets 1,
                                // and a row of any other domain gets 0.
                                soilKind.IsSystem = (short)(SqlQueryService.GetIntFromDataReader(sqlDataReader, "DomainId") == PVContextService.GetLanlavikDomain(out domainBusinessResult) ? 1 : 0);
                                businessResult.Merge(domainBusinessResult);
                                
                                // aspect
                                soilKind.Aspect = new Aspect();
                                // Only the aspect's Id is set, and its geometry is not loaded
                                // here. Callers that need the shape must load it by this id.
                                soilKind.Aspect.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "AspectId");

                                // on recupere le code des regions associées pour le territory
                                using (Connect connect2 = new Connect())
                                {
                                    // Ouverture de la connexion;
                                    connect2.Open();

                                    // Region codes are read on a second connection, opened and
                                    // closed once for each soil kind row while the outer reader is
                                    // still open on the first one. Links of both the current and
                                    // the Lanlavik domain are included.
                                    sqlString = "SELECT PV.RegionLevel2.Code AS RegionLevel2Code\r\n" +
                                                                        " FROM PV.RegionLevel2_SoilKind\r\n" +
                                                                        " INNER JOIN PV.RegionLevel2 ON PV.RegionLevel2.LocationId = PV.RegionLevel2_SoilKind.RegionLevel2LocationId\r\n" +
                                                                        " WHERE SoilKindId = @SoilKindId \r\n" +
                                                                        " AND (PV.RegionLevel2_SoilKind.DomainId = @DomainId OR PV.RegionLevel2_SoilKind.DomainId = @LanlavikDomainId)";

                                    using (SqlCommand sqlCommand2 = connect2.CreateSqlCommand(sqlString))
                                    {
                                        sqlCommand2.Parameters.Clear();
                                        sqlCommand2.Parameters.Add(SqlQueryService.CreateGuidParameter("@SoilKindId", soilKind.Id));
                                        sqlCommand2.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        sqlCommand2.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                        using (SqlDataReader sqlDataReader2 = sqlCommand2.ExecuteReader())
                                        {
                                            while (sqlDataReader2.Read())
                                            {
                                                // Each RegionLevel2 carries only its Code, which is
                                                // all AddSoilKindRegionLevels2 needs to resolve the
                                                // location again when the soil kind is saved.
                                                soilKind.SoilKindRegionLevels2.Add(new Progiciel.Data.PostalAddress.RegionLevel2() { Code = SqlQueryService.GetStringFromDataReader(sqlDataReader2, "RegionLevel2Code") });
                                            }
                                        }
                                    }
                                } // Fermeture de la connexion2.

                                // ajout du soilKind à la liste
                                soilKinds.Add(soilKind);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is recorded without an entity, and null is returned, which
                    // discards any soil kinds already read.
                    SqlDataExceptionHandler<SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKind>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    return null;
                }

            } // Fermeture de la connexion.
            return soilKinds;
        }

        /// <summary>
        /// Enregistrer en base les relations entre regionLevels2 si elle ne sont pas vide
        /// </summary>
        private void AddSoilKindRegionLevels2(Guid soilKindId, RegionLevel2Collection soilKindRegionLevels2, Connect connect, BusinessResult businessResult)
        {
            // Writes one PV.RegionLevel2_SoilKind row per distinct region code, on the caller's
            // connection, inside the ambient transaction of AddSoilKinds or UpdateSoilKinds. Those
            // callers always pass their own non-null businessResult, so the violations recorded
            // here reach them.
            ParameterHelper.CheckNullParameter(soilKindId, "soilKindId");
            ParameterHelper.CheckNullParameter(soilKindRegionLevels2, "soilKindRegionLevels2");
            ParameterHelper.CheckNullParameter(connect, "connect");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string sqlString;

            // Filtrage des entrées en doublon
            IEnumerable<string> regionLevels = soilKindRegionLevels2.Select(item => item.Code).Distinct();

            // Required joins the caller's transaction instead of starting a new one. If this scope
            // ends without Complete, disposing it aborts that shared transaction, so the caller's
            // soil kind rows are rolled back too.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                // The location id is found by region code, country code and the Lanlavik domain,
                // so links always point at region rows of that domain. The link row itself is
                // stored under the current DomainId.
                sqlString = "INSERT INTO PV.RegionLevel2_SoilKind (SoilKindId, RegionLevel2LocationId, DomainId)\r\n" +
                                                "VALUES (@SoilKindId, \r\n" +
                                                        "(SELECT PV.RegionLevel2.LocationId\r\n" +
                                                         "FROM PV.RegionLevel2 \r\n" +
                                                         "INNER JOIN PV_System.RegionLevel1 ON PV_System.RegionLevel1.LocationId = PV.RegionLevel2.RegionLevel1LocationId\r\n" +
                                                         "INNER JOIN PV_System.Country ON PV_System.Country.LocationId = PV_System.RegionLevel1.CountryLocationId\r\n" +
                                                         "WHERE PV.RegionLevel2.Code = @RegionLevel2Code \r\n" +
                                                         "AND PV_System.Country.Code = @CountryCode\r\n" +
                                                         "AND PV.RegionLevel2.DomainId = @LanlavikDomainId), \r\n" +
                                                        "@DomainId);";

                // Distinct above removes repeated codes, so codes {"01", "01", "02"} lead to two
                // inserts, one for each code.
                foreach (string regionLevel in regionLevels)
                {
                    try
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlString))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // GetLanlavikDomain writes its out parameter to a separate local,
                            // merged into the caller's object that the HasViolations check
                            // deciding Complete reads.
                            BusinessResult domainBusinessResult;
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out domainBusinessResult)));
                            businessResult.Merge(domainBusinessResult);
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SoilKindId", soilKindId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@RegionLevel2Code", regionLevel, false));
                            // The country code is the two-letter ISO name of the current service
                            // language, so a region code is looked up only inside the country
                            // whose code matches that value.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CountryCode", ServiceContext.Current.Language.TwoLetterISOLanguageName, false));
                            sqlCommand.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // The first failing code ends the loop. The recorded violations then stop
                        // Complete here and, through the shared businessResult, in the caller as
                        // well.
                        SqlDataExceptionHandler<SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKind>();
                        sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        break;
                    }
                }

                // si aucune violation complete
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Effectue la duplication des aspects des soilKinds et leurs dépendances;
        /// </summary>
        public void DuplicateSoilKindAspects(Connect connect, BusinessResult businessResult)
        {
            // Copies into the current domain every aspect that a Lanlavik-domain soil kind links
            // to, together with its link rows and its surface, point and line parts.
            Connect connectLocal = null;
            AspectDalService aspectDalService = new AspectDalService();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Ouverture de la transaction
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The scope option comes from DalHelper.GetTransactionScopeOption for the given
                // connection, so how this scope relates to an ambient transaction depends on what
                // the caller passes in.
                try
                {                    
                    // LoadAspectToDuplicate returns a fully read list, so its reader is already
                    // closed when the duplicate commands below run on the same local connection.
                    connectLocal = DalHelper.GetConnectLocal(connect);                    
                    foreach (Guid aspectId in LoadAspectToDuplicate(connectLocal))
                    {
                        // Three fresh ids for each source aspect: one for the aspect copy, and two
                        // that are handed to DuplicateSurfaceAspect along with it.
                        Guid newAspectIdSoilKind = Guid.NewGuid();
                        Guid newAspectIdSurface = Guid.NewGuid();
                        Guid newAspectIdSSurface = Guid.NewGuid();
                        // The new aspect is created before DuplicateSoilKindAspect writes link
                        // rows that point at it. The surface, point and line copies then get both
                        // the source id and the new aspect id.
                        aspectDalService.DuplicateAspect(newAspectIdSoilKind, connectLocal);
                        DuplicateSoilKindAspect(aspectId, newAspectIdSoilKind, connectLocal);
                        aspectDalService.DuplicateSurfaceAspect(aspectId, newAspectIdSoilKind, newAspectIdSurface, newAspectIdSSurface, connectLocal);
                        aspectDalService.DuplicatePointAspect(aspectId, newAspectIdSoilKind, connectLocal);
                        aspectDalService.DuplicateLineAspect(aspectId, newAspectIdSoilKind, connectLocal);
                    }

                    // Nothing in the loop writes to businessResult, so this skips Complete only
                    // when the caller's result already held violations. A SqlException skips it
                    // through the catch below.
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandler<SoilKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKind>();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    // Runs after the catch as well, releasing the connection from GetConnectLocal
                    // on both the success and the error path.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Effectue la duplication de soilKindAspect
        /// </summary>
        /// <param name="aspectId">L'identifiant de Aspect a dupliquer.</param>
        /// <param name="newAspectId">L'identifiant de nouveau Aspect.</param>
        /// <param name="connectLocal">Le connect local</param>
        private void DuplicateSoilKindAspect(Guid aspectId, Guid newAspectId, Connect connectLocal)
        {
            // INSERT ... SELECT copies each Lanlavik-domain link row that points at the old
            // aspect, putting in the new aspect id and the current domain. If two soil kinds share
            // the old aspect, both get a link to the same new aspect; if none does, nothing is
            // inserted.
            string sqlQuery = " INSERT INTO PV.SoilKind_Aspect (SoilKindId,AspectId,DomainId)\r\n" +
                                            "SELECT \r\n" +
                                                "PV.SoilKind_Aspect.SoilKindId,\r\n" +
                                                "@NewAspectId,                                                \r\n" +
                                                "@DomainId\r\n" +
                                        "FROM PV.SoilKind_Aspect\r\n" +
                                        "WHERE PV.SoilKind_Aspect.DomainId = @LanlavikDomainId" +
                                        "\nAND PV.SoilKind_Aspect.AspectId = @OldAspectId;";

            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlQuery))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewAspectId", newAspectId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OldAspectId", aspectId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                sqlCommand.ExecuteNonQuery();
            }            
        }

        /// <summary>
        /// Charge les identifiants des aspects à dupliquer;
        /// </summary>
        private List<Guid> LoadAspectToDuplicate(Connect connectLocal)
        {
            List<Guid> aspectIds = new List<Guid>();
            // DISTINCT lists an aspect shared by several soil kinds only once, so
            // DuplicateSoilKindAspects copies it a single time and DuplicateSoilKindAspect then
            // gives all its links to that one copy.
            string sqlQuery = "  SELECT DISTINCT PV.SoilKind_Aspect.AspectId AS AspectId\r\n" +
                                "FROM PV.SoilKind_Aspect\r\n" +
                                "WHERE PV.SoilKind_Aspect.DomainId = @LanlavikDomainId;";

            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlQuery))
            {
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        aspectIds.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "AspectId"));
                    }
                }
            }

            return aspectIds;
        }

        /// <summary>
        /// Gets the soilkind aspect collection.
        /// </summary>
        /// <param name="soilKindAspectFilter">The filter for the soilkind aspects.</param>
        /// <param name="connect">The connection.</param>
        /// <param name="businessResult">The business result.</param>
        public SoilKindAspectCollection LoadSoilKindAspect(SoilKindAspectFilter soilKindAspectFilter, Connect connect, BusinessResult businessResult)
        {
            // Loads PV.SoilKind_Aspect link rows. Outside sync they are limited to the current
            // domain; in sync mode the domain filter is dropped, and SqlQueryService.CompleteQuery
            // shapes the final query.
            ParameterHelper.CheckNullParameter(soilKindAspectFilter, "soilKindAspectFilter");
            SyncSqlQueryService.CheckSyncNullParameter(soilKindAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            SoilKindAspectCollection soilKindApects = null;
            SoilKindAspect soilKindApect = null;
            // Paired with DisposeConnectLocal in the finally block, which runs both on the normal
            // path and after the catch has returned null.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);
            SqlDataReader sqlDataReader = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Read once before the query. For a Delete action each result carries only its
            // SoilKindId and no Aspect.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // The text is not run as written. CompleteQuery rewrites the command before it is
            // executed, and the Replace calls below look for strings that are absent here and can
            // only come from that rewrite.
            string sqlString = "@SELECT PV.SoilKind_Aspect.SoilKindId as SoilKindId,\r\n" +
                                                    "PV.SoilKind_Aspect.AspectId as AspectId\r\n" +
                                 "@FROM PV.SoilKind_Aspect";

            if (soilKindAspectFilter.FilterInfoLevels != FilterInfoLevels.Sync)
            {
                sqlString += " @WHERE PV.SoilKind_Aspect.DomainId = @DomainId";
            }

            try
            {
                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlString))
                {
                    sqlCommand.Parameters.Clear();
                    if (soilKindAspectFilter.FilterInfoLevels != FilterInfoLevels.Sync)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }

                    // CompleteQuery is given AspectId as the key, and the two Replace calls widen
                    // the CT column and the CT join to the pair SoilKindId and AspectId, the same
                    // pair that UpdateSoilKindAspects locks. A CT row then matches one link row,
                    // and not every link that shares the aspect.
                    SqlQueryService.CompleteQuery(sqlCommand, "PV.SoilKind_Aspect", "AspectId");
                    if (sqlCommand.CommandText.Contains("CT.AspectId as CHANGE_ID"))
                    {
                        sqlCommand.CommandText = sqlCommand.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.SoilKindId as CHANGE_SoilKindID ");
                    }

                    if (sqlCommand.CommandText.Contains("CT.AspectId = PV.SoilKind_Aspect.AspectId"))
                    {
                        sqlCommand.CommandText = sqlCommand.CommandText.Replace("CT.AspectId = PV.SoilKind_Aspect.AspectId", "CT.AspectId = PV.SoilKind_Aspect.AspectId AND CT.SoilKindId = PV.SoilKind_Aspect.SoilKindId ");
                    }

                    using (sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        soilKindApects = new SoilKindAspectCollection();
                        while (sqlDataReader.Read())
                        {
                            soilKindApect = new SoilKindAspect();
                            soilKindApect.SoilKindId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "SoilKindId");
                            // For a Delete action the aspect is left null, so the aspect loading
                            // below finds no ids and skips those entries.
                            if (syncAction != SyncAction.Delete)
                            {
                                soilKindApect.Aspect = new Aspect();
                                soilKindApect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "AspectId");
                            }

                            soilKindApects.Add(soilKindApect);
                        }
                    }

                    // In sync mode with LoadAspect set, the id-only aspects are replaced by fully
                    // loaded ones, using one LoadAspects call for all ids. Entries whose id is
                    // empty or not in the loaded set keep their id-only aspect, and any violation
                    // from the load leaves every entry as it was.
                    if (soilKindAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync && soilKindAspectFilter.SyncFilter.LoadAspect && soilKindApects != null && soilKindApects.Any())
                    {
                        List<Guid> aspectIds = soilKindApects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
                        if (aspectIds != null && aspectIds.Any())
                        {
                            BusinessResult businessResult2 = new BusinessResult();
                            AspectCollection aspects = new AspectDalService().LoadAspects(connect, aspectIds, businessResult2);
                            businessResult.Merge(businessResult2);
                            if (!businessResult2.HasViolations() && aspects != null && aspects.Any())
                            {
                                foreach (SoilKindAspect soilKindAspect in soilKindApects)
                                {
                                    if (soilKindAspect.Aspect != null && soilKindAspect.Aspect.Id != Guid.Empty)
                                    {
                                        // A linear search for each entry: n links and m loaded
                                        // aspects cost up to n × m comparisons.
                                        Aspect aspect = aspects.FirstOrDefault(asp => asp.Id == soilKindAspect.Aspect.Id);
                                        if (aspect != null)
                                        {
                                            soilKindAspect.Aspect = aspect;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // On a SQL error the violations are recorded and null is returned, and the finally
                // block still releases the local connection.
                SqlDataExceptionHandler<SoilKindAspect> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKindAspect>();
                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            return soilKindApects;
        }

        /// <summary>
        /// Adds the soilkind aspect.
        /// </summary>
        /// <param name="soilKindApects">The soilkind aspects to add.</param>
        /// <param name="soilKindAspectFilter">The filter for the soilkind aspects.</param>
        /// <param name="businessResult">The business result.</param>
        public void AddSoilKindAspects(SoilKindAspectCollection soilKindApects, SoilKindAspectFilter soilKindAspectFilter, BusinessResult businessResult)
        {
            // Writes each link row together with its aspect in one RequiresNew transaction, like
            // the aspect and link part of AddSoilKinds but with no PV.SoilKind row. The filter
            // must be non-null, since its FilterInfoLevels is read without a check.
            ParameterHelper.CheckNullParameter(soilKindApects, "soilKindApects");
            SyncSqlQueryService.CheckSyncNullParameter(soilKindAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string sqlQuery = "INSERT INTO PV.SoilKind_Aspect" + Environment.NewLine +
                                                                        "(" + Environment.NewLine +
                                                                            "SoilKindId, " + Environment.NewLine +
                                                                            "AspectId," + Environment.NewLine +
                                                                            "DomainId" + Environment.NewLine +
                                                                        ")" + Environment.NewLine +
                                                                        "VALUES" + Environment.NewLine +
                                                                        "(" + Environment.NewLine +
                                                                            "@Id," + Environment.NewLine +
                                                                            "@AspectId," + Environment.NewLine +
                                                                            "@DomainId" + Environment.NewLine +
                                                                        ");";

                    AspectDalService aspectDalServices = new AspectDalService();
                    foreach (SoilKindAspect soilKindAspect in soilKindApects)
                    {
                        if (soilKindAspect != null)
                        {
                            try
                            {
                                // We force the add of the Aspect in BD
                                if (soilKindAspect.Aspect == null)
                                {
                                    // As in AddSoilKinds, a missing aspect is replaced by a new
                                    // random polygon aspect, so every link written has an
                                    // AspectId.
                                    soilKindAspect.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
                                }
                                // On ajoute l'Aspect spécifique
                                businessResult.Merge(aspectDalServices.AddAspects(new AspectCollection() { soilKindAspect.Aspect }, connect));

                                using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@Id", soilKindAspect.SoilKindId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", soilKindAspect.Aspect.Id));
                                    // The sync context is applied after all parameters are added
                                    // and just before execution, tagging the insert with
                                    // SyncConcept.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                    sqlCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlException)
                            {
                                // The first SQL error ends the loop. Recorded violations then stop
                                // Complete, which rolls back the aspects and links already written
                                // in this call.
                                SqlDataExceptionHandler<SoilKindAspect> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKindAspect>();
                                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                                break;
                            }
                        }
                    }

                    // if no violation complete
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the soilkind aspect.
        /// </summary>
        /// <param name="soilKindAspects">The soilkind aspects to update.</param>
        /// <param name="soilKindAspectFilter">The filter for the soilkind aspects.</param>
        /// <param name="businessResult">The business result.</param>
        public void UpdateSoilKindAspects(SoilKindAspectCollection soilKindAspects, SoilKindAspectFilter soilKindAspectFilter, BusinessResult businessResult)
        {
            // Only aspects change: each entry's link row is locked under the sync context, then
            // its aspect is updated. The PV.SoilKind_Aspect row itself is not rewritten. The
            // filter must be non-null, as its FilterInfoLevels is read here.
            ParameterHelper.CheckNullParameter(soilKindAspects, "soilKindAspects");
            SyncSqlQueryService.CheckSyncNullParameter(soilKindAspectFilter.FilterInfoLevels == FilterInfoLevels.Sync);
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    foreach (SoilKindAspect soilKindAspect in soilKindAspects)
                    {
                        if (soilKindAspect != null)
                        {
                            try
                            {
                                // The lock key is the pair SoilKindId and AspectId, so Aspect must
                                // be non-null. A null Aspect throws NullReferenceException, which
                                // the SqlException catch does not handle.
                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.SoilKind_Aspect", new List<TableKeyColumn>() { new TableKeyColumn()
                                { Name = "SoilKindId", Value = soilKindAspect.SoilKindId.ToString() }, new TableKeyColumn() { Name = "AspectId", Value = soilKindAspect.Aspect.Id.ToString() } }, connect, businessResult);

                                AspectDalService aspectDalServices = new AspectDalService(SyncConcept);
                                bool loadPrecisionPoints = false;
                                // The lock and the update share the connection and the
                                // transaction. Their violations go into businessResult and block
                                // Complete, but they don't stop the loop.
                                aspectDalServices.UpdateAspects(loadPrecisionPoints, new AspectCollection() { soilKindAspect.Aspect }, connect, businessResult);
                            }
                            catch (SqlException sqlException)
                            {
                                // The first SQL error ends the loop, so later entries are left
                                // unprocessed, and recorded violations roll back the entries
                                // already updated.
                                SqlDataExceptionHandler<SoilKindAspect> sqlDataExceptionHandler = new SqlDataExceptionHandler<SoilKindAspect>();
                                sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                                break;
                            }
                        }
                    }

                    // if no violation complete
                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }
    }
}
