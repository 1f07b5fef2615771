/*
 * Holds one crop's economic-margin data: its identity, unit symbol and conversion factor, its
 * theoretical, real and dead vine feet, and the year it belongs to.
 */
using Lanlavik.PV.Common;
using System;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Crop
{
    /// <summary>
    /// Classe contenant les données de marge économique par culture
    /// </summary>
    public sealed class EconomicMarginCrop
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string UnitSymbol { get; set; }
        public decimal UnitConvFactor { get; set; }
        public decimal TheoricalVineFeetNumber { get; set; }
        public decimal RealVineFeetNumber { get; set; }
        public decimal DeadVineFeetNumber { get; set; }
        public int YearId { get; set; }
        public Guid HarvestYearId { get; set; }
        public bool IsBlank { get; set; }

        /// <summary>
        /// Each call returns a placeholder with a new Id, flagged IsBlank and with empty texts.
        /// Every number stays zero and HarvestYearId stays Guid.Empty.
        /// </summary>
        public static EconomicMarginCrop CreateBlank()
        {
            return new EconomicMarginCrop
            {
                Id = Guid.NewGuid(),
                Name = string.Empty,
                UnitSymbol = string.Empty,
                IsBlank = true
            };
        }
    }
}
