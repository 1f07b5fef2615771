namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    using Lanlavik.Data;
	using Lanlavik.PV.Common.Analysis;
	using Lanlavik.PV.Common.Analysis.IrrigationWater;
	using Lanlavik.PV.Common.List.Unit;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq.Expressions;
	using static Lanlavik.Data.BusinessErrorKinds;

    /// <summary>
    /// Entity specific rules for analysis of type irrigation water
    /// </summary>
    public static class IrrigationWaterAnalysisRule
    {
        /// <summary>
        /// Check if the collect date is not posterior to the analysis date
        /// </summary>
        public static BusinessResult CheckDateConsistency(IrrigationWaterAnalysis analysis)
        {
            var br = new BusinessResult();

            // DateTime.Compare is greater than zero only when the collect date is strictly later,
            // so a sample collected and analysed on the same day passes.
            if (System.DateTime.Compare(analysis.Description.CollectDate, analysis.Description.AnalysisDate) > 0)
            {
                // The error is attached to the collect date field, so the message shows beside
                // that input rather than beside the analysis date.
                br.AddError((() => analysis.Description.CollectDate), FieldRef.DateToDate, "Core.Analysis.IrrigationWater.Message.CollecteDateLater");
            }

            return br;
        }

        /// <summary>
        /// Check range of new value elements
        /// </summary>
        /// <param name="br">The business result</param>
        /// <param name="value">The value of the analyse's element</param>
        /// <param name="analysisData">The values</param>
        /// <param name="field">The field path</param>
        /// <param name="symbol">The symbol of the value</param>
        private static void CheckElementRange(
            BusinessResult br, 
            decimal? value, 
            AnalysisData analysisData, 
            Expression<Func<decimal?>> field, 
            string symbol = "")
        {
            // A null value means the element was not measured and is never range checked. Both
            // bounds are inclusive, so a value equal to MinValue or MaxValue passes.
            if (value != null && (value < analysisData.MinValue || value > analysisData.MaxValue))
            {
                // The bounds are formatted with N0, so they lose their decimals in the message: a
                // MaxValue of 8.5 shows as "9" in most cultures, even though 8.6 is the value that
                // fails.
                br.AddError(
                    field, 
                    Rule.RuleBase, 
                    "Core.Analysis.IrrigationWater.Message.OutOfRangeError", 
                    analysisData.Name, 
                    string.Format(CultureInfo.CurrentCulture, "{0:N0}", analysisData.MinValue), 
                    string.Format(CultureInfo.CurrentCulture, "{0:N0}", analysisData.MaxValue), 
                    " " + symbol);
            }
        }

        /// <summary>
        /// Check if the value of the unit is between the min and max of analysis datas
        /// </summary>
        /// <param name="analysis">The water analysis</param>
        /// <param name="analysisDatas">Analysis datas</param>
        /// <param name="units">Units of water analysis</param>
        /// <returns>The business result</returns>
        public static BusinessResult CheckMinMaxUnitConsistency(
            IrrigationWaterAnalysis analysis, 
            Dictionary<int, AnalysisData> analysisDatas, 
            Dictionary<System.Guid, LookupUnit> units)
        {
            // Every lookup below throws KeyNotFoundException if analysisDatas lacks a key or units
            // lacks the DefaultUnitId of that key. Callers must supply the whole set even when the
            // element values are null.
            var br = new BusinessResult();

            //Nitrogen
            CheckElementRange(
                br, 
                analysis.Elements.TotalNitrogen,
                analysisDatas[24],
                (() => analysis.Elements.TotalNitrogen),
                units[analysisDatas[24].DefaultUnitId].Symbol);

            //Phosphorus
            CheckElementRange(
                br,
                analysis.Elements.Phosphorus,
                analysisDatas[8],
                (() => analysis.Elements.Phosphorus),
                units[analysisDatas[8].DefaultUnitId].Symbol);

            //Potasuim
            CheckElementRange(
                br,
                analysis.Elements.Potassium,
                analysisDatas[9],
                (() => analysis.Elements.Potassium),
                units[analysisDatas[9].DefaultUnitId].Symbol);

            //Boron
            CheckElementRange(
                br,
                analysis.Elements.Boron,
                analysisDatas[31],
                (() => analysis.Elements.Boron),
                units[analysisDatas[31].DefaultUnitId].Symbol);

            //Calcium
            CheckElementRange(
                br,
                analysis.Elements.Calcium,
                analysisDatas[10],
                (() => analysis.Elements.Calcium),
                units[analysisDatas[10].DefaultUnitId].Symbol);

            //Bicarbonate
            CheckElementRange(
                br,
                analysis.Elements.Bicarbonate,
                analysisDatas[42],
                (() => analysis.Elements.Bicarbonate),
                units[analysisDatas[42].DefaultUnitId].Symbol);

            //Chloride
            CheckElementRange(
                br,
                analysis.Elements.Chloride,
                analysisDatas[41],
                (() => analysis.Elements.Chloride),
                units[analysisDatas[41].DefaultUnitId].Symbol);

            //Sodium
            CheckElementRange(
                br,
                analysis.Elements.Sodium,
                analysisDatas[12],
                (() => analysis.Elements.Sodium),
                units[analysisDatas[12].DefaultUnitId].Symbol);

            //H2OpHMesure
            CheckElementRange(
                br,
                analysis.Elements.H2OpH,
                analysisDatas[16],
                (() => analysis.Elements.H2OpH),
                "");

            //Electrical consuctivity
            CheckElementRange(
                br,
                analysis.Elements.ElectricalConductivity,
                analysisDatas[43],
                (() => analysis.Elements.ElectricalConductivity),
                units[analysisDatas[43].DefaultUnitId].Symbol);

            //Soduim Absorption Rato
            CheckElementRange(
                br,
                analysis.Elements.SodiumAbsorptionRatio,
                analysisDatas[44],
                (() => analysis.Elements.SodiumAbsorptionRatio),
                "");

            // All elements are checked and every error is collected in one result; no error stops
            // the remaining checks.
            return br;
        }

        /// <summary>
        /// Prepare a clone of an irrigation water analysis
        /// </summary>
        /// <param name="analysis">The irrigation water analysis</param>
        /// <returns>A duplicated analysis</returns>
        public static IrrigationWaterAnalysis Clone(IrrigationWaterAnalysis analysis)
        {
            // Only the identity and the number are reset. Dates and element values are carried
            // over from the source as they are.
            var cloneAnalysis = analysis.Clone();
            cloneAnalysis.Id = System.Guid.NewGuid();
            // The number is cleared so the copy is not shown under the number of the source
            // analysis.
            cloneAnalysis.Description.Number = string.Empty;

            return cloneAnalysis;
        }
    }
}
