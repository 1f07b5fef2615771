using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    public partial class PERSynthesisService
    {
        /// <summary>
        /// Whether the farm keeps its cows (isCow) or its other cattle in free stalls: one of its animal lines of the
        /// free-stall cow (or cattle) kind is marked FreeStall. The annual productions of those lines are then scaled.
        /// </summary>
        public static bool GetFreeStallState(List<PERSynthesisAnimalItem> animals, bool isCow)
        {
            AverageLivestockPERType type = isCow ? AverageLivestockPERType.FreeStallCow : AverageLivestockPERType.FreeStallCattle;
            return animals != null && animals.Any(animal => animal.Type == type && animal.FreeStall);
        }
    }
}
