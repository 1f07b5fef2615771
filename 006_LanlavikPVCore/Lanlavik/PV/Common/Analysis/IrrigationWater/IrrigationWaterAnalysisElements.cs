namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>Values measured by an irrigation water analysis (null when not measured).</summary>
    public class IrrigationWaterAnalysisElements
    {
        public decimal? TotalNitrogen { get; set; }

        public decimal? Phosphorus { get; set; }

        public decimal? Potassium { get; set; }

        public decimal? Calcium { get; set; }

        public decimal? Sodium { get; set; }

        public decimal? Chloride { get; set; }

        public decimal? Bicarbonate { get; set; }

        public decimal? Boron { get; set; }

        public decimal? H { get; set; }

        /// <summary>pH measured in water.</summary>
        public decimal? H2OpH { get; set; }

        public decimal? ElectricalConductivity { get; set; }

        public decimal? SodiumAbsorptionRatio { get; set; }

        internal IrrigationWaterAnalysisElements Copy() => (IrrigationWaterAnalysisElements)MemberwiseClone();
    }
}
