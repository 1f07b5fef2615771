/*
 * Duplicates up to Count existing crops as new rows. It loads crops at full loading level, takes a
 * subset from DataManipulatorHelper.GetEntities, rewrites each copy's identities and name, then
 * saves the collection with AddCrops and merges that result into BR. CopiedIds is filled only when
 * BR stays successful, and the closing log shows copied versus requested, for example 0/4 when the
 * load failed or returned nothing.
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
    public sealed class CropTestCopier
    {
        /// <inheritdoc cref="IDataManipulator.BR"/>
        public BusinessResult BR { get; set; }

        /// <inheritdoc cref="IDataManipulator.Logger"/>
        public ILogger Logger { get; set; }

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
            // With the default Count of -1 this throws, so callers must set a positive count
            // first.
            if (Count <= 0)
            {
                throw new InvalidOperationException("Count should be stricly positive.");
            }

            var cropDalService = new CropDalService();
            var crops = CropDalService.LoadCrops(new CropFilter { LoadingLevel = LoadingLevel.Full }, null, BR);
            if (BR.IsSuccess && crops.Count > 0)
            {
                var ret = new CropCollection(DataManipulatorHelper.GetEntities(crops, Count));

                foreach (Common.List.Crop.Crop crop in ret)
                {
                    crop.Id = Guid.NewGuid();
                    // The suffix is a new Guid, so each copy's name differs from its source and
                    // from the other copies.
                    crop.CropDescription.Name += "_" + Guid.NewGuid();

                    if (crop.CropDescription.Aspect != null)
                    {
                        crop.CropDescription.Aspect.Id = Guid.NewGuid();
                        if (crop.CropDescription.Aspect.AspectSurface != null)
                        {
                            // The surface takes the aspect's freshly generated Id, while pen and
                            // brush each get their own new id.
                            crop.CropDescription.Aspect.AspectSurface.Id = crop.CropDescription.Aspect.Id;
                            crop.CropDescription.Aspect.AspectSurface.PenId = Guid.NewGuid();
                            crop.CropDescription.Aspect.AspectSurface.BrushId = Guid.NewGuid();
                        }
                    }
                }

                BR.Merge(cropDalService.AddCrops(ret, new CropFilter()));
                if (BR.IsSuccess)
                {
                    CopiedIds.AddRange(ret.Select(item => item.Id.Value));
                }
            }

            Logger.Log($"DataManipulator - Crop - Add : {CopiedIds.Count}/{Count}");
        }
    }
}
