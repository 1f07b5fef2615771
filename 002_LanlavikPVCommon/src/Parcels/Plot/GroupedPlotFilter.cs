using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// The selection a grouped plot entry applies to: the selected plots, what they share (farms, farm groups, islets,
    /// cities, crops, plot kind, formulas) and the section of the plot being entered.
    /// </summary>
    public class GroupedPlotFilter
    {
        public AttachmentKind AttachmentKind { get; set; }

        public HashSet<string> CityIds { get; set; }

        /// <summary>The crop of every selected plot when they share one, else null.</summary>
        public Guid? CommonCropId { get; set; }

        public Guid? CommonNextCropId { get; set; }

        public Guid? CommonOFAGCropId { get; set; }

        public Guid? CommonPACCropId { get; set; }

        public HashSet<Guid> FarmGroupIds { get; set; }

        public HashSet<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>True when every selected plot only views its remains analysis date.</summary>
        public bool HasRemainsAnalysisDate { get; set; }

        public bool HasSameMainFormulaCodeCaO { get; set; }

        public GroupedPlotInfoLevel InfoLevel { get; set; }

        public HashSet<Guid?> IsletIds { get; set; }

        /// <summary>The nitrogen main formula the selected plots share, else empty.</summary>
        public string MainFormulaNCode { get; set; }

        public bool OnlyMainPlotsSelected { get; set; }

        public PVPlotKinds PVPlotKind { get; set; }

        public HashSet<Guid> SelectedIds { get; set; }
    }
}
