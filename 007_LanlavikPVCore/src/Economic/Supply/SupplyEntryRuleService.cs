/*
 * Validates a batch of supply entries against business rules, collecting errors and warnings in a
 * BusinessResult rather than throwing. CheckSupplyEntry drives the batch: it checks each stored
 * header against its farm group, drops the entries that fail from the header-versus-line group
 * check, then runs the supplier-kind, third-availability and purchase-farm checks on the full list
 * over one connection, which it closes at the end. The farm-group lookups go through
 * ThirdDalService.GetFarmGroupIds, which returns dictionaries keyed by farm or product id.
 * CheckSupplyInvoiceAlreadyExists is separate: it looks for another stored entry that matches a
 * header's date, farm, harvest year, kind, third, description and amount.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Règles métier des saisies d'approvisionnements
    /// </summary>
    public static class SupplyEntryRuleService
    {
        #region Méthodes publiques

        /// <summary>
        /// Vérifier le règles et contrôler les exploitations
        /// </summary>
        /// <param name="supplyEntries">Liste des saisies</param>
        /// <param name="businessResult">Conteneur de résultats</param>
        /// <param name="connect">Connexion à la base</param>
        public static void CheckSupplyEntry(SupplyEntryCollection supplyEntries, BusinessResult businessResult, ConnectBase connect = null)
        {
            // The connection from GetConnectLocal is shared by every database-backed check below
            // and is closed only after the last one, so any check added to this method must come
            // before the Close call.
            connect = DalHelper.GetConnectLocal((Progiciel.Data.Connect)connect);

            #region Gestion des exploitations

            // Vérification de la cohérence du code groupe d'exploitation entre l'entête et les lignes
            BusinessResult<HashSet<Guid>> farmGroupIdBr = CheckFarmGroupIdChanged(supplyEntries, connect);
            // Errors from the stored-header check go into the caller's result, while its Value
            // still holds the ids of the failing entries for the filter below.
            businessResult.Merge(farmGroupIdBr);
            // By default the line check gets the full list; it is narrowed only when some headers
            // failed.
            SupplyEntryCollection supplyEntriesCheckFarmGroup = supplyEntries;
            // Retrait des saisies qui soit pas de cohérence d'exploitation
            if (farmGroupIdBr.Value?.Count > 0)
            {
                // Entries whose stored farm group differs from their current farm's group are left
                // out here, so they are not reported a second time by the line-level check.
                supplyEntriesCheckFarmGroup = new SupplyEntryCollection(supplyEntries.Where(item => !farmGroupIdBr.Value.Contains(item.Id)));
            }
            // Conservation pour le contrôle de la cohérence
            businessResult.Merge(CheckSuppliesFarmGroupId(supplyEntriesCheckFarmGroup));
            #endregion

            // This check and the two after it receive the unfiltered supplyEntries, so entries
            // rejected above are still checked for their third and purchase farm.
            businessResult.Merge(CheckIsSupplierThirdKind(supplyEntries, connect));

            businessResult.Merge(CheckIsAvailableThird(supplyEntries, connect));

            businessResult.Merge(CheckPurchaseFarm(supplyEntries, connect));


            // Closed here because every check above uses this connection. An exception from any
            // check would skip this call.
            connect.Close();
        }

        /// <summary>
        /// Contrôle de la cohérence des produits associés et des exploitations parentes
        /// </summary>
        /// <param name="supplyEntries">Liste des saisies</param>
        /// <returns>Conteneur de résultats avec saisies en erreur de cohérence</returns>
        public static BusinessResult<HashSet<SupplyEntry>> CheckSuppliesFarmGroupId(SupplyEntryCollection supplyEntries)
        {
            // Value is created up front, so callers always get a set, empty when there is nothing
            // to report.
            var businessResult = new BusinessResult<HashSet<SupplyEntry>>();
            businessResult.Value = new HashSet<SupplyEntry>();
            // Suppression des saisies d'entête qui n'ont pas de lignes d'approvisionnements, elles ne sont pas en erreurs
            List<SupplyEntry> cleanSupplyEntries = supplyEntries.Where(item => item.ItemSupplyEntries != null && item.ItemSupplyEntries.Any()).ToList();
            // With no entry holding lines, the method returns before any database lookup.
            if (cleanSupplyEntries.IsNullOrEmpty())
            {
                return businessResult;
            }

            // Farm groups are looked up for the farm of every entry, including those without
            // lines, and with a null connection argument.
            Dictionary<Guid, Guid> farmGroupIds = ThirdDalService.GetFarmGroupIds(supplyEntries.Select(item => item.SupplyEntryDescription.FarmId).ToList(), "PV.Farm",
                    nameof(Entities.Farm.FarmId), false, null, businessResult);

            // Récupération des supplyIds
            var supplyIds = cleanSupplyEntries.SelectMany(item => item.ItemSupplyEntries).Select(item => item.SupplyId).Distinct().ToList();

            // Maps each distinct product id to the farm group of its fertilizer, seed or
            // other-supply record.
            Dictionary<Guid, Guid> dicSupplyFarmGroupIds = GetDicSupplyFarmGroup(businessResult, supplyIds);

            // Only entries that have lines are compared. An entry with three mismatching lines
            // gets three errors but appears once in Value, because Value is a set.
            foreach (SupplyEntry supplyEntry in cleanSupplyEntries)
            {
                // When the header farm has no group entry, TryGetValue leaves headerFarmId at the
                // default Guid. The emptiness test below then skips the whole entry.
                farmGroupIds.TryGetValue(supplyEntry.SupplyEntryDescription.FarmId, out Guid headerFarmId);
                if (headerFarmId.IsNullOrEmpty())
                {
                    // Without a header group there is nothing to compare the lines against.
                    continue;
                }

                foreach (ItemSupplyEntry item in supplyEntry.ItemSupplyEntries)
                {

                    // A product found in none of the three tables leaves itemSupplyFarmId at its
                    // default and is skipped, like a product whose group matches the header.
                    dicSupplyFarmGroupIds.TryGetValue(item.SupplyId, out Guid itemSupplyFarmId);

                    if (itemSupplyFarmId.IsNullOrEmpty() || headerFarmId == itemSupplyFarmId)
                    {
                        continue;
                    }
                    // Reached only when both groups are known and differ. For example, header
                    // group A and product group B add this entry and one error for this line.
                    businessResult.Value.Add(supplyEntry);
                    // The index is captured into a local, so the error expression points at this
                    // exact line of the collection.
                    int itemIndex = supplyEntry.ItemSupplyEntries.IndexOf(item);
                    businessResult.AddError(() => supplyEntry.ItemSupplyEntries[itemIndex].SupplyId,
                        BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Supply.Message.SupplyEntryConsistencyError");
                }
            }

            // Value lists the entries with at least one line whose product belongs to another farm
            // group.
            return businessResult;


        }

        /// <summary>
        /// Récupération des produits et leurs exploitations de rattachements
        /// </summary>
        /// <param name="businessResult">Conteneur de résultats</param>
        /// <param name="supplyIds">Liste des produits</param>
        /// <returns>Un dictionnaire de produit en description avec les exploitations de rattachements</returns>
        private static Dictionary<Guid, Guid> GetDicSupplyFarmGroup(BusinessResult businessResult, List<Guid> supplyIds)
        {
            // Starts from the fertilizer lookup and then adds the seed and other-supply results
            // into the same dictionary.
            var dicSupplyFarmGroup = ThirdDalService.GetFarmGroupIds(supplyIds, "PV.Fertilizer",
                       "FertilizerId", false, null, businessResult);

            // Same lookup against the seed table, keyed by SeedId.
            var dicSuppliesSeedFarmGroup = ThirdDalService.GetFarmGroupIds(supplyIds, "PV.Seed",
                "SeedId", false, null, businessResult);
            foreach (var item in dicSuppliesSeedFarmGroup)
            {
                // Dictionary.Add throws ArgumentException on a key that is already present, so
                // each supply id is expected to be in only one of the three tables.
                dicSupplyFarmGroup.Add(item.Key, item.Value);
            }

            // Third source, the other-supply table keyed by SupplyId, merged the same way.
            var dicSupplyFarmGroup2 = ThirdDalService.GetFarmGroupIds(supplyIds, "PV.OtherSupply",
                       "SupplyId", false, null, businessResult);
            foreach (var item in dicSupplyFarmGroup2)
            {
                dicSupplyFarmGroup.Add(item.Key, item.Value);
            }

            // Products missing from all three tables are absent from the result, and callers treat
            // a missing key as no group.
            return dicSupplyFarmGroup;
        }


        /// <summary>
        /// Vérifier que la cohérence des code Groupe d'exploitation n'a pas changé entre l'entête d'origine et les lignes de saisie
        /// </summary>
        /// <param name="supplyEntries">Entête d'approvisionnement</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns>Conteneur de résultats avec saisies en erreur de cohérence</returns>
        public static BusinessResult<HashSet<Guid>> CheckFarmGroupIdChanged(SupplyEntryCollection supplyEntries, ConnectBase connect)
        {
            // The result Value collects the ids of entries whose stored farm group conflicts with
            // the farm now on the header.
            var businessResult = new BusinessResult<HashSet<Guid>>();
            businessResult.Value = new HashSet<Guid>();
            // Returns 1 when the stored entry with this id, in the current domain, is linked to a
            // farm whose FarmGroupId differs from that of @FarmId. An entry not yet stored matches
            // no row, so the query returns 0.
            const string SQL_CHECK_SUPPLY_ENTRY =
                @"IF EXISTS (SELECT PV.SupplyEntry.Id
                                                                FROM PV.SupplyEntry INNER JOIN PV.Farm ON PV.SupplyEntry.FarmId = PV.Farm.FarmId
                                                                WHERE PV.SupplyEntry.DomainId = @DomainId
                                                                        AND PV.SupplyEntry.Id = @SupplyEntryId 
                                                                        AND PV.Farm.FarmGroupId <> (SELECT PV.Farm.FarmGroupId 
                                                                                                        FROM PV.Farm 
                                                                                                        WHERE PV.Farm.FarmId = @FarmId))
                                                                SELECT 1
                                                            ELSE
                                                                SELECT 0;";

            // One session covers the whole loop, and its work is completed only when no error was
            // recorded.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, businessResult))
            {
                // One query per entry, so the number of database round trips grows with the batch
                // size.
                foreach (SupplyEntry supplyEntry in supplyEntries)
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(SQL_CHECK_SUPPLY_ENTRY))
                    {
                        // Clearing the parameters has no effect on a freshly created command, but
                        // it keeps each execution to exactly these three parameters.
                        command.Parameters.Clear();
                        // The domain parameter restricts the lookup to the current domain's rows.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyEntryId", supplyEntry.Id));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", supplyEntry.SupplyEntryDescription.FarmId));
                        // A scalar of 1 means the stored header's farm group differs from the
                        // group of the farm now on the header.
                        if ((int?)command.ExecuteScalar().CommandResultAsInt > 0)
                        {
                            // The message key depends on the entry kind: inventory result entries
                            // get the inventory-specific wording.
                            businessResult.AddError(() => supplyEntry.SupplyEntryDescription.FarmId,
                                BusinessErrorKindsPV.FieldRef.Consistency, supplyEntry.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryRef.SupplyEntryKinds.InventoryResultEntry
                                ? "Core.Economic.Supply.Inventory.Message.SupplyEntryFarmGroupConsistencyError"
                                : "Core.Economic.Supply.Message.SupplyEntryFarmGroupConsistencyError");
                            // The id is recorded so that CheckSupplyEntry can exclude this entry
                            // from the line-level check.
                            businessResult.Value.Add(supplyEntry.Id);
                        }
                    }
                }
                // If any conflict was added as an error, IsSuccess is false, so the session is
                // disposed without Complete.
                if (businessResult.IsSuccess)
                {
                    // Complete marks the session's work as successful before disposal.
                    session.Complete();
                }

            }

            // Both the errors and Value are returned, and the caller merges the errors and uses
            // the ids.
            return businessResult;
        }

        /// <summary>
        /// Vérifier les tiers de type Fournisseur
        /// </summary>
        /// <param name="supplyEntries">liste des entrée d'approvisionnements</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns>Conteneur de résultats</returns>
        public static BusinessResult CheckIsSupplierThirdKind(SupplyEntryCollection supplyEntries, ConnectBase connect)
        {
            // Only entries with a third, and not of the inventory result kind, are checked.
            var businessResult = new BusinessResult();
            foreach (SupplyEntry supplyEntry in new SupplyEntryCollection(supplyEntries.Where(item => !item.SupplyEntryDescription.ThirdId.IsNullOrEmpty()
                                                                                                        && item.SupplyEntryDescription.SupplyEntryKind != (int)SupplyEntryRef.SupplyEntryKinds.InventoryResultEntry)))
            {
                // The (Guid) cast relies on the filter above having removed entries without a
                // ThirdId. Third kinds are loaded once per entry, even when several entries share
                // the same third.
                if (!ThirdDalService.LoadThirdKinds((Guid)supplyEntry.SupplyEntryDescription.ThirdId, businessResult, (Progiciel.Data.Connect)connect).IsSupplier)
                {
                    // A third that exists but is not a supplier is reported with the same
                    // not-exist message that CheckIsAvailableThird uses.
                    businessResult.AddError(() => supplyEntry.SupplyEntryDescription.ThirdId,
                         BusinessErrorKindsPV.FieldRef.Consistency, "Common.Message.ErrorUsedEntityNotExist");
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Vérifier si le tiers est rattaché à l'exploitation
        /// </summary>
        /// <param name="supplyEntries">liste des entrée d'approvisionnements</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns>Conteneur de résultats</returns>
        public static BusinessResult CheckIsAvailableThird(SupplyEntryCollection supplyEntries, ConnectBase connect)
        {
            // Uses the same filter as CheckIsSupplierThirdKind: entries with a third that are not
            // inventory results.
            var businessResult = new BusinessResult();
            var fillableSupplyEntries = new SupplyEntryCollection(supplyEntries.Where(item => !item.SupplyEntryDescription.ThirdId.IsNullOrEmpty()
                                                                && item.SupplyEntryDescription.SupplyEntryKind != (int)SupplyEntryRef.SupplyEntryKinds.InventoryResultEntry));
            // Returns before any database call when no entry qualifies.
            if (fillableSupplyEntries.IsNullOrEmpty())
            {
                return businessResult;
            }
            // Constitution des id tiers et des code Groups : le tiers doit être rattaché à l'exploitation
            Dictionary<Guid, Guid> farmGroupIds = ThirdDalService.GetFarmGroupIds(supplyEntries.Select(item => item.SupplyEntryDescription.FarmId).ToList(), "PV.Farm",
                    nameof(Entities.Farm.FarmId), false, (Progiciel.Data.Connect)connect, businessResult);

            // If the farm lookup recorded violations or found no groups, the method stops without
            // checking any third.
            if (businessResult.HasViolations() || farmGroupIds.IsNullOrEmpty())
            {
                return businessResult;
            }
            // One rule service instance is reused for every entry in the loop.
            var thirdRuleService = new ThirdRuleService<Common.Third.Third>();
            foreach (var supplyEntry in fillableSupplyEntries)
            {
                // A farm missing from the dictionary leaves farmGroupId at the default Guid, which
                // is still passed to the availability check.
                farmGroupIds.TryGetValue(supplyEntry.SupplyEntryDescription.FarmId, out Guid farmGroupId);
                BusinessResult<bool> bw = thirdRuleService.IsAvailableThird((Guid)supplyEntry.SupplyEntryDescription.ThirdId, farmGroupId);
                businessResult.Merge(bw);
                // The not-attached error is added only when the lookup itself reported no
                // violations and answered false, so a failed lookup is not reported twice.
                if (!bw.HasViolations() && !bw.Value)
                {
                    businessResult.AddError(() => supplyEntry.SupplyEntryDescription.ThirdId,
                         BusinessErrorKindsPV.FieldRef.Consistency, "Common.Message.ErrorUsedEntityNotExist");
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Vérifier l'information de l'exploitation acheteuse pour chaque saisie
        /// </summary>
        /// <param name="supplyEntries">liste des entrée d'approvisionnements</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns>Conteneur de résultats</returns>
        public static BusinessResult CheckPurchaseFarm(SupplyEntryCollection supplyEntries, ConnectBase connect)
        {
            // Farms are loaded once for the distinct farm ids, and each entry then looks up its
            // farm in memory.
            var businessResult = new BusinessResult();
            var farmLoader = new Engine.Economic.Utility.FarmLoader(businessResult, connect);
            Engine.Economic.Utility.Farms farms = farmLoader.GetFarms(supplyEntries.Select(item => item.SupplyEntryDescription.FarmId).Distinct().ToList());
            foreach (SupplyEntry supplyEntry in supplyEntries)
            {
                Engine.Economic.Utility.Farm farm = farms.Get(supplyEntry.SupplyEntryDescription.FarmId);
                // The per-entry overload writes directly into this shared result.
                CheckPurchaseFarm(supplyEntry, farm, businessResult);
            }
            return businessResult;
        }

        /// <summary>
        /// Vérifier l'information de l'exploitation acheteuse selon la règle de substitution 
        /// </summary>
        /// <param name="entry">entrée d'approvisionnement</param>
        /// <param name="farm">Exploitation</param>
        /// <param name="businessResult">Conteneur de résultats</param>
        public static void CheckPurchaseFarm(SupplyEntry entry, Engine.Economic.Utility.Farm farm, BusinessResult businessResult)
        {
            // Does nothing when the farm is unknown, has no purchase farm, or the entry has no
            // description.
            if (farm?.PurchaseFarm == null || entry?.SupplyEntryDescription == null)
            {
                return;
            }
            // A missing entry date counts as attached. Otherwise, whether the date falls within
            // the attachment period is decided by IsFarmRattachedDate against the farm's
            // RattachementDate.
            if (entry.SupplyEntryDescription.EntryDate == null || Engine.Economic.Utility.Farm.IsFarmRattachedDate(entry.SupplyEntryDescription.EntryDate.Value, farm.RattachementDate))
            {
                // For an inventory result the purchase farm blocks the entry with an error, while
                // other kinds only get a warning. Both messages take the purchase farm's name as
                // an argument.
                if (entry.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryRef.SupplyEntryKinds.InventoryResultEntry)
                {
                    businessResult.AddError(() => entry.SupplyEntryDescription.FarmId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Supply.Inventory.Message.PurchaseFarmInventory", farm.PurchaseFarm.Name);
                }
                else
                {
                    businessResult.AddWarning(() => entry.SupplyEntryDescription.FarmId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.Economic.Supply.Message.PurchaseFarmInvoice", farm.PurchaseFarm.Name);
                }
            }
        }

        /// <summary>
        /// Vérifier s'il existe déjà une facture correspondant aux informations de l'entête de facture passée en paramètre
        /// </summary>
        /// <param name="supplyEntry">informations d'entête</param>
        /// <param name="connect">Informations de connexion</param>
        /// <returns>Conteneur de résultats</returns>
        public static BusinessResult<bool> CheckSupplyInvoiceAlreadyExists(SupplyEntry supplyEntry, ConnectBase connect = null)
        {
            // Value is true when another stored entry matches this header; it stays false when
            // nothing matches.
            var businessResult = new BusinessResult<bool>();
            // Groups stored entries with the same domain, date, farm, harvest year and kind, and
            // computes each entry's net as the sum of quantity times price minus discount. An
            // entry with no lines yields a single row of nulls from the LEFT JOIN, and IsNull
            // turns that into a NetAmount of 0.
            const string SQL_EXISTING_SUPPLIES_INVOICE =
                @"
    SELECT SE.Id, SE.ThirdId, SE.Description, SUM(IsNull(ISE.Quantity * ISE.Price, 0) - IsNull(ISE.DiscountAmount, 0)) AS NetAmount
FROM PV.SupplyEntry SE
LEFT OUTER JOIN PV.ItemSupplyEntry ISE ON (SE.Id = ISE.SupplyEntryId AND SE.DomainId = ISE.DomainId)
WHERE SE.DomainId = @DomainId
AND SE.EntryDate = @EntryDate
AND SE.FarmId = @FarmId
AND SE.HarvestYearId = @HarvestYearId
AND SE.SupplyEntryKindId = @SupplyEntryKindId
GROUP BY SE.Id, SE.ThirdId, SE.Description;";

            bool result = false;
            Guid supplyEntryId;
            string supplyEntryDescription;
            decimal? supplyEntryNetAmount;
            Guid? supplyEntryThirdId;
            // The header amount to compare is the gross minus the discount. For example, gross 56
            // and discount 4 give 52, and a null gross stays null.
            var supplyEntryGrossAmount = supplyEntry.SupplyEntryDescription.GrossAmount;
            if (supplyEntry.SupplyEntryDescription.DiscountAmount != null)
            {
                supplyEntryGrossAmount = supplyEntryGrossAmount - supplyEntry.SupplyEntryDescription.DiscountAmount;
            }


            using (var session = new DataAccessSession<SqlDataExceptionHandlerSupplyEntry>(connect, businessResult))
            {

                using (var command = session.CreateSqlCommand(SQL_EXISTING_SUPPLIES_INVOICE))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", supplyEntry.SupplyEntryDescription.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", supplyEntry.SupplyEntryDescription.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EntryDate", supplyEntry.SupplyEntryDescription.EntryDate));
                    // The kind is passed both as a query filter and, below, to decide whether
                    // amounts are negated for credit notes.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyEntryKindId", (int)supplyEntry.SupplyEntryDescription.SupplyEntryKind));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Reading stops at the first match, because result then becomes true.
                        while (!result && reader.Read())
                        {

                            supplyEntryThirdId = reader.GetNullableValue<Guid>("ThirdId");
                            supplyEntryDescription = reader.GetStringValue("Description");
                            supplyEntryNetAmount = reader.GetNullableValue<decimal>("NetAmount");
                            if (supplyEntry.SupplyEntryDescription.SupplyEntryKind == (int)SupplyEntryRef.SupplyEntryKinds.CreditNoteEntry)
                            {
                                // The stored credit-note net is negated before it is compared with
                                // the header amount.
                                supplyEntryNetAmount = -supplyEntryNetAmount;
                            }

                            supplyEntryId = reader.GetGuidValue(nameof(SupplyEntry.Id));
                            if (supplyEntryThirdId.IsEqual(supplyEntry.SupplyEntryDescription.ThirdId) && supplyEntryDescription.EqualsIgnoreCase(supplyEntry.SupplyEntryDescription.Description) &&
                                ((supplyEntryNetAmount == null || supplyEntryNetAmount == 0) && supplyEntryGrossAmount == null || supplyEntryNetAmount == supplyEntryGrossAmount))
                            {
                                // The entry's own stored row is not a duplicate, so a matching row
                                // with the same id is ignored.
                                if (!object.Equals(supplyEntryId, supplyEntry.Id))
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            // Value is set once, after reading ends.
            businessResult.Value = result;
            return businessResult;
        }
        #endregion Méthodes publiques
    }
}
