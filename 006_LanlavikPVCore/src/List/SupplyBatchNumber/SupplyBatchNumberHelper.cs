namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    using System.Collections.Generic;

    using Lanlavik.PV.Common.List.SupplyBatchNumber;

    /// <summary>
    /// Provides methods managing SupplyBatch number entities
    /// </summary>
    public static class SupplyBatchNumberHelper
    {
        /// <summary>
        /// CLone a supplyBatchNumber to avoid pb with entity versions
        /// </summary>
        /// <param name="entity">the entity to clone</param>
        /// <returns>the clone</returns>
        public static SupplyBatchNumber Clone(SupplyBatchNumber entity)
        {
            if (entity == null)
            {
                return null;
            }

            // Only Id, SupplyId, FarmGroupId and Code are copied; any other member keeps its
            // default.
            var newEntity = new SupplyBatchNumber()
            {
                Id = entity.Id,
                SupplyId = entity.SupplyId,
                FarmGroupId = entity.FarmGroupId,
                Code = entity.Code,
            };

            return newEntity;
        }

        /// <summary>
        /// clone a list of SupplyBatchNumber to avoid pb with entity versions
        /// </summary>
        /// <param name="entities">the list to clone</param>
        /// <returns>the clone</returns>
        public static List<SupplyBatchNumber> Clone(List<SupplyBatchNumber> entities)
        {
            if (entities == null)
            {
                // A null list gives null, not an empty list.
                return entities;
            }

            var newEntities = new List<SupplyBatchNumber>();

            foreach (var entity in entities)
            {
                // A null element stays null in the copy, so the two lists keep the same count and
                // order.
                newEntities.Add(Clone(entity));
            }

            return newEntities;
        }
    }
}
