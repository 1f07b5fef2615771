/*
 * Validates transfer invoices against database data and collects errors and warnings into a
 * BusinessResult. Check runs the farm group checks and then the purchase farm checks, merging both
 * results. The farm group checks query, per invoice, whether the source and destination farms
 * share a farm group. Only if every invoice passes does it compare each supply's farm group with
 * the source farm's group. The purchase farm checks load the purchase farm of every involved farm
 * and flag transfers between farms tied to purchase farms. Every query opens its own
 * DataAccessSession and is restricted to the current domain id.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    public static class TransferInvoiceRuleService
    {
        public static BusinessResult Check(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> transferInvoices)
        {
            BusinessResult businessResult = new BusinessResult();

            // Farm group results do not stop the purchase farm check, so both sets of messages can
            // come back together.
            businessResult.Merge(CheckFarmGroups(transferInvoices));

            businessResult.Merge(CheckPurchaseFarm(transferInvoices));

            return businessResult;
        }

        /// <summary>
        /// Public on its own, and also called from CheckFarmGroups once the farm pairs have passed.
        /// </summary>
        public static BusinessResult CheckFarmGroupSupplies(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> transferInvoices)
        {
            BusinessResult businessResult = new BusinessResult();

            // The null-conditional makes an invoice with a null item list compare null > 0, which
            // is false, so it is skipped like an empty one. The query is deferred and is
            // re-evaluated at each use below.
            var transferInvoicesWithTransferInvoiceItems = transferInvoices.Where(item => item.TransferInvoiceItems?.Count > 0);
            if (transferInvoicesWithTransferInvoiceItems.Any())
            {
                // Source farms are taken from all invoices, which covers every invoice iterated
                // later.
                var farmIds = transferInvoices.Select(item => item.SourceFarmId).Distinct();
                var supplyIds = transferInvoicesWithTransferInvoiceItems.SelectMany(item => item.TransferInvoiceItems).Select(item => item.SupplyId).Distinct();

                if (supplyIds.Any())
                {
                    // Both dictionaries are pre-filled with Guid.Empty, so every id looked up
                    // below is already a key and the indexers cannot throw. A supply the query
                    // does not return stays Guid.Empty and is skipped. A farm it does not return
                    // stays Guid.Empty, so any supply with a non-empty group mismatches it.
                    var farmGroupIdsDic = farmIds.ToDictionary(item => item, item => Guid.Empty);
                    var supplyIdsDic = supplyIds.ToDictionary(item => item, item => (Guid?)Guid.Empty);

                    FillFarmGroupDictionary(businessResult, farmIds, farmGroupIdsDic);
                    FillSupplyFarmGroupDictionary(businessResult, supplyIds, supplyIdsDic);

                    foreach (var transferInvoice in transferInvoicesWithTransferInvoiceItems)
                    {
                        foreach (var transferInvoiceItem in transferInvoice.TransferInvoiceItems)
                        {
                            // An error is raised only when the supply id is set, the supply has a
                            // farm group, and that group differs from the source farm's group. For
                            // example, a supply in group G1 moved from a farm in group G2 fails. A
                            // supply whose FarmGroupId is null passes.
                            if (!GuidHelper.IsNullOrEmpty(transferInvoiceItem.SupplyId)
                                    && !GuidHelper.IsNullOrEmpty(supplyIdsDic[transferInvoiceItem.SupplyId])
                                    && !supplyIdsDic[transferInvoiceItem.SupplyId].Equals(farmGroupIdsDic[transferInvoice.SourceFarmId]))
                            {
                                // The position is captured so that the error expression names the
                                // exact line, such as TransferInvoiceItems[2].SupplyId.
                                int itemIndex = transferInvoice.TransferInvoiceItems.IndexOf(transferInvoiceItem);
                                businessResult.AddError(() => transferInvoice.TransferInvoiceItems[itemIndex].SupplyId, // Nom du champ
                                                        BusinessErrorKindsPV.FieldRef.Unicity, // Type erreur
                                                        "Core.Economic.Supply.TransferInvoice.Message.SupplyFarmGroupError" // Code message d'erreur
                                                    );
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        #region Méthode privée

        /// <summary>
        /// Looks up supply ids in the other-supply, seed and fertilizer tables in one UNION query.
        /// Each row overwrites the Guid.Empty placeholder, possibly with null. If an id is found in
        /// more than one table, the last row read decides its group.
        /// </summary>
        private static void FillSupplyFarmGroupDictionary(BusinessResult businessResult, IEnumerable<Guid> supplyIds, Dictionary<Guid, Guid?> supplyIdsDic)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(businessResult))
            {
                string sql = @"  SELECT 
                                    OS.SupplyId as SupplyId, 
                                    OS.FarmGroupId
                                FROM PV.OtherSupply OS
                                WHERE OS.SupplyId IN (SELECT Id FROM @SupplyIds)
                                AND OS.DomainId = @DomainId
                                UNION
                                SELECT
                                    S.SeedId as SupplyId,
                                    S.FarmGroupId
                                FROM PV.Seed S
                                WHERE S.SeedId IN (SELECT Id FROM @SupplyIds)
                                AND S.DomainId = @DomainId
                                UNION
                                SELECT
                                    F.FertilizerId as SupplyId,
                                    F.FarmGroupId
                                FROM PV.Fertilizer F
                                WHERE F.FertilizerId IN (SELECT Id FROM @SupplyIds)
                                AND F.DomainId = @DomainId;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        Guid supplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId");
                        Guid? farmGroupId = SqlQueryService.GetNullableGuidFromDataReader(reader, "FarmGroupId");

                        // Rows are filtered by @SupplyIds, so this assignment only replaces
                        // existing keys and never adds new ones.
                        supplyIdsDic[supplyId] = farmGroupId;
                    }
                }

                // Complete is reached only after the reader loop finished without throwing.
                dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Maps each farm to its farm group. FarmGroupId is read here as a non-nullable Guid,
        /// unlike the supply groups. Farms outside the current domain are not returned and keep
        /// their Guid.Empty placeholder.
        /// </summary>
        private static void FillFarmGroupDictionary(BusinessResult businessResult, IEnumerable<Guid> farmIds, Dictionary<Guid, Guid> farmGroupIdsDic)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(businessResult))
            {
                string sql = @"   SELECT 
                                            F.FarmId, 
                                            F.FarmGroupId
                                        FROM 
                                            PV.Farm F
                                        WHERE 
                                            F.FarmId IN (SELECT Id FROM @FarmIds)
                                        AND 
                                            F.DomainId = @DomainId;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        Guid farmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                        Guid farmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");

                        farmGroupIdsDic[farmId] = farmGroupId;
                    }
                }

                dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// The supply check needs the source farm's group as reference, so it runs only when every
        /// farm pair already shares a group. This avoids piling supply errors on top of farm
        /// errors.
        /// </summary>
        private static BusinessResult CheckFarmGroups(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> transferInvoices)
        {
            BusinessResult businessResult = new BusinessResult();

            foreach (var transferInvoice in transferInvoices)
            {
                businessResult.Merge(CheckFarmGroupFarms(transferInvoice));
            }

            if (businessResult.IsSuccess)
            {
                businessResult.Merge(CheckFarmGroupSupplies(transferInvoices));
            }

            return businessResult;
        }

        /// <summary>
        /// Runs one query per invoice. The SQL yields 1 when both farms exist in the current domain
        /// with equal FarmGroupId values, and 0 otherwise. Because SQL treats NULL = NULL as not
        /// equal, two farms with no group both return 0. A farm transferring to itself returns 1
        /// when it has a group.
        /// </summary>
        private static BusinessResult CheckFarmGroupFarms(Common.Economic.Supply.TransferInvoice.TransferInvoice transferInvoice)
        {
            ParameterHelper.CheckNullParameter(transferInvoice, "transferInvoice");
            BusinessResult businessResult = new BusinessResult();
            string sql = null;
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(businessResult))
            {
                sql = @"IF NOT EXISTS (	
                                                        SELECT 12
				                                        FROM PV.Farm FSource
				                                        JOIN PV.Farm FDestination ON FSource.DomainId = FDestination.DomainId AND FSource.FarmGroupId = FDestination.FarmGroupId
				                                        WHERE FSource.FarmId = @SourceFarmId
				                                        AND FDestination.FarmId = @DestinationFarmId
				                                        AND FSource.DomainId = @DomainId)
                                            SELECT 0
                                        ELSE
                                            SELECT 1;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@SourceFarmId", transferInvoice.SourceFarmId);
                    command.SetParam("@DestinationFarmId", transferInvoice.DestinationFarmId);
                    var getfarmGroupHasFarmResult = command.ExecuteScalar();
                    // The scalar is read only while businessResult still reports success after the
                    // command ran.
                    if (businessResult.IsSuccess)
                    {
                        // A 0 result puts the error on DestinationFarmId, since the source farm's
                        // group is treated as the reference.
                        if (getfarmGroupHasFarmResult.CommandResultAsInt.Value == 0)
                        {
                            businessResult.AddError(() => transferInvoice.DestinationFarmId,     // Nom du champ
                                BusinessErrorKindsPV.FieldRef.Unicity,                          // Type erreur
                                "Core.Economic.Supply.TransferInvoice.Message.DifferentFarmGroup"    // Code message d'erreur
                                );
                        }
                    }
                }
                dataAccessSession.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Farms on either side of any invoice are gathered into one list and queried together. The
        /// dictionary is keyed by the distinct ids and pre-filled with Guid.Empty, meaning "no
        /// purchase farm".
        /// </summary>
        private static BusinessResult CheckPurchaseFarm(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> transferInvoices)
        {
            ParameterHelper.CheckNullParameter(transferInvoices, "transferInvoices");
            var businessResult = new BusinessResult();
            string sql = null;
            var farmIds = new List<Guid>();
            farmIds.AddRange(transferInvoices.Select(item => item.SourceFarmId));
            farmIds.AddRange(transferInvoices.Select(item => item.DestinationFarmId));
            var purchaseFarmIds = farmIds.Distinct().ToDictionary(x => x, x => Guid.Empty);
            // Maps each purchase farm id to its name, and is filled only from purchase farms of
            // farms in this batch. The first name read for an id is kept.
            var purchaseFarmWithWarning = new Dictionary<Guid, string>();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(businessResult))
            {
                // The inner joins return only farms whose purchase farm exists in the same domain
                // and has a matching PV.Third row, so other farms keep Guid.Empty.
                sql = @"   SELECT 
                                                            F.FarmId, 
                                                            F.PurchaseFarmId,
                                                            T.Name as PurchaseFarmName
                                                        FROM 
                                                            PV.Farm F
                                                        INNER JOIN
                                                            PV.Farm P ON F.PurchaseFarmId = P.FarmId AND P.DomainId = F.DomainId
                                                        INNER JOIN 
                                                            PV.Third T ON T.Id = P.FarmId AND T.DomainId = P.DomainId
                                                        WHERE 
                                                            F.FarmId IN (SELECT Id FROM @FarmIds)
                                                        AND 
                                                            F.DomainId = @DomainId;";

                using (var command = dataAccessSession.CreateSqlCommand(sql))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        Guid? purchaseFarmId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PurchaseFarmId");
                        if (purchaseFarmId.HasValue)
                        {
                            purchaseFarmIds[SqlQueryService.GetGuidFromDataReader(reader, "FarmId")] = purchaseFarmId.Value;
                            if (!purchaseFarmWithWarning.ContainsKey(purchaseFarmId.Value))
                            {
                                purchaseFarmWithWarning.Add(purchaseFarmId.Value, SqlQueryService.GetStringFromDataReader(reader, "PurchaseFarmName"));
                            }
                        }
                    }
                }
                dataAccessSession.Complete();
            }

            foreach (var transferInvoice in transferInvoices)
            {
                // Every source and destination id was added to the list above, so these lookups
                // always find a key.
                Guid sourcePurchaseFarmId = purchaseFarmIds[transferInvoice.SourceFarmId];
                Guid destinationPurchaseFarmId = purchaseFarmIds[transferInvoice.DestinationFarmId];
                // An error is raised when both farms have a purchase farm, or when the source's
                // purchase farm is the destination itself. For example, A (purchase farm P) to B
                // (purchase farm Q) fails, and so does A to P. The error is placed on both fields.
                if ((!GuidHelper.IsNullOrEmpty(sourcePurchaseFarmId) && !GuidHelper.IsNullOrEmpty(destinationPurchaseFarmId))
                    || (!GuidHelper.IsNullOrEmpty(sourcePurchaseFarmId) && sourcePurchaseFarmId.Equals(transferInvoice.DestinationFarmId)))
                {
                    businessResult.AddError(() => transferInvoice.SourceFarmId,
                                BusinessErrorKindsPV.FieldRef.Unicity,
                                "Core.Economic.Supply.TransferInvoice.Message.PurchaseFarmError"
                                );
                    businessResult.AddError(() => transferInvoice.DestinationFarmId,
                            BusinessErrorKindsPV.FieldRef.Unicity,
                            "Core.Economic.Supply.TransferInvoice.Message.PurchaseFarmError"
                            );
                }
                else
                {
                    // The source gets a warning, carrying its purchase farm's name, when it has a
                    // purchase farm and the destination has none and is not itself a purchase farm
                    // in this batch. For example, A (purchase farm P) to C warns with P's name,
                    // unless C is the purchase farm of another farm in the batch.
                    if (!GuidHelper.IsNullOrEmpty(sourcePurchaseFarmId) && purchaseFarmWithWarning.ContainsKey(sourcePurchaseFarmId) && GuidHelper.IsNullOrEmpty(destinationPurchaseFarmId) && !purchaseFarmWithWarning.ContainsKey(transferInvoice.DestinationFarmId))
                    {
                        businessResult.AddWarning(() => transferInvoice.SourceFarmId,
                                BusinessErrorKindsPV.FieldRef.Unicity,
                                "Core.Economic.Supply.TransferInvoice.Message.PurchaseFarmWarning", purchaseFarmWithWarning[sourcePurchaseFarmId]
                                );
                    }
                    // Mirror of the source warning: the destination has a purchase farm, and the
                    // source has none and is not a purchase farm in this batch.
                    if (!GuidHelper.IsNullOrEmpty(destinationPurchaseFarmId) && purchaseFarmWithWarning.ContainsKey(destinationPurchaseFarmId) && GuidHelper.IsNullOrEmpty(sourcePurchaseFarmId) && !purchaseFarmWithWarning.ContainsKey(transferInvoice.SourceFarmId))
                    {
                        businessResult.AddWarning(() => transferInvoice.DestinationFarmId,
                                BusinessErrorKindsPV.FieldRef.Unicity,
                                "Core.Economic.Supply.TransferInvoice.Message.PurchaseFarmWarning", purchaseFarmWithWarning[destinationPurchaseFarmId]
                                );
                    }
                }
            }

            return businessResult;
        }

        #endregion
    }
}
