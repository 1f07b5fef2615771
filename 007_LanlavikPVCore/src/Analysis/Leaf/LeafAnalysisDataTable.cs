/*
 * Turns one leaf analysis's nutrient results into rows of a DataTable, one row per nutrient. The
 * public Insert fans an element object and a micronutrient object out to the private Insert, which
 * writes a single row keyed by the analysis id and a fixed AnalysisDataId for that nutrient.
 */
using System;
using System.Data;
using System.Globalization;

using Lanlavik.PV.Common.Analysis.Leaf;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    public static class LeafAnalysisDataTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("LeafAnalysisId", typeof(Guid));
                tbl.Columns.Add("AnalysisDataId", typeof(int));
                tbl.Columns.Add("UnitId", typeof(Guid));
                tbl.Columns.Add("Value", typeof(decimal));
                tbl.Columns.Add("ElementContentClassId", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        public static void Insert(DataTable tbl, Guid leafAnalysisId, LeafAnalysisElements elements, LeafAnalysisMicronutrients micronutrients)
        {
            // Always appends eleven rows, six from elements and five from micronutrients, even
            // when either object is null: the null-conditional reads then yield nulls and the rows
            // get DBNull for value and class. Each nutrient passes its own hard-coded
            // AnalysisDataId as elementId.
            Insert(tbl, leafAnalysisId, 10, elements?.Calcium, elements?.CalciumUnitId, elements?.CalciumElementClassId);
            Insert(tbl, leafAnalysisId, 11, elements?.Magnesium, elements?.MagnesiumUnitId, elements?.MagnesiumElementClassId);
            Insert(tbl, leafAnalysisId, 8, elements?.Phosphorus, elements?.PhosphorusUnitId, elements?.PhosphorusElementClassId);
            Insert(tbl, leafAnalysisId, 9, elements?.Potassium, elements?.PotassiumUnitId, elements?.PotassiumElementClassId);
            Insert(tbl, leafAnalysisId, 13, elements?.Sulfur, elements?.SulfurUnitId, elements?.SulfurElementClassId);
            Insert(tbl, leafAnalysisId, 24, elements?.TotalNitrogen, elements?.TotalNitrogenUnitId, elements?.TotalNitrogenElementClassId);

            Insert(tbl, leafAnalysisId, 31, micronutrients?.Boron, micronutrients?.BoronUnitId, micronutrients?.BoronElementClassId);
            Insert(tbl, leafAnalysisId, 29, micronutrients?.Copper, micronutrients?.CopperUnitId, micronutrients?.CopperElementClassId);
            Insert(tbl, leafAnalysisId, 30, micronutrients?.Iron, micronutrients?.IronUnitId, micronutrients?.IronElementClassId);
            Insert(tbl, leafAnalysisId, 28, micronutrients?.Manganese, micronutrients?.ManganeseUnitId, micronutrients?.ManganeseElementClassId);
            Insert(tbl, leafAnalysisId, 27, micronutrients?.Zinc, micronutrients?.ZincUnitId, micronutrients?.ZincElementClassId);
        }

        /// <summary>
        /// A missing unit becomes Guid.Empty rather than DBNull, while a missing value or content
        /// class becomes DBNull.Value; for example value null, unit null and class 2 give Value
        /// DBNull, UnitId Guid.Empty and ElementContentClassId 2.
        /// </summary>
        private static void Insert(DataTable tbl, Guid leafAnalysisId, int elementId, decimal? value, Guid? unitId, int? elementContentClassId)
        {
            var row = tbl.NewRow();
            row["LeafAnalysisId"] = leafAnalysisId;
            row["AnalysisDataId"] = elementId;
            row["UnitId"] = unitId.HasValue ? unitId.Value : Guid.Empty;
            // The cast to object lets the conditional operator choose between the boxed decimal
            // and DBNull.Value, which share no other common type.
            row["Value"] = value.HasValue ? (object)value : DBNull.Value;
            row["ElementContentClassId"] = elementContentClassId.HasValue ? (object)elementContentClassId : DBNull.Value;
            tbl.Rows.Add(row);
        }
    }
}
