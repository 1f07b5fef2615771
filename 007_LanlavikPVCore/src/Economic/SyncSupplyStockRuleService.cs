/*
 * Runs synchronization checks on supply stocks that report references to farms, harvest years or
 * supplies that no longer exist. Each check gathers one id per stock and asks CommonRuleService
 * which of those ids are missing from the referenced table. It then records one sync message for
 * every stock that points at a missing row. GetSyncMessage builds the message text from the
 * resource id carried in the message parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Progiciel.Data;
using Lanlavik.Resources;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Adds no members; it exists so the generic base class and AddBusinessSyncMessage are typed
    /// for supply stocks.
    /// </summary>
    public class SyncSupplyStockMessageParameters : SyncMessageParameters
    {
    }

    public class SyncSupplyStockRuleService : SyncRuleService<SupplyStock, SyncSupplyStockMessageParameters>
    {
        /// <summary>
        /// The text depends only on MessageId: the entity is checked for null but not used, and
        /// string.Format receives no arguments.
        /// </summary>
        protected override string GetSyncMessage(SupplyStock entity, SyncSupplyStockMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "entity");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId));
        }

        #region Rule On Save/Delete
        /// <summary>
        /// Check that the farms id in the supplystocks are actually linked to an existing Farm
        /// </summary>
        /// <param name="supplyStocks">Supply stock to verify</param>
        /// <returns>The business result</returns>
        public BusinessResult CheckDeletedFarms(List<SupplyStock> supplyStocks)
        {
            BusinessResult result = new BusinessResult();
            // One id is taken per stock, so duplicate farm ids are passed to the lookup as they
            // are.
            var farmIds = supplyStocks.Select(item => item.FarmId).ToList();

            // Looks up the ids in the FarmId column of PV.Farm; any lookup errors are written into
            // result.
            List<Guid> deletedFarmIds = new CommonRuleService().GetUnexistingIds<Guid>(farmIds, "PV.Farm", "FarmId", null, result);

            // No messages are added if the lookup failed or found nothing missing.
            if (result.IsSuccess && deletedFarmIds != null && deletedFarmIds.Any())
            {
                foreach (var supplyStock in supplyStocks)
                {
                    // Every stock whose farm is missing gets its own message, so three stocks on
                    // the same deleted farm give three messages.
                    if (deletedFarmIds.Contains(supplyStock.FarmId))
                    {
                        AddBusinessSyncMessage(
                            supplyStock,
                            new SyncSupplyStockMessageParameters() { MessageId = "Core.Economic.Supply.Message.DeletedFarmSyncSupplyStockMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted },
                            null,
                            result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Check that the Supplies and harvestyears in the supplystock are actually existing
        /// </summary>
        /// <param name="supplyStocks">Supply stock to verify</param>
        /// <returns>The business result</returns>
        public BusinessResult CheckLinkedData(List<SupplyStock> supplyStocks)
        {
            BusinessResult businessResult = new BusinessResult();

            // Both checks share businessResult, and harvest years run first. If that leaves the
            // result unsuccessful, CheckSupplies's IsSuccess test fails and no supply messages are
            // added.
            CheckHarvestYears(supplyStocks, businessResult);
            CheckSupplies(supplyStocks, businessResult);
            return businessResult;
        }
        #endregion

        private void CheckHarvestYears(List<SupplyStock> supplyStocks, BusinessResult businessResult)
        {
            var harvestYearIds = supplyStocks.Select(item => item.HarvestYearId).ToList();
            // Harvest years are looked up in the Id column of PV.HarvestYear. Missing ones are
            // reported with the DescriptionDataDeleted error kind, not FarmDeleted.
            List<Guid> unexistingHarvestYearIds = new CommonRuleService().GetUnexistingIds<Guid>(harvestYearIds, "PV.HarvestYear", "Id", null, businessResult);
            if (businessResult.IsSuccess && unexistingHarvestYearIds != null && unexistingHarvestYearIds.Any())
            {
                foreach (var supplyStock in supplyStocks)
                {
                    if (unexistingHarvestYearIds.Contains(supplyStock.HarvestYearId))
                    {
                        AddBusinessSyncMessage(
                            supplyStock,
                            new SyncSupplyStockMessageParameters() { MessageId = "Core.Economic.Supply.Message.DeletedHarvestYearSyncSupplyStockMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                            null,
                            businessResult);
                    }
                }
            }

        }

        private void CheckSupplies(List<SupplyStock> supplyStocks, BusinessResult businessResult)
        {
            var supplyIds = supplyStocks.Select(item => item.SupplyId).ToList();
            // Same pattern as harvest years, against the Id column of PV.Supply and with its own
            // message id.
            List<Guid> unexistingSupplyIds = new CommonRuleService().GetUnexistingIds<Guid>(supplyIds, "PV.Supply", "Id", null, businessResult);
            if (businessResult.IsSuccess && unexistingSupplyIds != null && unexistingSupplyIds.Any())
            {
                foreach (var supplyStock in supplyStocks)
                {
                    if (unexistingSupplyIds.Contains(supplyStock.SupplyId))
                    {
                        AddBusinessSyncMessage(
                            supplyStock,
                            new SyncSupplyStockMessageParameters() { MessageId = "Core.Economic.Supply.Message.DeletedSupplySyncSupplyStockMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted },
                            null,
                            businessResult);
                    }
                }
            }

        }
    }
}
