/*
 * Deletes up to Count existing crops that are not in ExcludedIds. It loads all crops at full
 * loading level, drops the excluded ones, keeps the first Count in load order, deletes them by id,
 * and records those ids when BR stays successful.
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
    public sealed class CropTestDeleter
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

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

            var crops = CropDalService.LoadCrops(new CropFilter { LoadingLevel = LoadingLevel.Full }, null, BR);
            if (BR.IsSuccess && crops.Count > 0)
            {
                crops.RemoveAll(item => ExcludedIds.Contains(item.Id.Value));

                // With 10 loaded, 3 excluded and Count 5, seven remain and GetRange(0, 5) keeps
                // the first five; with Count or fewer remaining, all of them are deleted.
                if (crops.Count > Count)
                {
                    crops = new CropCollection(crops.GetRange(0, Count));
                }

                var ids = crops.Select(item => item.Id.Value).ToList();
                BR.Merge(CropDalService.DeleteCrops(ids, new CropFilter()));
                if (BR.IsSuccess)
                {
                    DeletedIds.AddRange(ids);
                }
            }

            // This Clear call runs whether or not the load or delete succeeded, and always before
            // the log line.
            BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
            Logger.Log($"DataManipulator - Crop - Delete : {DeletedIds.Count}/{Count}");
        }
    }
}
