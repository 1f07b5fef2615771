/*
 * Updates up to Count construction-mode equipment items from the given farm groups that are not in
 * ExcludedIds. It loads at class info level ignoring the threshold, sorts with the key on Id,
 * removes excluded items, and keeps the first Count. It hands those to
 * InputEquipmentService.UpdateEquipments with the same info level and a fresh filter. UpdatedIds
 * is filled only when BR stays successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Equipment
{
    public class EquipmentTestUpdater
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

        /// <inheritdoc cref="IDataManipulator.FarmGroupIds"/>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Number of entities to update.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// List of update entities Ids.
        /// </summary>
        public List<Guid> UpdatedIds { get; } = new List<Guid>();

        public void Execute()
        {
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var equipmentDalService = new EquipmentDalService();
            // The level is held in one variable so the load and the update call use the same
            // value.
            var infoLevels = EquipmentInfoLevels.Class;
            var filter = new EquipmentFilter();
            filter.RespectThreshold = false;
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            filter.EquipmentMode = EquipmentMode.Construction;
            var r = equipmentDalService.LoadEquipments(filter, infoLevels);
            BR.Merge(r);
            if (BR.IsSuccess)
            {
                var equips = r.Value;

                // Sorting first makes the kept items the first ones in the Id sort order, not the
                // first ones the load returned.
                DataManipulatorHelper.SortEntities(equips, item => item.Id);

                equips.RemoveAll(equipment => ExcludedIds.Contains(equipment.Id));

                // For example, 5 remaining items with Count 2 become the first two, and 1
                // remaining with Count 2 is kept as is; with none remaining, UpdateEquipments is
                // still reached with an empty collection.
                if (equips.Count > 0 && equips.Count > Count)
                {
                    equips = new EquipmentCollection(equips.GetRange(0, Count));
                }

                filter = new EquipmentFilter();
                BR.Merge(InputEquipmentService.UpdateEquipments(filter, equips, infoLevels, false));
                if (BR.IsSuccess)
                {
                    UpdatedIds.AddRange(equips.Select(equipment => equipment.Id));
                }
            }

            Logger.Log($"DataManipulator - Equipment - Update : {UpdatedIds.Count}/{Count}");
        }
    }
}
