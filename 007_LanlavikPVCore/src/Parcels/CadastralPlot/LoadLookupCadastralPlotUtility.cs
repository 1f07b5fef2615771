/*
 * Loads cadastral plot lookup rows from SQL Server for one of three loading levels: a list of plot
 * ids, all plots of the given farm groups that are valid in a harvest year, or that same set
 * narrowed by a text filter. LoadCadastralPlots runs the steps in a fixed order: CheckParameters
 * validates the filter, GetLoadCadastralPlotQuery builds the SQL text, AddSqlParameters binds the
 * values that text refers to, and the reader maps each row into a LookupCadastralPlot. The query
 * text and the parameter set must agree for each level, so a change to one needs the matching
 * change to the other. SQL errors become violations on the returned result instead of being
 * thrown.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    /// <summary>
    /// Chargement des listes de parcelles cadastrales
    /// </summary>
    public static class LoadLookupCadastralPlotUtility
    {
        /// <summary>
        /// Charge les parcelles cadastrales correspondant au filtre
        /// </summary>
        /// <param name="lookupCadastralPlotFilter">filtre de chargement</param>
        /// <returns>la liste des parcelles cadastrales</returns>
        public static BusinessResult<LookupCadastralPlotCollection> LoadCadastralPlots(LookupCadastralPlotFilter lookupCadastralPlotFilter)
        {
            // Validation runs before any connection is opened, so a filter missing a value its
            // level needs fails without touching the database.
            CheckParameters(lookupCadastralPlotFilter);
            BusinessResult<LookupCadastralPlotCollection> businessResult = new BusinessResult<LookupCadastralPlotCollection>();

            using (Connect connect = new Connect())
            {
                connect.Open();
                // The query is built outside the try block, so the InvalidOperationException
                // thrown for an unsupported loading level propagates and is not turned into a
                // violation.
                string query = GetLoadCadastralPlotQuery(lookupCadastralPlotFilter);
                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
                    {
                        AddSqlParameters(lookupCadastralPlotFilter, sqlCommand);
                        // The collection is created before reading, so a query with zero matching
                        // rows yields an empty collection rather than a null value.
                        businessResult.Value = new LookupCadastralPlotCollection();
                        // The surface unit is fetched once per call on the same connection and
                        // reused for every row at the Surface conversion below.
                        var surfaceUnit = CadastralPlotDalService.GetUnit(connect, PlotKindSurfaceUnitType.CadastralPlot).Value;
                        if (businessResult.HasViolations())
                        {
                            return businessResult;
                        }

                        // Columns are read by the aliases given in the SQL text, so renaming an
                        // alias there breaks the matching read here.
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                LookupCadastralPlot cadastralPlot = new LookupCadastralPlot();
                                cadastralPlot.Id = SqlQueryService.GetGuidFromDataReader(reader, "CadastralPlotId");
                                cadastralPlot.Locality = SqlQueryService.GetStringFromDataReader(reader, "Locality");
                                cadastralPlot.CityName = SqlQueryService.GetStringFromDataReader(reader, "CityName");
                                cadastralPlot.Enclosure = SqlQueryService.GetNullableIntFromDataReader(reader, "Enclosure");
                                cadastralPlot.PlanNumber = SqlQueryService.GetStringFromDataReader(reader, "PlanNumber");
                                cadastralPlot.Order = SqlQueryService.GetNullableIntFromDataReader(reader, "CadastralOrder");
                                cadastralPlot.Section = SqlQueryService.GetStringFromDataReader(reader, "Section");
                                // The raw Surface column is cast to a nullable decimal and passed
                                // through UnitHelper.ConvertFromReferenceUnit with the unit
                                // fetched above, and the converted value is what the plot
                                // receives.
                                cadastralPlot.Surface = UnitHelper.ConvertFromReferenceUnit(surfaceUnit, (decimal?)SqlQueryService.GetDecimalFromDataReader(reader, "Surface")).Value;
                                cadastralPlot.FarmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                                cadastralPlot.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                                cadastralPlot.CityId = SqlQueryService.GetGuidFromDataReader(reader, "CityId");
                                cadastralPlot.StartingHarvestYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "StartingHarvestYearId");
                                cadastralPlot.EndingHarvestYearId = SqlQueryService.GetNullableGuidFromDataReader(reader, "EndingHarvestYearId");
                                cadastralPlot.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                                cadastralPlot.MapObjectId = SqlQueryService.GetNullableGuidFromDataReader(reader, "MapObjectId");
                                // For the Ids level this column is a literal in the query, since
                                // that query has no join to the contract data.
                                cadastralPlot.ContractNumber = SqlQueryService.GetStringFromDataReader(reader, "ContractNumber");
                                businessResult.Value.Add(cadastralPlot);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught; SqlExceptionHandler.Analyze records it on
                    // businessResult with no entity, and the result is still returned, holding any
                    // rows added before the failure.
                    SqlExceptionHandler.Analyze(ex, businessResult, null);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Ajoute les paramètres SQL de la requête selon le niveau de chargement
        /// </summary>
        /// <param name="lookupCadastralPlotFilter">filtre de chargement</param>
        /// <param name="sqlCommand">commande SQL</param>
        public static void AddSqlParameters(LookupCadastralPlotFilter lookupCadastralPlotFilter, SqlCommand sqlCommand)
        {
            // Clearing first lets the method be called again on the same command without adding a
            // second copy of each parameter name.
            sqlCommand.Parameters.Clear();
            // @DomainId is bound at every level because both query variants filter on it.
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Ids)
            {
                // The ids are sent as a table parameter, read by the IN (SELECT id FROM
                // @CadastralPlotIds) clause of the Ids query.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CadastralPlotIds", lookupCadastralPlotFilter.IdsToLoad));
            }

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.All || lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Filter)
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", lookupCadastralPlotFilter.FarmGroupIds));
                // The harvest year id is resolved to its YearId by a separate lookup; the query
                // keeps plots whose starting YearId is at most @YearId and whose ending YearId is
                // at least it, a missing bound counting as open. Example: with @YearId 5, a plot
                // starting at 3 with no end is kept, and one ending at 4 is dropped.
                int yearId = HarvestYearDalService.GetHarvestYear(lookupCadastralPlotFilter.HarvestYearId).Value.YearId;
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", yearId));
            }

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Filter)
            {
                // Bound through CreateContainsStringParameter and used by the three LIKE
                // comparisons that GetLoadCadastralPlotQuery adds for the Filter level.
                sqlCommand.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupCadastralPlotFilter.FilterValue));
            }
        }

        /// <summary>
        /// Vérifie les paramètres du filtre selon le niveau de chargement
        /// </summary>
        /// <param name="lookupCadastralPlotFilter">filtre de chargement</param>
        public static void CheckParameters(LookupCadastralPlotFilter lookupCadastralPlotFilter)
        {
            // Each level has its own required members; a level other than the three handled here
            // passes this check and is rejected later by GetLoadCadastralPlotQuery.
            ParameterHelper.CheckNullParameter(lookupCadastralPlotFilter, "lookupCadastralPlotFilter");

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.All || lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Filter)
            {
                ParameterHelper.CheckNullParameter(lookupCadastralPlotFilter.FarmGroupIds, "FarmGroupIds");
                ParameterHelper.CheckNullParameter(lookupCadastralPlotFilter.HarvestYearId, "HarvestYearId");
            }

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Filter)
            {
                ParameterHelper.CheckNullParameter(lookupCadastralPlotFilter.FilterValue, "FilterValue");
            }

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Ids)
            {
                ParameterHelper.CheckNullParameter(lookupCadastralPlotFilter.IdsToLoad, "IdsToLoad");
            }
        }

        /// <summary>
        /// Obtient la requête de chargement selon le niveau de chargement
        /// </summary>
        /// <param name="lookupCadastralPlotFilter">filtre de chargement</param>
        /// <returns>la requête SQL</returns>
        public static string GetLoadCadastralPlotQuery(LookupCadastralPlotFilter lookupCadastralPlotFilter)
        {
            // Only All, Filter and Ids have query text; any other level throws before any text is
            // built.
            if (lookupCadastralPlotFilter.LoadingLevel != LoadingLevel.All
                && lookupCadastralPlotFilter.LoadingLevel != LoadingLevel.Filter
                && lookupCadastralPlotFilter.LoadingLevel != LoadingLevel.Ids)
            {
                throw new InvalidOperationException();
            }

            string query = string.Empty;
            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Ids)
            {
                query = GetLoadCadastralPlotQueryAny();
            }
            else if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.All || lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Filter)
            {
                query = GetLoadCadastralPlotQueryAll();
            }

            // This AND can be appended to either variant because both end inside their WHERE
            // clause, and it must come before the ORDER BY added for All.
            if (lookupCadastralPlotFilter.OnlyWithGeometry)
            {
                query += " AND PV.CadastralPlot.MapObjectId IS NOT NULL ";
            }

            // Only the All level is sorted: by the name of the farm's Third row, then city,
            // section and plan number. The ORDER BY goes last because no condition may follow it,
            // so Filter and Ids results come back in server order.
            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.All)
            {
                return query + " ORDER BY  PV.Third.Name, PV.City.Name, PV.CadastralPlot.Section, PV.CadastralPlot.PlanNumber";
            }

            if (lookupCadastralPlotFilter.LoadingLevel == LoadingLevel.Filter)
            {
                // The Filter level reuses the All query, the only one joined to ACD, which is why
                // the ContractNumber comparison can be resolved.
                return query + " AND (PV.CadastralPlot.Locality LIKE @FilterValue OR PV.CadastralPlot.Comment LIKE @FilterValue OR ACD.ContractNumber LIKE @FilterValue " + SqlQueryService.GetCollate() + ")";
            }

            // The Ids level returns the unsorted text as built.
            return query;
        }

        private static string GetLoadCadastralPlotQueryAll()
        {
            // Used for All and Filter. Third is joined on the farm id to supply the name used for
            // sorting. Both harvest year joins are outer joins, so a plot with no starting or
            // ending year still passes the year window. The outer join to ArendasContractData
            // keeps plots without contract data, with a null ContractNumber, and yields one row
            // per matching contract row when there are several. Rows are limited to
            // PVCadastralPlotKindId 1, as in the Ids query.
            return @"SELECT PV.CadastralPlot.Id as CadastralPlotId,
                            PV.CadastralPlot.Locality as Locality,
                            PV.CadastralPlot.Enclosure as Enclosure,
                            PV.CadastralPlot.PlanNumber as PlanNumber,
                            PV.CadastralPlot.CadastralOrder as CadastralOrder,
                            PV.CadastralPlot.Section as Section, 
                            PV.CadastralPlot.Surface as Surface, 
                            PV.CadastralPlot.FarmId as FarmId, 
                            PV.CadastralPlot.CityId as CityId, 
                            PV.CadastralPlot.StartingHarvestYearId as StartingHarvestYearId, 
                            PV.CadastralPlot.EndingHarvestYearId as EndingHarvestYearId, 
                            PV.City.Name as CityName,
                            PV.Third.Name as ThirdName,
                            PV.CadastralPlot.Comment as Comment,
                            PV.CadastralPlot.MapObjectId as MapObjectId,
                            PV.Farm.FarmGroupId as FarmGroupId,
                            ACD.ContractNumber as ContractNumber
                    FROM PV.CadastralPlot 
                    INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.CadastralPlot.FarmId
                            AND PV.Farm.DomainId = PV.CadastralPlot.DomainId
                    INNER JOIN PV.Third on PV.Third.Id = PV.Farm.FarmId
                            AND PV.Third.DomainId = PV.Farm.DomainId
                    INNER JOIN PV.City ON PV.City.Id = PV.CadastralPlot.CityId
                            AND PV.City.DomainId = PV.CadastralPlot.DomainId
                    LEFT OUTER JOIN PV.HarvestYear AS StartingHarvestYear 
                            ON StartingHarvestYear.Id = PV.CadastralPlot.StartingHarvestYearId
                            AND StartingHarvestYear.DomainId = PV.CadastralPlot.DomainId
                    LEFT OUTER JOIN PV.HarvestYear AS EndingHarvestYear 
                            ON EndingHarvestYear.Id = PV.CadastralPlot.EndingHarvestYearId
                            AND EndingHarvestYear.DomainId = PV.CadastralPlot.DomainId 
                    LEFT OUTER JOIN PV.ArendasContractData AS ACD
                            ON ACD.CadastralPlotId = PV.CadastralPlot.Id AND ACD.DomainId = PV.CadastralPlot.DomainId
                    WHERE PV.CadastralPlot.DomainId = @DomainId
                            AND PV.CadastralPlot.PVCadastralPlotKindId = 1
                            AND PV.Farm.FarmGroupId IN (SELECT id FROM @FarmGroupIds)
                            AND (StartingHarvestYear.YearId <= @YearId OR StartingHarvestYear.YearId IS NULL)
                            AND (EndingHarvestYear.YearId >= @YearId OR EndingHarvestYear.YearId IS NULL)
                    ";
        }

        private static string GetLoadCadastralPlotQueryAny()
        {
            // Used for Ids. It applies neither the farm group filter nor the harvest year filter
            // and has no join to Third or to contract data, so it returns each requested plot of
            // kind id 1 in the domain whatever its years. ContractNumber is a literal so the
            // reader finds the same columns as with the other query.
            return @"SELECT PV.CadastralPlot.Id as CadastralPlotId,
                            PV.CadastralPlot.Locality as Locality,
                            PV.CadastralPlot.Enclosure as Enclosure,
                            PV.CadastralPlot.PlanNumber as PlanNumber, 
                            PV.CadastralPlot.CadastralOrder as CadastralOrder,
                            PV.CadastralPlot.Section as Section, 
                            PV.CadastralPlot.Surface as Surface, 
                            PV.CadastralPlot.FarmId as FarmId, 
                            PV.CadastralPlot.CityId as CityId, 
                            PV.CadastralPlot.StartingHarvestYearId as StartingHarvestYearId, 
                            PV.CadastralPlot.EndingHarvestYearId as EndingHarvestYearId, 
                            PV.City.Name as CityName,
                            PV.CadastralPlot.Comment as Comment,
                            PV.CadastralPlot.MapObjectId as MapObjectId,
                            PV.Farm.FarmGroupId as FarmGroupId,
                            '' AS ContractNumber
                    FROM PV.CadastralPlot 
                    INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.CadastralPlot.FarmId
                            AND PV.Farm.DomainId = PV.CadastralPlot.DomainId
                    INNER JOIN PV.City ON PV.City.Id = PV.CadastralPlot.CityId
                            AND PV.City.DomainId = PV.CadastralPlot.DomainId 
                    WHERE PV.CadastralPlot.DomainId = @DomainId
                            AND PV.CadastralPlot.PVCadastralPlotKindId = 1
                            AND PV.CadastralPlot.Id IN (SELECT id FROM @CadastralPlotIds) ";
        }
    }
}
