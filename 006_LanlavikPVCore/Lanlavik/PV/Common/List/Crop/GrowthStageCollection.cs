/*
 * A List of GrowthStage, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class GrowthStageCollection : List<GrowthStage>
    {
        public GrowthStageCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public GrowthStageCollection(IEnumerable<GrowthStage> growthStages)
            : base(growthStages)
        {
        }
    }
}
