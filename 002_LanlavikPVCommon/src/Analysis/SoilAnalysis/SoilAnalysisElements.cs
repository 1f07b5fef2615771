/*
 * Holds the element and soil-characteristic results of one soil analysis as nullable decimals,
 * next to the Ids of their units, element classes and methods. A null value means the element was
 * not measured. Its unit Id is a non-nullable Guid, so it always carries some value, and a unit Id
 * alone does not show that a value exists.
 */
using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Elements and soil characteristics a soil analysis measures, each with its unit (null when not measured).</summary>
    public class SoilAnalysisElements
    {
        public decimal? AmmoniacalN { get; set; }

        public Guid AmmoniacalNUnitId { get; set; }

        public decimal? CEC { get; set; }

        /// <summary>Saturation of the cation exchange capacity.</summary>
        public decimal? CECSaturation { get; set; }

        public Guid CECSaturationUnitId { get; set; }

        public Guid CECUnitId { get; set; }

        /// <summary>
        /// Ratios and pH values (CNRatio, H2OpH, KClpH, KMgRatio) have no unit Id, and neither do
        /// IPC and SolubleSalts.
        /// </summary>
        public decimal? CNRatio { get; set; }

        public decimal? Calcium { get; set; }

        public Guid CalciumUnitId { get; set; }

        public decimal? FreeCaCO3 { get; set; }

        public Guid FreeCaCO3UnitId { get; set; }

        public decimal? H2OpH { get; set; }

        public decimal? IPC { get; set; }

        public decimal? KClpH { get; set; }

        public decimal? KMgRatio { get; set; }

        public decimal? Magnesium { get; set; }

        /// <summary>
        /// Only magnesium, organic matter, phosphorus, potassium and total nitrogen carry an
        /// element class; it is nullable on its own, whether or not the value is set.
        /// </summary>
        public int? MagnesiumElementClassId { get; set; }

        public Guid MagnesiumUnitId { get; set; }

        public decimal? MineralN { get; set; }

        public Guid MineralNUnitId { get; set; }

        public decimal? NitricN { get; set; }

        public Guid NitricNUnitId { get; set; }

        public decimal? OrganicMatter { get; set; }

        public int? OrganicMatterElementClassId { get; set; }

        public Guid OrganicMatterUnitId { get; set; }

        public decimal? OrganicN { get; set; }

        public Guid OrganicNUnitId { get; set; }

        public decimal? Phosphorus { get; set; }

        /// <summary>The stored correction of the phosphorus content (PV.SoilAnalysis_AnalysisDataCorrection).</summary>
        public decimal? PhosphorusCorrection { get; set; }

        public int? PhosphorusElementClassId { get; set; }

        /// <summary>
        /// Unlike the other Ids here, the phosphorus method is a non-nullable int, so it always
        /// holds a method even when Phosphorus is null.
        /// </summary>
        public int PhosphorusMethodId { get; set; }

        public Guid PhosphorusUnitId { get; set; }

        public decimal? Potassium { get; set; }

        public int? PotassiumElementClassId { get; set; }

        public Guid PotassiumUnitId { get; set; }

        public decimal? Sodium { get; set; }

        public Guid SodiumUnitId { get; set; }

        public decimal? SolubleSalts { get; set; }

        public decimal? Sulfur { get; set; }

        public Guid SulfurUnitId { get; set; }

        public decimal? TotalCaCO3 { get; set; }

        public Guid TotalCaCO3UnitId { get; set; }

        public decimal? TotalCarbon { get; set; }

        public Guid TotalCarbonUnitId { get; set; }

        public decimal? TotalNitrogen { get; set; }

        public int? TotalNitrogenElementClassId { get; set; }

        public Guid TotalNitrogenUnitId { get; set; }
    }
}
