using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Core.Rules;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Manage SupplyEntry
    /// </summary>
    public class InputSupplyEntryService : ServiceBase, IInputSupplyEntryService
    {
        #region Methods

        #region Load SupplyEntries

        /// <summary>
        /// Load a collection of Supply entries according to the filter
        /// </summary>
        /// <param name="filter">filter object</param>
        /// <returns>a collection of Supply entries</returns>
        public BusinessResult<SupplyEntryCollection> Load(SupplyEntryFilter filter)
        {
            BusinessResult<SupplyEntryCollection> businessResult = new BusinessResult<SupplyEntryCollection>();

            // The session is tied to businessResult, so data errors raised inside it are recorded
            // there instead of escaping as exceptions.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                SupplyEntryDalService.Load(filter, session.Connection, businessResult);
                
                if (businessResult.IsSuccess)
                {
                    // The session is completed only on success; leaving the using block without
                    // Complete lets the session discard the work.
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region Add

        /// <summary>
        /// Add a collection of supply entries
        /// </summary>
        /// <param name="supplyEntries">SupplyEntry collection</param>
        /// <returns>just a basic BusinessResult</returns>
        public BusinessResult Add(SupplyEntryCollection supplyEntries)
        {
            BusinessResult businessResult = new BusinessResult();

            // Rules run on the whole collection first, so one invalid entry stops the add for
            // every entry.
            SupplyEntryRuleService.CheckSupplyEntry(supplyEntries, businessResult);

            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SupplyEntryDalService.Add(supplyEntries, businessResult);

            return businessResult;
        }

        #endregion

        #region Update

        /// <summary>
        /// Update a collection of supply entries
        /// </summary>
        /// <param name="supplyEntries">SupplyEntry collection</param>
        /// <param name="supplyEntryInfoLevel">SupplyEntryInfoLevel</param>
        /// <returns>just a normal BusinessResult</returns>
        public BusinessResult Update(SupplyEntryCollection supplyEntries, SupplyEntryInfoLevel supplyEntryInfoLevel)
        {
            BusinessResult businessResult = new BusinessResult();

            // Same rule check as Add; nothing is updated if any entry fails it.
            SupplyEntryRuleService.CheckSupplyEntry(supplyEntries, businessResult);

            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // The info level is passed through unchanged and decides how much of each entry the
            // updater writes.
            SupplyEntryDalUpdater.Update(supplyEntries, supplyEntryInfoLevel, businessResult);

            return businessResult;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Delete a supply entries list based on a keys list
        /// </summary>
        /// <param name="supplyEntryIds">supply entries' id list</param>
        /// <returns> return businessResult</returns>
        public BusinessResult Delete(List<Guid> supplyEntryIds)
        {
            BusinessResult businessResult = new BusinessResult();

            // No rule check runs before deleting; any failure, such as a referenced entry, reaches
            // the caller only through businessResult.
            SupplyEntryDalService.Delete(supplyEntryIds, businessResult);

            return businessResult;
        }

        #endregion

        #region Transfer supply entries to another harvest year

        /// <summary>
        /// Transfer each SupplyEntry in supplyEntries to another harvest year identified by harvestYearId
        /// </summary>
        /// <param name="supplyEntries">SupplyEntry collection</param>
        /// <param name="harvestYearId">Harvest year id</param>
        /// <returns>just a basic BusinessResult</returns>
        public BusinessResult TransferToAnotherHarvestYear(SupplyEntryCollection supplyEntries, Guid harvestYearId)
        {
            BusinessResult businessResult = new BusinessResult();

            SupplyEntryDalService.TransferToAnotherHarvestYear(supplyEntries, harvestYearId, businessResult);

            return businessResult;
        }

        #endregion

        #region GetSuppliesNetPrice

        /// <summary>
        /// Get the net price of each supply from idList.<br />
        /// If the price is not found for the supply (no quantity availability), the supply id is not returned in the dictionnary.
        /// </summary>
        /// <param name="supplyIds">list of supplies id</param>
        /// <param name="farmId">farm id</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <returns>dictionary of {supply id, net price}</returns>
        public BusinessResult<Dictionary<Guid, decimal?>> GetSuppliesNetPrice(List<Guid> supplyIds, Guid farmId, Guid harvestYearId)
        {
            BusinessResult<Dictionary<Guid, decimal?>> businessResult = new BusinessResult<Dictionary<Guid, decimal?>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The result object is replaced by the one the data layer returns, so errors the
                // session recorded on the earlier instance are not in what gets returned.
                businessResult = SupplyEntryDalService.GetSuppliesNetPrice(supplyIds, farmId, harvestYearId, session.Connection);
                
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region CheckSupplyInvoiceAlreadyExists

        /// <summary>
        /// Check if supply invoice(s) from collection already exists in database or not.<br />
        /// Optional parameter : targetHarvestYearId, if you wish to check if supply invoice(s) already exists for a target harvestyear.
        /// </summary>
        /// <param name="supplyEntries">Supply entries from source harvestyear</param>
        /// <param name="targetHarvestYearId">Target harvest year when you wish to copy entries</param>
        /// <returns>
        /// Return True if supply invoice(s) already exist for the farm in current harvestyear or target harvestyear.<br />
        /// Return False if none of the supply invoice(s) already exist.
        /// </returns>
        public BusinessResult<bool> CheckSupplyInvoiceAlreadyExists(SupplyEntryCollection supplyEntries, Guid? targetHarvestYearId = null)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();

            foreach (SupplyEntry supplyEntry in supplyEntries)
            {
                // When a target year is given, it is written into each entry's description before
                // the check, so the caller's entries are changed and keep the target year
                // afterwards.
                if (!GuidHelper.IsNullOrEmpty(targetHarvestYearId))
                {
                    supplyEntry.SupplyEntryDescription.HarvestYearId = targetHarvestYearId.Value;
                }

                // Entries are checked one at a time, so later entries are left unchecked once a
                // stop condition is met.
                BusinessResult<bool> result = SupplyEntryRuleService.CheckSupplyInvoiceAlreadyExists(supplyEntry);

                businessResult.Merge(result);

                // A failed check ends the loop; Value stays false, so callers must read IsSuccess
                // before trusting Value.
                if (!result.IsSuccess)
                {
                    break;
                }

                // The first duplicate found is enough to answer true; an empty collection gives a
                // successful false.
                if (result.Value == true)
                {
                    businessResult.Value = true;
                    break;
                }
            }

            return businessResult;
        }

        #endregion

        #endregion
    }
}
