/*
 * Invalidates supply prices for a maintenance by calling
 * EconomicDalService.InvalidateSuppliesPrice once for each farm, with the whole supply set each
 * time.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Progiciel.Data;
using System;

namespace Lanlavik.PV.Core.Equipment.Invalidater
{
    /// <summary>
    /// Manages supplies price invaldiation for equipment maintenance
    /// </summary>
    public class EquipmentMaintenanceSupplyPriceInvalidater
    {
        private readonly BusinessResult _businessResult;
        private readonly ConnectBase _connect;

        /// <summary>
        /// Constructor
        /// </summary>
        public EquipmentMaintenanceSupplyPriceInvalidater(BusinessResult br, ConnectBase connection)
        {
            _businessResult = br;
            _connect = connection;
        }

        internal void AddOrDeleteExecute(EquipmentMaintenanceInvalidationInfomartions infos)
        {
            // Nothing is done when there are no supplies; with no farms the loop runs zero times.
            if (infos != null && infos.SupplyIdsToInvalidate.IsNotNullOrEmpty())
            {
                foreach (Guid farmId in infos.FarmIds)
                {
                    EconomicDalService.InvalidateSuppliesPrice(infos.SupplyIdsToInvalidate, farmId, _connect, _businessResult);
                }
            }
        }
        /// <summary>
        /// The old side is handled before the current one. When farms and supplies are unchanged,
        /// the same supply set is invalidated twice for each farm, e.g. two farms give four calls.
        /// </summary>
        internal void UpdateExecute(EquipmentMaintenanceInvalidationInfomartions oldInfos, EquipmentMaintenanceInvalidationInfomartions currentInfos)
        {
            if (oldInfos != null && oldInfos.SupplyIdsToInvalidate.IsNotNullOrEmpty())
            {
                foreach (Guid farmId in oldInfos.FarmIds)
                {
                    EconomicDalService.InvalidateSuppliesPrice(oldInfos.SupplyIdsToInvalidate, farmId, _connect, _businessResult);
                }
            }

            if (currentInfos != null && currentInfos.SupplyIdsToInvalidate.IsNotNullOrEmpty())
            {
                foreach (Guid farmId in currentInfos.FarmIds)
                {
                    EconomicDalService.InvalidateSuppliesPrice(currentInfos.SupplyIdsToInvalidate, farmId, _connect, _businessResult);
                }
            }
        }
    }
}
