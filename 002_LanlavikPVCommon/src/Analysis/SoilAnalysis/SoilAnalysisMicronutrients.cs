/*
 * Holds the trace-element and heavy-metal results of one soil analysis as nullable decimals, each
 * with a non-nullable unit Id. Boron, copper, iron, manganese, molybdenum and zinc also carry a
 * nullable method Id; the other eight elements have only a unit.
 */
using System;

namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>Trace elements and heavy metals a soil analysis measures, each with its unit (null when not measured).</summary>
    public class SoilAnalysisMicronutrients
    {
        /// <summary>
        /// Members follow the alphabetical order of the elements, each value followed by its Ids.
        /// </summary>
        public decimal? Aluminum { get; set; }

        public Guid AluminumUnitId { get; set; }

        public decimal? Arsenic { get; set; }

        public Guid ArsenicUnitId { get; set; }

        public decimal? Boron { get; set; }

        /// <summary>
        /// The method Id is nullable on its own, so a measured value may have no recorded method,
        /// and a method may be set without a value.
        /// </summary>
        public int? BoronMethodId { get; set; }

        public Guid BoronUnitId { get; set; }

        public decimal? Cadmium { get; set; }

        public Guid CadmiumUnitId { get; set; }

        public decimal? Chromium { get; set; }

        public Guid ChromiumUnitId { get; set; }

        public decimal? Copper { get; set; }

        public int? CopperMethodId { get; set; }

        public Guid CopperUnitId { get; set; }

        public decimal? Iron { get; set; }

        public int? IronMethodId { get; set; }

        public Guid IronUnitId { get; set; }

        public decimal? Lead { get; set; }

        public Guid LeadUnitId { get; set; }

        public decimal? Manganese { get; set; }

        public int? ManganeseMethodId { get; set; }

        public Guid ManganeseUnitId { get; set; }

        public decimal? Mercury { get; set; }

        public Guid MercuryUnitId { get; set; }

        public decimal? Molybdenum { get; set; }

        public int? MolybdenumMethodId { get; set; }

        public Guid MolybdenumUnitId { get; set; }

        public decimal? Nickel { get; set; }

        public Guid NickelUnitId { get; set; }

        public decimal? Selenium { get; set; }

        public Guid SeleniumUnitId { get; set; }

        public decimal? Zinc { get; set; }

        public int? ZincMethodId { get; set; }

        public Guid ZincUnitId { get; set; }
    }
}
