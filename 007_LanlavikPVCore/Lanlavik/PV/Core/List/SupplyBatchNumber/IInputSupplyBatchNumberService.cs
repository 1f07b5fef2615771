/*
 * Declares lookup load and add, filtered load, list merge and delete for supply batch numbers.
 * Delete names its target by farm group id, supply id and code instead of one id, and returns a
 * bool inside its result.
 */
namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.List.SupplyBatchNumber;
    using Lanlavik.Data;

    /// <summary>
    /// Contrat du service InputSupplyBatchNumberService
    /// </summary>
    public interface IInputSupplyBatchNumberService
    {
        BusinessResult<List<LookupSupplyBatchNumber>> LoadLookup(LookupSupplyBatchNumberFilter filter);

        BusinessResult Add(LookupSupplyBatchNumber entity);

        BusinessResult<List<SupplyBatchNumber>> Load(SupplyBatchNumberFilter filter);

        BusinessResult Merge(List<SupplyBatchNumber> entities);

        BusinessResult<bool> Delete(Guid farmGroupId, Guid supplyId, string code);
    }
}
