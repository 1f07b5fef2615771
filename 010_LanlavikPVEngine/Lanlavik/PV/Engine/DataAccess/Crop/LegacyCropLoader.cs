/*
 * Builds one SQL batch in two steps. It first sums vine feet per crop and harvest year into a
 * table variable, then selects the crops from their plots and left-joins those sums. The same
 * optional plot, crop and harvest-year filters apply to both steps, and only filters that are set
 * add conditions and parameters. SQL errors are recorded in the BusinessResult and rethrown.
 */
using System;
using System.Data;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess.Crop;

/// <summary>
/// The crop print's loader when no blank rows are asked for (CropLoader): the crops of the filter (those given, on the
/// plots given, of the harvest year given), one row per crop and harvest year, with the columns of the blank-row path
/// (CropLoader.CreateDataTable) and their vine feet summed over the plots. The order is the caller's ORDER BY clause;
/// the reader closes the connection when it is disposed.
/// </summary>
public sealed class LegacyCropLoader
{
	private readonly ConnectBase _connect;

	private readonly BusinessResult _br;

	public LegacyCropLoader(ConnectBase connect, BusinessResult br)
	{
		_connect = connect;
		// With no BusinessResult given, a private one takes the SQL errors, so the caller never
		// sees them there; the exception itself is still rethrown.
		_br = br ?? new BusinessResult();
	}

	public IDataReader Load(CropFilter filter, string orderBy)
	{
		ParameterHelper.CheckNullParameter(filter, "filter");
		// A filter counts only when it is set and non-empty. An empty plot or crop list means no
		// restriction rather than no rows, and a harvest year that passes GuidHelper.IsNullOrEmpty
		// means all years.
		bool byPlots = filter.SelectedPlotsId != null && filter.SelectedPlotsId.Count > 0;
		bool byCrops = filter.CropIds != null && filter.CropIds.Count > 0;
		bool byHarvestYear = !GuidHelper.IsNullOrEmpty(filter.HarvestYearId);

		StringBuilder sb = new StringBuilder();
		sb.AppendLine(@"
DECLARE @TableNumberFeetInPlantedGrapeTemp TABLE (CropId uniqueidentifier, HarvestYearId uniqueidentifier, NumberFeetReal decimal(18,7), NumberFeetTheoretical decimal(18,7), NumberFeetDead decimal(18,7))
INSERT INTO @TableNumberFeetInPlantedGrapeTemp (CropId, HarvestYearId, NumberFeetReal, NumberFeetTheoretical, NumberFeetDead)
(SELECT P.CropId, P.HarvestYearId, SUM(PlantedGrape.RealVineFeetNumber), SUM(PlantedGrape.Surface * PlantedGrape.Density), SUM(PlantedGrape.DeadVineFeetNumber)
 FROM PV.Plot AS P
 INNER JOIN PV.PlantedGrape AS PlantedGrape ON (P.DomainId = PlantedGrape.DomainId AND P.Id = PlantedGrape.PlotId)
 WHERE P.DomainId = @DomainId");
		// These are the same conditions as in the main query, so the sums cover only the selected
		// plots: with two of a crop's three vine plots selected, its feet counts add up those two
		// alone.
		AppendConditions(sb, byPlots, byCrops, byHarvestYear);
		// DISTINCT collapses the one row per plot into one row per crop and harvest year. Crops
		// with no PlantedGrape rows find no sum and get 0 feet through ISNULL. EST_VIDE is always
		// 0 because every row here is a real crop.
		sb.AppendLine(@" GROUP BY P.CropId, P.HarvestYearId)
SELECT DISTINCT C.CropId AS IDT,
    H.Name AS NOM,
    ISNULL(U_RES.Text, U.Symbol) AS UNITE,
    ISNULL(U.Conversion, 0) AS CONVERSION,
    ISNULL(FeetTemp.NumberFeetTheoretical, 0) AS NBRE_PIEDS_THEORIQUE,
    ISNULL(FeetTemp.NumberFeetReal, 0) AS NBRE_PIEDS_REELS,
    ISNULL(FeetTemp.NumberFeetDead, 0) AS NBRE_PIEDS_MORTS,
    HY.YearId AS CAMPAGNE,
    HY.Id AS CAMPAGNE_IDT,
    CAST(0 AS smallint) AS EST_VIDE
FROM PV.Plot P
INNER JOIN PV.HarvestYear HY ON P.HarvestYearId = HY.Id AND P.DomainId = HY.DomainId
INNER JOIN PV.Crop C ON P.CropId = C.CropId AND P.DomainId = C.DomainId
LEFT OUTER JOIN PV.Harvest H ON H.Id = C.CropId AND H.DomainId = C.DomainId
LEFT OUTER JOIN PV.Unit U ON U.Id = C.UnitId AND (U.DomainId = C.DomainId OR U.DomainId = @LanlavikDomainId)
LEFT OUTER JOIN @TableNumberFeetInPlantedGrapeTemp FeetTemp ON FeetTemp.CropId = C.CropId AND FeetTemp.HarvestYearId = HY.Id");
		// The discarded out value is not needed for this query.
		sb.AppendLine(SqlQueryService.GetResourceStringJoin("U", "U_RES", "SymbolResourceId", out bool _));
		sb.AppendLine(" WHERE P.DomainId = @DomainId");
		AppendConditions(sb, byPlots, byCrops, byHarvestYear);
		// orderBy is appended after a space exactly as given, so it must be a complete clause or
		// empty; a null string appends nothing.
		sb.Append(' ').Append(orderBy).Append(';');

		// The reader opened below closes this local connection when the caller disposes it, so the
		// caller owns that disposal.
		ConnectBase connectLocal = DalHelper.GetConnectLocal(_connect);
		try
		{
			SqlCommand cmd = connectLocal.CreateSqlCommand(sb.ToString());
			cmd.Parameters.Clear();
			cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			if (byPlots)
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.SelectedPlotsId));
			}
			if (byCrops)
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", filter.CropIds));
			}
			if (byHarvestYear)
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId.Value));
			}
			return cmd.ExecuteReader(CommandBehavior.CloseConnection);
		}
		catch (SqlException sqlException)
		{
			// The error is recorded in _br first; the bare throw then keeps the original stack
			// trace.
			new SqlDataExceptionHandler<object>().Analyze(sqlException, _br);
			throw;
		}
	}

	private static void AppendConditions(StringBuilder sb, bool byPlots, bool byCrops, bool byHarvestYear)
	{
		if (byPlots)
		{
			sb.AppendLine(" AND P.Id IN (SELECT Id FROM @PlotIds)");
		}
		if (byCrops)
		{
			sb.AppendLine(" AND P.CropId IN (SELECT Id FROM @CropIds)");
		}
		if (byHarvestYear)
		{
			sb.AppendLine(" AND P.HarvestYearId = @HarvestYearId");
		}
	}
}
