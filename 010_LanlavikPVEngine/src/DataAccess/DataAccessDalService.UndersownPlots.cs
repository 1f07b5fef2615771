using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Rows of the previous undersown plots ("Parcelle_inter_prec") among the given plots: the
        /// ids the iteration gathered from the main plot of the plot it prints. The caller owns the
        /// reader, and closing it closes the connection.
        /// </summary>
        public static IDataReader LoadPreviousUndersownPlot(PreviousUndersownPlotPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            return LoadUndersownPlots(filter.PlotIds, (int)PVPlotKinds.PreviousUndersown, orderBy, connect, businessResult);
        }

        /// <summary>
        /// Rows of the next undersown plots ("Parcelle_inter_suiv") among the given plots, as
        /// <see cref="LoadPreviousUndersownPlot"/> gives the previous ones.
        /// </summary>
        public static IDataReader LoadNextUndersownPlot(NextUndersownPlotPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            return LoadUndersownPlots(filter.PlotIds, (int)PVPlotKinds.NextUndersown, orderBy, connect, businessResult);
        }

        /// <summary>
        /// The plots of the given kind among the ids, with the plot columns the plot prints read
        /// and sort on (PARC_NOM, PARC_IDT_PRINC, PARC_IDT_TYPECULT...).
        /// </summary>
        private static IDataReader LoadUndersownPlots(List<Guid> plotIds, int plotKindId, string orderBy, Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null) { businessResult = new BusinessResult(); }
            SqlDataReader reader;
            var connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                var sqlQuery = @"
SELECT
    PV.Plot.Id                  AS PARC_IDT,
    PV.Plot.PVPlotKindId        AS PARC_IDT_TYPECULT,
    PV.Plot.MainPlotId          AS PARC_IDT_PRINC,
    PV.Plot.SupportId           AS PARC_SUPPORTID,
    PV.Plot.Name                AS PARC_NOM,
    PV.Plot.Surface             AS PARC_SURF,
    PV.Plot.CropId              AS PARC_IDCULTURE,
    PV.Harvest.Name             AS PARC_NOMCULT,
    Variety.Name                AS PARC_VARIETE,
    PV.Plot.FarmId              AS EXPLOIT_IDT,
    PV.Third.Name               AS PARC_NOMEXPLOIT,
    PV.Plot.HarvestYearId       AS CAMPAGNE_IDT,
    PV.HarvestYear.YearId       AS PARC_CAMP
FROM PV.Plot
    INNER JOIN PV.HarvestYear ON (PV.HarvestYear.DomainId = PV.Plot.DomainId AND PV.HarvestYear.Id = PV.Plot.HarvestYearId)
    LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
    LEFT OUTER JOIN PV.Harvest AS Variety ON (Variety.DomainId = PV.Plot.DomainId AND Variety.Id = PV.Plot.VarietyId)
    LEFT OUTER JOIN PV.Third ON (PV.Third.DomainId = PV.Plot.DomainId AND PV.Third.Id = PV.Plot.FarmId)
WHERE PV.Plot.DomainId = @DomainId
    AND PV.Plot.PVPlotKindId = @PVPlotKindId
    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                sqlQuery += orderBy;

                var query = connectLocal.CreateSqlCommand(sqlQuery);
                query.Parameters.Clear();
                query.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                query.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", plotKindId));
                query.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds ?? new List<Guid>()));

                reader = query.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandler<object>().Analyze(e, businessResult);
                throw;
            }
            return reader;
        }
    }
}
