using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// A plot's norm crop for the PER synthesis: its surface, yields and N/P norms as loaded; the norm crop calculator fills
    /// in the quantity and the annual N and P needs.
    /// </summary>
    public class PERSynthesisNormCrop
    {
        public decimal Surface { get; set; }

        public decimal? CustomYield { get; set; }

        public int? StandardYield { get; set; }

        public decimal PlotN { get; set; }

        public decimal PlotP { get; set; }

        public NormCropCode Code { get; set; }

        public int StandardYieldNormCrop { get; set; }

        public PVPlotKinds PVPlotKind { get; set; }

        public NormCropKinds NormCropKind { get; set; }

        public decimal? PCorrection { get; set; }

        public decimal Quantity { get; set; }

        public decimal AnnualNNeeds { get; set; }

        public decimal AnnualPNeeds { get; set; }
    }
}
