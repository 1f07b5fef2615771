/*
 * Pushes a batch of PhytoUse entities into PV.PhytoUse in one SQL round trip, and returns a
 * per-entity business result. The entities are loaded into a table-valued parameter and joined to
 * existing rows on Id and DomainId. The query returns the Ids it could not match. Depending on the
 * filter's info level, those Ids either become "not exist" violations or go through an existence
 * check, and the truly missing ones are inserted through AddPhytoUses on the same session
 * connection. GetPhytoUseIds is a separate read that lists every PhytoUse Id in the current
 * domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Service <see cref="PhytoDalService"/>.
    /// </summary>
    /// <remarks>
    /// <para>Supply.Phyto</para>
    /// <para>Classe Service d'accès à la base de données pour la partie métier des produits phytopharmaceutiques / fertilisants.</para>
    /// </remarks>
    public partial class PhytoDalService : SupplyDalService
    {
        #region Phyto Use

        /// <summary>
        /// Met à jour les entités de type <see cref="PhytoUse" />.
        /// </summary>
        /// <param name="phytoUses">Collection d'entités <see cref="PhytoUse" />.</param>
        /// <param name="phytoUseFilter">Filtre à appliquer lors de l'ajout des entités <see cref="PhytoUse" />.</param>
        /// <param name="connect">Connexion à la base de données.</param>
        /// <param name="unitConversions">Liste des Id unitées avec leurs facteurs de conversion.</param>
        /// <returns>Résultat de l'opération métier.</returns>
        /// <exception cref="ArgumentNullException">Levée si un des paramètres d'entrée est vide.</exception>
        // ReSharper disable once CognitiveComplexity
        private BusinessResult UpdatePhytoUse(IEnumerable<PhytoUse> phytoUses, PhytoUseFilter phytoUseFilter, Connect connect, Dictionary<Guid, decimal> unitConversions)
        {
            // All three references are dereferenced later, so a null fails immediately rather than
            // partway through the session; unitConversions is not checked here.
            ArgumentNullException.ThrowIfNull(connect);
            ArgumentNullException.ThrowIfNull(phytoUses);
            ArgumentNullException.ThrowIfNull(phytoUseFilter);

            var result = new BusinessResult();

            // Collects Ids that matched no row, from the SQL result or from the foreign-key
            // failure path; the set form keeps an Id from being reported twice.
            var phytoUseIdsNotUpdated = new HashSet<Guid>();

            // The session wraps the update and any follow-up insert; nothing is kept unless
            // Complete is reached with a successful result.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPhytoUse>(connect, result))
            {
                using (var phytoUseTable = PhytoUseTableHelper.CreateDataTable())
                {
                    // Every row is stamped with the current domain Id, so the DomainId condition
                    // in the join only matches rows of that domain.
                    PhytoUseTableHelper.AddRowsToDataTable(phytoUses, SqlQueryService.GetCurrentDomainId(), phytoUseTable, unitConversions);

                // The OUTPUT clause records which input Ids the UPDATE hit, and the trailing
                // SELECT anti-joins against it. For example, with inputs A, B, C where only A and
                // B exist in the domain, the reader yields just C.
                const string updatePhytoUseQuery = @"
 UPDATE PU
    SET PU.ZNTAquaKindId = PUtoUpdate.ZNTAquaKindId,
        PU.TreatmentKindId = PUtoUpdate.TreatmentKindId,
        PU.TargetId = PUtoUpdate.TargetId,
        PU.PhytoUseTargetId = PUtoUpdate.PhytoUseTargetId,
        PU.DenominatorUnitId = PUtoUpdate.DenominatorUnitId,
        PU.PhytoSupplyId = PUtoUpdate.PhytoSupplyId,
        PU.CropCropId = PUtoUpdate.CropCropId,
        PU.PhytoUseSupportId = PUtoUpdate.PhytoUseSupportId,
        PU.DAR = PUtoUpdate.DAR,
        PU.ApplicationMaxNumber = PUtoUpdate.ApplicationMaxNumber,
        PU.ApprovedDose = PUtoUpdate.ApprovedDose,
        PU.WithdrawalDate = PUtoUpdate.WithdrawalDate,
        PU.Cautions = PUtoUpdate.Cautions,
        PU.MinistryTargetCode = PUtoUpdate.MinistryTargetCode,
        PU.IsSplitPhyto = PUtoUpdate.IsSplitPhyto,
        PU.ZNTResidentKindId = PUtoUpdate.ZNTResidentKindId,
        PU.DVPKindId = PUtoUpdate.DVPKindId,
        PU.IsZNTResidentExempted = PUtoUpdate.IsZNTResidentExempted,
        PU.EAMUNumber = PUtoUpdate.EAMUNumber,
        PU.IsExceptionalAuthorization = PUtoUpdate.IsExceptionalAuthorization,
        PU.MinimalDose = PUtoUpdate.MinimalDose,
        PU.DomainId = PUtoUpdate.DomainId,
        PU.NationalId = PUtoUpdate.NationalId
 OUTPUT PUtoUpdate.Id INTO @UpdatedIds
 FROM PV.PhytoUse PU
 INNER JOIN @phytoUsesToUpdate PUtoUpdate ON PU.Id = PUtoUpdate.Id AND PU.DomainId = PUtoUpdate.DomainId

-- Renvoie les Ids des PhytoUses qui n'ont pas été mis à jour
SELECT PUtoUpdate.Id
FROM @phytoUsesToUpdate PUtoUpdate
LEFT JOIN @UpdatedIds updated
    ON PUtoUpdate.Id = updated.Id
WHERE updated.Id IS NULL;

";
                    using (var command = session.CreateSqlCommand(updatePhytoUseQuery))
                        {
                            command.Parameters.Clear();
                            // The table type name must match the server-side PV.PhytoUse table
                            // type column layout that PhytoUseTableHelper produces.
                            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@phytoUsesToUpdate", "PV.PhytoUseTableType", phytoUseTable));
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                            // The table variable used by OUTPUT is declared by prefixing the text
                            // after the sync context is applied, so the declaration sits at the
                            // start of the batch.
                            command.CommandText = "DECLARE @updatedIds TABLE (id UNIQUEIDENTIFIER); " + command.CommandText;

                            try
                            {
                                // Each row read is one input Id that no UPDATE touched.
                                using (var reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        phytoUseIdsNotUpdated.Add(reader.GetGuidValue("Id"));
                                    }
                                }
                            }
                            catch (PrimaryKeyException ex)
                            {
                                // Only a failure whose message names the CropCropId foreign key
                                // marks the batch as not updated; any other PrimaryKeyException
                                // leaves the set as it was.
                                if (ex.Message.Contains("FK_PhytoUse_CropCropId"))
                                {
                                    // The statement failed as a whole, so no usage of the batch was updated.
                                    foreach (PhytoUse phytoUse in phytoUses)
                                    {
                                        phytoUseIdsNotUpdated.Add(phytoUse.Id);
                                    }
                                }
                            }
                        }

                    // When every Id matched, the violation and insert branches are skipped and the
                    // method goes straight to the success check.
                    if (phytoUseIdsNotUpdated.Count > 0)
                    {
                        // Below the Full level, an unmatched Id is an error; only at Full does an
                        // unmatched Id turn into an insert candidate.
                        if (phytoUseFilter.FilterInfoLevels != FilterInfoLevels.Full)
                        {
                            foreach (Guid phytoUseId in phytoUseIdsNotUpdated)
                            {
                                // The violation is attached to the entity reference built from the
                                // input items carrying that Id.
                                result.EntitiesRef[phytoUses.Where(x => x.Id.IsEqual(phytoUseId))].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                            }
                        }
                        else
                        {
                            // RÉCUPÉRE LES PHYTOUSES DEJA PRESENTS EN BD
                            var phytoUsesNotExisting = new PhytoUseCollection(phytoUses.Where(x => phytoUseIdsNotUpdated.Contains(x.Id)));
                            // Checks which of the unmatched entities already exist in the
                            // database, so they are not inserted a second time; its violations are
                            // merged into this result.
                            BusinessResult<List<Guid>> existingPhytoUseIdsBr = GetExistingPhytoUse(phytoUsesNotExisting, phytoUseFilter, connect);

                            result.Merge(existingPhytoUseIdsBr);

                            // Removal happens only when the lookup succeeded and returned Ids; on
                            // failure the merged errors already stop the session from completing.
                            if (existingPhytoUseIdsBr.IsSuccess && !existingPhytoUseIdsBr.Value.IsNullOrEmpty())
                            {
                                // EXCLUT DE L'INSERTION LES PHYTOUSES DEJA EXISTANTS EN BD
                                phytoUsesNotExisting.RemoveAll(item => existingPhytoUseIdsBr.Value.Contains(item.Id));
                            }

                            if (phytoUsesNotExisting.Count > 0)
                            {
                                // Reuses the session's connection so the inserts run inside the
                                // same session as the update.
                                result.Merge(AddPhytoUses(phytoUsesNotExisting, phytoUseFilter, (Connect)session.Connection));
                            }
                        }
                    }

                    // Any violation from the update, the lookup or the insert leaves the session
                    // incomplete.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                return result;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Récupère la liste des Ids des entités <see cref="PhytoUse" />.
        /// </summary>
        public static BusinessResult<List<Guid>> GetPhytoUseIds()
        {
            // Value starts as an empty list, so a domain with no rows returns an empty list rather
            // than null.
            var result = new BusinessResult<List<Guid>> { Value = new List<Guid>() };
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand("SELECT Id FROM PV.PhytoUse WHERE DomainId = @DomainId"))
                {
                    // Restricts the read to the current domain, the same scoping the update
                    // applies through its table rows.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }

                // Complete is called only on success, matching the pattern used by the update
                // method.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
        #endregion
    }
}
