/*
 * Builds and runs two parameterized SQL Server queries, each returning an open data reader: one
 * for the actions of a plot or a set of action ids, one for the harvest rows of an action support.
 * Each method takes a filter, an ORDER BY text and, optionally, a connection and a BusinessResult.
 * It resolves a local connection through DalHelper.GetConnectLocal and adds SqlParameters under
 * the same conditions that shaped the SQL text. It then executes with
 * CommandBehavior.CloseConnection. SQL errors are analyzed into the BusinessResult and rethrown,
 * and the caller owns the returned reader.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.DataAccess
{
    using System.Data;
    using System.Globalization;
    using Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Supply;
    using Microsoft.Data.SqlClient;
    using Printing.DalFilters;
    using Progiciel.Data;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.Progiciel;

    public partial class DataAccessDalService
    {
        /// <summary>
        /// Returns action rows for a plot and/or a list of action ids. The SQL text comes from
        /// LoadPlotActionQuery, which receives the filter, the resolved ids and plot, and the raw
        /// orderBy; this method only supplies parameter values. Any parameter name the text uses
        /// but that is never added here makes the command fail at execution.
        /// </summary>
        public static IDataReader LoadPlotAction(PlotActionPrintingFilter filter, string orderBy, Connect connect = null, Lanlavik.Data.BusinessResult businessResult = null)
        {
            // check parameters
            ParameterHelper.CheckNullParameter(filter, "filter");

            // A local BusinessResult is created when none is passed, so the catch block always has
            // a target; in that case the caller never sees what was recorded and only gets the
            // rethrown exception.
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            // Guid.Empty means no plot: the IsNullOrEmpty check below then skips both plot
            // parameters.
            Guid plotId = Guid.Empty;
            if (filter.PlotId != null)
            {
                plotId = (Guid)filter.PlotId;
            }

            // Stays null when the filter has no ids; an empty list is kept but behaves like null
            // below, because the Count check skips the table parameter.
            List<Guid> actionIds = null;
            if (filter.ActionIds != null)
            {
                actionIds = filter.ActionIds;
            }

            // Uses the caller's connection when given, otherwise one from DalHelper; it is
            // obtained before the try, so a failure here skips the SqlException analysis.
            Connect localConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                string sql = LoadPlotActionQuery(filter, actionIds, plotId, orderBy);
                SqlCommand command = localConnect.CreateSqlCommand(sql);

                // The domain id parameter is added whatever the filter holds.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (actionIds != null && actionIds.Count > 0)
                {
                    // All ids go in one table-valued parameter, so the parameter count does not
                    // grow with the number of actions.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                }
                // plot
                if (!GuidHelper.IsNullOrEmpty(plotId))
                {
                    // A plot filter adds two parameters together: the domain id under the name
                    // @LanlavikDomainId, and the plot id.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                }

                // The flag is compared to exactly 1, so 0 or any other value leaves this parameter
                // out.
                if (filter.IsUndersownActionIncluded == 1)
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PrevUndersownPlot", 4)); // 4 = PlotUnderSown
                }

                // Each supply kind or category value is the enum's string value parsed with the
                // invariant culture; a string value of "2" gives the integer parameter 2. A value
                // that is not an integer string makes Convert.ToInt32 throw FormatException, which
                // the SqlException catch does not handle.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@WaterKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.ActualImputation), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PhytoCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Phyto), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertilizerCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Fertilizer), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Seed), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@OtherCategoryId", Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyCategories.Other), CultureInfo.InvariantCulture)));
                // Added unconditionally, unlike @LanlavikDomainId, which is only set when a plot
                // is given.
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@NationalDomainId"));

                // Parameters : FertilizerElement
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiNElementCode", 1)); // 1 = N
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiPElementCode", 2)); // 2 = P
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiKElementCode", 3)); // 3 = K

                // A fixed set of three active substance ids, sent as a single GUID table
                // parameter.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActiveSubstanceIds", new HashSet<Guid> { new Guid("29ECDD1B-4C86-403D-BDE2-221898795FEF"), new Guid("C46A93CF-18B3-46C2-9ADF-5B388F156B94"), new Guid("129DE8AB-2D60-45FD-AF01-E73D4FE02E02") }));
                // A fixed set of botanical species codes, sent as one string table parameter
                // rather than one parameter per code.
                command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@BotanicalSpecies_Neco", new HashSet<string> { "CA2", "MAI", "AMB", "SOY", "AVO", "BLE", "ORG" }));
                // CloseConnection ties the connection to the reader: closing or disposing the
                // reader closes the connection, so the caller must dispose it.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException se)
            {
                // The error is recorded in businessResult, then the bare rethrow keeps the
                // original stack trace.
                new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(se, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Returns harvest rows of an action support, grouped per harvest and unit, with movement
        /// quantities summed and counted. The SQL is assembled here from fixed fragments chosen by
        /// the filter. ActionId plus SupportId adds a lot-code list, IsExport picks inner or outer
        /// joins, and SupportId with the undersown flag pulls in undersown plots.
        /// </summary>
        public static IDataReader LoadPlotActionSupportHarvest(PlotActionSupportHarvestPrintingFilter filter, string orderBy, Connect connect = null, Lanlavik.Data.BusinessResult businessResult = null)
        {
            // check parameters
            ParameterHelper.CheckNullParameter(filter, "filter");

            // Read once and used for the join, the WHERE clause and the parameter, so all three
            // agree.
            bool isUndersownActionIncluded = filter.IsUndersownActionIncluded;

            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            // Obtained before any SQL is built, and outside the try.
            Connect localConnect = DalHelper.GetConnectLocal(connect);

            string sql = string.Empty;
            // Both ids are required because the lot-code batch filters on @SupportId and
            // @ActionId; with only one of them, the batch is not emitted and the @Codes column is
            // not selected.
            if (!GuidHelper.IsNullOrEmpty(filter.ActionId) && !GuidHelper.IsNullOrEmpty(filter.SupportId))
            {
                // Concatenates all non-null movement codes with semicolons. On the first row
                // @Codes is null, so COALESCE yields an empty prefix and the result is "A"; the
                // next row gives "A;B". The variable is VARCHAR(8000), so text beyond that length
                // is cut.
                sql = @"DECLARE @Codes VARCHAR(8000) 
                            SELECT @Codes = COALESCE(@Codes + ';', '') + PV.ActionSupport_HarvestMovement.Code
                            FROM PV.ActionSupport_HarvestMovement
                               WHERE PV.ActionSupport_HarvestMovement.SupportId = @SupportId AND PV.ActionSupport_HarvestMovement.DomainId = @DomainId
                            AND PV.ActionSupport_HarvestMovement.ActionId = @ActionId AND PV.ActionSupport_HarvestMovement.Code is Not null; ";
            }

            try
            {
                // SUM gives the moved quantity and COUNT the number of movements per group.
                // Because movements are outer-joined, a harvest with no movement yields COUNT 0
                // and a NULL SUM. Unit symbols prefer the localized resource text from
                // GetResourceString and fall back to the stored symbol. The species unit prefers
                // the domain setting (Unit_2) over the species default (Unit_1).
                sql += @"SELECT 
															PV.Harvest.Id                       AS PINTERVPRODREC_IDT,
															PV.ActionSupport.SupportId          AS PINTERVPRODREC_SUPPORTID,
                                            PV.ActionSupport.RecognitionId      AS PINTERVPRODREC_RECOGNITIONID,
															Main_Plot.Id                        AS PINTERVPRODREC_PLOTID,
															PV.ActionSupport.ActionId           AS PINTERVPRODREC_INTERVID,
															PV.Harvest.Name                     AS PINTERVPRODREC_NOM,
															PV.Harvest.HarvestKindId            AS PINTERVPRODREC_TYPE,
															SUM(PV.ActionSupport_HarvestMovement.Quantity)  AS PINTERVPRODREC_QTE,
                                            COUNT(PV.ActionSupport_HarvestMovement.Id)      AS PINTERVPRODREC_NB_MOUVEMENTS,
															PV.ActionSupport.ActionId           AS PINTERVPRODREC_IDINTERV,
															PV.ActionSupport_Harvest.UnitId,
															PV.ActionSupport_Harvest.SupportOrder  AS PINTERVPRODREC_ORDRE,
															ISNULL(" + SqlQueryService.GetResourceString("Unit_0.SymbolResourceId") + @", Unit_0.Symbol) AS PINTERVPRODREC_UNITE,
															Unit_0.Conversion                      AS PINTERVPRODREC_COEFFUNITE,
															COALESCE(ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + @", Unit_2.Symbol), ISNULL(" + SqlQueryService.GetResourceString("Unit_1.SymbolResourceId") + @", Unit_1.Symbol)) AS PINTERVPRODREC_UNITE_ESPECE_BOTA,
															COALESCE(Unit_2.Conversion, Unit_1.Conversion) AS PINTERVPRODREC_COEFFUNITE_ESPECE_BOTA,
															PV_System.BotanicalSpecies.EDIBotanicalSpeciesCode  AS PINTERVPRODREC_ESPECEBOTA,
                                            PV_System.BotanicalSpecies.Name     AS PINTERVPRODREC_NOMESPECEBOTA,
                                            PV_System.BotanicalSpecies.Id       AS PINTERVPRODREC_IDESPECEBOTA,
															Unit_0.Code                         AS PINTERVPRODREC_UNITCODEUTI,
															Unit_0_Ref.Code                     AS PINTERVPRODREC_UNITCODE,
                                            ISNULL(" + SqlQueryService.GetResourceString("HarvestUnit.SymbolResourceId") + @", HarvestUnit.Symbol) AS PINTERVPRODREC_HARVESTUNIT_SYMBOL,
                                            PV.HarvestPrice.Price       as PINTERVPRODREC_PU,
                                            PV_System.VegetalProduct.Name       AS PINTERVPRODREC_NOM_PRODUIT_VEGETAL
                                            ";

                // Same condition as the batch above, so @Codes is referenced only when it was
                // declared; the same list is repeated on every row.
                if (!GuidHelper.IsNullOrEmpty(filter.ActionId) && !GuidHelper.IsNullOrEmpty(filter.SupportId))
                {
                    sql += ", @Codes AS PINTERVPRODREC_NUMEROLOTS";
                }

                // Export uses inner joins, which drop supports lacking a matching plot, harvest,
                // species or unit chain. Export also requires a harvest unit. Otherwise the same
                // chain is outer-joined, so such supports still appear with NULL columns.
                if (filter.IsExport)
                {
                    sql += @" FROM
															PV.ActionSupport
                                            INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
															INNER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.ActionSupport.DomainId AND Main_Plot.SupportId =  @SupportId)
                                            INNER JOIN PV.ActionSupport_Harvest  ON (PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId)                                            
                                            INNER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.ActionSupport.DomainId AND PV.Harvest.Id = PV.ActionSupport_Harvest.HarvestId)
                                            LEFT OUTER JOIN PV_System.VegetalProduct ON (PV.Harvest.VegetalProductId = PV_System.VegetalProduct.Id)			
                                            LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
                                            INNER JOIN PV_System.BotanicalSpecies  ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
															INNER JOIN PV.Unit AS Unit_0  ON PV.ActionSupport_Harvest.UnitId = Unit_0.Id
															INNER JOIN PV_System.UnitKind UnitKind_0 ON UnitKind_0.Code = Unit_0.UnitKindCode
                                            INNER JOIN PV.UnitKind_ReferentialNumeratorUnit UnitKind_ReferentialNumeratorUnit_0 ON UnitKind_ReferentialNumeratorUnit_0.UnitKindCode = UnitKind_0.Code
                                            INNER JOIN PV.Unit AS Unit_0_Ref ON Unit_0_Ref.Id = UnitKind_ReferentialNumeratorUnit_0.UnitId
															INNER JOIN PV.Unit AS Unit_1  ON PV_System.BotanicalSpecies.UnitId = Unit_1.Id
                                            INNER JOIN PV.Unit AS HarvestUnit ON PV.Harvest.UnitId = HarvestUnit.Id
															LEFT OUTER JOIN PV.BotaSpecSettings_BotaSpec  ON (PV.BotaSpecSettings_BotaSpec.DomainId = @DomainId AND PV.BotaSpecSettings_BotaSpec.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id)
															LEFT OUTER JOIN PV.Unit AS Unit_2  ON PV.BotaSpecSettings_BotaSpec.UnitId = Unit_2.Id
                                            LEFT OUTER JOIN PV.HarvestPrice ON (PV.HarvestPrice.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.HarvestPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.HarvestPrice.HarvestId = PV.ActionSupport_Harvest.HarvestId AND PV.HarvestPrice.FarmId = Main_Plot.FarmId) ";
                }
                else
                {
                    // HarvestPrice is matched on the action's harvest year and on the farm of
                    // Main_Plot, so when no plot matches, the price is NULL.
                    sql += @" FROM
															PV.ActionSupport
                                            INNER JOIN PV.Action ON (PV.Action.DomainId = PV.ActionSupport.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId)
															LEFT OUTER JOIN PV.Plot AS Main_Plot  ON (Main_Plot.DomainId = PV.ActionSupport.DomainId AND Main_Plot.SupportId =  @SupportId)
                                            LEFT OUTER JOIN PV.ActionSupport_Harvest  ON (PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId)                                            
                                            LEFT OUTER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.ActionSupport.DomainId AND PV.Harvest.Id = PV.ActionSupport_Harvest.HarvestId)
                                            LEFT OUTER JOIN PV_System.VegetalProduct ON (PV.Harvest.VegetalProductId = PV_System.VegetalProduct.Id)
                                            LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
                                            LEFT OUTER JOIN PV_System.BotanicalSpecies  ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
															LEFT OUTER JOIN PV.Unit AS Unit_0  ON PV.ActionSupport_Harvest.UnitId = Unit_0.Id
															LEFT OUTER JOIN PV_System.UnitKind UnitKind_0 ON UnitKind_0.Code = Unit_0.UnitKindCode
                                            LEFT OUTER JOIN PV.UnitKind_ReferentialNumeratorUnit UnitKind_ReferentialNumeratorUnit_0 ON UnitKind_ReferentialNumeratorUnit_0.UnitKindCode = UnitKind_0.Code
                                            LEFT OUTER JOIN PV.Unit AS Unit_0_Ref ON Unit_0_Ref.Id = UnitKind_ReferentialNumeratorUnit_0.UnitId
															LEFT OUTER JOIN PV.Unit AS Unit_1  ON PV_System.BotanicalSpecies.UnitId = Unit_1.Id
															LEFT OUTER JOIN PV.BotaSpecSettings_BotaSpec  ON (PV.BotaSpecSettings_BotaSpec.DomainId = @DomainId AND PV.BotaSpecSettings_BotaSpec.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id)
															LEFT OUTER JOIN PV.Unit AS Unit_2  ON PV.BotaSpecSettings_BotaSpec.UnitId = Unit_2.Id
                                            LEFT OUTER JOIN PV.HarvestPrice ON (PV.HarvestPrice.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.HarvestPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.HarvestPrice.HarvestId = PV.ActionSupport_Harvest.HarvestId AND PV.HarvestPrice.FarmId = Main_Plot.FarmId) 
                                            LEFT OUTER JOIN PV.Unit AS HarvestUnit ON PV.Harvest.UnitId = HarvestUnit.Id";
                }

                // Undersown plots are found through Main_Plot.Id with kind @PVPlotKindId, so this
                // join and its parameter are added only when a support id exists. The & operator
                // evaluates both sides, but gives the same result as && here.
                if (!GuidHelper.IsNullOrEmpty(filter.SupportId) & isUndersownActionIncluded)
                {
                    sql += @"   
															LEFT OUTER JOIN PV.Plot AS UnderSown_Plot  ON (UnderSown_Plot.DomainId = PV.ActionSupport.DomainId AND UnderSown_Plot.MainPlotId = Main_Plot.Id AND UnderSown_Plot.PVPlotKindId = @PVPlotKindId) ";
                }

                // The domain restriction is always present, so every later condition can start
                // with AND.
                sql += @" WHERE
															PV.ActionSupport.DomainId = @DomainId ";
                if (!GuidHelper.IsNullOrEmpty(filter.SupportId))
                {
                    sql += @" AND 
																(PV.ActionSupport.SupportId = @SupportId ";
                    // Widens the support match to the supports of the undersown plots joined
                    // above. The parenthesis opened before keeps this OR inside the support
                    // condition, so it cannot bypass the domain filter.
                    if (isUndersownActionIncluded)
                    {
                        sql += @"    OR PV.ActionSupport.SupportId = UnderSown_Plot.SupportId ";
                    }
                    sql += ")";
                }

                // Without an action id, every action of the support is returned; when no support
                // id is given either, every action of the domain is returned.
                if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
                {
                    sql += @" AND PV.ActionSupport.ActionId = @ActionId ";
                }

                // Filters on the harvest row, so in the non-export branch this also drops supports
                // with no harvest, since their NULL HarvestId fails the comparison.
                if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
                {
                    sql += @" AND PV.ActionSupport_Harvest.HarvestId = @HarvestId ";
                }

                // Every non-aggregated column of the SELECT must appear here, including the symbol
                // and resource columns inside ISNULL and COALESCE. A selected column added without
                // a matching entry here makes SQL Server reject the query.
                sql += @" GROUP BY  PV.Harvest.Id,
                                        PV.ActionSupport.SupportId,
                                        PV.ActionSupport.RecognitionId,
                                        Main_Plot.Id,
                                        PV.ActionSupport.ActionId,
                                        PV.Harvest.Name,
                                        PV.Harvest.HarvestKindId,
                                        PV.ActionSupport_Harvest.UnitId,
                                        PV.ActionSupport_Harvest.SupportOrder,
                                        Unit_0.SymbolResourceId,
                                        Unit_0.Conversion,
                                        Unit_2.SymbolResourceId,
                                        Unit_2.Symbol,
                                        Unit_1.SymbolResourceId,
                                        Unit_1.Symbol,
                                        Unit_2.Conversion,
                                        Unit_1.Conversion,
                                        PV_System.BotanicalSpecies.EDIBotanicalSpeciesCode,
                                        PV_System.BotanicalSpecies.Name,
                                        PV_System.BotanicalSpecies.Id,                                        
                                        Unit_0.Code,
                                        Unit_0_Ref.Code,
                                        PV.HarvestPrice.Price,
                                        Unit_0.Symbol,
                                        HarvestUnit.Symbol,
                                        HarvestUnit.SymbolResourceId,
                                        PV_System.VegetalProduct.Name
                                        ";
                // orderBy is appended verbatim after GROUP BY, so it must be a full ORDER BY
                // clause or an empty string. Its columns must be grouped columns or select
                // aliases.
                sql += orderBy;

                SqlCommand command = localConnect.CreateSqlCommand(sql);
                // Starts the parameter list from empty before adding the ones below.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // @SupportId is always supplied, as Guid.Empty when absent, because the Main_Plot
                // join references it in both join branches whatever the filter holds.
                if (!GuidHelper.IsNullOrEmpty(filter.SupportId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", (Guid)filter.SupportId));
                }
                else
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", Guid.Empty));
                }

                // Added under the same condition that added the HarvestId predicate.
                if (!GuidHelper.IsNullOrEmpty(filter.HarvestId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestId", (Guid)filter.HarvestId));
                }

                if (!GuidHelper.IsNullOrEmpty(filter.ActionId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", (Guid)filter.ActionId));
                }

                // Same condition as the undersown join; the value is the PlotUnderSown enum member
                // cast to int.
                if (!GuidHelper.IsNullOrEmpty(filter.SupportId) & isUndersownActionIncluded)
                {
                    // PlotKind
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Projection.PlotKind.PlotUnderSown));
                }

                // As above, the connection closes together with the returned reader.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException se)
            {
                // Only SqlException is analyzed; any other exception passes through without being
                // recorded.
                new Common.DalTools.SqlDataExceptionHandler<object>().Analyze(se, businessResult);
                throw;
            }
        }
    }
}
