namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Description of a plot.</summary>
    public class PlotDescription
    {
        public string Comment { get; set; }

        // Identity, place and soil data of the plot.
        public string Name { get; set; }

        public System.Guid FarmId { get; set; }

        public System.Guid HarvestYearId { get; set; }

        public string CityId { get; set; }

        public System.Guid ImageId { get; set; }

        public System.Guid SupportId { get; set; }

        public bool IsDrained { get; set; }

        /// <summary>The plot lies in a sensitive area (column SensitiveAreaId).</summary>
        public bool IsSensitiveArea { get; set; }

        /// <summary>The plot's irrigation kind (Lanlavik.PV.Common.Parcels.Plot.IrrigationKind as a number).</summary>
        public int? IrrigationKindId { get; set; }

        /// <summary>The group the plot belongs to, as the user names it.</summary>
        public string PlotsGroup { get; set; }

        public int? SpecificAreaKindId { get; set; }

        public decimal? WaterPointDistance { get; set; }

        public decimal? CorrectedRemains { get; set; }

        public System.DateTime? RemainsAnalysisDate { get; set; }

        public FarmingPractice? FarmingPracticeId { get; set; }

        public Lanlavik.PV.Common.Parcels.OrganicAgricultureConduct? OrganicAgricultureConductId { get; set; }

        // Fertilizing results of the plot per element (intakes of its actions).
        public Lanlavik.PV.Common.Fertilizing.PlotResult PlotNResult { get; set; }

        public Lanlavik.PV.Common.Fertilizing.PlotResult PlotPResult { get; set; }

        public Lanlavik.PV.Common.Fertilizing.PlotResult PlotKResult { get; set; }

        public Lanlavik.PV.Common.Fertilizing.PlotResult PlotMGResult { get; set; }

        public Lanlavik.PV.Common.Fertilizing.PlotResult PlotSResult { get; set; }

        public Lanlavik.PV.Common.Fertilizing.PlotResult PlotCaOResult { get; set; }

        public System.Guid? IsletId { get; set; }

        public System.Guid? SoilKindId { get; set; }

        /// <summary>The plot of the previous harvest year the plot follows.</summary>
        public System.Guid? PreviousPlotId { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public System.Guid? SoilAnalysisId { get; set; }
    

        public int? AdviceModeId { get; set; }

        public string BlockNumber { get; set; }

        public System.DateTime? BloomingDate { get; set; }

        public string EDICode { get; set; }

        public string ExternalId { get; set; }

        public string FertilizerDiaryComment { get; set; }

        public string HoldingReference { get; set; }

        public bool? IsPlowing { get; set; }

        public BooleanResponse? IsWaterPointIncluded { get; set; }

        public decimal? NCropNeed { get; set; }

        public decimal? NFarmLaborMineralisation { get; set; }

        public decimal? NGreenFertilizer { get; set; }

        public decimal? NIrrigation { get; set; }

        public System.Guid? OADFertilizingId { get; set; }

        public System.Collections.Generic.List<int> OADPhytoKindIds { get; set; }

        public string ParentPlotCode { get; set; }

        public System.Guid? ParentPlotId { get; set; }

        public string PhytoDiaryComment { get; set; }

        public string PhytoPreventiveMeasure { get; set; }

        public string PlannedRotation { get; set; }

        public int? ProductionKindId { get; set; }

        public int? ProtectionKindId { get; set; }

        public string RegionLevel2Code { get; set; }

        public string SoilConservation { get; set; }

        public short? SourceId { get; set; }

        public string TraceabilityCode { get; set; }

        public string WaterPointName { get; set; }
    }
}
