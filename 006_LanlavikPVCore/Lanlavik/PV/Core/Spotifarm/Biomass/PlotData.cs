using System;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>A plot asked to Spotifarm for its biomass, with the canola weights the product holds for it.</summary>
    public class PlotData
    {
        public Guid PlotId { get; set; }

        public Guid FertiPlotId { get; set; }

        public string Name { get; set; }

        public decimal? CanolaFreshWeightBegWinter { get; set; }

        public decimal? CanolaFreshWeightEndWinter { get; set; }
    }
}
