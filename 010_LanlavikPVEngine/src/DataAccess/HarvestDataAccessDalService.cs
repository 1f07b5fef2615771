/*
 * Builds and runs SQL Server batches for harvests and harvested plots, and returns the open data
 * reader to the caller. All three static methods follow the same path. Each rejects a null filter,
 * makes sure a BusinessResult exists, and gets a connection from DalHelper.GetConnectLocal. It
 * then assembles the SQL text from the filter, binds the domain, Lanlavik domain and id-list
 * parameters, and executes with CommandBehavior.CloseConnection. LoadHarvest returns one row per
 * harvest definition. The two plot methods each run a two-statement batch: the first statement
 * sums harvest movement quantities per plot into a table variable, and the second joins that total
 * back onto per-plot worked surfaces and units. A SqlException is analyzed into the BusinessResult
 * and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Classe de chargement des récoltes.
    /// </summary>
    public static class HarvestDataAccessDalService
    {
        /// <summary>
        /// Returns one row per harvest of the current domain whose Id is in filter.HarvestIds, with
        /// its botanical species, the harvest unit and species unit symbols, and their conversions.
        /// orderBy is appended verbatim after the WHERE clause, so it must be a complete ORDER BY
        /// clause or an empty string.
        /// </summary>
        public static IDataReader LoadHarvest(HarvestDalFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal; 
			string query;
			List<Guid> harvestIds = null;

            // The new BusinessResult only gives the SqlException handler somewhere to write. When
            // the caller passed null, that analysis stays local, and only the rethrown exception
            // reaches the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Only the list reference is taken. With no ids in the filter, null is what reaches
            // CreateGuidTableParameter for @HarvestIds.
            if (filter.HarvestIds != null)
            {
                harvestIds = filter.HarvestIds;
            }

            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // The INNER JOINs drop any harvest that has no species, no harvest unit or no
                // species unit. The LEFT JOIN keeps harvests that have no vegetal product, with
                // NOM_PRODUIT_VEGETAL as NULL. The species must belong to the Lanlavik domain. The
                // harvest unit may come from the harvest's own domain or from the Lanlavik domain.
                // ISNULL falls back to the raw Symbol when no localized symbol resolves.
                query = @"SELECT
                                PV.Harvest.Id                   AS IDT,
                                PV_System.BotanicalSpecies.Name AS ESPECE_BOTA,
                                ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) as UNITE,
                                PV.Unit.Conversion  AS CONVERSION,
                                PV.Harvest.HarvestKindId       AS IDT_TYPE,
                                PV.Harvest.Name                AS NOM,
                                PV.Harvest.IsCustom            AS PERSO,
                                PV.Harvest.IsVisible           AS VISIBLE,
                                ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + @", Unit_2.Symbol ) as UNITE_ESPECE_BOTA,
                                Unit_2.Conversion  AS CONVERSION_ESPECE_BOTA,
                                PV_System.VegetalProduct.Name        AS NOM_PRODUIT_VEGETAL                                
                            FROM
                                PV.Harvest
                                LEFT OUTER JOIN PV_System.VegetalProduct ON (PV_System.VegetalProduct.Id = PV.Harvest.VegetalProductId)                                
                                INNER JOIN PV_System.BotanicalSpecies ON (PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId AND PV_System.BotanicalSpecies.DomainId = @LanlavikDomainId)
                                INNER JOIN PV.Unit ON (PV.Unit.Id = PV.Harvest.UnitId AND (PV.Unit.DomainId = PV.Harvest.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
                                INNER JOIN PV.Unit AS Unit_2 ON (Unit_2.Id = PV_System.BotanicalSpecies.UnitId AND (Unit_2.DomainId = PV_System.BotanicalSpecies.DomainId OR Unit_2.DomainId = @DomainId))
                          WHERE
                                PV.Harvest.DomainId = @DomainId
                                AND
                                PV.Harvest.Id IN (SELECT Id FROM @HarvestIds) ";


                // orderBy follows the trailing space after the IN clause. An empty string leaves
                // the row order unspecified.
                query += orderBy;

                SqlCommand command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                // @DomainId scopes the harvests and is one of the allowed domains for the species
                // unit. @LanlavikDomainId scopes the species and is the other allowed domain for
                // the harvest unit.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                
                // CommandBehavior.CloseConnection ties the connection to the reader. Nothing here
                // closes it on success, so the caller must dispose the reader to release the
                // connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlEx)
            {
                SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                // The handler records the SQL error in businessResult. The bare throw then
                // rethrows the original exception with its stack trace intact.
                sqlHandler.Analyze(sqlEx, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Returns one row per selected plot of the current domain for the harvest
        /// filter.HarvestId. Each row carries the farm, variety, plot surface, summed worked
        /// surface, summed harvested quantity and surface unit. Only actions whose status is in
        /// filter.ActionStatusIds count, or only Realized actions when that list is null.
        /// </summary>
        public static IDataReader LoadHarvestPlots(HarvestPlotsFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            
            Connect connectLocal;
			string query;
			Microsoft.Data.SqlClient.SqlCommand command;
			List< Guid> harvestPlotIds = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }


            if (filter.HarvestPlotIds != null)
            {
                harvestPlotIds = filter.HarvestPlotIds;
            }

            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {                
                // The batch has two statements, split by the semicolon after GROUP BY PV.Plot.Id.
                // @c counts distinct surface units over every plot in @HarvestPlotIds before any
                // status, harvest or date condition applies, and it is repeated on each row as
                // NB_UNITE_SURF_PARC. For three listed plots in units U1, U1 and U2, @c is 2.
                // Movements are summed into @TablePlotQuantity first because joining them in the
                // final SELECT would repeat each ActionSupport row once per movement and inflate
                // SUM(WorkedSurface).
                query = @"
                            DECLARE @c int
						    SET @c = (SELECT Count( DISTINCT PV.Plot.SurfaceUnitId) FROM PV.Plot WHERE PV.Plot.Id IN (Select Id From @HarvestPlotIds))
                            DECLARE @TablePlotQuantity TABLE (Id uniqueidentifier, Quantity decimal(18,6))
                            INSERT INTO @TablePlotQuantity (Id,  Quantity) 
							    SELECT
	                                PV.Plot.Id AS Id,
                                    SUM(PV.ActionSupport_HarvestMovement.Quantity) AS Quantity
							    FROM PV.Plot
	                                INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	                                INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
                            WHERE
                            	PV.Plot.DomainId = @DomainId
                            	AND
                            	PV.Plot.Id IN (Select Id From @HarvestPlotIds)
                            	AND
                            	PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                            	AND
                            	PV.ActionSupport_Harvest.HarvestId = @HarvestId";

                // The customer condition goes only into the first statement. It narrows
                // QTITE_TOTALE and, through the INNER JOIN on @TablePlotQuantity, which plots
                // appear, but it does not affect which supports add to SURFACE_TRAVAILLEE_TOTALE.
                // When a customer is required but none is given, only movements with no third
                // party count.
                if (filter.IsCustomerObligatory)
                {
                    if (filter.DeliveryThirdId != null && filter.DeliveryThirdId != Guid.Empty)
                    {
                        query += @" AND
                                PV.ActionSupport_HarvestMovement.ThirdId = @DeliveryThirdId";
                    }
                    else
                    {
                        query += @" AND
                                PV.ActionSupport_HarvestMovement.ThirdId IS NULL ";
                    }
                }

                // A Custom period keeps an action only if it starts and ends inside the two dates.
                // Other period kinds add no date condition. The same clause is appended to the
                // second statement so both statements see the same actions.
                if (filter.PeriodKindId == EPeriodKind.Custom)
                {
                    query += @" AND PV.Action.StartingDate >= @StartingDate
                                AND PV.Action.EndingDate <= @EndingDate ";
                }

                // The final SELECT re-joins the plot's supports and actions under the same status,
                // harvest and domain conditions to sum WorkedSurface, then takes the quantity from
                // @TablePlotQuantity. A plot with no matching movement has no row there and is
                // dropped by the INNER JOIN. UNITE_INTERV and CONVERSION_UNITE_INTERV are NULL
                // because this quantity is summed across all intervention units;
                // LoadHarvestActionUnitPlots fills them per unit. VARIETE is NULL when the plot
                // has no matching variety.
                query += @" GROUP BY PV.Plot.Id; 
                            SELECT
	                            PV.Plot.Name    AS PARCELLE,
                                PV.Plot.Id      AS PARCELLE_IDT,
	                            PV.Third.Name   AS EXPLOITATION,
	                            Variety.Name    AS VARIETE,
	                            PV.Plot.Surface AS SURFACE_PARCELLE,
	                            SUM(PV.ActionSupport.WorkedSurface)  AS SURFACE_TRAVAILLEE_TOTALE,
                                TPQ.Quantity AS QTITE_TOTALE,
	                            NULL AS UNITE_INTERV,
	                            NULL AS CONVERSION_UNITE_INTERV
								,U2.Conversion AS CONVERSION_UNITE_SURF
								,U2.Symbol AS UNITE_SURF
								,@c AS NB_UNITE_SURF_PARC
                            FROM
	                            PV.Plot
	                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId)
                                LEFT OUTER JOIN PV.Harvest as Variety ON (Variety.Id = PV.Plot.VarietyId AND Variety.DomainId = PV.Plot.DomainId)
	                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Plot.FarmId AND PV.Third.DomainId = PV.Plot.DomainId)
	                            INNER JOIN @TablePlotQuantity as TPQ ON TPQ.Id = PV.Plot.Id
	                            INNER JOIN PV.Unit U2 ON (U2.Id = PV.Plot.SurfaceUnitId AND (U2.DomainId = PV.Plot.DomainId OR U2.DomainId = @LanlavikDomainId))
                            WHERE
                            	PV.Plot.DomainId = @DomainId
                            	AND
                            	PV.Plot.Id IN (Select Id From @HarvestPlotIds)
                            	AND
                            	PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds)
                            	AND
                            	PV.ActionSupport_Harvest.HarvestId = @HarvestId";

                if (filter.PeriodKindId == EPeriodKind.Custom)
                {
                    query += @" AND PV.Action.StartingDate >= @StartingDate
                                AND PV.Action.EndingDate <= @EndingDate ";
                }

                // Apart from PV.Plot.Id, the grouped columns come from the plot, its farm,
                // variety, surface unit and @TablePlotQuantity row. When each of those joins
                // matches a single row, the result is one row per plot.
                query += @"     GROUP BY PV.Plot.Id, PV.Plot.Name, PV.Third.Name, Variety.Name, PV.Plot.Surface, TPQ.Quantity, U2.Conversion, U2.Symbol ";
                
                query += orderBy;

                command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestPlotIds", harvestPlotIds));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", filter.HarvestId));

                // A null status list falls back to Realized only. Otherwise the given list is sent
                // as the @ActionStatusIds table used in both statements.
                if (filter.ActionStatusIds == null)
                {
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", new List<int>() { (int)EActionStatus.Realized }));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", filter.ActionStatusIds));
                }

                // This uses the same test that chose the ThirdId = @DeliveryThirdId branch. When
                // IsCustomerObligatory is false, the SQL text does not reference the parameter.
                if (filter.DeliveryThirdId != null && filter.DeliveryThirdId != Guid.Empty)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DeliveryThirdId", (Guid)filter.DeliveryThirdId));
                }

                // The dates are bound only for Custom, the one case where @StartingDate and
                // @EndingDate appear in the text.
                if (filter.PeriodKindId == EPeriodKind.Custom)
                {
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", filter.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", filter.EndingDate));
                }

                // As in LoadHarvest, closing the returned reader closes the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlEx)
            {
                SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                // The error is recorded in businessResult before the original exception is
                // rethrown.
                sqlHandler.Analyze(sqlEx, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Récupère les quantités de récolte pour chaque unité d'intervention dans une parcelle
        /// </summary>
        public static IDataReader LoadHarvestActionUnitPlots(HarvestPlotsFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // This works like LoadHarvestPlots with three differences. The status is fixed to
            // Realized, and filter.ActionStatusIds and the period settings are ignored. Rows are
            // split by the intervention unit recorded on ActionSupport_Harvest. No PARCELLE_IDT
            // column is returned.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string query;
            Microsoft.Data.SqlClient.SqlCommand command;
            List<Guid> harvestPlotIds = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }


            if (filter.HarvestPlotIds != null)
            {
                harvestPlotIds = filter.HarvestPlotIds;
            }

            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // @TablePlotQuantityByActionUnit keys the summed movement quantity by plot and by
                // intervention unit. For example, a plot harvested in two realized actions, one
                // recorded in unit A and one in unit B, gets two entries, each holding the
                // quantity of its own action.
                query = @"
                            DECLARE @c int
						    SET @c = (SELECT Count( DISTINCT PV.Plot.SurfaceUnitId) FROM PV.Plot WHERE PV.Plot.Id IN (Select Id From @HarvestPlotIds))
                            DECLARE @TablePlotQuantityByActionUnit TABLE (Id uniqueidentifier,  ActionUnitId uniqueidentifier, Quantity decimal(18,6))
                            INSERT INTO @TablePlotQuantityByActionUnit (Id, ActionUnitId, Quantity) 
							    SELECT
	                                PV.Plot.Id AS Id,
	                                PV.Unit.Id AS ActionUnitId,
                                    SUM(PV.ActionSupport_HarvestMovement.Quantity) AS Quantity
							    FROM PV.Plot
	                                INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	                                INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId)
                                    INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
                                    INNER JOIN PV.Unit ON (PV.Unit.Id = PV.ActionSupport_Harvest.UnitId AND (PV.Unit.DomainId = PV.ActionSupport_Harvest.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
                            WHERE
                            	PV.Plot.DomainId = @DomainId
                            	AND
                            	PV.Plot.Id IN (Select Id From @HarvestPlotIds)
                            	AND
                            	PV.Action.ActionStatusId = @ActionStatusId
                            	AND
                            	PV.ActionSupport_Harvest.HarvestId = @HarvestId";

                // As in LoadHarvestPlots, the customer condition narrows only the quantity table.
                // Through the INNER JOIN on that table, it also decides which plot and unit pairs
                // appear.
                if (filter.IsCustomerObligatory)
                {
                    if (filter.DeliveryThirdId != null && filter.DeliveryThirdId != Guid.Empty)
                    {
                        query += @" AND
                                PV.ActionSupport_HarvestMovement.ThirdId = @DeliveryThirdId";
                    }
                    else
                    {
                        query += @" AND
                                PV.ActionSupport_HarvestMovement.ThirdId IS NULL ";
                    }
                }

                // The final SELECT also joins PV.Unit through ActionSupport_Harvest.UnitId. So
                // SURFACE_TRAVAILLEE_TOTALE on each row sums only the supports whose harvest was
                // recorded in that row's unit, and TPQBAU is matched on both plot and unit.
                // UNITE_INTERV uses the localized symbol when one resolves, and the raw Symbol
                // otherwise.
                query += @" GROUP BY PV.Plot.Id, PV.Unit.Id; 
                            SELECT
	                            PV.Plot.Name    AS PARCELLE,
	                            PV.Third.Name   AS EXPLOITATION,
	                            Variety.Name    AS VARIETE,
	                            PV.Plot.Surface AS SURFACE_PARCELLE,
	                            SUM(PV.ActionSupport.WorkedSurface)  AS SURFACE_TRAVAILLEE_TOTALE,
                                TPQBAU.Quantity AS QTITE_TOTALE,
	                            ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS UNITE_INTERV,
	                            PV.Unit.Conversion  AS CONVERSION_UNITE_INTERV
								,U2.Conversion AS CONVERSION_UNITE_SURF
								,U2.Symbol AS UNITE_SURF
								,@c AS NB_UNITE_SURF_PARC
                            FROM
	                            PV.Plot
	                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
	                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                                INNER JOIN PV.ActionSupport_Harvest ON (PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId)
                                LEFT OUTER JOIN PV.Harvest as Variety ON (Variety.Id = PV.Plot.VarietyId AND Variety.DomainId = PV.Plot.DomainId)
	                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Plot.FarmId AND PV.Third.DomainId = PV.Plot.DomainId)
	                            INNER JOIN PV.Unit ON (PV.Unit.Id = PV.ActionSupport_Harvest.UnitId AND (PV.Unit.DomainId = PV.ActionSupport_Harvest.DomainId OR PV.Unit.DomainId = @LanlavikDomainId))
	                            INNER JOIN @TablePlotQuantityByActionUnit as TPQBAU ON TPQBAU.Id = PV.Plot.Id AND TPQBAU.ActionUnitId = PV.Unit.Id
	                            INNER JOIN PV.Unit U2 ON (U2.Id = PV.Plot.SurfaceUnitId AND (U2.DomainId = PV.Plot.DomainId OR U2.DomainId = @LanlavikDomainId))
                            WHERE
                            	PV.Plot.DomainId = @DomainId
                            	AND
                            	PV.Plot.Id IN (Select Id From @HarvestPlotIds)
                            	AND
                            	PV.Action.ActionStatusId = @ActionStatusId
                            	AND
                            	PV.ActionSupport_Harvest.HarvestId = @HarvestId";

                // Rows are grouped by plot name, farm, variety, surface and the intervention and
                // surface unit columns. PV.Plot.Id is neither grouped nor selected here.
                query += @"     GROUP BY PV.Plot.Name, PV.Third.Name, Variety.Name, PV.Plot.Surface, PV.Unit.SymbolResourceId, PV.Unit.Symbol, PV.Unit.Conversion, TPQBAU.Quantity, U2.Conversion, U2.Symbol ";
                

                query += orderBy;

                command = connectLocal.CreateSqlCommand(query);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestPlotIds", harvestPlotIds));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", filter.HarvestId));
                // Both statements compare the status with = against this single value, fixed to
                // Realized.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)EActionStatus.Realized));

                // This uses the same test as the ThirdId = @DeliveryThirdId branch, so the
                // parameter is bound whenever that text can be present.
                if (filter.DeliveryThirdId != null && filter.DeliveryThirdId != Guid.Empty)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DeliveryThirdId", (Guid)filter.DeliveryThirdId));
                }

                // The caller owns the reader and, through CloseConnection, the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlEx)
            {
                SqlDataExceptionHandler<object> sqlHandler = new SqlDataExceptionHandler<object>();
                // The error is recorded in businessResult, and the bare throw keeps the original
                // stack trace.
                sqlHandler.Analyze(sqlEx, businessResult);
                throw;
            }
        }
    }
}
