/*
 * Deletes up to Count construction-mode equipment items from the given farm groups. It loads them
 * at project info level ignoring the threshold, orders them with the sort keyed on Id, drops any
 * listed in ExcludedIds, keeps the first Count, and deletes those ids with a fresh filter.
 * DeletedIds is filled only when BR stays successful, and the log compares deleted against
 * requested.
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
    public class EquipmentTestDeleter
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

        /// <inheritdoc cref="IDataManipulator.FarmGroupIds"/>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Number of entities to delete.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// List of deleted entities Ids.
        /// </summary>
        public List<Guid> DeletedIds { get; } = new List<Guid>();

        public void Execute()
        {
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var appService = new EquipmentDalService();
            var filter = new EquipmentFilter();
            filter.RespectThreshold = false;
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            filter.EquipmentMode = EquipmentMode.Construction;
            var r = appService.LoadEquipments(filter, EquipmentInfoLevels.Project);
            BR.Merge(r);
            if (BR.IsSuccess)
            {
                var equips = r.Value;

                // Sorting before removal and trimming makes the choice of rows follow the Id sort
                // order rather than the order the load returned.
                DataManipulatorHelper.SortEntities(equips, item => item.Id);

                equips.RemoveAll(action => ExcludedIds.Contains(action.Id));

                // With 8 items, 2 excluded and Count 4, six remain and GetRange(0, 4) keeps the
                // first four; if none remain, DeleteEquipments gets an empty id list.
                if (equips.Count > 0 && equips.Count > Count)
                {
                    equips = new EquipmentCollection(equips.GetRange(0, Count));
                }

                filter = new EquipmentFilter();
                var ids = equips.Select(equipment => equipment.Id).ToList();
                BR.Merge(appService.DeleteEquipments(filter, ids));
                if (BR.IsSuccess)
                {
                    DeletedIds.AddRange(ids);
                }
            }

            // Runs even when the load failed, just before logging.
            BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
            Logger.Log($"DataManipulator - Equipment - Delete : {DeletedIds.Count}/{Count}");
        }
    }
}
