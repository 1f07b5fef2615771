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

        // What the plot lookup (LoadParcelsService.ReadPlot) reads besides: the plot's support (its crop cycle), code,
        // islet, crop, variety, farm and city names, year, surfaces in hectares and of its main plot, attachment,
        // whether it is in the farm's utilised area, its kind's image, dates, destruction mode, main plot, soil kind,
        // whether it comes from Mileos and its realized yield.
        public Guid SupportId { get; set; }

        public string Code { get; set; }

        public string IsletName { get; set; }

        public string CropName { get; set; }

        public string VarietyName { get; set; }

        public string FarmName { get; set; }

        public string CityName { get; set; }

        public int YearId { get; set; }

        public decimal SurfaceHa { get; set; }

        public decimal MainPlotSurface { get; set; }

        public AttachmentKind AttachmentKind { get; set; }

        public bool IsInSAU { get; set; }

        public string PVPlotKindImageResourceId { get; set; }

        public DateTime? SowingDate { get; set; }

        public DateTime? DestructionDate { get; set; }

        public int? DestructionModeId { get; set; }

        public Guid MainPlotId { get; set; }

        public Guid? SoilKindId { get; set; }

        public bool IsMileos { get; set; }

        public decimal? RealizedYield { get; set; }
    }
}
