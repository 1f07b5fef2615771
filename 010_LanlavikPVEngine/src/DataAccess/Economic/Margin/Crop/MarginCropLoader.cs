/*
 * Loads margin crops for a set of plot ids in the current domain. GetQuery builds a SQL batch that
 * first totals planted-grape vine counts per crop into a table variable, then joins each plot to
 * its harvest year, crop, harvest name, unit and those totals. Execute binds the domain, the
 * shared Lanlavik domain and the plot id table, then maps each result row to an
 * EconomicMarginCrop. It completes the session only when BR reports success. Crops is cleared at
 * the start of each call, so repeated calls do not accumulate rows.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Crop;

public sealed class MarginCropLoader
{
	private BusinessResult _br;

	public BusinessResult BR
	{
		get
		{
			if (_br == null)
			{
				_br = new BusinessResult();
			}
			return _br;
		}
		set
		{
			_br = value;
		}
	}

	public ConnectBase Connect { get; set; }

	public IEnumerable<Guid> PlotIds { get; set; }

	/// <summary>
	/// Filled only by Execute; every loaded item has IsBlank false, so blanks come only from later
	/// padding.
	/// </summary>
	public List<EconomicMarginCrop> Crops { get; set; } = new List<EconomicMarginCrop>();

	public static string GetQuery()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Theoretical feet are the sum of Surface × Density; for example, plantings of 0.5 × 4000
		// and 1 × 4500 give 6500. ISNULL turns a crop with no planted-grape rows into zeros.
		// Because the crop is left-joined, a plot without a crop still yields a row with null IDT
		// and NOM. DISTINCT merges plots that share a crop and harvest year into one row. The unit
		// may belong to the crop's domain or to @LanlavikDomainId.
		stringBuilder.AppendLine("DECLARE @TableNumberFeetInPlantedGrapeTemp TABLE (CropId uniqueidentifier, NumberFeetReal decimal, NumberFeetTheoretical decimal, NumberFeetDead decimal)\r\n\r\nINSERT INTO @TableNumberFeetInPlantedGrapeTemp (CropId, NumberFeetReal, NumberFeetTheoretical, NumberFeetDead)\r\n(SELECT Plot.CropId,\r\nSUM(PlantedGrape.RealVineFeetNumber),\r\nSUM(PlantedGrape.Surface * PlantedGrape.Density),\r\nSUM(PlantedGrape.DeadVineFeetNumber)\r\nFROM PV.Plot AS Plot\r\nINNER JOIN PV.PlantedGrape AS PlantedGrape ON (Plot.DomainId = PlantedGrape.DomainId AND Plot.Id = PlantedGrape.PlotId)\r\nWHERE Plot.DomainId = @DomainId\r\nAND Plot.Id IN (SELECT Id FROM @PlotIds)\r\nGROUP BY Plot.CropId)\r\n\r\nSELECT DISTINCT C.CropId AS IDT,\r\nHY.Id AS CAMPAGNE_IDT,\r\nHY.YearId AS CAMPAGNE,\r\nH.Name AS NOM,\r\nISNULL(U.Conversion, 0) AS CONVERSION,\r\nISNULL(U_RES.Text, U.Symbol) AS UNITE,\r\nISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetReal, 0) AS NBRE_PIEDS_REELS,\r\nISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetTheoretical, 0) AS NBRE_PIEDS_THEORIQUE,\r\nISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetDead, 0) AS NBRE_PIEDS_MORTS\r\nFROM @PlotIds PIds\r\nINNER JOIN PV.Plot P ON PIds.Id = P.Id AND P.DomainId = @DomainId\r\nINNER JOIN PV.HarvestYear HY ON P.HarvestYearId = HY.Id AND P.DomainId = HY.DomainId\r\nLEFT OUTER JOIN PV.Crop C ON P.CropId = C.CropId AND P.DomainId = C.DomainId\r\nLEFT OUTER JOIN PV.Harvest H ON H.Id = C.CropId AND H.DomainId = C.DomainId\r\nLEFT OUTER JOIN PV.Unit U ON U.Id = C.UnitId AND (U.DomainId = C.DomainId OR U.DomainId = @LanlavikDomainId)\r\nLEFT OUTER JOIN @TableNumberFeetInPlantedGrapeTemp TableNumberFeetInPlantedGrapeTemp ON TableNumberFeetInPlantedGrapeTemp.CropId = C.CropId");
		// Appends a join aliased U_RES on U.SymbolResourceId, whose text UNITE prefers over
		// U.Symbol; the out value is discarded.
		stringBuilder.Append(SqlQueryService.GetResourceStringJoin("U", "U_RES", "SymbolResourceId", out var _));
		// Ends the batch after the appended join.
		stringBuilder.Append(";");
		return stringBuilder.ToString();
	}

	public void Execute()
	{
		Crops.Clear();
		using (DataAccessSession<SqlDataExceptionHandler<EconomicMarginCrop>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<EconomicMarginCrop>>(Connect, BR))
		{
			using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(GetQuery()))
			{
				dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
				// The same plot id table feeds both the vine totals and the main select.
				dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", PlotIds));
				using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
				{
					while (dataAccessReaderResult.Read())
					{
						EconomicMarginCrop item = new EconomicMarginCrop
						{
							Id = SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "IDT"),
							Name = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "NOM"),
							UnitSymbol = SqlQueryService.GetStringFromDataReader(dataAccessReaderResult, "UNITE"),
							UnitConvFactor = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "CONVERSION"),
							TheoricalVineFeetNumber = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "NBRE_PIEDS_THEORIQUE"),
							RealVineFeetNumber = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "NBRE_PIEDS_REELS"),
							DeadVineFeetNumber = SqlQueryService.GetDecimalFromDataReader(dataAccessReaderResult, "NBRE_PIEDS_MORTS"),
							YearId = SqlQueryService.GetIntFromDataReader(dataAccessReaderResult, "CAMPAGNE"),
							HarvestYearId = SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "CAMPAGNE_IDT"),
							IsBlank = false
						};
						Crops.Add(item);
					}
				}
			}
			// When BR is not successful, Complete is skipped as the session is disposed.
			if (BR.IsSuccess)
			{
				dataAccessSession.Complete();
			}
		}
	}
}
