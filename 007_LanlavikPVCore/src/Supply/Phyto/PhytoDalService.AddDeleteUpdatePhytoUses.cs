/*
 * Reads, matches and writes phyto data and phyto uses in the current domain through SQL queries
 * that take ids or rows as table parameters. GetDeletedSync collects phyto ids under a threshold
 * for sync. The two Dispatch overloads copy loaded supply details and use collections onto phytos
 * by matching ids. BuildLoadQuery assembles the phyto load SQL from a filter. GetExistingPhytoUse,
 * AddPhytoUses, DeletePhytoUses and UpdatePhytoUses share the flags NeedUpdateLockedUserData and
 * NeedDeleteLockedUserData. These flags decide whether domain copies of uses are deleted or
 * re-added around the main statement in the same session or transaction, which commits only when
 * the steps succeed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Tfi.Invalidater;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Service de communication avec la base de données pour les phytos
    /// </summary>
    public partial class PhytoDalService : SupplyDalService
    {
        /// <summary>
        /// Retourne la liste des identifiants des phytos qui ont été supprimées depuis la dernière synchronisation
        /// </summary>
        /// <param name="filter">Permet de limiter éventuellement le nombre de phytos</param>
        /// <param name="conn">Connexion à la base de données</param>
        /// <param name="br">Resultat contenant les défauts si une erreur est survenue à la base de données</param>
        /// <returns>Liste des identifiants</returns>
        public static List<Guid> GetDeletedSync(SyncFilter filter, Connect conn, BusinessResult br)
        {
            // Parmètres de la requête SQL
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Requete SQL
            string query = @"
@SELECT
    PV.Phyto.PhytoId,
@FROM
    PV.Phyto
@WHERE
    PV.Phyto.DomainId = @DomainId";

            // Critères de recherche
            parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

            // Without ids to load, every phyto row of the current domain is a candidate; with ids,
            // the table parameter narrows the candidates to those ids.
            if (filter.HaveIdsToLoad)
            {
                query += @"
    AND PV.Phyto.PhytoId IN (SELECT Id FROM @Ids)";

                // Pour les phytos
                parameters.Add(SqlQueryService.CreateTableParameter("@Ids", filter.IdsToLoad));
            }

            // Complète la requête SQL
            query += @"
@ORDER BY PV.Phyto.PhytoId";

            // Création de l'ensemble résultat
            List<Guid> result = new List<Guid>();

            // Session de la bse de données
            using (DataAccessSession<SqlDataExceptionHandlerPhyto> session = new DataAccessSession<SqlDataExceptionHandlerPhyto>(conn, br))
            {
                // The threshold is read on the session's own connection, so it joins the same
                // session as the query; per the existing comment, -1 means no limit.
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Seuil maximum ( -1 : illimité )
                    int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.ASYNCHRONOUS_DELETED_PHYTO, session.Connection, br);

                    // Ajout des paramètres
                    foreach (SqlParameter param in parameters)
                    {
                        // The parameters are gathered before the command exists and attached here
                        // in the order they were built: the domain id first, then the optional id
                        // table.
                        cmd.Parameters.Add(param);
                    }

                    // Ajoute à la fin de la requête SQL les derniers crologs pour les lignes supprimées
                    SqlQueryService.CompleteQuery(cmd, "PV.Phyto", "PhytoId", thresholdValue, null);

                    // Exécution
                    using (DataAccessReaderResult result_read = cmd.ExecuteReader())
                    {
                        // Création des phytos
                        while (result_read.Read())
                        {
                            //Id de l'entité
                            result.Add(result_read.GetValue<Guid>("PhytoId"));
                        }
                    }

                    // This step runs after the reader is disposed, and receives the full id list
                    // together with the threshold used to complete the query.
                    SyncSqlQueryService.SaveLastEntityId(result, thresholdValue);

                    // Commit de la session
                    if (br.IsSuccess)
                    {
                        // If br gained a fault at any step, the session is disposed without
                        // Complete, and the ids read so far are still returned.
                        session.Complete();
                    }
                }
            }

            // The list can be empty or partial on failure, so callers must check br rather than
            // the list size.
            return result;
        }

        /// <summary>
        /// Permet de placer les informations dans les supplies
        /// </summary>
        /// <param name="phytos">Les sources phytos</param>
        /// <param name="supplies">Les sources supplies</param>
        /// <param name="infoLevels">Infomation à dispacher</param>
        private static void Dispatch(IEnumerable<Common.Supply.Phyto.Phyto> phytos, Dictionary<Guid, Common.Supply.Supply> supplies, PhytoInfoLevels infoLevels)
        {
            // Pour chacune des phytos de tel sorte à ajouter l'information dans ce
            foreach (Common.Supply.Phyto.Phyto phyto in phytos)
            {
                // Receives the supply whose key equals the phyto id.
                Common.Supply.Supply phytoToDispatch;

                // A phyto with no supply under its Id is skipped and keeps its current values.
                if (supplies.TryGetValue(phyto.Id, out phytoToDispatch))
                {
                    // Each info level is tested on its own bit. For example, a mask of Common |
                    // Toxicity copies the description, the lock status and the toxicity, but no
                    // phrases.
                    if ((infoLevels & PhytoInfoLevels.Common) == PhytoInfoLevels.Common)
                    {
                        // The object references are assigned rather than cloned, so the phyto and
                        // the supply share these description objects.
                        phyto.SupplyDescription = phytoToDispatch.SupplyDescription;
                        phyto.OldLockStatus = phytoToDispatch.OldLockStatus;
                    }
                    if ((infoLevels & PhytoInfoLevels.Toxicity) == PhytoInfoLevels.Toxicity)
                    {
                        phyto.ToxicityDescription = phytoToDispatch.ToxicityDescription;
                    }
                    if ((infoLevels & PhytoInfoLevels.RiskPhrase) == PhytoInfoLevels.RiskPhrase)
                    {
                        // Only the risk list is replaced, and the phyto's safety list is kept.
                        // RiskAndSafetyPhrasesDescription must be non-null on both objects, or a
                        // NullReferenceException is thrown.
                        phyto.RiskAndSafetyPhrasesDescription.RiskPhrases = phytoToDispatch.RiskAndSafetyPhrasesDescription.RiskPhrases;
                    }
                    if ((infoLevels & PhytoInfoLevels.SafetyPhrase) == PhytoInfoLevels.SafetyPhrase)
                    {
                        // This mirrors the risk case: only the safety list is replaced.
                        phyto.RiskAndSafetyPhrasesDescription.SafetyPhrases = phytoToDispatch.RiskAndSafetyPhrasesDescription.SafetyPhrases;
                    }
                }
            }
        }

        /// <summary>
        /// Permet de placer les phytoUse dans les phytos
        /// </summary>
        /// <param name="phytos">Source phytos</param>
        /// <param name="phytoUses">Source phytouse</param>
        private static void Dispatch(IEnumerable<Common.Supply.Phyto.Phyto> phytos, Dictionary<Guid, PhytoUseCollection> phytoUses)
        {
            // Pour chacune des phytos de tel sorte à ajouter l'information dans ce
            foreach (Common.Supply.Phyto.Phyto phyto in phytos)
            {
                // Receives the use collection keyed by the phyto id.
                PhytoUseCollection phytoUsesBase;

                // A phyto with no entry in the dictionary keeps whatever PhytoUses it already had.
                if (phytoUses.TryGetValue(phyto.Id, out phytoUsesBase))
                {
                    // The collection instance itself is attached, so later changes through either
                    // reference affect both.
                    phyto.PhytoUses = phytoUsesBase;
                }
            }
        }

        /// <summary>
        /// Construit la requête SQL nécessaire à l'obtention des phytos
        /// </summary>
        /// <param name="phytoFilter">Filtre</param>
        /// <returns>Requête SQL</returns>
        private static string BuildLoadQuery(PhytoFilter phytoFilter)
        {
            // The columns come from Phyto (P), Supply (S) and PhytoReto (PR). The reader that
            // consumes them must use these exact column names.
            string query = @"
SELECT
    P.PhytoId,
    S.Name,
    S.UnitId,";

            // The INNER JOIN drops any phyto that has no Supply row with the same id and domain.
            // The LEFT JOIN keeps phytos without a PhytoReto row, and their PR columns come back
            // as NULL.
            query += @"
    P.IsForSeedTreatment,
    P.IsForBioTreatment,
    P.LastDateForUse,
    P.OutdoorReentryDelay,
    P.IndoorReentryDelay,
    P.Url,
    S.IsLocked,
    S.NationalSupplyId,
    PR.IsParallelImport,
    PR.IsCommonName,
    P.DelayAfterApplication
FROM
    PV.Phyto P
    INNER JOIN PV.Supply S ON P.PhytoId = S.Id AND P.DomainId = S.DomainId
    LEFT OUTER JOIN PV.PhytoReto PR ON PR.PhytoId = P.PhytoId AND PR.DomainId = P.DomainId";

            // The domain is tested on S. The join already forces P and S into the same domain, so
            // the result stays within one domain.
            query += @"
WHERE S.DomainId = @DomainId ";

            // Loading by ids skips the kind, name-pattern and visibility filters, but the Name and
            // national-id conditions below still apply.
            if (phytoFilter.LoadingLevel == LoadingLevel.ByIds || phytoFilter.LoadingLevel == LoadingLevel.ByIdsSupplyExport)
            {
                query += " AND P.PhytoId IN (SELECT Id FROM @Ids) ";
            }
            else
            {
                // When PhytoKinds is null, neither the kind filter nor the name pattern is added,
                // even if NameFiltering is set.
                if (phytoFilter.PhytoFilterSettings.PhytoKinds != null)
                {
                    // An empty kind list adds no kind restriction, while the name pattern can
                    // still apply.
                    if (phytoFilter.PhytoFilterSettings.PhytoKinds.Count > 0)
                    {
                        query += " AND S.SupplyKindId IN (SELECT id FROM @SupplyKindIds) ";
                    }

                    // Filtrage sur le nom
                    if (phytoFilter.PhytoFilterSettings.NameFiltering.IsNotNullOrEmpty())
                    {
                        // The value bound to @NameFiltering supplies any wildcards, because the
                        // SQL text adds none.
                        query += " AND S.Name LIKE @NameFiltering ";
                    }
                }

                // The visibility filter applies only at Report level, and only when
                // DefaultFilterSettings is present and asks for visible entries.
                if (phytoFilter.LoadingLevel == LoadingLevel.Report)
                {
                    // Affiche du DefaultList
                    if (phytoFilter.DefaultFilterSettings != null && phytoFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                    {
                        query += " AND S.IsVisible = 1 ";
                    }

                }
            }

            // This is an exact name match, added at every loading level alongside any earlier
            // conditions.
            if (!string.IsNullOrEmpty(phytoFilter.Name))
            {
                query += " AND S.Name = @Name ";
            }

            if (phytoFilter.NationalSupplyId != null && phytoFilter.NationalSupplyId != Guid.Empty)
            {
                // A null or empty NationalSupplyId adds no condition.
                query += " AND S.NationalSupplyId = @NationalSupplyId ";
            }

            if (phytoFilter.NationalSupplyIds != null && phytoFilter.NationalSupplyIds.Count > 0)
            {
                // A non-empty national id list restricts the result to locked supplies, and to
                // those whose national id is in the list. Both conditions are added together.
                query += " AND S.IsLocked = 1 ";
                query += " AND S.NationalSupplyId IN (SELECT Id FROM @NationalSupplyIds) ";
            }

            // Only the SQL text is returned. Every parameter it references (@DomainId, @Ids,
            // @SupplyKindIds, @NameFiltering, @Name, @NationalSupplyId, @NationalSupplyIds) must
            // be bound under that name before execution.
            return query;
        }

        /// <summary>
        /// Retourne la liste des usages de phytos qui existent déjà dans la base de données
        /// </summary>
        /// <param name="phytoUses">Usages de phytos à valider</param>
        /// <param name="phytoUseFilter">Filtre de recherche</param>
        /// <param name="connect">Connexion à la base de données</param>
        /// <returns>Liste des usages qui existent déjà dans la base de données</returns>
        public static BusinessResult<List<Guid>> GetExistingPhytoUse(PhytoUseCollection phytoUses, PhytoUseFilter phytoUseFilter, Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(phytoUses, "phytoUses");
            ParameterHelper.CheckNullParameter(phytoUseFilter, "phytoUseFilter");
            // The sync check receives only whether the filter is at sync level.
            SyncSqlQueryService.CheckSyncNullParameter(phytoUseFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync);

            // Value starts as an empty list, so a failed conversion lookup returns an empty list
            // together with the violations.
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>
                                                    {
                                                        Value = new List<Guid>()
                                                    };

            // Construit l'objet de conversion des unités
            Dictionary<Guid, decimal> unitConversions = null;

            // Conversions are loaded only in Application mode. Otherwise null is passed when the
            // rows are built.
            if (phytoUseFilter.UnitConversionMode == UnitConversionMode.Application)
            {
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Phyto, connect, result);
            }

            // A violation from the conversion lookup stops the method before any session is
            // opened.
            if (!result.HasViolations())
            {
                using (DataAccessSession<SqlDataExceptionHandlerPhyto> session = new DataAccessSession<SqlDataExceptionHandlerPhyto>(connect, result))
                {
                    // The table lives only for the command and is disposed when the block ends.
                    using (DataTable phytoUsesTable = PhytoUseTableHelper.CreateDataTable())
                    {
                        // Ajout des lignes dans la table
                        PhytoUseTableHelper.AddRowsToDataTable(phytoUses, SqlQueryService.GetCurrentDomainId(), phytoUsesTable, unitConversions);

                        // Each incoming row is matched on domain and phyto supply, and on crop,
                        // target and treatment kind with NULL equal to NULL. For example, a row
                        // with TargetId NULL matches a stored use whose TargetId is also NULL, but
                        // not one that has a target. The id returned is the incoming row's Id, and
                        // it appears once per stored row it matches.
                        using (DataAccessCommand cmd = session.CreateSqlCommand(@"  SELECT PUT.Id
                            FROM @phytoUsesTable PUT
	                        INNER JOIN PV.PhytoUse PU ON    PU.DomainId = PUT.DomainId
										                    AND PU.PhytoSupplyId = PUT.PhytoSupplyId 
										                    AND (PU.CropCropId = PUT.CropCropId or (PUT.CropCropId is null AND PU.CropCropId is null))
										                    AND (PU.TargetId = PUT.TargetId or (PUT.TargetId is null AND PU.TargetId is null))
										                    AND (PU.TreatmentKindId = PUT.TreatmentKindId or (PUT.TreatmentKindId is null AND PU.TreatmentKindId is null))
                        "))
                        {
                            // The table parameter is the only parameter of this query.
                            cmd.Parameters.Clear();

                            // The table type name must match the column layout that
                            // PhytoUseTableHelper builds.
                            cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@phytoUsesTable", "PV.PhytoUseTableType", phytoUsesTable));

                            using (DataAccessReaderResult dataAccessResultRead = cmd.ExecuteReader())
                            {
                                while (dataAccessResultRead.Read())
                                {
                                    // Only the ids of incoming uses that already exist are
                                    // collected. Uses that are not found are left out.
                                    result.Value.Add(dataAccessResultRead.GetGuidValue("Id"));
                                }
                            }
                        }

                        // Commit de la transaction si tout c'est bien passé
                        if (result.IsSuccess)
                        {
                            // The session is completed only when no fault was recorded during the
                            // read.
                            session.Complete();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Ajout de la liste des traitements
        /// </summary>
        /// <param name="phytoUses">Les traitements à ajouter</param>
        /// <param name="phytoUseFilter">Filtre de recherche</param>
        /// <param name="connect">Connexion à la base de données</param>
        /// <returns>Resultat de l'action avec les erreurs si besoin</returns>
        public BusinessResult AddPhytoUses(PhytoUseCollection phytoUses, PhytoUseFilter phytoUseFilter, Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(phytoUses, "phytoUses");
            ParameterHelper.CheckNullParameter(phytoUseFilter, "phytoUseFilter");
            // This is the same argument validation as in GetExistingPhytoUse.
            SyncSqlQueryService.CheckSyncNullParameter(phytoUseFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync);

            BusinessResult result = new BusinessResult();

            // Construit l'objet de conversion des unités
            Dictionary<Guid, decimal> unitConversions = null;

            if (phytoUseFilter.UnitConversionMode == UnitConversionMode.Application)
            {
                // The conversions are read through the caller's connection before the session
                // below opens.
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Phyto, connect, result);
            }

            if (!result.HasViolations())
            {
                // The session also spans the domain-copy step, so both writes commit or roll back
                // together.
                using (DataAccessSession<DataAccessExceptionHandler> session = new DataAccessSession<DataAccessExceptionHandler>(connect, result))
                {
                    using (DataTable phytoUsesTable = PhytoUseTableHelper.CreateDataTable())
                    {
                        // Ajout des lignes dans la table
                        PhytoUseTableHelper.AddRowsToDataTable(phytoUses, SqlQueryService.GetCurrentDomainId(), phytoUsesTable, unitConversions);

                        // Every column is copied straight from the table parameter, so the stored
                        // ids are the incoming use ids.
                        using (DataAccessCommand cmd = session.CreateSqlCommand(@"INSERT INTO PV.PhytoUse (Id, DomainId, ZNTAquaKindId, TreatmentKindId, DenominatorUnitId, PhytoSupplyId,PhytoUseTargetId,TargetId,
                                PhytoUseSupportId,CropCropId,DAR,ApplicationMaxNumber,ApprovedDose,WithdrawalDate,Cautions,MinistryTargetCode,IsSplitPhyto, ZNTResidentKindId, DVPKindId, IsZNTResidentExempted, EAMUNumber, IsExceptionalAuthorization, MinimalDose, NationalId)
                            SELECT Id, DomainId, ZNTAquaKindId, TreatmentKindId, DenominatorUnitId, PhytoSupplyId,PhytoUseTargetId,TargetId,
                                PhytoUseSupportId,CropCropId,DAR,ApplicationMaxNumber,ApprovedDose,WithdrawalDate,Cautions,MinistryTargetCode,IsSplitPhyto, ZNTResidentKindId, DVPKindId, IsZNTResidentExempted, EAMUNumber, IsExceptionalAuthorization, MinimalDose, NationalId
                            FROM @phytoUsesTable
                            "))
                        {
                            cmd.Parameters.Clear();

                            cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@phytoUsesTable", "PV.PhytoUseTableType", phytoUsesTable));

                            // The sync context is applied to the command before it runs, using
                            // this service's SyncConcept.
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            // exécute la requête
                            using (DataAccessNonQueryResult dataAccessResult = cmd.ExecuteNonQuery())
                            {
                                // Traduit et ajoute les erreurs à la liste des violations
                                new SqlDataExceptionHandlerPhytoUse().Analyze(dataAccessResult.Violations, phytoUses, result);
                            }
                        }
                    }

                    // Domain copies are added only after a clean insert, when the flag is set, and
                    // when there is at least one use. The use ids are passed with the source set
                    // to PhytoUse, and the returned result becomes the method's result.
                    if (!result.HasViolations() && NeedUpdateLockedUserData && phytoUses.Count > 0)
                    {
                        result = AddDomainPhytoUses(phytoUses.Select(phytoUse => phytoUse.Id).ToList(),
                                                new PhytoUseFilter
                                                    {
                                                        PhytoUseSource = PhytoUseSource.PhytoUse,
                                                        FilterInfoLevels = phytoUseFilter.FilterInfoLevels
                                                    },
                                                (Connect)session.Connection);
                    }

                    // Commit de la transaction
                    if (!result.HasViolations())
                    {
                        // A violation from either the insert or the domain copy leaves the session
                        // uncompleted.
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Supprime les usages des phytos formant la liste
        /// </summary>
        /// <param name="ids">Identifiants des usages à supprimer</param>
        /// <param name="filter">Filtre</param>
        /// <param name="connect">Connexion SQL, une recherche un besoin d'être saisit</param>
        /// <returns>Resultat de l'action avec les erreurs si besoin</returns>
        public BusinessResult DeletePhytoUses(List<Guid> ids, PhytoUseFilter filter, Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(ids, "ids");

            // DataKinds is required unless the call comes from sync.
            if (filter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync)
            {
                ParameterHelper.CheckNullParameter(filter.DataKinds, "filter.DataKinds");
            }

            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync);

            BusinessResult result = new BusinessResult();

            // Every delete is limited to the current domain before the source condition is added.
            string query = " DELETE FROM PV.PhytoUse WHERE PV.PhytoUse.DomainId = @DomainId ";

            // The source decides which column the ids match. For example, Crop deletes every use
            // of the listed crops, and PhytoUse deletes the listed uses themselves.
            switch (filter.PhytoUseSource)
            {
                case PhytoUseSource.Phyto:
                    query += " AND PV.PhytoUse.PhytoSupplyId IN (SELECT Id FROM @Ids) ";
                    break;
                case PhytoUseSource.Crop:
                    query += " AND PV.PhytoUse.CropCropId IN (SELECT Id FROM @Ids) ";
                    break;
                case PhytoUseSource.Target:
                    query += " AND PV.PhytoUse.TargetId IN (SELECT Id FROM @Ids) ";
                    break;
                case PhytoUseSource.PhytoUse:
                    query += " AND PV.PhytoUse.Id IN (SELECT Id FROM @Ids) ";
                    break;
                default:
                    // An unknown source returns an empty result before any connection or
                    // transaction is opened, and nothing is deleted.
                    return result;
            }

            if (filter.IsLockedOnly)
            {
                // With IsLockedOnly set, only uses whose phyto supply is locked in the same domain
                // are deleted.
                query += @" AND (PV.PhytoUse.PhytoSupplyId IN (SELECT PV.Supply.Id
                                                                              FROM PV.Supply
                                                                              WHERE PV.Supply.DomainId = PV.PhytoUse.DomainId
                                                                              AND PV.Supply.IsLocked = 1
                                                                                )
                                                                      )";
            }

            query += ";";

            // An empty id list deletes nothing and returns the empty result.
            if (ids.Count > 0)
            {
                // The scope option is derived from connect. The local connection is either the
                // caller's or a new one, and it is released in finally according to which of the
                // two it is.
                using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    Connect connectLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {

                        // Domain copies are removed first, inside the same transaction scope, and
                        // their result replaces result.
                        if (NeedUpdateLockedUserData || NeedDeleteLockedUserData)
                        {
                            result = DeleteDomainPhytoUses(ids, filter, connectLocal);
                        }

                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();

                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            // The number of affected rows is not checked, so ids that match
                            // nothing raise no error.
                            cmd.ExecuteNonQuery();
                        }

                        // The scope commits when the only violations left are UsingError ones. For
                        // example, a result that holds just a UsingError violation still commits.
                        if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            ts.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The SQL error is recorded in result and then rethrown. The scope is
                        // therefore never completed, the work rolls back, and the caller receives
                        // the exception.
                        new SqlDataExceptionHandlerPhytoUse().Analyze(ex, result);
                        throw;
                    }
                    finally
                    {
                        // This runs on success and on failure alike, so a connection opened here
                        // never outlives the call.
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Met à jour les phytos
        /// </summary>
        /// <param name="phytoUses">Les traitements à mettre à jour</param>
        /// <param name="phytoUseFilter">Filtre de récupération de données</param>
        /// <param name="connect">Connexion SQL</param>
        /// <returns>Resultat de l'action avec les défauts si nécessaire</returns>
        public BusinessResult UpdatePhytoUses(PhytoUseCollection phytoUses, PhytoUseFilter phytoUseFilter, Connect connect = null)
        {
            ParameterHelper.CheckNullParameter(phytoUses, "phytoUses");
            ParameterHelper.CheckNullParameter(phytoUseFilter, "phytoUseFilter");
            SyncSqlQueryService.CheckSyncNullParameter(phytoUseFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Sync);

            BusinessResult result = new BusinessResult();

            // All of the steps below share this session's connection and commit as a single unit.
            using (DataAccessSession<SqlDataExceptionHandlerPhytoUse> session = new DataAccessSession<SqlDataExceptionHandlerPhytoUse>(connect, result))
            {
                // Invalide les TFI liés aux usages
                if (NeedUpdateLockedUserData && phytoUses.Count > 0)
                {
                    // The TFIs are invalidated before anything is removed, and any violation
                    // merged here stops the later steps through IsSuccess.
                    result.Merge(TfiInvalidater.Execute(phytoUses, session.Connection));
                }

                if (result.IsSuccess)
                {
                    // Suppression des usages sur le local
                    if (NeedUpdateLockedUserData || NeedDeleteLockedUserData)
                    {
                        if (phytoUses.Count > 0)
                        {
                            // Domain copies of the updated uses are deleted first. The
                            // UseDataDomainContext of the caller's filter is passed on, and the
                            // returned result replaces result.
                            result = DeleteDomainPhytoUses(phytoUses.Select(phytoUse => phytoUse.Id).ToList(),
                                                       new PhytoUseFilter
                                                           {
                                                               PhytoUseSource = PhytoUseSource.PhytoUse,
                                                               FilterInfoLevels =
                                                                   phytoUseFilter.FilterInfoLevels,
                                                               UseDataDomainContext = phytoUseFilter.UseDataDomainContext,
                                                           },
                                                       (Connect)session.Connection);
                        }
                    }
                }

                // Construit l'objet de conversion des unités
                Dictionary<Guid, decimal> unitConversions = null;

                if (result.IsSuccess && phytoUseFilter.UnitConversionMode == UnitConversionMode.Application)
                {
                    // Unlike AddPhytoUses, the conversions here are read on the session's
                    // connection, after the earlier steps.
                    unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Phyto, session.Connection, result);
                }

                if (result.IsSuccess)
                {
                    // Null entries are left out of the update, and the update's result is merged
                    // into result.
                    result.Merge(UpdatePhytoUse(phytoUses.Where(p => p != null), phytoUseFilter, (Connect)session.Connection, unitConversions));

                    // Ajoute les usages locaux si besoin
                    if (NeedUpdateLockedUserData && phytoUses.Count > 0 && result.IsSuccess)
                    {
                        // After a successful update, domain copies are created again for the same
                        // ids, and their result becomes the method's result.
                        result = AddDomainPhytoUses(phytoUses.Select(phytoUse => phytoUse.Id).ToList(),
                                                        new PhytoUseFilter
                                                            {
                                                                PhytoUseSource = PhytoUseSource.PhytoUse,
                                                                FilterInfoLevels = phytoUseFilter.FilterInfoLevels
                                                            },
                                                        (Connect)session.Connection);

                    }
                }

                if (result.IsSuccess)
                {
                    // The session is completed only if every step succeeded. If any step failed,
                    // the invalidation, deletions and update all roll back.
                    session.Complete();
                }
            }

            return result;
        }
    }
}
