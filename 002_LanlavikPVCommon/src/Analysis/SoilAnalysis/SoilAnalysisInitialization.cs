/*
 * Carries the values a new soil analysis starts from: the owning farm group, the analysis and
 * collect dates, ExternalThirdId and ImageId. For each measured value it also holds the unit,
 * method or element class to preset. These mirror the unit, method and class members of
 * SoilAnalysisElements, SoilAnalysisGranulometry and SoilAnalysisMicronutrients one for one, but
 * no measured values.
 */
using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Defaults a new soil analysis starts from: farm or group, dates, laboratory, image, and the unit, method and class of each value.</summary>
    public class SoilAnalysisInitialization
    {
        public Guid AluminumUnitId { get; set; }

        public Guid AmmoniacalNUnitId { get; set; }

        /// <summary>
        /// Both dates are nullable, so null means no default date is given.
        /// </summary>
        public DateTime? AnalysisDate { get; set; }

        public Guid ArsenicUnitId { get; set; }

        /// <summary>
        /// Micronutrient method Ids are nullable, so none has to be preset; PhosphorusMethodId
        /// below is a non-nullable int and always presets one.
        /// </summary>
        public int? BoronMethodId { get; set; }

        public Guid BoronUnitId { get; set; }

        public Guid CECSaturationUnitId { get; set; }

        public Guid CECUnitId { get; set; }

        public Guid CadmiumUnitId { get; set; }

        public Guid CalciumUnitId { get; set; }

        public Guid ChromiumUnitId { get; set; }

        public Guid ClayUnitId { get; set; }

        public Guid CoarseSandUnitId { get; set; }

        public Guid CoarseSiltUnitId { get; set; }

        public Guid CobbleUnitId { get; set; }

        public DateTime? CollectDate { get; set; }

        public int? CopperMethodId { get; set; }

        public Guid CopperUnitId { get; set; }

        /// <summary>
        /// ExternalThirdId, FarmGroupId and ImageId are non-nullable Guids, so each always carries
        /// a value whether it was set or not.
        /// </summary>
        public Guid ExternalThirdId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid FineSandUnitId { get; set; }

        public Guid FineSiltUnitId { get; set; }

        public Guid FreeCaCO3UnitId { get; set; }

        public Guid GravelUnitId { get; set; }

        public Guid ImageId { get; set; }

        public int? IronMethodId { get; set; }

        public Guid IronUnitId { get; set; }

        public Guid LeadUnitId { get; set; }

        /// <summary>
        /// Element classes exist only for magnesium, organic matter, phosphorus, potassium and
        /// total nitrogen, matching SoilAnalysisElements.
        /// </summary>
        public int? MagnesiumElementClassId { get; set; }

        public Guid MagnesiumUnitId { get; set; }

        public int? ManganeseMethodId { get; set; }

        public Guid ManganeseUnitId { get; set; }

        public Guid MercuryUnitId { get; set; }

        public Guid MineralNUnitId { get; set; }

        public int? MolybdenumMethodId { get; set; }

        public Guid MolybdenumUnitId { get; set; }

        public Guid NickelUnitId { get; set; }

        public Guid NitricNUnitId { get; set; }

        public int? OrganicMatterElementClassId { get; set; }

        public Guid OrganicMatterUnitId { get; set; }

        public Guid OrganicNUnitId { get; set; }

        public int? PhosphorusElementClassId { get; set; }

        public int PhosphorusMethodId { get; set; }

        public Guid PhosphorusUnitId { get; set; }

        public int? PotassiumElementClassId { get; set; }

        public Guid PotassiumUnitId { get; set; }

        public Guid SeleniumUnitId { get; set; }

        public Guid SodiumUnitId { get; set; }

        public Guid SulfurUnitId { get; set; }

        public Guid TotalCaCO3UnitId { get; set; }

        public Guid TotalCarbonUnitId { get; set; }

        public int? TotalNitrogenElementClassId { get; set; }

        public Guid TotalNitrogenUnitId { get; set; }

        public int? ZincMethodId { get; set; }

        public Guid ZincUnitId { get; set; }
    }
}
