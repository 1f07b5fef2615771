using System;
using System.Data;
using System.Globalization;

using Lanlavik.PV.Common.Analysis.IrrigationWater;


namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    /// <summary>
    ///     <para>
    ///         Classe de définition de la structure de données pour la valorisation des éléments d'un analyse d'eau
    ///         d'irrigation.
    ///     </para>
    /// </summary>
    public static class IrrigationWaterAnalysisDataTable
	{
		/// <summary>
		/// Builds an empty table whose column names, order and types form the element rows of one
		/// irrigation-water analysis; changing them changes what every caller passes to the
		/// database.
		/// </summary>
		public static DataTable Create()
		{
            var tbl = new DataTable();
            // If adding a column throws, the half-built table is disposed before the exception
            // propagates, so no partly built table escapes to the caller.
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("IrrigationWaterAnalysisId", typeof(Guid));
                tbl.Columns.Add("AnalysisDataId", typeof(int));
                tbl.Columns.Add("UnitId", typeof(Guid));
                tbl.Columns.Add("Value", typeof(decimal));

            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
		}

	    /// <summary>
	    /// 	<para>
	    /// 	    Charger les données pour le type table passée en paramètre.
	    /// 	</para>
	    /// </summary>
        /// <param name="tbl">Le type de données de la table devant contenir les éléments de l'analyse.</param>
	    /// <param name="irrigationWaterAnalysisId"> Identifiant de l'analyse d'eau d'irrigation</param>
	    /// <param name="elements"> Liste des éléments à insérer</param>
	    public static void Insert(DataTable tbl, Guid irrigationWaterAnalysisId, IrrigationWaterAnalysisElements elements)
        {
            // Always writes exactly twelve rows per analysis, even when elements is null; missing
            // values become DBNull rows rather than absent rows.
            Insert(tbl, irrigationWaterAnalysisId, 10, elements?.Calcium, elements?.CalciumUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 42, elements?.Bicarbonate, elements?.BicarbonateUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 8, elements?.Phosphorus, elements?.PhosphorusUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 9, elements?.Potassium, elements?.PotassiumUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 41, elements?.Chloride, elements?.ChlorideUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 12, elements?.Sodium, elements?.SodiumUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 24, elements?.TotalNitrogen, elements?.TotalNitrogenUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 11, elements?.Magnesium, elements?.MagnesiumUnitId);
            // pH and the ratio below carry no unit, so they are always stored with Guid.Empty as
            // their unit.
            Insert(tbl, irrigationWaterAnalysisId, 16, elements?.H2OpH, Guid.Empty);
            Insert(tbl, irrigationWaterAnalysisId, 43, elements?.ElectricalConductivity, elements?.ElectricalConductivityUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 31, elements?.Boron, elements?.BoronUnitId);
            Insert(tbl, irrigationWaterAnalysisId, 44, elements?.SodiumAbsorptionRatio, Guid.Empty);
        }

        private static void Insert(DataTable tbl, Guid irrigationWaterAnalysisId, int elementId, Decimal? value, Guid? unitId)
        {
            var dr = tbl.NewRow();
            dr["IrrigationWaterAnalysisId"] = irrigationWaterAnalysisId;
            dr["AnalysisDataId"] = elementId;
            // A null or empty unit is stored as Guid.Empty, never as DBNull, so the UnitId column
            // is never null.
            dr["UnitId"] = unitId.IsNullOrEmpty() ? Guid.Empty : unitId;
            // The cast to object makes both branches one type; a null value becomes DBNull while
            // the row is still added.
            dr["Value"] = value.HasValue ? value : (object)DBNull.Value;
            tbl.Rows.Add(dr);
        }
    }
}
