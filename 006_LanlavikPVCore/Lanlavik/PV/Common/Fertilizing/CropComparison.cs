using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A plot whose crop differs from the crop of its fertilization plan (FertiPlot).</summary>
    public class CropComparison
    {
        public Guid PlotId { get; set; }

        public Guid FertiPlotId { get; set; }

        /// <summary>Name of the plot's crop (null when the plot has none).</summary>
        public string PlotCropName { get; set; }

        /// <summary>Name of the plan's crop (null when the plan has none).</summary>
        public string FertiPlotCropName { get; set; }
    }
}
