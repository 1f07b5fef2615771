/*
 * Data-access service that adds and deletes phyto supplies in SQL Server and keeps their uses,
 * compositions and reto flags in line. AddPhytos walks the given phytos one at a time. It copies
 * reference data into national ones, then writes the supply, the PV.Phyto row, the uses and the
 * compositions, each phyto in its own transaction. It ends with SaveReto, which upserts the reto
 * flags of every phyto that carries them. DeletePhytos hides phytos still used by actions or
 * invoice lines and deletes the rest with their uses, compositions and reto rows, all in one
 * transaction. Both methods gather violations in one shared BusinessResult that also decides
 * whether to commit.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    using Phyto = Lanlavik.PV.Common.Supply.Phyto.Phyto;
    public partial class PhytoDalService : SupplyDalService
    {
        #region Constructeurs

        /// <summary>
        /// Builds the service with the SyncConcept.Core sync concept; the other constructor lets
        /// callers pick the concept passed to the base class.
        /// </summary>
        public PhytoDalService()
            : this(SyncConcept.Core)
        {
        }

        public PhytoDalService(SyncConcept syncConcept)
            : base(syncConcept)
        {
        }

        #endregion

        private const string DeleteDomainPhytoUsesFromCropIdsQuery =
        @"DELETE PU
FROM @CropIds CIds
INNER JOIN PV.PhytoUse PU ON PU.CropCropId = CIds.Id AND PU.DomainId = @DomainId
INNER JOIN PV.Supply S ON PU.PhytoSupplyId = S.Id AND PU.DomainId = S.DomainId
WHERE S.IsLocked = 1;";

        private const string AddDomainPhytoUsesFromCropIdsQuery =
        @"INSERT INTO PV.PhytoUse (
Id,
ZNTAquaKindId,
TreatmentKindId,
DomainId,
TargetId,
PhytoUseTargetId,
PhytoUseSupportId,
DenominatorUnitId,
PhytoSupplyId,
CropCropId,
DAR,
ApplicationMaxNumber,
ApprovedDose,
WithdrawalDate,
Cautions,
MinistryTargetCode,
IsSplitPhyto,
ZNTResidentKindId,
DVPKindId,
IsZNTResidentExempted,
EAMUNumber,
IsExceptionalAuthorization,
MinimalDose,
NationalId
)
(SELECT
NEWID() AS Id,
Ref_PU.ZNTAquaKindId,
User_TK.Id,
User_S.DomainId,
User_T.Id,
Ref_PU.PhytoUseTargetId,
Ref_PU.PhytoUseSupportId,
Ref_PU.DenominatorUnitId,
User_S.Id,
CIds.Id,
Ref_PU.DAR,
Ref_PU.ApplicationMaxNumber,
Ref_PU.ApprovedDose,
Ref_PU.WithdrawalDate,
Ref_PU.Cautions,
Ref_PU.MinistryTargetCode,
Ref_PU.IsSplitPhyto,
Ref_PU.ZNTResidentKindId,
Ref_PU.DVPKindId,
Ref_PU.IsZNTResidentExempted,
Ref_PU.EAMUNumber,
Ref_PU.IsExceptionalAuthorization,
Ref_PU.MinimalDose,
Ref_PU.Id
FROM @CropIds CIds
INNER JOIN PV.Crop C ON CIds.Id = C.CropId AND C.DomainId = @DomainId
INNER JOIN PV.PhytoUse Ref_PU ON C.NationalCropId = Ref_PU.CropCropId AND Ref_PU.DomainId = @LanlavikDomainId
INNER JOIN PV.Supply User_S ON User_S.NationalSupplyId = Ref_PU.PhytoSupplyId AND User_S.DomainId = @DomainId
INNER JOIN PV.Target User_T ON User_T.NationalId = Ref_PU.TargetId AND User_T.DomainId = User_S.DomainId
LEFT OUTER JOIN PV.TreatmentKind User_TK ON User_TK.NationalTreatmentKindId = Ref_PU.TreatmentKindId AND User_TK.DomainId = User_S.DomainId
WHERE User_S.IsLocked = 1);";

        /// <summary>Ajoute des Phytos à la base de données.</summary>
        /// <param name="phytos">Liste des phytos à ajouter.</param>
        /// <param name="phytoFilter">Filtre passé en paramètre.</param>
        /// <returns>Un résultat d'action contenant la liste des contraintes d'entités violées.</returns>
        public BusinessResult AddPhytos(PhytoCollection phytos, PhytoFilter phytoFilter)
        {
            // Both arguments are checked first; the sync check is given whether the filter asks
            // for the SyncPhytoReto level.
            ParameterHelper.CheckNullParameter(phytos, "phytos");
            ParameterHelper.CheckNullParameter(phytoFilter, "phytoFilter");
            SyncSqlQueryService.CheckSyncNullParameter(phytoFilter.FilterInfoLevels == (FilterInfoLevels)PhytoInfoLevels.SyncPhytoReto);

            BusinessResult result = new BusinessResult();

            #region sql

            // Inserts the PV.Phyto row that completes a supply row created by AddSupplies, so it
            // must run after that call on the same connection.
            string sqlAddNewPhyto = "INSERT INTO PV.Phyto (PhytoId,\r\n                                                            DomainId,\r\n                                                            IsForSeedTreatment,\r\n                                                            IsForBioTreatment,\r\n                                                            LastDateForUse,\r\n                                                            OutdoorReentryDelay,\r\n                                                            IndoorReentryDelay,\r\n                                                            Url,\r\n                                                            DelayAfterApplication)\r\n                                                    VALUES (@PhytoId,\r\n                                                            @DomainId,\r\n                                                            @IsForSeedTreatment,\r\n                                                            @IsForBioTreatment,\r\n                                                            @LastDateForUse,\r\n                                                            @OutdoorReentryDelay,\r\n                                                            @IndoorReentryDelay,\r\n                                                            @Url,\r\n                                                            @DelayAfterApplication);";
            #endregion

            #region Phyto provenant du référentiel

            Phyto nationalPhyto;
            // Levels asked of the national referential so that description, compositions, uses and
            // both kinds of phrases come back in one load and can be copied below.
            PhytoInfoLevels phytoInfoLevel = PhytoInfoLevels.PhytoDescription | PhytoInfoLevels.PhytoComposition |
                                     PhytoInfoLevels.PhytoUse | PhytoInfoLevels.PhytoPhrases | PhytoInfoLevels.RiskAndSafetyPhrases;
            BusinessResult<Phyto> resPhyto;
            // One collection is reused for every phyto so that AddSupplies, which takes a
            // collection, can be called for a single supply at a time.
            SupplyCollection user_attachedSupplies = new SupplyCollection();
            foreach (Phyto phyto in phytos)
            {
                // Null entries are skipped here; SaveReto filters them out again on its own.
                if (phyto != null)
                {
                    // Only phytos of the national supply kind are filled from the referential;
                    // other kinds keep what the caller set.
                    if (phyto.SupplyDescription.SupplyKindId == (int)SupplyKinds.NationalSupply)
                    {
                        // ReferentialSupplyId.Value throws if the id is null, so a national phyto
                        // must carry its referential id.
                        resPhyto = LoadPhytoFromNationalPhyto(phyto.SupplyDescription.ReferentialSupplyId.Value, phytoFilter, phytoInfoLevel);
                        nationalPhyto = resPhyto.Value;
                        result.Merge(resPhyto);
                        // result accumulates over the whole loop, so a violation recorded for an
                        // earlier phyto also stops the copy for every later national phyto.
                        if (!result.HasViolations() && nationalPhyto != null)
                        {
                            phyto.SupplyDescription.SupplyKindId = nationalPhyto.SupplyDescription.SupplyKindId;
                            phyto.SupplyDescription.ImageId = nationalPhyto.SupplyDescription.ImageId;
                            phyto.SupplyDescription.Code = nationalPhyto.SupplyDescription.Code;
                            phyto.SupplyDescription.UnitId = nationalPhyto.SupplyDescription.UnitId;
                            phyto.PhytoDescription.IndoorReentryDelay = nationalPhyto.PhytoDescription.IndoorReentryDelay;
                            phyto.PhytoDescription.OutdoorReentryDelay = nationalPhyto.PhytoDescription.OutdoorReentryDelay;
                            phyto.PhytoDescription.IsAvailableForBioTreatment = nationalPhyto.PhytoDescription.IsAvailableForBioTreatment;
                            phyto.PhytoDescription.IsAvailableForSeedTreatment = nationalPhyto.PhytoDescription.IsAvailableForSeedTreatment;
                            phyto.PhytoDescription.LastDateForUse = nationalPhyto.PhytoDescription.LastDateForUse;
                            phyto.PhytoDescription.Url = nationalPhyto.PhytoDescription.Url;
                            // The toxicity description is assigned as the same object, while
                            // phrases, uses and compositions are appended to the caller's existing
                            // collections.
                            phyto.ToxicityDescription = nationalPhyto.ToxicityDescription;
                            if (nationalPhyto.RiskAndSafetyPhrasesDescription.RiskPhrases != null)
                            {
                                foreach (RiskPhrase risk in nationalPhyto.RiskAndSafetyPhrasesDescription.RiskPhrases)
                                {
                                    phyto.RiskAndSafetyPhrasesDescription.RiskPhrases.Add(risk);
                                }
                            }
                            if (nationalPhyto.RiskAndSafetyPhrasesDescription.SafetyPhrases != null)
                            {
                                foreach (SafetyPhrase safety in nationalPhyto.RiskAndSafetyPhrasesDescription.SafetyPhrases)
                                {
                                    phyto.RiskAndSafetyPhrasesDescription.SafetyPhrases.Add(safety);
                                }
                            }
                            if (nationalPhyto.PhytoUses != null)
                            {
                                // Each reference use becomes a user use. Its reference id moves to
                                // NationalId, it gets a fresh Guid, and it is attached to the user
                                // phyto. The objects returned by the load are changed in place.
                                foreach (PhytoUse use in nationalPhyto.PhytoUses)
                                {
                                    use.NationalId = use.Id;
                                    use.Id = Guid.NewGuid();
                                    use.PhytoId = phyto.Id;
                                    phyto.PhytoUses.Add(use);
                                }
                            }
                            if (nationalPhyto.PhytoCompositions != null)
                            {
                                foreach (PhytoComposition composition in nationalPhyto.PhytoCompositions)
                                {
                                    phyto.PhytoCompositions.Add(composition);
                                }
                            }
                        }
                    }
                    // On rajoute l'unité numérateur des usages rajoutés s'il y en a

                    if (phyto.PhytoUses.IsNotNullOrEmpty())
                    {
                        // Every use, copied or supplied by the caller, takes the phyto's supply
                        // unit as numerator unit. For a national phyto this is the unit just
                        // copied from the referential.
                        foreach (PhytoUse use in phyto.PhytoUses)
                        {
                            use.NumeratorUnitId = phyto.SupplyDescription.UnitId;
                        }
                    }


                    // The collection is emptied before adding, so AddSupplies only ever sees the
                    // current phyto.
                    user_attachedSupplies.Clear();
                    user_attachedSupplies.Add(phyto);

                    // Utilisation d'une transaction locale

                    using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                    {
                        using (Connect connect = new Connect())
                        {
                            connect.Open();
                            BusinessResult res = AddSupplies(user_attachedSupplies, connect);
                            result.Merge(res);

                            #region Création du Phyto en base

                            // IsSuccess is read on the accumulated result, not only on the
                            // AddSupplies result, so an earlier failure also skips the PV.Phyto
                            // insert.
                            if (result.IsSuccess)
                            {
                                try
                                {
                                    // Ajout du phyto en base

                                    using (var createPhytoCmd = connect.CreateSqlCommand(sqlAddNewPhyto))
                                    {
                                        createPhytoCmd.Parameters.Clear();
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", phyto.Id));
                                        // The two treatment flags are stored as integers through a
                                        // cast of the description values.
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsForSeedTreatment", (int)phyto.PhytoDescription.IsAvailableForSeedTreatment));
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsForBioTreatment", (int)phyto.PhytoDescription.IsAvailableForBioTreatment));
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateDateParameter("@LastDateForUse", phyto.PhytoDescription.LastDateForUse));
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OutdoorReentryDelay", phyto.PhytoDescription.OutdoorReentryDelay));
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IndoorReentryDelay", phyto.PhytoDescription.IndoorReentryDelay));
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Url", phyto.PhytoDescription.Url, false));
                                        createPhytoCmd.Parameters.Add(SqlQueryService.CreateIntParameter("DelayAfterApplication", phyto.PhytoDescription.DelayAfterApplication));

                                        // Applies this service's sync concept to the command
                                        // before it runs.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, createPhytoCmd);

                                        createPhytoCmd.ExecuteNonQuery();
                                    }

                                }
                                catch (SqlException ex)
                                {
                                    // The SQL error is turned into violations on result. break
                                    // then leaves the foreach, so the phytos after this one are
                                    // not added. Disposing the scope without Complete rolls back
                                    // this phyto's supply.
                                    new SqlDataExceptionHandlerPhyto().Analyze(ex, phyto, result);
                                    break;
                                }

                                if (phyto.PhytoUses.IsNotNullOrEmpty())
                                {
                                    PhytoUseFilter phytoUseFilter = new PhytoUseFilter();

                                    // Uses get the SyncPhytoUse level only when the phyto filter
                                    // asks for SyncPhytoReto; otherwise the filter's default level
                                    // is kept.
                                    if (phytoFilter.FilterInfoLevels == (FilterInfoLevels)PhytoInfoLevels.SyncPhytoReto)
                                        phytoUseFilter.FilterInfoLevels = (FilterInfoLevels)PhytoUseInfoLevels.SyncPhytoUse;

                                    phytoUseFilter.UnitConversionMode = phytoFilter.UnitConversionMode;

                                    // Uses are written on the same connection, inside this phyto's
                                    // transaction.
                                    res = AddPhytoUses(phyto.PhytoUses, phytoUseFilter, connect);
                                    result.Merge(res);

                                   
                                }

                                // Compositions are written only for unlocked supplies (IsLocked ==
                                // 0), with the supply unit passed in the filter.
                                if (phyto.SupplyDescription.IsLocked == 0 && phyto.PhytoCompositions.IsNotNullOrEmpty())
                                {
                                    PhytoCompositionFilter phytoCompositionFilter = new PhytoCompositionFilter { UnitId = phyto.SupplyDescription.UnitId};
                                    res = AddPhytoCompositions(phyto.Id, phyto.PhytoCompositions, phytoCompositionFilter, connect);                                    
                                    result.Merge(res);
                                }
                            }
                            #endregion
                        }

                        // Commits only when the accumulated result has no violations, so a
                        // violation from any earlier phyto also keeps this one from being
                        // committed.
                        if (!result.HasViolations())
                        {
                            transactionScope.Complete();
                        }
                    }
                }
            }

            #endregion

            #region Reto

            // Actualisation des données de reto en base si reto est présent

            SaveReto(phytos, null, result);

            #endregion

            // Reto flags are saved after the loop, whatever the per-phyto outcome, and result
            // carries every violation gathered along the way.
            return result;
        }

        /// <summary>
        /// Upserts one PV.PhytoReto row per phyto that has IsParallelImport or IsCommonName set. A
        /// flag that is null is written as false. For example, a phyto with IsParallelImport true
        /// and IsCommonName null gives the row (Id, domain, 1, 0). Nothing runs when no phyto has
        /// either flag.
        /// </summary>
        private static void SaveReto(IList<Phyto> phytos, Connect conn, BusinessResult br)
        {
            List<Phyto> retoPhytos = phytos.Where(x => x != null && (x.PhytoDescription.IsParallelImport != null || x.PhytoDescription.IsCommonName != null)).ToList();

            if (retoPhytos.Count == 0)
            {
                return;
            }

            #region Query

            // MERGE keyed on PhytoId and DomainId updates an existing reto row or inserts a new
            // one, so the call can be repeated for the same phyto.
            string query =
             @"MERGE INTO PV.PhytoReto AS Des
                        USING
                        (
                            SELECT @PhytoId AS PhytoId, @DomainId AS DomainId, @IsParallelImport AS IsParallelImport, @IsCommonName AS IsCommonName
                        ) AS Src
                        ON Des.PhytoId = Src.PhytoId AND Des.DomainId = Src.DomainId
                        WHEN MATCHED THEN
                                        UPDATE SET Des.IsParallelImport = Src.IsParallelImport, Des.IsCommonName = Src.IsCommonName
                        WHEN NOT MATCHED THEN
                                        INSERT (PhytoId, DomainId, IsParallelImport, IsCommonName)
                                        VALUES(Src.PhytoId, Src.DomainId, Src.IsParallelImport, Src.IsCommonName); ";

            // When locked user data must follow the referential, a second MERGE copies the same
            // flags to every locked supply, in any domain, whose NationalSupplyId is this phyto in
            // the current domain.
            if (NeedUpdateLockedUserData)
            {
                query +=
                @"
MERGE INTO PV.PhytoReto AS Des
USING
(
    select s.id as phytoid, s.DomainId, pr.IsParallelImport, pr.IsCommonName from pv.supply s
		inner join pv.Supply sr on sr.Id = s.NationalSupplyId
		left outer join pv.phytoreto pr on pr.PhytoId = s.Id and pr.DomainId = s.DomainId
		where sr.Id = @PhytoId and sr.DomainId = @DomainId and s.islocked = 1

) AS Src
ON Des.PhytoId = Src.PhytoId AND Des.DomainId = Src.DomainId
WHEN MATCHED THEN
                UPDATE SET Des.IsParallelImport = @IsParallelImport, Des.IsCommonName = @IsCommonName
WHEN NOT MATCHED THEN
                INSERT (PhytoId, DomainId, IsParallelImport, IsCommonName)
                VALUES(Src.PhytoId, Src.DomainId, @IsParallelImport, @IsCommonName);";
            }

            #endregion

            #region Execution

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (session.CreateSqlCommand(query))
                {
                    // Every filtered phyto runs the whole query text with its own parameters, so
                    // both MERGE statements run per phyto.
                    foreach (Phyto phyto in retoPhytos)
                    {
                        SqlQueryService.ExecuteNonQuery(query, session.Connection, br,
                            SqlQueryService.CreateGuidParameter("@PhytoId", phyto.Id),
                            SqlQueryService.CreateDomainIdParameter(),
                            SqlQueryService.CreateBoolParameter("@IsParallelImport", phyto.PhytoDescription.IsParallelImport.GetValueOrDefault()),
                            SqlQueryService.CreateBoolParameter("@IsCommonName", phyto.PhytoDescription.IsCommonName.GetValueOrDefault())
                        );
                    }

                    // br is the caller's result, so any violation already in it, including ones
                    // from AddPhytos, keeps the reto changes from being committed.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            #endregion
        }

        /// <summary>Suppression des phytos.</summary>
        /// <param name="phytoIds">Identifiants des phytos à supprimer.</param>
        /// <param name="phytoFilter">Filtre</param>
        /// <returns>Résultat de l'action de suppression.</returns>
        public BusinessResult DeletePhytos(List<Guid> phytoIds, PhytoFilter phytoFilter)
        {
            // An empty id list returns an empty result before any transaction or connection is
            // opened.
            ParameterHelper.CheckNullParameter(phytoIds, "phytoIds");
            ParameterHelper.CheckNullParameter(phytoFilter, "phytoFilter");
            SyncSqlQueryService.CheckSyncNullParameter(phytoFilter.FilterInfoLevels == (FilterInfoLevels)PhytoInfoLevels.SyncPhytoReto);
            BusinessResult result = new BusinessResult();
            if (!phytoIds.Any())
                return result;
            #region Requêtes
            #region Query vérification de non utilisation

            // Gathers the given ids that are referenced by action supports, supply invoice lines
            // or harvest invoice destinations in the domain. UNION already removes duplicate ids.
            string queryIsUsed =
@"
SELECT SupplyId
FROM PV.ActionSupport_Supply
WHERE PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @phytoIds)
    AND PV.ActionSupport_Supply.DomainId = @DomainId

UNION

-- Vérification de la non utilisation dans les lignes de factures
SELECT PV.ItemSupplyEntry.SupplyId
FROM PV.ItemSupplyEntry
WHERE PV.ItemSupplyEntry.SupplyId IN (SELECT Id FROM @phytoIds)
    AND PV.ItemSupplyEntry.DomainId = @DomainId

UNION

SELECT PV.HarvestInvoiceLineDestination.SupplyId
FROM PV.HarvestInvoiceLineDestination
WHERE PV.HarvestInvoiceLineDestination.DomainId = @DomainId
    AND PV.HarvestInvoiceLineDestination.SupplyId IN (SELECT Id FROM @phytoIds)
;";

            #endregion
            #region Query masquage des phytos utilisés

            // A used phyto is not deleted; its supply row is only made invisible.
            string queryUsedPhytoUs = "UPDATE PV.Supply\r\n                                                                SET PV.Supply.IsVisible = 0\r\n                                                                WHERE PV.Supply.Id IN (SELECT id FROM @usedPhytos)\r\n                                                                AND PV.Supply.DomainId = @DomainId;";

            #endregion

            #region Query pour récupérer la liste des phytos à supprimer

            // Keeps only ids that have both a PV.Supply and a PV.Phyto row in the domain, so ids
            // of other supply kinds or unknown ids are never deleted here.
            string queryUnusedPhytos =
              @"SELECT PV.Supply.Id
                                                  FROM PV.Supply INNER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id
                                                  WHERE (PV.Supply.Id in (SELECT Id FROM @phytoIds))
                                                  AND (PV.Supply.DomainId = @DomainId);";
            #endregion

            #region Suppression des phytoRetos non utilisés

            // Removes the reto rows of the phytos about to be deleted.
            string queryRetoUnused =
@"DELETE PR FROM PV.PhytoReto AS PR WHERE PR.PhytoId IN (SELECT id FROM @unusedPhytos) AND PR.DomainId = @DomainId;";

            #endregion

            #region Query suppression des phytos non utilisés
            // Deletes the PV.Phyto rows of unused phytos; their supply rows are removed afterwards
            // by DeleteSupplies.
            string queryUnusedPhyto = "DELETE Phyto\r\n                                                     FROM PV.Phyto\r\n                                                     WHERE\r\n                                                        PV.Phyto.PhytoId IN (SELECT id FROM @unusedPhytos)\r\n                                                        AND PV.Phyto.DomainId = @DomainId;";
            #endregion
            #endregion
            // One transaction covers the whole deletion; any path that leaves the scope without
            // Complete rolls everything back.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        List<Guid> usedPhytos = new List<Guid>();
                        List<Guid> unusedPhytos = new List<Guid>();

                        // Util à la gestion des violations
                        BusinessResult res;

                        #region Vérification de l'utilisation du Phyto dans des actions, se servant ou dans des lignes de factures !
                        using (var queryIsUsedCmd = connect.CreateSqlCommand(queryIsUsed))
                        {
                            queryIsUsedCmd.Parameters.Clear();
                            queryIsUsedCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            queryIsUsedCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@phytoIds",
                                phytoIds));
                            using (SqlDataReader res2 = queryIsUsedCmd.ExecuteReader())
                            {
                                while (res2.Read())
                                {
                                    Guid phytoId = SqlQueryService.GetGuidFromDataReader(res2, "SupplyId");
                                    Phyto phyto = new Phyto { Id = phytoId };
                                    // Each use adds a Warning-level UsingError on the phyto. This
                                    // does not block the commit, because later checks ignore
                                    // UsingError.
                                    result.EntitiesRef[phyto].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError,
                                        BusinessViolationLevel.Warning);
                                    // Guards against adding the same id twice to the list of used
                                    // phytos.
                                    if (!usedPhytos.Contains(phytoId))
                                    {
                                        usedPhytos.Add(phytoId);
                                    }
                                }
                            }
                        }
                        #endregion

                        // Used phytos are locked one by one before being hidden.
                        if (usedPhytos.Count > 0)
                        {
                            // Verrou niveau entity au phyto.

                            foreach (Guid phytoId in usedPhytos)
                            {
                                res = new BusinessResult();
                                SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Phyto", new List<TableKeyColumn> { new TableKeyColumn { Name = "PhytoId", Value = phytoId.ToString() } }, connect, res);
                                result.Merge(res);
                                // An Error-level violation returns at once. The scope is disposed
                                // without Complete, so nothing done in this call is kept.
                                if (result.HasViolations(BusinessViolationLevel.Error))
                                {
                                    //Impossible de verrouiller le phyto => on annule la suppression
                                    return result;
                                }
                            }

                            #region Mise à jour à IsVisible = false  de la ligne dans Supply

                            // Sets IsVisible = 0 on the supply rows of the used phytos, in the
                            // same transaction as the deletions.
                            using (var queryUsedPhyto = connect.CreateSqlCommand(queryUsedPhytoUs))
                            {
                                queryUsedPhyto.Parameters.Clear();
                                queryUsedPhyto.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedPhytos",
                                    usedPhytos));
                                queryUsedPhyto.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                queryUsedPhyto.ExecuteNonQuery();
                            }

                            #endregion
                        }

                        #region Localisation des phyto inutilisés

                        using (var queryUnusedPhytoCmd = connect.CreateSqlCommand(queryUnusedPhytos))
                        {
                            queryUnusedPhytoCmd.Parameters.Clear();
                            queryUnusedPhytoCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@phytoIds",
                                phytoIds));
                            queryUnusedPhytoCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            using (SqlDataReader res2 = queryUnusedPhytoCmd.ExecuteReader())
                            {
                                while (res2.Read())
                                {
                                    Guid phytoId = SqlQueryService.GetGuidFromDataReader(res2, "Id");
                                    // Used ids are excluded. For example, with ids {A, B, C} where
                                    // A appears on an invoice line and C has no PV.Phyto row, only
                                    // B ends up in unusedPhytos.
                                    if (!usedPhytos.Contains(phytoId))
                                    {
                                        unusedPhytos.Add(phytoId);
                                    }
                                }
                            }
                        }

                        if (unusedPhytos.Count > 0)
                        {
                            // on pose le verrou entité pour les phytos non utilisés.
                            res = LockPhytosPages(connect, unusedPhytos);
                            result.Merge(res);
                        }
                        #endregion

                        // Suppresion des liens phytos national - usages - composition (Depuis le référentiel)
                        if (unusedPhytos.Count > 0)
                            {

                                //Suppression des phytoUse liés

                                // pour les phytouses liés à un phyto amené à être supprimé
                                // on force le verrou du phytoUse quelque soit l'état du flag islocked
                                // car on va violer la contrainte de référence du trigger encore existant pour Stock ou ActionSupport_PhytoUse
                                // si on ne le supprime pas

                                res = this.DeletePhytoUses(unusedPhytos, new PhytoUseFilter { PhytoUseSource = PhytoUseSource.FromPhyto, DataKinds = DataKinds.UserData, IsLockedOnly = false, FilterInfoLevels = phytoFilter.FilterInfoLevels}, connect);
                                // IsLockedOnly = false removes every use of the phytos being
                                // deleted, locked or not, as the comment above explains.
                                result.Merge(res);

                                // Le verrou du phytoUse pose des problèmes de violations plus haut.
                                // Ils vont donc être supprimés directement en base.

                                DeletePhytoCompositions(null, new PhytoCompositionFilter { PhytoIds = unusedPhytos }, connect);

                            // Suppression des phytoreto si nécessaire
                                SqlQueryService.ExecuteNonQuery(queryRetoUnused, connect, result,
                                                SqlQueryService.CreateDomainIdParameter(),
                                                SqlQueryService.CreateGuidTableParameter("@unusedPhytos", unusedPhytos));

                            // Si le phyto n'a plus besoin d'être en base, après avoir supprimé ses liens phytos - usages - compositions, alors on le supprime
                            if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                            {
                                using (var query = connect.CreateSqlCommand(queryUnusedPhyto))
                                {
                                    query.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    query.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedPhytos",
                                        unusedPhytos));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, query);
                                    query.ExecuteNonQuery();
                                }

                                // Checked again after the PV.Phyto delete, before the supply rows
                                // are removed through DeleteSupplies.
                                if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                                {
                                    res = DeleteSupplies(unusedPhytos, connect);
                                    result.Merge(res);
                                }
                            }
                        }

                    }


                    // Commits when the only violations left are UsingError warnings on used
                    // phytos; in that case result still carries those warnings back to the caller.
                    if (result.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // A SQL error is turned into violations. The scope is left without Complete,
                    // so all hiding and deletions are rolled back.
                    new SqlDataExceptionHandlerPhyto().Analyze(ex, result);
                }
            }

            return result;
        }
    }
}
