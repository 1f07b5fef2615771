/*
 * Supply batch number operations that each pass their arguments to SupplyBatchNumberDalService and
 * return its result unchanged.
 */
namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    #region using

    using System;
    using System.Collections.Generic;

    using Lanlavik.PV.Common.List.SupplyBatchNumber;
    using Lanlavik.Data;
    using Lanlavik.ServiceModel;

    #endregion

    public class InputSupplyBatchNumberService : ServiceBase, IInputSupplyBatchNumberService
    {
        public BusinessResult<List<LookupSupplyBatchNumber>> LoadLookup(LookupSupplyBatchNumberFilter filter)
        {
            return SupplyBatchNumberDalService.LoadSupplyBatchNumbers(filter);
        }

        /// <summary>
        /// The single entity is wrapped in a one-item list for the DAL's bulk Add.
        /// </summary>
        public BusinessResult Add(LookupSupplyBatchNumber entity)
        {
            return SupplyBatchNumberDalService.Add(new List<LookupSupplyBatchNumber> { entity });
        }

        public BusinessResult<List<SupplyBatchNumber>> Load(SupplyBatchNumberFilter filter)
        {
            return SupplyBatchNumberDalService.Load(filter);
        }

        public BusinessResult Merge(List<SupplyBatchNumber> entities)
        {
            return SupplyBatchNumberDalService.Merge(entities);
        }

        /// <summary>
        /// The record is found by farm group, supply and code rather than by its own id.
        /// </summary>
        public BusinessResult<bool> Delete(Guid farmGroupId, Guid supplyId, string code)
        {
            return SupplyBatchNumberDalService.Delete(farmGroupId, supplyId, code);
        }
    }
}
