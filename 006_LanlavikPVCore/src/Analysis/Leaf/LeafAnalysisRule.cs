/*
 * Validation and duplication rules for leaf analyses. Each check builds its own BusinessResult and
 * records problems with AddError against a field expression instead of throwing, so one call can
 * report several errors at once. The value check converts each present nutrient into the analysis
 * data's scale through its unit's conversion factor and compares it with that element's minimum
 * and maximum. Duplicate prepares a copy with a fresh identity and today's dates. The class is
 * static and holds no state, so the checks are independent of each other and of call order.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf
{
    using Lanlavik.Data;
	using Lanlavik.PV.Common.Analysis;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.PV.Common.List.Unit;
    using System;
    using System.Collections.Generic;
	using System.Globalization;
	using System.Linq.Expressions;
	using static Lanlavik.Data.BusinessErrorKinds;

	/// <summary>
	/// Entity specific rules for analysis of type leaf
	/// </summary>
	public static class LeafAnalysisRule
    {
        /// <summary>
        /// Check if the collect date is not posterior to the analysis date
        /// </summary>
        public static BusinessResult CheckDateConsistency(LeafAnalysis analysis)
        {
            var br = new BusinessResult();

            // DateTime.Compare is positive only when the collect date is strictly later than the
            // analysis date, so equal dates pass and only a later collect date is an error.
            if (System.DateTime.Compare(analysis.Description.CollectDate, analysis.Description.AnalysisDate) > 0)
            {
                // The error is attached to the collect date field through the expression, so the
                // field, not the analysis date, is what gets flagged.
                br.AddError((() => analysis.Description.CollectDate), FieldRef.DateToDate, "Core.Analysis.Leaf.Message.CollecteDateEarlier");
            }

            return br;
        }

        /// <summary>
        /// Perform leaf analysis's specific rules while it is different from other
        /// </summary>
        /// <param name="analysis">The leaf</param>
        /// <returns>The result</returns>
        public static BusinessResult CheckRequiredFields(LeafAnalysis analysis)
        {
            var result = new BusinessResult();

            // An unset DateTime equals its default value, so comparing with default(DateTime) is
            // how a missing date is detected.
            if (analysis.Description.AnalysisDate == default(System.DateTime))
            {
                result.AddError(() => analysis.Description.AnalysisDate, FieldRef.Required, "Core.Analysis.Leaf.Message.AnalysisDateRequired");
            }
            
            if (analysis.Description.CollectDate == default(System.DateTime))
            {
                result.AddError(() => analysis.Description.CollectDate, FieldRef.Required, "Core.Analysis.Leaf.Message.CollectDateRequired");
            }
			
			// All four checks run regardless of earlier failures, so an analysis with nothing
			// filled in gets four separate Required errors in one result.
			if (string.IsNullOrEmpty(analysis.Description.Name))
			{
				result.AddError(() => analysis.Description.Name, FieldRef.Required, "Core.Analysis.Leaf.Message.AnalysisNameRequired");
			}

			// A farm group id counts as missing whenever GuidHelper.IsNullOrEmpty returns true for
			// it, and then the Required error is raised.
			if (GuidHelper.IsNullOrEmpty(analysis.Description.FarmGroupId))
			{
				result.AddError(() => analysis.Description.FarmGroupId, FieldRef.Required, "Core.Analysis.Leaf.Message.FarmGroupRequired");
			}

			return result;
        }

        /// <summary>
        /// Check the consistency of value and it's unit
        /// Check if value get unit get the range between min and max value of the analysis datas
        /// </summary>
        /// <param name="analysis">The leaf analysis</param>
        /// <param name="analysisDatas">Analysis data</param>
        /// <param name="units">Units of leaf analysis</param>
        /// <returns>The result</returns>
        public static BusinessResult CheckValueElementsConsistency(
            LeafAnalysis analysis,
            Dictionary<int, AnalysisData> analysisDatas,
            Dictionary<System.Guid, LookupUnit> units)
        {
            var br = new BusinessResult();

            // A null Elements or Micronutrients group is skipped entirely, and within a group only
            // elements that have a value are checked, so empty fields never produce range errors.
            if (analysis.Elements != null)
            {
                //Calcium
                if (analysis.Elements.Calcium.HasValue)
                {
                    // Both lookups use the dictionary indexer, so a unit id missing from units, or
                    // an element key missing from analysisDatas, throws KeyNotFoundException
                    // instead of adding an error.
                    CheckValueElementConsistency(
                        units[analysis.Elements.CalciumUnitId],
                        analysisDatas[10],
                        analysis.Elements.Calcium.Value,
                        (() => analysis.Elements.Calcium),
                        br);
                }

                //Magnesium
                if (analysis.Elements.Magnesium.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Elements.MagnesiumUnitId],
                        analysisDatas[11],
                        analysis.Elements.Magnesium.Value,
                        (() => analysis.Elements.Magnesium),
                        br);
                }

                //Phosphorus
                if (analysis.Elements.Phosphorus.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Elements.PhosphorusUnitId],
                        analysisDatas[8],
                        analysis.Elements.Phosphorus.Value,
                        (() => analysis.Elements.Phosphorus),
                        br);
                }

                //Potassium
                if (analysis.Elements.Potassium.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Elements.PotassiumUnitId],
                        analysisDatas[9],
                        analysis.Elements.Potassium.Value,
                        (() => analysis.Elements.Potassium),
                        br);
                }

                //Sulphur
                if (analysis.Elements.Sulfur.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Elements.SulfurUnitId],
                        analysisDatas[13],
                        analysis.Elements.Sulfur.Value,
                        (() => analysis.Elements.Sulfur),
                        br);
                }

                //TotalNitrogen
                if (analysis.Elements.TotalNitrogen.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Elements.TotalNitrogenUnitId],
                        analysisDatas[24],
                        analysis.Elements.TotalNitrogen.Value,
                        (() => analysis.Elements.TotalNitrogen),
                        br);
                }
            }

            // Micronutrients follow the same pattern as the main elements, each pairing its own
            // unit id field with its own analysis data entry.
            if (analysis.Micronutrients != null)
            {
                //Boron
                if (analysis.Micronutrients.Boron.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Micronutrients.BoronUnitId],
                        analysisDatas[31],
                        analysis.Micronutrients.Boron.Value,
                        (() => analysis.Micronutrients.Boron),
                        br);
                }

                //Copper
                if (analysis.Micronutrients.Copper.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Micronutrients.CopperUnitId],
                        analysisDatas[29],
                        analysis.Micronutrients.Copper.Value,
                        (() => analysis.Micronutrients.Copper),
                        br);
                }

                //Iron
                if (analysis.Micronutrients.Iron.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Micronutrients.IronUnitId],
                        analysisDatas[30],
                        analysis.Micronutrients.Iron.Value,
                        (() => analysis.Micronutrients.Iron),
                        br);
                }

                //Manganese
                if (analysis.Micronutrients.Manganese.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Micronutrients.ManganeseUnitId],
                        analysisDatas[28],
                        analysis.Micronutrients.Manganese.Value,
                        (() => analysis.Micronutrients.Manganese),
                        br);
                }

                //Zinc
                if (analysis.Micronutrients.Zinc.HasValue)
                {
                    CheckValueElementConsistency(
                        units[analysis.Micronutrients.ZincUnitId],
                        analysisDatas[27],
                        analysis.Micronutrients.Zinc.Value,
                        (() => analysis.Micronutrients.Zinc),
                        br);
                }
            }

            return br;
        }

        /// <summary>
        /// Check consistency between value and it's unit
        /// </summary>
        /// <param name="unit">The unit of the element</param>
        /// <param name="analysisData">The analysis data of the element</param>
        /// <param name="value">The value of the element</param>
        /// <param name="path">Path of the field</param>
        /// <param name="br">The result</param>
        private static void CheckValueElementConsistency(
            LookupUnit unit,
            AnalysisData analysisData,
            decimal value,
            Expression<Func<decimal?>> path,
            BusinessResult br)
        {
            // Multiplying by the unit's Conversion brings the entered value onto the scale of
            // MinValue and MaxValue. For example, with a Conversion of 1000, an entered 2 becomes
            // 2000 before the comparison.
            var valueInRegulation = value * unit.Conversion;

            var min = analysisData.MinValue;

            var max = analysisData.MaxValue;

            // Both bounds are inclusive: a converted value exactly equal to min or max is
            // accepted.
            if (valueInRegulation < min || valueInRegulation > max)
            {
                // The bounds in the message are divided back by Conversion so the user sees them
                // in the unit they typed. With min 0, max 5000 and Conversion 1000, an entry of 6
                // becomes 6000 and is rejected, and the message shows 0 and 5 followed by the unit
                // symbol. The N0 format drops decimals, so fractional bounds appear rounded.
                br.AddError(
                    path,
                    Rule.RuleBase,
                    "Core.Analysis.Leaf.Message.ValueUnitConsistencyError",
                    analysisData.Name,
                    string.Format(CultureInfo.CurrentCulture, "{0:N0}", min / unit.Conversion),
                    string.Format(CultureInfo.CurrentCulture, "{0:N0}", max / unit.Conversion),
                    " " + unit.Symbol);
            }
        }
        
        /// <summary>
        /// Prepare the duplication of a Leaf Analysis
        /// </summary>
        /// <param name="analysis">Leaf analysis to clone</param>
        /// <returns>The analysis</returns>
        public static LeafAnalysis Duplicate(LeafAnalysis analysis)
        {
            // The copy comes from the analysis's own Clone. The lines below change only the copy's
            // identity and dates, and every other field keeps whatever Clone produced.
            var cloneAnalysis = analysis.Clone();
            // A new Guid gives the duplicate its own identity, so it is not confused with the
            // source analysis.
            cloneAnalysis.Id = System.Guid.NewGuid();
            // The number is cleared so the duplicate does not reuse the source's analysis number.
            cloneAnalysis.Description.Number = string.Empty;
            // Both dates are reset to today's local date at midnight.
            cloneAnalysis.Description.AnalysisDate = System.DateTime.Now.Date;
            // The collect date is set equal to the analysis date, so a freshly duplicated analysis
            // passes CheckDateConsistency, which rejects only a strictly later collect date.
            cloneAnalysis.Description.CollectDate = cloneAnalysis.Description.AnalysisDate;

            return cloneAnalysis;
        }
    }
}
