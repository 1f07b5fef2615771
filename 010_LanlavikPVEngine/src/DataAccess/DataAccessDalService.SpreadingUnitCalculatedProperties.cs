/*
 * Builds data readers of computed values: one returns a single row of properties for a spreading
 * unit, the other lists the crops grown on each variety's plots with vine-foot totals. The first
 * method runs up to three queries inside a transaction scope on a local connection, copies the
 * results into an in-memory table and returns that table's reader. Each of its queries is skipped
 * when the filter names fields without naming that column. It also keeps the last islet and city
 * string in a static field, so each result depends on the call before it. The second method builds
 * one SQL batch whose optional clauses and parameters are added in pairs, and returns a live
 * reader that owns its connection.
 */
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using System;
using System.Globalization;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Charge les propriétés calculées de l'unité d'épandage
        /// </summary>
        public static IDataReader LoadSpreadingUnitCalculatedProperties(SpreadingUnitCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Fails fast on a null filter, before any connection is taken.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            String sql;
            SqlDataReader reader;


            Guid spreadingUnitId = Guid.Empty;
            List<Guid> selectedSpreadingUnitIds = new List<Guid>();
            DataTable dt = null;
            DataTableReader readerResult = null;
            // These starting values are what the output row holds for any column whose query is
            // skipped: empty text, a count of 0 and a flag of 1.
            String PE_RAISONS_EXCLUSION = string.Empty;
            Int32 PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE = 0;
            Int16 PE_AFFICHE_TRAIT_COMMUNE = 1;

            // A null result object is replaced locally, so SQL error analysis below always has
            // somewhere to write.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.SpreadingUnitId.HasValue)
            {
                spreadingUnitId = filter.SpreadingUnitId.Value;
            }

            // A null list stays an empty list, so the table-valued parameter below is still built
            // and the count comes back as 0.
            if (filter.SelectedSpreadingUnitIds != null)
            {
                selectedSpreadingUnitIds = filter.SelectedSpreadingUnitIds;
            }

            // The three queries share this scope, whose option DalHelper derives from the caller's
            // connect; the local connection is opened inside it.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    // A null UsedFields means every column is computed; otherwise only the columns
                    // it names are queried.
                    if (filter.UsedFields == null || filter.UsedFields.Contains("PE_RAISONS_EXCLUSION"))
                    {
                        // The settings decide which spreading kinds count below. The out argument
                        // replaces businessResult, so later error analysis writes into the
                        // instance this call returns rather than the one passed in.
                        PlotSettings plotSettings = LoadPlotSettings(PVContextService.GetCurrentThird(connect, businessResult), connect, out businessResult);

                        sql =
                            @"
									SELECT " + SqlQueryService.GetResourceString("PV.ObjectBusinessKind.ResourceId", "PE_RAISONS_EXCLUSION") + @"
                                        ,SK.Code AS SPEKindCode
									FROM
											PV.SpreadingUnit
                                            INNER JOIN PV.ExcludedSPArea ON ( PV.SpreadingUnit.DomainId = PV.ExcludedSPArea.DomainId AND PV.SpreadingUnit.Id = PV.ExcludedSPArea.SpreadingUnitId )
                                            INNER JOIN PV.ExcludedSPAreaParameter ON ( PV.ExcludedSPArea.DomainId = PV.ExcludedSPAreaParameter.DomainId AND PV.ExcludedSPArea.Id = PV.ExcludedSPAreaParameter.ExcludedSPAreaId )
                                            INNER JOIN PV.ObjectBusinessKind ON ( PV.ObjectBusinessKind.DomainId = PV.ExcludedSPAreaParameter.DomainId AND PV.ObjectBusinessKind.Id = PV.ExcludedSPAreaParameter.CauseBusinessKindId )
                                            INNER JOIN PV_System.SPEKind AS SK ON (PV.ExcludedSPArea.SPEKindId = SK.Id)
									WHERE
											PV.SpreadingUnit.DomainId = @DomainId
											AND
											PV.SpreadingUnit.Id = @SpreadingunitId
                                    GROUP BY PV.ObjectBusinessKind.ResourceId, PV.ObjectBusinessKind.ObjectKindId, SK.Code
                                    ORDER BY PV.ObjectBusinessKind.ObjectKindId; ";

                        SqlCommand cmd = connectLocal.CreateSqlCommand(sql);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpreadingUnitId", spreadingUnitId));


                        reader = cmd.ExecuteReader();
                        // The query groups by kind code as well as reason, so one reason can come
                        // back once per kind; the set keeps a single copy. For example, the same
                        // reason returned for a manure row and an other row is kept once.
                        HashSet<String> tabExcuseRaison = new HashSet<string>();
                        while (reader.Read())
                        {
                            String fertEKindCode = SqlQueryService.GetStringFromDataReader(reader, "SPEKindCode");
                            // A reason is kept only when its area's kind is liquid manure, manure
                            // or other and the matching settings flag equals exactly 1; any other
                            // code or flag value drops the row.
                            if ((fertEKindCode == EnumHelperPV.StringValueOf(Common.Parcels.Plot.SPEKinds.SPE_LIQUID_MANURE) && plotSettings.IsSPELiquidManureManaged == 1) ||
                                (fertEKindCode == EnumHelperPV.StringValueOf(Common.Parcels.Plot.SPEKinds.SPE_MANURE) && plotSettings.IsSPEManureManaged == 1) ||
                                (fertEKindCode == EnumHelperPV.StringValueOf(Common.Parcels.Plot.SPEKinds.SPE_OTHER) && plotSettings.IsSPEOtherManaged == 1))
                            {
                                tabExcuseRaison.Add(SqlQueryService.GetStringFromDataReader(reader, "PE_RAISONS_EXCLUSION"));
                            }
                        }
                        // Joins the kept reasons with ", ": {"A", "B"} gives "A, B", and an empty
                        // set gives an empty string.
                        StringBuilder sb = new StringBuilder();
                        foreach (String tabStr in tabExcuseRaison)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append(", ");
                            }

                            sb.Append(tabStr);
                        }
                        PE_RAISONS_EXCLUSION = sb.ToString();
                        reader.Close();
                    }

                    if (filter.UsedFields == null || filter.UsedFields.Contains("PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE"))
                    {

                        sql =
                            @"
									SELECT COUNT(PV.SpreadingUnit.Id) as PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE
									FROM
											PV.SpreadingUnit
									WHERE
											PV.SpreadingUnit.DomainId = @DomainId
											AND
											PV.SpreadingUnit.Id IN (SELECT Id FROM @SelectedSpreadingUnitIds) 
                                            AND
                                            PV.SpreadingUnit.LandLenderId IS NOT NULL ; ";

                        SqlCommand cmd = connectLocal.CreateSqlCommand(sql);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The selected ids go in as a table-valued parameter, so the count covers
                        // the whole selection, not only the unit in SpreadingUnitId.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedSpreadingUnitIds", selectedSpreadingUnitIds));


                        reader = cmd.ExecuteReader();
                        // COUNT always yields one row, even when no selected unit has a land
                        // lender; the result is then 0.
                        if (reader.Read())
                        {
                            PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE = SqlQueryService.GetIntFromDataReader(reader, "PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE");
                        }
                        reader.Close();
                    }

                    if (filter.UsedFields == null || filter.UsedFields.Contains("PE_AFFICHE_TRAIT_COMMUNE"))
                    {
                        // Concatenating the islet reference and the city id as text lets one
                        // string comparison test both values together.
                        sql =
                            @"

									SELECT (CAST (PV.SpreadingUnit.IsletReference AS VARCHAR(36)) + CAST(PV.SpreadingUnit.CityId AS VARCHAR(36))) AS ILOT_COMMUNE_REF
									FROM
											PV.SpreadingUnit
									WHERE
											PV.SpreadingUnit.DomainId = @DomainId
                                            AND
                                            PV.SpreadingUnit.Id = @SpreadingUnitId ; ";

                        SqlCommand cmd = connectLocal.CreateSqlCommand(sql);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpreadingUnitId", spreadingUnitId));


                        reader = cmd.ExecuteReader();

                        if (reader.Read())
                        {
                            // The flag drops from 1 to 0 when this unit's string equals the one
                            // stored by the previous call. For two consecutive calls on units
                            // sharing islet and city, the second one yields 0.
                            if (SqlQueryService.GetStringFromDataReader(reader, "ILOT_COMMUNE_REF") == _isletCityReferenceSpreadingUnit)
                            {
                                PE_AFFICHE_TRAIT_COMMUNE = 0;
                            }
                            // Stores this unit's string for the next call; the static field
                            // carries state across calls and threads.
                            _isletCityReferenceSpreadingUnit = SqlQueryService.GetStringFromDataReader(reader, "ILOT_COMMUNE_REF");
                        }
                        reader.Close();
                    }
                    

                }
                catch (SqlException sqlException)
                {
                    // The SQL error is recorded in businessResult before being rethrown, so the
                    // caller gets both the analyzed result and the exception.
                    new SqlDataExceptionHandler<Object>().Analyze(sqlException, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on success and failure alike, so the local connection is always
                    // returned to DalHelper before the scope ends.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            try
            {
                // The table is built after the connection is released, so the returned reader
                // holds no database resources.
                dt = new DataTable
                 {
                     // Configuration locale du data table pour avoir une différence entre , et . pour les décimales
                     Locale = CultureInfo.CurrentCulture
                 };

                dt.Columns.Add("PE_RAISONS_EXCLUSION", typeof(String));
                dt.Columns.Add("PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE", typeof(Int32));
                dt.Columns.Add("PE_AFFICHE_TRAIT_COMMUNE", typeof(Int16)); ;


                // Values go in the same order as the columns just added; changing one list without
                // the other misaligns the row.
                dt.Rows.Add(new Object[] { PE_RAISONS_EXCLUSION, PE_NB_TIERS_PRETEUR_UNITE_SELECTIONNEE, PE_AFFICHE_TRAIT_COMMUNE });

                readerResult = dt.CreateDataReader();

                dt = null; // Le DataTable ne sert pas seul : on le met à null pour éviter le dispose dans le finally
            }
            finally
            {
                // The table is still set here only if building it or its reader threw; on success
                // the reference was cleared so the returned reader keeps its data.
                if (dt != null)
                {
                    dt.Dispose();
                }
            }

            return readerResult;


        }

        /// <summary>
        /// Charger les cultures d'une variété
        /// </summary>
        /// <returns>Reader résultat</returns>
        public static IDataReader LoadVarietyCrop(VarietyPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Same null guard as above. This method takes no transaction scope and has no finally,
            // because the connection must stay open for the returned reader.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            String sql = "";
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // The table variable holds one row per variety and crop pair, with totals summed
                // over the planted grapes of matching plots. Theoretical feet are surface times
                // density per row, e.g. 0.5 × 4000 plus 0.25 × 4400 gives 3100.
                sql = "DECLARE @TableNumberFeetInPlantedGrapeTemp TABLE \r\n" +
                        @"								(VarietyId uniqueidentifier, CropId uniqueidentifier, NumberFeetReal int, NumberFeetTheoretical decimal(18,7), NumberFeetDead int) 
							    INSERT INTO @TableNumberFeetInPlantedGrapeTemp (VarietyId, CropId, NumberFeetReal, NumberFeetTheoretical, NumberFeetDead) 
								(SELECT
										Plot.VarietyId,
                                        Plot.CropId,
										SUM(PlantedGrape.RealVineFeetNumber),
                                        SUM(PlantedGrape.Surface*PlantedGrape.Density),
                                        SUM(PlantedGrape.DeadVineFeetNumber)
								 FROM
                                        PV.Plot AS Plot
                                        INNER JOIN PV.PlantedGrape AS PlantedGrape ON (Plot.DomainId = PlantedGrape.DomainId AND Plot.Id = PlantedGrape.PlotId)
								 WHERE 
                                        Plot.DomainId = @DomainId ";

                // The same optional filters are repeated here so the totals cover only the plots
                // that the final select keeps.
                if (filter.VarietyIds != null && filter.VarietyIds.Count > 0)
                {
                    sql += "   AND Plot.VarietyId IN (SELECT Id FROM @VarietyIds) ";
                }

                if (filter.SelectedPlotsIds != null && filter.SelectedPlotsIds.Count > 0)
                {
                    sql += " AND Plot.Id IN (SELECT Id FROM @SelectedPlotsIds) ";
                }

                // Closes the INSERT subquery with its grouping, so each variety and crop pair is
                // summed once.
                sql += (" \r\n" +
                        "\t\t\t\t\t\tGROUP BY Plot.VarietyId, Plot.CropId) ");

                

                // The unit label prefers the localized resource string and falls back to the raw
                // symbol through ISNULL when the resource is missing.
                sql +=
                        "    SELECT  PV.Variety.VarietyId                                                                           AS VARIETE_IDT,\r\n" +
                        "                                        PV.Variety.Code                                                                                 AS VARIETE_CODE,\r\n" +
                        "                                        PV.Harvest.Name                                                                                 AS VARIETE_NOM,\r\n" +
                        "                                        PV.Crop.CropId                                                                                  AS VARIETE_CULTURE_IDT,\r\n" +
                        "                                        CropHarvest.Name                                                                                AS VARIETE_CULTURE_NOM,\r\n" +
                        "                                        ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + ", PV.Unit.Symbol ) AS VARIETE_CULTURE_UNITE,\r\n" +
                        "                                        PV.Unit.Conversion                                                                              AS VARIETE_CULTURE_CONVERSION \r\n" +
                        "                                        , TableNumberFeetInPlantedGrapeTemp.NumberFeetReal                                              AS VARIETE_CULTURE_NBRE_PIEDS_REELS\r\n" +
                        "                                        , TableNumberFeetInPlantedGrapeTemp.NumberFeetTheoretical                                       AS VARIETE_CULTURE_NBRE_PIEDS_THEORIQUE\r\n" +
                        "                                        , TableNumberFeetInPlantedGrapeTemp.NumberFeetDead                                              AS VARIETE_CULTURE_NBRE_PIEDS_MORTS \r\n";

                    

                // Left joins keep a variety even without a plot, crop or unit, leaving those
                // columns null. A unit may belong to the current domain or to the shared domain
                // passed as @LanlavikDomainId.
                sql +=
                    "                                    FROM\r\n" +
                    "                                        PV.Variety\r\n" +
                    "                                        INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Variety.DomainId AND PV.Harvest.Id = PV.Variety.VarietyId)\r\n" +
                    "                                        LEFT OUTER JOIN PV.Plot ON (PV.Variety.DomainId = PV.Plot.DomainId AND PV.Variety.VarietyId = PV.Plot.VarietyId)\r\n" +
                    "                                        LEFT OUTER JOIN PV.Crop ON (PV.Plot.DomainId = PV.Crop.DomainId AND PV.Plot.CropId = PV.Crop.CropId)\r\n" +
                    "                                        LEFT OUTER JOIN PV.Harvest AS CropHarvest ON (PV.Crop.DomainId = CropHarvest.DomainId AND PV.Crop.CropId = CropHarvest.Id) \r\n" +
                    "                                        LEFT OUTER JOIN PV.Unit ON (PV.Unit.Id = PV.Crop.UnitId AND (PV.Unit.DomainId = PV.Crop.DomainId OR PV.Unit.DomainId = @LanlavikDomainId)) \r\n" +
                    "                                        LEFT OUTER JOIN @TableNumberFeetInPlantedGrapeTemp as TableNumberFeetInPlantedGrapeTemp ON (TableNumberFeetInPlantedGrapeTemp.CropId = PV.Plot.CropId AND TableNumberFeetInPlantedGrapeTemp.VarietyId = PV.Plot.VarietyId) \r\n" +
                    "                                    WHERE \r\n" +
                    "                                        PV.Variety.DomainId = @DomainId ";

                if (filter.VarietyIds != null && filter.VarietyIds.Count > 0)
                {
                    sql += "   AND PV.Variety.VarietyId IN (SELECT Id FROM @VarietyIds) ";
                }

                // Testing PV.Plot.Id in the WHERE discards rows where the left join found no plot,
                // so with a plot selection, varieties without a selected plot disappear.
                if (filter.SelectedPlotsIds != null && filter.SelectedPlotsIds.Count > 0)
                {
                    sql += "   AND PV.Plot.Id IN (SELECT Id FROM @SelectedPlotsIds) ";
                }

                // The join yields one row per plot; grouping on every selected column collapses
                // them to one row per variety and crop. The totals come pre-summed from the table
                // variable, so they are not multiplied by the plot count.
                sql +=
                    " GROUP BY PV.Variety.VarietyId, PV.Variety.Code, PV.Harvest.Name, PV.Crop.CropId, CropHarvest.Name, PV.Unit.SymbolResourceId, PV.Unit.Symbol, PV.Unit.Conversion, TableNumberFeetInPlantedGrapeTemp.NumberFeetReal, TableNumberFeetInPlantedGrapeTemp.NumberFeetTheoretical, TableNumberFeetInPlantedGrapeTemp.NumberFeetDead ";

                // When the filter includes Guid.Empty, a placeholder row with blank text and zero
                // numbers is appended; UNION also removes duplicate rows from the combined result.
                if (filter.VarietyIds != null && filter.VarietyIds.Contains(Guid.Empty))
                {
                    sql += "  UNION SELECT cast(cast(0 as binary) as uniqueidentifier) as VARIETE_IDT, '' as VARIETE_CODE, '' as VARIETE_NOM, cast(cast(0 as binary) as uniqueidentifier) as VARIETE_CULTURE_IDT, '' as VARIETE_CULTURE_NOM , '' as VARIETE_CULTURE_UNITE , 0.0 as VARIETE_CULTURE_CONVERSION, 0 as VARIETE_CULTURE_NBRE_PIEDS_REELS, 0 as VARIETE_CULTURE_NBRE_PIEDS_THEORIQUE, 0 as VARIETE_CULTURE_NBRE_PIEDS_MORTS ";
                }
                         

                // orderBy is appended verbatim, so it must be empty or a complete ORDER BY clause;
                // after a UNION it sorts the whole result and must use the output column aliases.
                sql += orderBy;

                SqlCommand cmd = connectLocal.CreateSqlCommand(sql);

                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                // The table parameters are added under exactly the conditions that added their IN
                // clauses; changing one side alone leaves an undeclared variable in the SQL or a
                // surplus parameter.
                if (filter.VarietyIds != null && filter.VarietyIds.Count > 0)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", filter.VarietyIds));
                }

                if (filter.SelectedPlotsIds != null && filter.SelectedPlotsIds.Count > 0)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotsIds", filter.SelectedPlotsIds));
                }
                // CloseConnection ties the connection to the reader, so the caller must close or
                // dispose the reader to release it.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                // As in the first method, the error is recorded in businessResult, then rethrown
                // unchanged.
                new SqlDataExceptionHandler<Object>().Analyze(sqlException, businessResult);
                throw;
            }
      
        }



    }
}
