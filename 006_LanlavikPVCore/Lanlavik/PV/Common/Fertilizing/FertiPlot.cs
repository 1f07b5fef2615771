using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A fertilizing plot (PV.FertiPlot): the fertilizing description of a plot.</summary>
    public class FertiPlot
    {
        public Guid Id { get; set; }

        public Guid PlotId { get; set; }

        public FertiPlotDescription FertiPlotDescription { get; set; }

        public OADDescription OADDescription { get; set; }

        public PreviousInputDescription PreviousInputDescription { get; set; }

        public Lanlavik.PV.Common.Parcels.Plot.PlotSurfaces PlotSurfaces { get; set; }

        /// <summary>The actions of the plot (the ferti diagnoses set their warnings on them).</summary>
        public Lanlavik.PV.Common.Action.ActionCollection Actions { get; set; }

        public System.Collections.Generic.List<Lanlavik.PV.Common.Parcels.Plot.PlotSpecification> PlotSpecifications { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        /// <summary>The ferti plots grouped into this one when several are entered together (a property the rules name).</summary>
        public FertiPlotCollection GroupedFertiPlot { get; set; }
    }
}
