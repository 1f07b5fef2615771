using System;
namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The soil analysis data (pt analysis) attached to a plot; a new plot starts with an empty one.</summary>
    public class PlotPtAnalysis
    {

        public System.Guid? IrrigationWaterAnalysisId { get; set; }

        public System.Guid? LeafAnalysisId { get; set; }

        /// <summary>A copy of the analysis data, for a plot copied from this one's.</summary>
        public PlotPtAnalysis Clone()
        {
            return (PlotPtAnalysis)MemberwiseClone();
        }
    }
}
