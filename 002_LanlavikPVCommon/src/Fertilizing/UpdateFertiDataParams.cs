using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>What changed and asks for the fertilization data to be updated: the ids of the changed entities by kind.</summary>
    public class UpdateFertiDataParams
    {
        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> HarvestYearIds { get; set; }

        /// <summary>For each farm, the harvest years whose fertilization plans are all computed.</summary>
        public Dictionary<Guid, List<Guid>> FarmIdsHarvestYearIdsLinks { get; set; }

        public List<Guid> CropIds { get; set; }

        public List<Guid> VarietyIds { get; set; }

        public List<Guid> GrowthStageIds { get; set; }

        public List<Guid> FertilizerIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> FertiPlotIds { get; set; }

        public List<Guid> ActionIds { get; set; }

        public List<Guid> BuryingDelayIds { get; set; }

        public List<Guid> BuryingModeIds { get; set; }

        /// <summary>The advices whose farms and harvest years are computed again; they are marked updated once done.</summary>
        public IEnumerable<IFertiDataAdvice> Advices { get; set; }

        /// <summary>The fertilization plans may be computed.</summary>
        public bool IsCalcFertiPlotsEnable { get; set; }

        /// <summary>The update is asked by a synchronization rather than by a screen of the client.</summary>
        public bool IsSyncContext { get; set; }
    }
}
