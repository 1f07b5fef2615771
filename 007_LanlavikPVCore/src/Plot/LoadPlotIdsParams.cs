/*
 * Holds filter values as eight Guid lists and two flags, and has no logic of its own, so the code
 * that reads it decides how each one is applied.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Plot
{
    public class LoadPlotIdsParams
    {
        /// <summary>
        /// Nothing here initializes these lists, so each one stays null until a caller sets it.
        /// </summary>
        public List<Guid> ActionIds { get; set; }
        public List<Guid> CropIds { get; set; }
        public List<Guid> VarietyIds { get; set; }
        public List<Guid> FertiPlotFertilizerIds { get; set; }
        public List<Guid> PlotBurryingModeIds { get; set; }
        public List<Guid> PlotBurryingDelayIds { get; set; }
        public List<Guid> FarmIds { get; set; }
        public List<Guid> HarvestYearIds { get; set; }
        public Boolean RequestWithAnd { get; set; }
        public Boolean OnlyFertiCropToReinitialize { get; set; }
    }
}
