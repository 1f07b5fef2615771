using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>What changed on one plot during an update: its new crop cycle when that was recomputed.</summary>
    public class PlotChange
    {
        public CropCycle CropCycle { get; set; }

        public Guid? NMethodId { get; set; }

        public Guid? PMethodId { get; set; }

        public Guid? KMethodId { get; set; }

        public Guid? MGMethodId { get; set; }

        public Guid? SMethodId { get; set; }

        public Guid? CaOMethodId { get; set; }
    }
}
