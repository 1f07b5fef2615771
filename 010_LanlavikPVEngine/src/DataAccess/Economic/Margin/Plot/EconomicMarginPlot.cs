/*
 * Holds one plot's economic-margin data: the names of the plot, crop, farm and variety, the
 * surface, the yield unit and its conversion factor, the real and dead vine feet, and the ids that
 * link the plot to its main plot, support, crop kind and year.
 */
using System;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Plot
{
    /// <summary>
    /// Classe contenant les données de marge économique par parcelle
    /// </summary>
    public sealed class EconomicMarginPlot
    {
        public string Name { get; set; }
        public string CropName { get; set; }
        public decimal Surface { get; set; }
        public decimal CropYieldUnitConvFactor { get; set; }
        public string CropYieldUnit { get; set; }
        public string FarmName { get; set; }
        public decimal RealVineFeetNumber { get; set; }
        public decimal DeadVineFeetNumber { get; set; }
        public string VarietyName { get; set; }
        public string NeededSortName { get; set; }
        public Guid MainPlotId { get; set; }
        public int CropKindId { get; set; }
        public Guid Id { get; set; }
        public Guid SupportId { get; set; }
        public int YearId { get; set; }

        /// <summary>
        /// Unlike the crop and variety blanks, this sets no Id and has no IsBlank flag. Every Guid
        /// field stays Guid.Empty and every number stays zero; only the six text fields are made
        /// empty rather than null.
        /// </summary>
        public static EconomicMarginPlot CreateBlank()
        {
            return new EconomicMarginPlot
            {
                Name = string.Empty,
                CropName = string.Empty,
                CropYieldUnit = string.Empty,
                FarmName = string.Empty,
                VarietyName = string.Empty,
                NeededSortName = string.Empty
            };
        }
    }
}
