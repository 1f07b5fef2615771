using System;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    /// <summary>
    /// A fertilizer of an action on one plot, as the ferti diagnoses load it: the plot and its crop, the surface, the
    /// N, P and K contents of the supply, whether it is mineral or organic and whether its nitrogen has coefficients.
    /// </summary>
    public class FertiActionSupportSupply
    {
        public Guid ActionId { get; set; }

        public Guid SupplyId { get; set; }

        public Guid PlotId { get; set; }

        public Guid SupportId { get; set; }

        public string PlotName { get; set; }

        public string CropName { get; set; }

        public decimal SurfaceHa { get; set; }

        public decimal? NContent { get; set; }

        public decimal? PContent { get; set; }

        public decimal? KContent { get; set; }

        public ActionStatuses ActionStatus { get; set; }

        public FertilizerKinds FertilizerKind { get; set; }

        /// <summary>False when a nitrogen coefficient (equivalence or apparent use) is stored as zero or less.</summary>
        public bool HasNCoefficient { get; set; }
    }
}
