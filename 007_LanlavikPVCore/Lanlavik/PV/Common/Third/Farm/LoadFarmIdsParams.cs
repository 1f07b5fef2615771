/*
 * Parameter object for loading farm ids. It holds many Guid criteria lists, covering crops,
 * varieties, supplies, growth stages, farm groups, plots, farms and burying modes and delays, plus
 * a RequestWithAnd flag.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LoadFarmIdsParams
    {
        /// <summary>
        /// Every list in this class stays null until set.
        /// </summary>
        public List<Guid> FertiPlotCropIds { get; set; }

        public List<Guid> FertiPlotVarietyIds { get; set; }

        public List<Guid> SupplyIds { get; set; }

        public List<Guid> GrowthStageIds { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> PlotIds { get; set; }

        public List<Guid> FertiPlotIds { get; set; }

        public List<Guid> FarmIds { get; set; }

        public List<Guid> BuryingModeIds { get; set; }

        public List<Guid> BuryingDelayIds { get; set; }

        public bool RequestWithAnd { get; set; }
    }
}
