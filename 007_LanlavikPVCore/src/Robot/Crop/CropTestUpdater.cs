/*
 * Updates up to Count crops not listed in ExcludedIds. It loads all crops at full loading level,
 * removes the excluded ones, trims to the first Count, and passes the rest to UpdateCrops with
 * default info levels. Updated ids are recorded only when BR stays successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.Crop
{
    public sealed class CropTestUpdater
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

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

            var crops = CropDalService.LoadCrops(new CropFilter { LoadingLevel = LoadingLevel.Full }, null, BR);
            // Only BR success is checked here; if every loaded crop is excluded, UpdateCrops
            // receives an empty collection and UpdatedIds stays empty.
            if (BR.IsSuccess)
            {
                crops.RemoveAll(item => ExcludedIds.Contains(item.Id.Value));

                // For example, 6 remaining crops with Count 4 are cut to the first four, while 3
                // remaining with Count 4 are all kept.
                if (crops.Count > 0 && crops.Count > Count)
                {
                    crops = new CropCollection(crops.GetRange(0, Count));
                }

                BR.Merge(CropDalService.UpdateCrops(crops, new CropFilter { CropInfoLevels = CropInfoLevels.Default }));
                if (BR.IsSuccess)
                {
                    UpdatedIds.AddRange(crops.Select(item => item.Id.Value));
                }
            }

            Logger.Log($"DataManipulator - Crop - Update : {UpdatedIds.Count}/{Count}");
        }
    }
}
