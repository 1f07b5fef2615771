/*
 * Duplicates existing fertilizers of the given farm groups as new records. Execute loads
 * fertilizers with a rich set of info levels and lets DataManipulatorHelper.GetEntities pick from
 * them by Id with Count. Each picked fertilizer and each of its component data sets gets a new id,
 * and the fertilizer gets a numbered name. The copies are then added through the same DAL filter
 * and their new ids are recorded.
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

public sealed class FertilizerTestCopier
{
    public BusinessResult BR { get; set; }
    public List<Guid> FarmGroupIds { get; } = new List<Guid>();
    public int Count { get; set; } = -1;
    public List<Guid> CopiedIds { get; } = new List<Guid>();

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
            FertilizerInfoLevels = FertilizerInfoLevels.Light | FertilizerInfoLevels.Additional | FertilizerInfoLevels.Characteristics | FertilizerInfoLevels.TrackingDocumentAccountingData | FertilizerInfoLevels.Cost | FertilizerInfoLevels.ComponentsLight
        };

        var result = dalService.LoadFertilizers(filter);
        BR.Merge(result);
        if (BR.IsSuccess)
        {
            var fertilizers = result.Value;
            
            fertilizers = new FertilizerCollection(DataManipulatorHelper.GetEntities(fertilizers, item => item.Id, Count));

            int index = 0;
            foreach (var fertilizer in fertilizers) // Id's pourraient deja etre deja dedans de base
            {
                // The objects are the loaded ones, so without a fresh Id the insert would carry
                // the original's key; component data sets get new ids for the same reason.
                fertilizer.Id = Guid.NewGuid();
                index++;
                // The running index makes names distinct, e.g. the second fertilizer, named
                // "Urea", becomes "Urea2".
                fertilizer.SupplyDescription.Name = $"{fertilizer.SupplyDescription.Name}{index}";
                if (fertilizer.ComponentDataSets != null)
                {
                    foreach (var componentDataSet in fertilizer.ComponentDataSets)
                    {
                        componentDataSet.Id  = Guid.NewGuid();
                    }
                }
            }

            // The load filter is reused, so the info levels sent with the insert match those
            // loaded.
            BR.Merge(dalService.AddFertilizers(fertilizers, filter));
            if (BR.IsSuccess)
            {
                CopiedIds.AddRange(fertilizers.Select(item => item.Id));
            }
            
            Logger.Log($"DataManipulator - Fertilizer - Add : {CopiedIds.Count}/{Count}");
        }
    }
}
