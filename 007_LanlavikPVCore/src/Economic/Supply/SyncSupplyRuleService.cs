/*
 * Validates supply entries received during a sync against reference data that may have been
 * deleted. Each check looks up referenced ids (farm, harvest year, third party, supply, unit) and
 * records a sync message for every entry that points to a missing row. GetSyncMessage renders that
 * message from a resource key selected by the MessageId. The farm check returns the ids of
 * affected entries. The linked-data check merges all remaining violations into one result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Adds no members; it exists to give the rule service its own message-parameter type.
    /// </summary>
    public class SyncSupplyEntryMessageParameters : SyncMessageParameters
    {
        
    }

    /// <summary>
    /// Checks received SupplyEntry objects and builds the sync messages that describe their
    /// conflicts.
    /// </summary>
    public class SyncSupplyEntryRuleService : SyncRuleService<Common.Economic.Supply.SupplyEntry, SyncSupplyEntryMessageParameters>
    {
        #region Private Constants
        /// <summary>
        /// Each constant is a resource key passed as MessageId and resolved in GetSyncMessage.
        /// </summary>
        private const string _deletedFarmMessage = "Core.Economic.Supply.Message.DeletedFarmSyncSupplyEntryMessage";
        private const string _deletedHarvestYearMessage = "Core.Economic.Supply.Message.DeletedHarvestYearSyncSupplyEntryMessage";
        private const string _deletedThirdMessage = "Core.Economic.Supply.Message.DeletedThirdSyncSupplyEntryMessage";
        private const string _deletedSupplyMessage = "Core.Economic.Supply.Message.DeletedSupplySyncSupplyEntryMessage";
        private const string _deletedUnitMessage = "Core.Economic.Supply.Message.DeletedUnitSyncSupplyEntryMessage";
        
        #endregion

        #region Protected methods
        /// <summary>
        /// Construit le message de synchro en fonction de l'entité en paramètre.
        /// </summary>
        /// <param name="entity">entité.</param>
        /// <param name="syncMessageParameters">paramètres de synchronisation.</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">businessResult</param>
        /// <returns>message de synchro.</returns>
        protected override string GetSyncMessage(Common.Economic.Supply.SupplyEntry entity, SyncSupplyEntryMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // Format arguments are {0}, the entry date as a short date in the current culture or
            // null when no date is set, and {1}, the entry description.
            List<object> formatParameters = new List<object>();
            formatParameters.Add(entity.SupplyEntryDescription.EntryDate != null ? entity.SupplyEntryDescription.EntryDate.Value.ToString("d", CultureInfo.CurrentCulture) : null);
            formatParameters.Add(entity.SupplyEntryDescription.Description);

            // The resource string chosen by MessageId supplies the message text into which these
            // arguments are placed.
            return string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), formatParameters.ToArray());
        }
        #endregion

        #region General Methods
        /// <summary>
        /// Contrôle les données liées à la suppression des données de synchro en paramètre.
        /// </summary>
        /// <param name="entities">ensemble des données de synchro dont il faut contrôler les données liées.</param>
        /// <returns>résultat métier avec les détails des conflits éventuels.</returns>
        internal BusinessResult<List<Guid>> CheckDeletedFarms(Common.Economic.Supply.SupplyEntryCollection entities)
        {
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            // A null or empty collection returns at once, without querying and without setting
            // Value.
            if (entities.IsNullOrEmpty())
                return businessResult;

            // Flags entries whose FarmId has no matching PV.Farm.FarmId. Value then holds the "Id"
            // of each entry flagged with FarmDeleted.
            CheckExistingData(entities, item => item.SupplyEntryDescription.FarmId, new SyncSupplyEntryMessageParameters { MessageId = _deletedFarmMessage, ErrorKind = Data.BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted }, "PV.Farm", "FarmId", businessResult);
            businessResult.Value = new Common.CommonRule().GetViolatedEntityIds(businessResult, "Id", Data.BusinessErrorKindsPV.Sync.CommonRef.FarmDeleted);

            return businessResult;
        }

        /// <summary>
        /// Contrôle les données liées à la suppression des données de synchro en paramètre.
        /// </summary>
        /// <param name="supplyEntries">ensemble des données de synchro dont il faut contrôler les données liées.</param>
        /// <returns>résultat métier avec les détails des conflits éventuels.</returns>
        public BusinessResult CheckLinkedData(Common.Economic.Supply.SupplyEntryCollection supplyEntries)
        {
            BusinessResult businessResult = new BusinessResult();

            // Harvest year and third-party references are checked at entry level. Supplies and
            // units are checked per item and write into the same result.
            businessResult.Merge(CheckExistingData(supplyEntries, supplyEntry => supplyEntry.SupplyEntryDescription.HarvestYearId, new SyncSupplyEntryMessageParameters {MessageId = _deletedHarvestYearMessage, ErrorKind = Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id"));
            businessResult.Merge(CheckExistingData(supplyEntries, supplyEntry => supplyEntry.SupplyEntryDescription.ThirdId, new SyncSupplyEntryMessageParameters { MessageId = _deletedThirdMessage, ErrorKind = Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Third", "Id"));
            CheckSupplies(supplyEntries, businessResult);
            CheckUnits(supplyEntries, businessResult);
            return businessResult;
        }

        /// <summary>
        /// check if supply exists
        /// </summary>
        /// <param name="supplyEntries">supply entry collection</param>
        /// <param name="businessResult">business result</param>
        private void CheckSupplies(Common.Economic.Supply.SupplyEntryCollection supplyEntries, BusinessResult businessResult)
        {
            // Supply ids from every item of every entry are collected without removing duplicates.
            List<Guid> supplyIds = supplyEntries.SelectMany(item => item.ItemSupplyEntries.Select(x => x.SupplyId)).ToList();

            List<Guid> unExistingIds = new Common.CommonRuleService().GetUnexistingIds<Guid>(supplyIds, "PV.Supply", "Id", null, businessResult);

            // Messages are added only when the lookup succeeded and at least one id is missing.
            if (businessResult.IsSuccess && unExistingIds != null && unExistingIds.Any())
            {
                foreach (Common.Economic.Supply.SupplyEntry supplyEntry in supplyEntries)
                {
                    foreach (Common.Economic.Supply.ItemSupplyEntry itemSupplyEntry in supplyEntry.ItemSupplyEntries)
                    {
                        // One message is added per item with a missing supply, so an entry with
                        // two such items gets two messages.
                        if (unExistingIds.Contains(itemSupplyEntry.SupplyId)) 
                        {
                            AddBusinessSyncMessage(supplyEntry, new SyncSupplyEntryMessageParameters { MessageId = _deletedSupplyMessage, ErrorKind = Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check unit
        /// </summary>
        /// <param name="supplyEntries">supply entries</param>
        /// <param name="businessResult">business result</param>
        private void CheckUnits(Common.Economic.Supply.SupplyEntryCollection supplyEntries, BusinessResult businessResult)
        {
            // Unit ids are de-duplicated before the lookup, and DataKinds.All is passed, unlike
            // the supply check.
            List<Guid> unitIds = new Common.CommonRuleService().GetUnexistingIds<Guid>(supplyEntries.SelectMany(item => item.ItemSupplyEntries.Select(x => x.UnitId)).Distinct().ToList(), "PV.Unit", "Id", Common.DataKinds.All, null, businessResult);

            if (businessResult.IsSuccess && unitIds != null && unitIds.Any())
            {
                foreach (Common.Economic.Supply.SupplyEntry supplyEntry in supplyEntries)
                {
                    foreach (Common.Economic.Supply.ItemSupplyEntry itemSupplyEntry in supplyEntry.ItemSupplyEntries)
                    {
                        // As with supplies, each item with a missing unit adds its own message to
                        // its parent entry.
                        if (unitIds.Contains(itemSupplyEntry.UnitId))
                        {
                            AddBusinessSyncMessage(supplyEntry, new SyncSupplyEntryMessageParameters { MessageId = _deletedUnitMessage, ErrorKind = Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, null, businessResult);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
