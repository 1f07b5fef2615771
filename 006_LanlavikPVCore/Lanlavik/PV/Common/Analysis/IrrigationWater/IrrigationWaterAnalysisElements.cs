/*
 * Holds the values measured by one irrigation water analysis. Most values are nullable decimals
 * paired with a nullable Guid that gives their unit. The water origin and the way potassium is
 * expressed sit beside them, and Copy returns a separate object holding the same values.
 */
using System;

namespace Lanlavik.PV.Common.Analysis.IrrigationWater
{
    /// <summary>Values measured by an irrigation water analysis (null when not measured).</summary>
    public class IrrigationWaterAnalysisElements
    {
        /// <summary>
        /// A value and its ...UnitId are separate properties, so setting one leaves the other
        /// unchanged. A value set without its unit id therefore carries no unit.
        /// </summary>
        public decimal? TotalNitrogen { get; set; }

        public Guid? TotalNitrogenUnitId { get; set; }

        public decimal? Phosphorus { get; set; }

        public Guid? PhosphorusUnitId { get; set; }

        public decimal? Potassium { get; set; }

        public Guid? PotassiumUnitId { get; set; }

        public decimal? Calcium { get; set; }

        public Guid? CalciumUnitId { get; set; }

        public decimal? Magnesium { get; set; }

        public Guid? MagnesiumUnitId { get; set; }

        public decimal? Sodium { get; set; }

        public Guid? SodiumUnitId { get; set; }

        public decimal? Chloride { get; set; }

        public Guid? ChlorideUnitId { get; set; }

        public decimal? Bicarbonate { get; set; }

        public Guid? BicarbonateUnitId { get; set; }

        public decimal? Boron { get; set; }

        public Guid? BoronUnitId { get; set; }

        public decimal? H { get; set; }

        /// <summary>pH measured in water.</summary>
        public decimal? H2OpH { get; set; }

        public decimal? ElectricalConductivity { get; set; }

        public Guid? ElectricalConductivityUnitId { get; set; }

        public decimal? SodiumAbsorptionRatio { get; set; }

        /// <summary>Origin of the water.</summary>
        public string WaterOrigin { get; set; }

        /// <summary>How the potassium value is expressed (Undefined when not said).</summary>
        public PotassiumExpression PotassiumExpression { get; set; }

        /// <summary>
        /// MemberwiseClone copies each property into a new object. Changing the copy's numbers or
        /// ids does not affect the original, and the WaterOrigin string is shared, which immutable
        /// strings allow.
        /// </summary>
        internal IrrigationWaterAnalysisElements Copy() => (IrrigationWaterAnalysisElements)MemberwiseClone();
    }
}
