/*
 * Deletes up to Count fertilizers of the given farm groups, skipping any id in ExcludedIds, and
 * records the deleted ids in DeletedIds when the shared BR stays successful. Only the Light info
 * level is loaded, since the delete needs nothing but ids.
 */
namespace Lanlavik.PV.Core.Robot.Fertilizer;

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Robot.Log;
using Lanlavik.PV.Core.Supply.Fertilizer;

public sealed class FertilizerTestDeleter
{
    public BusinessResult BR { get; set; }
    public List<Guid> FarmGroupIds { get; } = new List<Guid>();
    public int Count { get; set; } = -1;
    public List<Guid> DeletedIds { get; } = new List<Guid>();
    public List<Guid> ExcludedIds { get; } = new List<Guid>();
    public ILogger Logger { get; set; }

    public void Execute()
    {
        if (Count <= 0)
        {
            throw new InvalidOperationException("Count should be stricly positive.");
        }
        
        var dalService = new FertilizerDalService();
        var filter = new FertilizerFilter
        {
            RespectThreshold = false,

            DefaultFilterSettings = new DefaultFilterSettings
            {
                FarmGroupIds = FarmGroupIds,
            },
            FertilizerInfoLevels = FertilizerInfoLevels.Light
        };

        var result = dalService.LoadFertilizers(filter);
        BR.Merge(result);
        if (BR.IsSuccess)
        {
            var fertilizers = result.Value;
            // Sorting by Id happens before exclusions and trimming; e.g. 10 loaded, 3 excluded and
            // Count 5 delete the first 5 of the remaining 7 in that order.
            DataManipulatorHelper.SortEntities(fertilizers, item => item.Id);
            fertilizers.RemoveAll(item => ExcludedIds.Contains(item.Id));

            if (fertilizers.Count > Count)
            {
                fertilizers = new FertilizerCollection(fertilizers.Take(Count));
            }
            
            BR.Merge(dalService.DeleteFertilizers(fertilizers.Select(item => item.Id).ToList(), filter));
            if (BR.IsSuccess)
            {
                DeletedIds.AddRange(fertilizers.Select(item => item.Id));
            }
        }
        
        // Runs on every path after the Count check and removes the EntityRef.UsingError kind from
        // the shared result before the manipulator reads IsSuccess.
        BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
        Logger.Log($"DataManipulator - Fertilizer - Deleted : {DeletedIds.Count}/{Count}");
    }
}
