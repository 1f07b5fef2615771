/*
 * Copies up to Count construction-mode equipment items from the given farm groups into new rows.
 * It loads them ignoring the threshold, lets DataManipulatorHelper.GetEntities pick Count entries
 * keyed by Id, and gives each a new Id, SupportId and numbered name. It then saves them through
 * AddEquipments with a fresh empty filter. CopiedIds is filled only when BR remains successful
 * after both the load and the save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Equipment
{
    public class EquipmentTestCopier
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

        /// <inheritdoc cref="IDataManipulator.FarmGroupIds"/>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        /// <summary>
        /// Number of entities to add.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// List of added entities Ids.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        public void Execute()
        {
            // Count defaults to -1, so it must be set to a positive value before Execute.
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var appService = new EquipmentDalService();
            var filter = new EquipmentFilter();
            filter.RespectThreshold = false;
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            // The filter holds this same list object, so the load sees whatever group ids the
            // caller added.
            filter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            filter.EquipmentMode = EquipmentMode.Construction;
            // Here InfoLevels.Class is mandatory because we re-create an Equipment from this one.
            var r = appService.LoadEquipments(filter, EquipmentInfoLevels.Class);
            BR.Merge(r);
            if (BR.IsSuccess)
            {
                var equips = new EquipmentCollection(DataManipulatorHelper.GetEntities(r.Value, item => item.Id, Count));

                int i = 0;
                foreach (Common.Equipment.Equipment equipment in equips)
                {
                    equipment.Id = Guid.NewGuid();
                    equipment.SupportId = Guid.NewGuid();
                    // The guidance points back to its equipment, so it must follow the new Id
                    // rather than keep the source's.
                    equipment.EquipmentGuidance.EquipmentId = equipment.Id;
                    i++;
                    // i counts copies in iteration order, so the first copy of Pump becomes
                    // Pump_1, the next copy gets _2, and so on.
                    equipment.Name = string.Format(CultureInfo.CurrentCulture, "{0}_{1}", equipment.Name, i);
                }

                filter = new EquipmentFilter();
                BR.Merge(appService.AddEquipments(filter, equips));
                if (BR.IsSuccess)
                {
                    CopiedIds.AddRange(equips.Select(equipment => equipment.Id));
                }
            }

            Logger.Log($"DataManipulator - Equipment - Add : {CopiedIds.Count}/{Count}");
        }
    }
}
