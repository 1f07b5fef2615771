/*
 * Declares supply entry operations: filtered load, add, update at a given info level, delete,
 * transfer to another harvest year, net price per supply, and a check for supply invoices that
 * already exist.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>Contract of InputSupplyEntryService: its public methods.</summary>
    public interface IInputSupplyEntryService
    {
        BusinessResult<SupplyEntryCollection> Load(SupplyEntryFilter filter);

        BusinessResult Add(SupplyEntryCollection supplyEntries);

        BusinessResult Update(SupplyEntryCollection supplyEntries, SupplyEntryInfoLevel supplyEntryInfoLevel);

        BusinessResult Delete(List<Guid> supplyEntryIds);

        BusinessResult TransferToAnotherHarvestYear(SupplyEntryCollection supplyEntries, Guid harvestYearId);

        /// <summary>
        /// Net prices come back as nullable decimals keyed by supply Guid.
        /// </summary>
        BusinessResult<Dictionary<Guid, decimal?>> GetSuppliesNetPrice(List<Guid> supplyIds, Guid farmId, Guid harvestYearId);

        /// <summary>
        /// targetHarvestYearId defaults to null, so callers may leave it out.
        /// </summary>
        BusinessResult<bool> CheckSupplyInvoiceAlreadyExists(SupplyEntryCollection supplyEntries, Guid? targetHarvestYearId = null);
    }
}
