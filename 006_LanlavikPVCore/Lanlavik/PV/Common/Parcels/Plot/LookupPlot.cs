using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot as listed in lookups, with its crop and harvesting dates.</summary>
    public class LookupPlot
    {
        public Guid Id { get; set; }

        public Guid CropId { get; set; }

        public DateTime? HarvestingDate { get; set; }

        public DateTime? EstimatedHarvestDate { get; set; }

        public LookupPlotFertiDescription FertiDescription { get; set; } = new LookupPlotFertiDescription();

        /// <summary>Unit of the plot's surfaces.</summary>
        public Guid SurfaceUnitId { get; set; }

        /// <summary>Nitrogen remains measured on the plot, correcting the planned ones; null when none was measured.</summary>
        public int? CorrectedRemains { get; set; }

        /// <summary>Id of the plot, as the ferti ceiling loads name it.</summary>
        public Guid PlotId { get; set; }

        public decimal Surface { get; set; }

        public string Name { get; set; }

        public Guid FarmId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? VarietyId { get; set; }

        /// <summary>The botanical species of the plot's crop.</summary>
        public int BotanicalSpeciesId { get; set; }

        /// <summary>The label of the group of plots the plot belongs to (PV.PlotDescription.PlotsGroup).</summary>
        public string Group { get; set; }

        public int? IsletCode { get; set; }

        public string IsletANCode { get; set; }

        public string BlockNumber { get; set; }

        /// <summary>The plot kind (PVPlotKinds flags) of the plot.</summary>
        public int PVPlotKindId { get; set; }

        /// <summary>The map object of the plot's geometry, none when it has no geometry.</summary>
        public Guid? MapObjectId { get; set; }

        /// <summary>The specifications the plot follows.</summary>
        public List<PlotSpecification> PlotSpecifications { get; set; }
    }
}
