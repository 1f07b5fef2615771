using System;

namespace Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis
{
    /// <summary>For one supply of a phyto action on one plot: the surfaces worked and of the plot, and the water and
    /// residents' buffer zones its use asks for.</summary>
    public class ZntPlotSurfaces
    {
        public Guid PlotId { get; set; }

        public Guid SupplyId { get; set; }

        public string SupplyName { get; set; }

        /// <summary>The phyto use that sets the zones.</summary>
        public Guid ZntPhytoUseId { get; set; }

        public decimal WorkedSurface { get; set; }

        public decimal PlotSurface { get; set; }

        /// <summary>Whether the non-farmed areas of the farm are taken off the treatable area.</summary>
        public bool IsSNATakenAccount { get; set; }

        /// <summary>The distance of the vegetated strip (DVP), when the use asks for one.</summary>
        public int? DvpDistance { get; set; }

        public Znt ZntAqua { get; set; }

        public Znt ZntResident { get; set; }
    }
}
