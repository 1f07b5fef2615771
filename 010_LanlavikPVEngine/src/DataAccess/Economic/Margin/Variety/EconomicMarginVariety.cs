/*
 * Holds one row of economic-margin data per variety, crop and harvest year, as filled by
 * MarginVarietyLoader. Real and dead feet are whole numbers, while theoretical feet is a decimal
 * because it comes from surface times density.
 */
using Lanlavik.PV.Common;
using System;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Variety
{
    /// <summary>
    /// Classe contenant les données de marge économique par variété
    /// </summary>
    public sealed class EconomicMarginVariety
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid CropId { get; set; }
        public string CropName { get; set; }
        public Guid HarvestYearId { get; set; }
        public int YearId { get; set; }
        public string UnitSymbol { get; set; }
        public decimal UnitConversion { get; set; }
        public int RealFeetNumber { get; set; }
        public decimal TheoreticalFeetNumber { get; set; }
        public int DeadFeetNumber { get; set; }
        public bool IsBlank { get; set; }

        /// <summary>
        /// Gives a placeholder with a new Id and IsBlank set. CropId and HarvestYearId stay
        /// Guid.Empty and every number stays zero.
        /// </summary>
        public static EconomicMarginVariety CreateBlank()
        {
            return new EconomicMarginVariety
            {
                Id = Guid.NewGuid(),
                Code = string.Empty,
                Name = string.Empty,
                CropName = string.Empty,
                UnitSymbol = string.Empty,
                IsBlank = true
            };
        }
    }
}
