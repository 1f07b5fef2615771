/*
 * Invalidates the stored supply prices and supply stock affected when equipment maintenances are
 * added, deleted or updated. Each maintenance is handled in turn. An information object is filled
 * with its harvest year, start date, supply ids and the farms of its equipment's farm group, then
 * given to a price invalidater and a stock invalidater. All three objects share the constructor's
 * business result and connection. The old and current information fields are replaced before each
 * maintenance, so no data carries over from one to the next. Updates fill both fields, so the old
 * and the new supplies and farms are both invalidated.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Economic.Invalidater;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment.Invalidater
{
    /// <summary>
    /// Verfifications and processing to do when Maintenance are modified
    /// </summary>
    public class EquipmentMaintenanceInvalidater
    {
        /// <summary>
        /// Shared with both sub-invalidaters and with the DAL and farm loads, so every error from a
        /// batch ends up in the caller's result.
        /// </summary>
        private readonly BusinessResult _businessResult;
        private readonly ConnectBase _connect;

        private readonly EquipmentMaintenanceSupplyPriceInvalidater _priceInvalidater;
        private readonly EquipmentMaintenanceStockInvalidater _stockInvalidater;

        /// <summary>
        /// Scratch state for the maintenance being processed; replaced by EraseMaintenanceInfos at
        /// the start of each one.
        /// </summary>
        private EquipmentMaintenanceInvalidationInfomartions _currentInfos;
        private EquipmentMaintenanceInvalidationInfomartions _oldInfos;



        /// <summary>
        /// Constructor
        /// </summary>
        public EquipmentMaintenanceInvalidater(BusinessResult br, ConnectBase connection)
        {
            _businessResult = br;
            _connect = connection;
            _priceInvalidater = new EquipmentMaintenanceSupplyPriceInvalidater(br, connection);
            _stockInvalidater = new EquipmentMaintenanceStockInvalidater(br, connection);


            // Makes sure both information fields exist before any Execute method reads them.
            EraseMaintenanceInfos();
        }


        /// <summary>
        /// Method to invoke to execute the batch of add
        /// All the <see cref="EquipmentMaintenance"/> need to have the same context
        /// </summary>
        /// <param name="maintenances">The maintenance business entity</param>
        public void AddExecute(IEnumerable<EquipmentMaintenance> maintenances)
        {
            if (maintenances.IsNullOrEmpty())
            {
                return;
            }

            // we invalidate sequentially, one maintenace after the other
            foreach (EquipmentMaintenance maintenance in maintenances)
            {
                AddOrDeleteExecute(maintenance);
            }
        }

        /// <summary>
        /// Method to invoke to execute the batch of delete
        /// All the <see cref="EquipmentMaintenance"/> need to have th same context
        /// </summary>
        /// <param name="maintenanceIds">The maintenance ids</param>
        public void DeleteExecute(List<Guid> maintenanceIds)
        {
            if (maintenanceIds.IsNullOrEmpty())
            {
                return;
            }

            // Only ids are given, so the maintenances and their supplies are reloaded from the
            // database; the rows must still exist when this is called.
            List<EquipmentMaintenance> maintenances = LoadMaintenances(maintenanceIds);
            // Stops if the load failed, and also if the shared result was already unsuccessful
            // before this call.
            if (!_businessResult.IsSuccess)
            {
                return;
            }

            // we invalidate sequentially, one maintenace after the other
            foreach (EquipmentMaintenance maintenance in maintenances)
            {
                AddOrDeleteExecute(maintenance);
            }
        }


        /// <summary>
        /// Method to invoke to execute the batch of update
        /// All the <see cref="EquipmentMaintenance"/> need to have the same context
        /// </summary>
        /// <param name="oldMaintenances">The old maintenance business entity</param>
        /// <param name="currentMaintenances">The current maintenance business entity</param>
        public void UpdateExecute(List<EquipmentMaintenance> oldMaintenances, List<EquipmentMaintenance> currentMaintenances)
        {
            // ToDictionary throws if oldMaintenances contains two entries with the same Id.
            Dictionary<Guid, EquipmentMaintenance> idToOldMaintenance = oldMaintenances.ToDictionary(item => item.Id);
            foreach (EquipmentMaintenance currentMaintenance in currentMaintenances)
            {
                EraseMaintenanceInfos();

                // A current maintenance with no old match keeps an empty _oldInfos, so the old
                // side has no supplies and invalidates nothing.
                idToOldMaintenance.TryGetValue(currentMaintenance.Id, out EquipmentMaintenance oldMaintenance);
                InitInfos(currentMaintenance, _currentInfos);
                if (oldMaintenance != null)
                {
                    InitInfos(oldMaintenance, _oldInfos);
                }

                // Supply ids come straight from Supplies here, whereas add and delete go through
                // InvalidaterHelper.GetSupplyIds.
                if (oldMaintenance != null && oldMaintenance.Supplies.IsNotNullOrEmpty())
                {
                    _oldInfos.SupplyIdsToInvalidate.UnionWith(oldMaintenance.Supplies.Select(supply => supply.SupplyId));
                }

                if (currentMaintenance.Supplies.IsNotNullOrEmpty())
                {
                    _currentInfos.SupplyIdsToInvalidate.UnionWith(currentMaintenance.Supplies.Select(supply => supply.SupplyId));
                }

                // The old and new sides are invalidated separately because the farms, harvest
                // year, date or supplies may all have changed. For example, if supply A was
                // replaced by supply B, A is invalidated for the old farms and B for the new ones.
                _priceInvalidater.UpdateExecute(_oldInfos, _currentInfos);
                // Stock is invalidated for the current state first, then for the old state, each
                // with its own harvest year and date.
                _stockInvalidater.Execute(_currentInfos);
                _stockInvalidater.Execute(_oldInfos);
            }
        }



        /// <summary>
        /// Return the list of <see cref="EquipmentMaintenance"/> corresponding to <see cref="maintenanceIds"/>
        /// </summary>
        private List<EquipmentMaintenance> LoadMaintenances(List<Guid> maintenanceIds)
        {
            if (maintenanceIds.IsNullOrEmpty())
            {
                return new List<EquipmentMaintenance>();
            }

            // Supplies are requested through FilterInfoLevels because the later steps read the
            // maintenance's supplies.
            var filter = new EquipmentMaintenanceFilter
            {
                LoadingLevel = Common.LoadingLevel.LoadedFromId,
                FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.Supplies,
                Ids = new HashSet<Guid>(maintenanceIds),
            };

            // The DAL writes its errors into the shared _businessResult and uses the shared
            // connection.
            var dalManager = new EquipmentMaintenanceDAL
            {
                BR = _businessResult,
                Connect = _connect,
            };

            List<EquipmentMaintenance> maintenances = dalManager.Load(filter);
            return maintenances;
        }

        private void AddOrDeleteExecute(EquipmentMaintenance maintenance)
        {
            // The same steps serve add and delete, because either change affects the same
            // supplies, farms and date of the maintenance.
            EraseMaintenanceInfos();
            InitInfos(maintenance, _currentInfos);
            _currentInfos.SupplyIdsToInvalidate.UnionWith(InvalidaterHelper.GetSupplyIds(maintenance));

            _priceInvalidater.AddOrDeleteExecute(_currentInfos);
            _stockInvalidater.Execute(_currentInfos);
        }

        private void EraseMaintenanceInfos()
        {
            _oldInfos = new EquipmentMaintenanceInvalidationInfomartions();
            _currentInfos = new EquipmentMaintenanceInvalidationInfomartions();
        }

        private void InitInfos(EquipmentMaintenance maintenance, EquipmentMaintenanceInvalidationInfomartions infos)
        {
            infos.HarvestYearId = InvalidaterHelper.GetHarvestYearId(maintenance);
            infos.MaintenanceDate = InvalidaterHelper.GetStartingDate(maintenance);

            // If the equipment has no farm group, FarmIds stays the empty list from the
            // constructor. Price invalidation then loops zero times, while stock invalidation
            // still runs with no farms.
            Guid? farmGroupId = EquipmentDalService.GetFarmGoupId(maintenance.EquipmentId, _connect, _businessResult);
            if (farmGroupId != null)
            {
                var result = FarmDalService.LoadAllFarmIds(_connect, new List<Guid> { farmGroupId.Value });
                // The farm load result is merged into the shared result before its Value is used.
                _businessResult.Merge(result);
                infos.FarmIds = result.Value;
            }
        }
    }


    /// <summary>
    /// All informations needed to run the invalidation process
    /// </summary>
    class EquipmentMaintenanceInvalidationInfomartions
    {
        /// <summary>
        /// Starts with an empty set and list, so UnionWith and the farm loops never see null
        /// collections.
        /// </summary>
        public EquipmentMaintenanceInvalidationInfomartions()
        {
            SupplyIdsToInvalidate = new HashSet<Guid>();
            FarmIds = new List<Guid>();
        }

        /// <summary>
        /// A set, so a supply used more than once by a maintenance is invalidated only once.
        /// </summary>
        public HashSet<Guid> SupplyIdsToInvalidate;
        public Guid HarvestYearId;
        public DateTime MaintenanceDate;
        public List<Guid> FarmIds { get; set; }
    }

}
