/*
 * Loads the plot rows used for economic margins, one per plot in a given list, and returns them as
 * a data reader for the caller to consume. LoadPlotMultiHarvestYearPlots builds a single SQL
 * batch. A table variable first sums real and dead vine feet per plot, then the main select joins
 * each plot to its crop, unit, farm, variety, islet and harvest year. Connect must be set before
 * the call, and BR collects what the data session reports.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Data;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Plot
{
    public sealed class PlotDAL
    {
        private BusinessResult _br;
        /// <summary>
        /// Created on first read, so the session always receives a result object even when the
        /// caller assigned none.
        /// </summary>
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

        /// <summary>
        /// Rows come back sorted by plot name, year, crop name and islet code. A plot with no
        /// PlantedGrape rows gets 0 real and 0 dead feet through ISNULL. A plot whose harvest year
        /// row is missing is dropped by the inner join.
        /// </summary>
        public IDataReader LoadPlotMultiHarvestYearPlots(PlotPrintingFilter filter)
        {
            DataAccessReaderResult ret;
            StringBuilder sb = new StringBuilder();

            // The table variable has one row per plot, so the left join cannot repeat plot rows:
            // PlantedGrape rows with 120 and 80 real feet give NumberFeetReal 200. PV.Harvest is
            // joined twice, by CropId for the crop name and by VarietyId for the variety name. The
            // unit may belong to the plot's domain or to the domain passed as @LanlavikDomainId.
            sb.AppendLine(
             @"DECLARE @TableNumberFeetInPlantedGrapeTemp TABLE 
									    (PlotId uniqueidentifier, NumberFeetReal int, NumberFeetDead int) 
								        INSERT INTO @TableNumberFeetInPlantedGrapeTemp (PlotId, NumberFeetReal, NumberFeetDead) 
									    (SELECT
											    PlantedGrape.PlotId,
											    SUM(PlantedGrape.RealVineFeetNumber),
                                                SUM(PlantedGrape.DeadVineFeetNumber)
									     FROM
                                                PV.PlantedGrape AS PlantedGrape
									     WHERE PlantedGrape.PlotId IN (SELECT Id FROM @PlotIds)
									 AND PlantedGrape.DomainId = @DomainId
							    GROUP BY PlantedGrape.PlotId)
    SELECT	PV.Plot.Id AS PARC_IDT
		    ,PV.Plot.PVPlotKindId AS PARC_IDT_TYPECULT
		    ,PV.Plot.MainPlotId AS PARC_IDT_PRINC
		    ,PV.Plot.SupportId AS PARC_SUPPORTID
		    ,PV.Plot.Name AS PARC_NOM
		    ,PV.Plot.Name AS PARC_NOM_TRI_OBLIGATOIRE
		    ,PV.Plot.CropId AS PARC_IDCULTURE
		    ,PV.Plot.Surface AS PARC_SURF
		    ,PV.Crop.ResidueYieldUnitId
		    ,PV.Harvest.Name AS PARC_NOMCULT
            , ISNULL(U2.Text, Unit_2.Symbol ) AS PARC_UNITE_RDT_CULTURE
		    ,Unit_2.Conversion AS PARC_COEFF_UNITE_RDT_CULTURE
		    ,PV.Third.Name AS PARC_NOMEXPLOIT
		    ,Harvest_2.Name AS PARC_VARIETE
		    , ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetReal, 0)      AS PARC_NBRE_PIEDS_REELS
		    , ISNULL(TableNumberFeetInPlantedGrapeTemp.NumberFeetDead, 0)      AS PARC_NBRE_PIEDS_MORTS
            ,PV.HarvestYear.YearId	AS PARC_CAMP
            ,PV.Islet.Code AS PARC_ILOT
    FROM PV.Plot
    LEFT OUTER JOIN PV.Crop ON(PV.Crop.DomainId = PV.Plot.DomainId AND PV.Crop.CropId = PV.Plot.CropId)
    LEFT OUTER JOIN PV.Harvest  ON ( PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
    LEFT OUTER JOIN PV.Unit AS Unit_2 ON (Unit_2.Id = PV.Crop.UnitId AND (Unit_2.DomainId = PV.Crop.DomainId OR Unit_2.DomainId = @LanlavikDomainId))
    LEFT OUTER JOIN PV.Third  ON (PV.Third.DomainId = PV.Plot.DomainId AND PV.Third.Id = PV.Plot.FarmId)
    LEFT OUTER JOIN PV.Harvest AS Harvest_2  ON (Harvest_2.DomainId = PV.Plot.DomainId AND Harvest_2.Id = PV.Plot.VarietyId)
    LEFT OUTER JOIN @TableNumberFeetInPlantedGrapeTemp TableNumberFeetInPlantedGrapeTemp ON (TableNumberFeetInPlantedGrapeTemp.PlotId = PV.Plot.Id)
	LEFT OUTER JOIN PV.Islet ON (PV.Plot.IsletId = PV.Islet.Id AND PV.Plot.DomainId = PV.Islet.DomainId)
    INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)");

            // The select list already reads U2.Text, so this join text must define alias U2 over
            // Unit_2 and must come after the FROM joins and before WHERE. When no translated text
            // is found, ISNULL falls back to Unit_2.Symbol.
            string unitTrad = SqlQueryService.GetResourceStringJoin("Unit_2", "U2", "SymbolResourceId", out bool moduleExist);

            sb.AppendLine(unitTrad);
            sb.AppendLine(@"
    WHERE PV.Plot.DomainId = @DomainId
    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
    ORDER BY PARC_NOM, PARC_CAMP, PARC_NOMCULT, PARC_ILOT;");


            // Execution de la requête
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sb.ToString()))
                {
                    // The batch reads exactly these three parameters. An empty PlotIds list yields
                    // no rows, because both the feet sum and the main WHERE filter through it.
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("PlotIds", filter.PlotIds));

                    // The reader is returned for the caller to read and close, and it is opened
                    // with the CloseConnection behaviour.
                    ret = command.ExecuteReader(DataAccessCommandBehaviors.CloseConnection);
                }
            }

            return ret;
        }
    }
}
