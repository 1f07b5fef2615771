/*
 * Loads, for one farm and harvest year, the raw figures that a PER synthesis is computed from.
 * These are crop lines, fodder, livestock, effluent, norm crop, fertilizer, spreading,
 * methanation, tree and meadow yield data. Each method builds a BusinessResult holding an empty
 * value and opens a DataAccessSession bound to that result. It then runs one parameterized SQL
 * query, maps every row into a data object, and calls Complete only while the result still reports
 * success. The methods share no state and can be called in any order, since each opens and
 * disposes its own session. Every query except the meadow yield lookup is scoped by @DomainId,
 * @HarvestYearId and @FarmId.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Data access service behind IPERSynthesisDalService. It declares no fields, so calls on one
    /// instance do not influence each other, and every method only issues SELECT statements.
    /// </summary>
    public class PERSynthesisDalService : IPERSynthesisDalService
    {
        /// <summary>
        /// Returns one OFAGCropSynthesisItem per row of the crop query, ordered by OFAG code, plus
        /// the farm's vegetable family count. The value object and its item list always exist, so a
        /// farm with no matching plot yields an empty list rather than null.
        /// </summary>
        public BusinessResult<OFAGCropSynthesis> LoadOFAGData(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<OFAGCropSynthesis> result = new BusinessResult<OFAGCropSynthesis> { Value = new OFAGCropSynthesis() };

            // The list is created before the session opens, so it is present even when the query
            // fails and the error is recorded in the result.
            result.Value.OFAGCropSynthesisItems = new List<OFAGCropSynthesisItem>();

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {



                // The CTE keeps only the farm's plots for this domain and year whose city
                // resolves, through inner joins on region level 2, region level 1 and country, to
                // a country with ManagedCountryId 4 or 32. Plots missing any link in that chain
                // drop out. MinSPESurface takes the smallest of the three SPE surfaces through a
                // VALUES row set, and MIN skips NULLs. FarmPER is a left join, so
                // NbFamillesLegumes is NULL when the farm has no FarmPER row for the year.
                string sqlQuery =
                    "    WITH PlotWithMinSPE AS (\r\n" +
                    "                                        SELECT \r\n" +
                    "                                            P.Id,\r\n" +
                    "                                            P.PreviousPlotId,\r\n" +
                    "                                            P.Surface,\r\n" +
                    "                                            P.Surface / 10000.0 AS SurfaceHa,\r\n" +
                    "                                            P.SPELiquidManureSurface,\r\n" +
                    "                                            P.SPEManureSurface,\r\n" +
                    "                                            P.SPEOtherSurface,\r\n" +
                    "                                            P.SowingDate,\r\n" +
                    "                                            (SELECT MIN(val) \r\n" +
                    "                                             FROM (VALUES (P.SPELiquidManureSurface), \r\n" +
                    "                                                          (P.SPEManureSurface), \r\n" +
                    "                                                          (P.SPEOtherSurface)) AS V(val)) AS MinSPESurface,\r\n" +
                    "                                            PER.OFAGCropId,\r\n" +
                    "                                            PER.OFAGCropSowingKindId,\r\n" +
                    "                                            PER.PreviousOrUndersownCropSowingKindId,\r\n" +
                    "\t\t                                    PV_System.Country.ManagedCountryId,\r\n" +
                    "                                            FPER.VegetablesFamilyNumber AS NbFamillesLegumes\r\n" +
                    "                                        FROM PV.Plot P\r\n" +
                    "                                        INNER JOIN PV.PlotPER PER ON P.Id = PER.PlotPERId AND P.DomainId = PER.DomainId\r\n" +
                    "                                        INNER JOIN PV.Farm F ON P.FarmId = F.FarmId AND P.DomainId = F.DomainId\r\n" +
                    "                                        LEFT JOIN PV.FarmPER FPER ON F.FarmId = FPER.FarmId AND FPER.HarvestYearId = P.HarvestYearId AND F.DomainId = FPER.DomainId\r\n" +
                    "                                        INNER JOIN PV.City ON (P.DomainId = PV.City.DomainId AND P.CityId = PV.City.Id)\r\n" +
                    "\t                                    INNER JOIN PV.RegionLevel2 ON (PV.City.RegionLevel2LocationId = PV.RegionLevel2.LocationId)\r\n" +
                    "\t                                    INNER JOIN PV_System.RegionLevel1 ON (PV.RegionLevel2.RegionLevel1LocationId = PV_System.RegionLevel1.LocationId )\r\n" +
                    "\t                                    INNER JOIN PV_System.Country ON (PV_System.RegionLevel1.CountryLocationId = PV_System.Country.LocationId) \r\n" +
                    "                                        WHERE P.DomainId = @DomainId\r\n" +
                    "                                          AND P.HarvestYearId = @HarvestYearId\r\n" +
                    "                                          AND P.FarmId = @FarmId\r\n" +
                    "                                          AND PV_System.Country.ManagedCountryId IN (4,32)\r\n" +
                    "                                    )\r\n" +
                    "\r\n" +
                    "                                    SELECT \r\n" +
                    "                                        PW.Id AS MainPlotId,\r\n" +
                    "                                        PW.SurfaceHa AS Surface,\r\n" +
                    "                                        CONCAT(LEFT(O.Name, 50), ' - ', O.Code) AS Name,\r\n" +
                    "                                        O.Code As OFAGCode,\r\n" +
                    "                                        O.IsSAU, O.IsTO, O.IsTA, O.IsSFE, O.IsSPB, O.IsSpecial,\r\n" +
                    "                                        CASE WHEN PW.ManagedCountryId = 4 THEN PW.SurfaceHa ELSE 0 END AS Surface_CH,\r\n" +
                    "                                        (PW.Surface - PW.MinSPESurface) / 10000.0 AS MinSPESurface,\r\n" +
                    "                                        ISNULL(O.OFAGGroupingId, 0) AS GroupingId,\r\n" +
                    "                                        ISNULL(PrecOFAG.OFAGGroupingId, 0) AS PreviousGroupingId,\r\n" +
                    "                                        ISNULL(PW.OFAGCropSowingKindId, 0) AS MainSowingKindId,\r\n" +
                    "                                        ISNULL(PW.PreviousOrUndersownCropSowingKindId, 0) AS CIPSowingKindId,\r\n" +
                    "                                        PPrec.HarvestingDate,\r\n" +
                    "                                        CAST((CASE WHEN CIP.Id IS NULL THEN 0 ELSE 1 End) as bit) AS HasCIP,\r\n" +
                    "                                        OG.Threshold AS Threshold ,\r\n" +
                    "                                        O.UseCategoryId AS UseCategory,\r\n" +
                    "                                        PW.NbFamillesLegumes AS NbFamillesLegumes,\r\n" +
                    "                                        PW.SowingDate AS SowingDate,\r\n" +
                    "                                        PSec.SowingDate AS SecondarySowingDate,\r\n" +
                    "                                        PSec.HarvestingDate AS SecondaryHarvestDate,\r\n" +
                    "                                        CIP.SowingDate AS CIPSowingDate\r\n" +
                    "                                    FROM PlotWithMinSPE PW\r\n" +
                    "                                    INNER JOIN PV.OFAGCrop O ON PW.OFAGCropId = O.Id\r\n" +
                    "                                    LEFT OUTER JOIN PV_System.OFAGGrouping OG ON O.OFAGGroupingId = OG.Id\r\n" +
                    "                                    LEFT OUTER JOIN PV.Plot PSec ON PSec.MainPlotId = PW.Id AND PSec.PVPlotKindId = 2\r\n" +
                    "                                    LEFT OUTER JOIN PV.Plot CIP ON CIP.MainPlotId = PW.Id AND CIP.PVPlotKindId = 4\r\n" +
                    "                                    LEFT OUTER JOIN PV.Plot PPrec ON PW.PreviousPlotId = PPrec.Id\r\n" +
                    "                                    LEFT OUTER JOIN PV.PlotPER PERPrec ON PPrec.Id = PERPrec.PlotPERId AND PERPrec.DomainId = PPrec.DomainId\r\n" +
                    "                                    LEFT OUTER JOIN PV.OFAGCrop PrecOFAG ON PrecOFAG.Id = PERPrec.OFAGCropId\r\n" +
                    "                                    ORDER BY O.Code;";
                // The outer SELECT converts to hectares by dividing by 10000.0 and truncates the
                // crop name to 50 characters before appending " - " and the code. For example,
                // Surface 20000 with SPE surfaces 5000, 3000 and 8000 gives MinSPESurface (20000 -
                // 3000) / 10000.0 = 1.7. Surface_CH repeats SurfaceHa only for ManagedCountryId 4
                // and is 0 otherwise. Grouping and sowing kind ids fall back to 0 through ISNULL.
                // HasCIP is 1 only when a plot of kind 4 hangs off the main plot.
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    // All three parameters are required by the query text. @DomainId comes from
                    // CreateDomainIdParameter rather than from an argument of this method.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Each row becomes one item. The secondary plot (kind 2), the CIP plot
                        // (kind 4) and the previous plot are left joins, so their dates and the
                        // previous grouping arrive as NULL or 0 when absent.
                        while (reader.Read())
                        {
                            // This farm-level value is rewritten on every row. After the loop it
                            // holds the last row's value, and it stays at its default when no row
                            // is returned.
                            result.Value.VegetableFamilyNumber = SqlQueryService.GetIntFromDataReader(reader, "NbFamillesLegumes");
                            // Info Culture
                            OFAGCropSynthesisItem ofagCropSynthesis = new OFAGCropSynthesisItem
                            {
                                MainPlotId = SqlQueryService.GetGuidFromDataReader(reader, "MainPlotId"),
                                Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                Surface = SqlQueryService.GetDecimalFromDataReader(reader, "Surface"),
                                Code = SqlQueryService.GetStringFromDataReader(reader, "OFAGCode"),
                                IsSAU = SqlQueryService.GetBoolFromDataReader(reader, "IsSAU"),
                                IsTO = SqlQueryService.GetBoolFromDataReader(reader, "IsTO"),
                                IsTA = SqlQueryService.GetBoolFromDataReader(reader, "IsTA"),
                                IsSFE = SqlQueryService.GetBoolFromDataReader(reader, "IsSFE"),
                                IsSPB = SqlQueryService.GetBoolFromDataReader(reader, "IsSPB"),
                                IsSpecial = SqlQueryService.GetShortAsBoolFromDataReader(reader, "IsSpecial"),
                                MinSPESurface = SqlQueryService.GetDecimalFromDataReader(reader, "MinSPESurface"),
                                SurfaceCH = SqlQueryService.GetDecimalFromDataReader(reader, "Surface_CH"),
                                Grouping = (OFAGGroupings)SqlQueryService.GetIntFromDataReader(reader, "GroupingId"),
                                PreviousGrouping = (OFAGGroupings)SqlQueryService.GetIntFromDataReader(reader, "PreviousGroupingId"),
                                MainSowingKind = (SowingKinds)SqlQueryService.GetIntFromDataReader(reader, "MainSowingKindId"),
                                PreviousSowingKind = (SowingKinds)SqlQueryService.GetIntFromDataReader(reader, "CIPSowingKindId"),
                                HasCIP = SqlQueryService.GetBoolFromDataReader(reader, "HasCIP"),
                                HarvestingDatePreviousYear = SqlQueryService.GetNullableDateFromDataReader(reader, "HarvestingDate", DateTimeKind.Unspecified),
                                UseCategory = SqlQueryService.GetIntFromDataReader(reader, "UseCategory"),
                                Threshold = SqlQueryService.GetNullableIntFromDataReader(reader, "Threshold"),
                                SowingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "SowingDate", DateTimeKind.Unspecified),
                                SecondarySowingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "SecondarySowingDate", DateTimeKind.Unspecified),
                                SecondaryHarvestingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "SecondaryHarvestDate", DateTimeKind.Unspecified),
                                CIPSowingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "CIPSowingDate", DateTimeKind.Unspecified)
                            };


                            // Items are appended in the query's ORDER BY O.Code order.
                            // HarvestingDatePreviousYear is the harvesting date of the plot
                            // referenced by PreviousPlotId. PreviousGrouping is that plot's OFAG
                            // grouping, or 0 when there is no previous plot or crop.
                            result.Value.OFAGCropSynthesisItems.Add(ofagCropSynthesis);
                        }
                    }
                }

                // Complete is only reached when no error was recorded in the result, so a failed
                // read leaves the session uncompleted while the partly filled value is still
                // returned.
                if (result.IsSuccess) { session.Complete(); }
            }
            // The result is returned after the session is disposed. Callers must check IsSuccess,
            // because the value object is never null even on failure.
            return result;
        }

        /// <summary>
        /// Returns the farm's fodder lines for the harvest year together with the previous year's
        /// carry-over lines. Each row is one PERSynthesisFodder, with Kind parsed from the fodder
        /// kind code.
        /// </summary>
        public BusinessResult<List<PERSynthesisFodder>> LoadFodder(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<List<PERSynthesisFodder>> result = new BusinessResult<List<PERSynthesisFodder>> { Value = new List<PERSynthesisFodder>() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {


                // The first SELECT lists every fodder row of the farm for the requested year with
                // its own kind code. The UNION ALL branch adds rows from the previous harvest year
                // whose kind code is 'NEXTREMP' and reports them with the literal code 'PREVREMP'.
                // In that branch, the previous year is found by comparing YearIds. If the current
                // harvest year has YearId Y, only fodder recorded under a harvest year with YearId
                // Y - 1 is taken. FodderCategory is a left join in both branches and may be NULL.
                string sqlQuery =
                                "SELECT	F.Quantity,\r\n" +
		                    	"		F.DryMatter,\r\n" +
		                    	"		F.FodderCodeId,\r\n" +
                                "       F.N,\r\n" +
                                "       F.P ,\r\n" +
                                "       FK.Code,\r\n" +
                                "       FC.Id as FodderCategory\r\n" +
                                "FROM PV.Fodder F\r\n" +
                                "INNER JOIN PV.FodderKind FK ON F.FodderKindId = FK.Id\r\n" +
                                "LEFT OUTER JOIN PV_System.FodderCategory FC ON FK.FodderCategoryId = FC.Id\r\n" +
                                "INNER JOIN PV.Farm Fa ON F.FarmId = Fa.FarmId AND F.DomainId = Fa.DomainId\r\n" +
                                "WHERE F.HarvestYearId = @HarvestYearId\r\n" +
                                "AND F.FarmId = @FarmId\r\n" +
                                "AND F.DomainId = @DomainId\r\n" +
                                "\r\n" +
                                "UNION ALL\r\n" +
                                "\r\n" +
                                "SELECT	F.Quantity,\r\n" +
		                    	"		F.DryMatter,\r\n" +
		                    	"		F.FodderCodeId,\r\n" +
                                "       F.N,\r\n" +
                                "       F.P ,\r\n" +
                                "       'PREVREMP',\r\n" +
                                "       FC.Id as FodderCategory\r\n" +
                                "FROM PV.Fodder F\r\n" +
                                "INNER JOIN PV.FodderKind FK ON F.FodderKindId = FK.Id\r\n" +
                                "LEFT OUTER JOIN PV_System.FodderCategory FC ON FK.FodderCategoryId = FC.Id\r\n" +
                                "INNER JOIN PV.Farm Fa ON F.FarmId = Fa.FarmId AND F.DomainId = Fa.DomainId\r\n" +
                                "INNER JOIN PV.HarvestYear HY ON F.HarvestYearId = HY.Id AND F.DomainId = HY.DomainId\r\n" +
                                "INNER JOIN PV.HarvestYear HYCurrent ON HYCurrent.Id = @HarvestYearId AND HYCurrent.DomainId = @DomainId\r\n" +
                                "WHERE F.DomainId = @DomainId\r\n" +
                                "  AND F.FarmId = @FarmId\r\n" +
                                "  AND FK.Code = 'NEXTREMP'\r\n" +
                                "  AND HY.YearId = HYCurrent.YearId - 1";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    // @DomainId is shared by both branches of the union and also scopes the lookup
                    // of the current harvest year in the second branch.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            // Kind goes through EnumHelperPV.EnumValueOf on the code string, so
                            // the 'PREVREMP' literal of the second branch must match a
                            // FodderKindCode member. N and P default to 0 when NULL.
                            // FodderCategory becomes 0 when the fodder kind has no category.
                            PERSynthesisFodder perSynthesisfodder = new PERSynthesisFodder
                            {
                                Quantity = SqlQueryService.GetDecimalFromDataReader(reader, "Quantity"),
                                DryMatter = SqlQueryService.GetDecimalFromDataReader(reader, "DryMatter"),
                                Code = (FodderCode)SqlQueryService.GetIntFromDataReader(reader, "FodderCodeId"),
                                Kind = EnumHelperPV.EnumValueOf<FodderKindCode>(SqlQueryService.GetStringFromDataReader(reader, "Code")),
                                N = SqlQueryService.GetNullableDecimalFromDataReader(reader, "N") ?? 0.0M,
                                P = SqlQueryService.GetNullableDecimalFromDataReader(reader, "P") ?? 0.0M,
                                FodderCategory = (FodderCategory)(SqlQueryService.GetNullableIntFromDataReader(reader, "FodderCategory") ?? 0)
                            };

                            // Rows are added in the order the server returns them, because the
                            // union has no ORDER BY.
                            result.Value.Add(perSynthesisfodder);
                        }
                    }
                }

                // Same completion rule as the other loaders: the session is completed only when
                // the result is still successful after reading.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Loads the farm's average livestock lines for the harvest year, including the national
        /// reference category that is looked up in the Lanlavik domain.
        /// </summary>
        public BusinessResult<List<PERSynthesisAnimalItem>> LoadAnimalData(Guid harvestYearId, Guid farmId)
        {
            // The list is created up front, so a farm without average livestock rows for the year
            // gets an empty list.
            BusinessResult<List<PERSynthesisAnimalItem>> result = new BusinessResult<List<PERSynthesisAnimalItem>> { Value = new List<PERSynthesisAnimalItem>() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // CorrectedQuantity subtracts absent animal units spread over the year, with a
                // NULL AbsentUGB or AbsentDay counting as 0. For example, Quantity 20, AbsentUGB 5
                // and AbsentDay 146 give 20 - 5 * 146 / 365 = 20 - 2 = 18. Type maps eight
                // national category codes to 1 through 8 and anything else to 0. That includes
                // rows without a national category, whose code is NULL through the left join. The
                // farm category's kind and livestock kind are inner joins, so rows lacking either
                // are excluded.
                string sqlQuery =
                                "SELECT\r\n" +
							    "	    PV.AverageLivestock.Quantity                ,\r\n" +
                                "       PV.AverageLivestock.Quantity - (ISNULL(PV.AverageLivestock.AbsentUGB,0) * ISNULL(PV.AverageLivestock.AbsentDay,0)  / 365) AS CorrectedQuantity,\r\n" +
							    "	    (CASE NationalAnimalCategory.Code \r\n" +
                                "           WHEN 'VL' THEN 1\r\n" +
                                "           WHEN 'AUTREVL' THEN 2\r\n" +
                                "           WHEN 'BOVENGR' THEN 3\r\n" +
                                "           WHEN 'BSTABLIBRE' THEN 4\r\n" +
                                "           WHEN 'VSTABLIBRE' THEN 5\r\n" +
                                "           WHEN 'PORC' THEN 6\r\n" +
                                "           WHEN 'MILKGOAT' THEN 7 \r\n" +
                                "           WHEN 'MILKSHEEP' THEN 8\r\n" +
							    "	        ELSE 0\r\n" +
                                "        END) As Type,\r\n" +
                                "       PV.AverageLivestock.MilkProduction,\r\n" +
                                "       PV.AverageLivestock.TotalConcentrate,\r\n" +
                                "       PV.AverageLivestock.AverageDailyGain,\r\n" +
                                "       PV.AverageLivestock.LiveWeight,\r\n" +
                                "       NationalAnimalCategory.YearConsommation,\r\n" +
                                "       PV.AverageLivestock.CustomFodderConsumption,\r\n" +
                                "       PV.AverageLivestock.N AS NProduction,\r\n" +
                                "       PV.AverageLivestock.P AS PProduction,\r\n" +
                                "       PV.AverageLivestock.FreeStall,\r\n" +
                                "       PV.AverageLivestock.CourseTimeDay,\r\n" +
                                "       PV.AverageLivestock.CourseTimeNumber,\r\n" +
                                "       PV.AverageLivestock.MeadowPresenceDay,\r\n" +
                                "       PV.AverageLivestock.MeadowPresenceNumber,\r\n" +
                                "       PV.AverageLivestock.MeadowPresenceHour,\r\n" +
                                "       PV_System.FertilizerProductionKind.Id as IDT_TYPE_PROD_ENGRAIS_FERME,\r\n" +
                                "       NationalAnimalCategory.AnimalCategoryKindId,\r\n" +
                                "       (CASE WHEN NationalAnimalCategory.Id IN('927ADF4B-00CB-4722-9E5D-7953FC4CA6A9','8C841D15-07F0-47B9-900F-D84FF280CF74') THEN 1 ELSE 0 END) AS IsOstrich,\r\n" +
                                "       PV.AverageLivestock.GrassConsumption,\r\n" +
                                "       PV.AverageLivestock.SummeringDay,\r\n" +
                                "       PV.AverageLivestock.SummeringNumber,\r\n" +
                                "       PV.AverageLivestock.SummeringConcentrate\r\n" +
						        "FROM\r\n" +
						        "	PV.AverageLivestock\r\n" +
						        "	INNER JOIN PV.AnimalCategory ON PV.AnimalCategory.Id = PV.AverageLivestock.AnimalCategoryId AND PV.AnimalCategory.DomainId = PV.AverageLivestock.DomainId\r\n" +
						        "	INNER JOIN PV_System.AnimalCategoryKind ON PV.AnimalCategory.AnimalCategoryKindId = PV_System.AnimalCategoryKind.Id\r\n" +
						        "	INNER JOIN PV_System.LivestockKind ON PV_System.LivestockKind.Id = PV.AnimalCategory.LivestockKindId\r\n" +
                                "   LEFT OUTER JOIN PV.AnimalCategory AS NationalAnimalCategory ON (PV.AnimalCategory.NationalId = NationalAnimalCategory.Id AND NationalAnimalCategory.DomainId = @LanlavikDomainId)\r\n" +
                                "   LEFT OUTER JOIN PV_System.FertilizerProductionKind ON PV_System.FertilizerProductionKind.Id = PV.AverageLivestock.FertilizerProductionKindId\r\n" +
                                "WHERE PV.AverageLivestock.DomainId = @DomainId\r\n" +
                                "      AND PV.AverageLivestock.HarvestYearId = @HarvestYearId\r\n" +
                                "      AND PV.AverageLivestock.FarmId = @FarmId";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    // @DomainId scopes the AverageLivestock rows and the farm's own
                    // AnimalCategory. The national category join uses the separate domain
                    // parameter added next.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The national categories live in the Lanlavik domain, not the caller's, so
                    // they need their own domain parameter.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Each livestock row maps to one PERSynthesisAnimalItem. The national
                        // category columns come from a left join and are NULL when the farm's
                        // category has no NationalId match in that domain.
                        while (reader.Read())
                        {

                            // AnimalCategory is read from the national category's
                            // AnimalCategoryKindId, not from the farm's own category. IsOstrich is
                            // true only when the national category id is one of the two ids listed
                            // in the query. FreeStall is true only for a stored value of 1.
                            // CustomFodderConsumption stays nullable, while the other optional
                            // figures default to 0. NProduction is read without a null fallback.
                            PERSynthesisAnimalItem perSynthesisAnimalItem = new PERSynthesisAnimalItem
                            {
                                AnimalCategory = (AnimalCategoryKinds)SqlQueryService.GetIntFromDataReader(reader, "AnimalCategoryKindId"),
                                IsOstrich = SqlQueryService.GetIntFromDataReader(reader, "IsOstrich") == 1,
                                Quantity = SqlQueryService.GetDecimalFromDataReader(reader, "Quantity"),
                                CorrectedQuantity = SqlQueryService.GetDecimalFromDataReader(reader, "CorrectedQuantity"),                                
                                Type = (AverageLivestockPERType)SqlQueryService.GetIntFromDataReader(reader, "Type"),
                                MilkProduction = SqlQueryService.GetNullableIntFromDataReader(reader, "MilkProduction") ?? 0,
                                TotalConcentrate = SqlQueryService.GetNullableDecimalFromDataReader(reader, "TotalConcentrate") ?? 0.0M,
                                AverageDailyGain = SqlQueryService.GetNullableIntFromDataReader(reader, "AverageDailyGain") ?? 0,
                                LiveWeight = SqlQueryService.GetNullableIntFromDataReader(reader, "LiveWeight") ?? 0,
                                YearConsommation = SqlQueryService.GetNullableDecimalFromDataReader(reader, "YearConsommation") ?? 0.0M,
                                CustomFodderConsumption = SqlQueryService.GetNullableDecimalFromDataReader(reader, "CustomFodderConsumption"),
                                NProduction = SqlQueryService.GetDecimalFromDataReader(reader, "NProduction"),
                                PProduction = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PProduction") ?? 0.0M,
                                FreeStall = SqlQueryService.GetSmallIntFromDataReader(reader, "FreeStall") == 1,
                                CourseTimeDay = SqlQueryService.GetNullableDecimalFromDataReader(reader, "CourseTimeDay") ?? 0.0M,
                                CourseTimeNumber = SqlQueryService.GetNullableDecimalFromDataReader(reader, "CourseTimeNumber") ?? 0.0M,
                                MeadowPresenceDay = SqlQueryService.GetNullableDecimalFromDataReader(reader, "MeadowPresenceDay") ?? 0.0M,
                                MeadowPresenceHour = SqlQueryService.GetNullableDecimalFromDataReader(reader, "MeadowPresenceHour") ?? 0.0M,
                                MeadowPresenceNumber = SqlQueryService.GetNullableDecimalFromDataReader(reader, "MeadowPresenceNumber") ?? 0.0M,
                                FertilizerProductionKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "IDT_TYPE_PROD_ENGRAIS_FERME") ?? 0,
                                GrassConsumption = SqlQueryService.GetNullableDecimalFromDataReader(reader, "GrassConsumption") ?? 0.0M,
                                SummeringDay = SqlQueryService.GetNullableDecimalFromDataReader(reader, "SummeringDay") ?? 0.0M,
                                SummeringNumber = SqlQueryService.GetNullableDecimalFromDataReader(reader, "SummeringNumber") ?? 0.0M,
                                SummeringConcentrate = SqlQueryService.GetNullableDecimalFromDataReader(reader, "SummeringConcentrate") ?? 0.0M
                            };
                            // Items keep the server's row order, because the query has no ORDER
                            // BY.
                            result.Value.Add(perSynthesisAnimalItem);
                        }
                    }
                }

                // The session is completed only when every row was read without a recorded error.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns the farm's effluent stock movements for the harvest year, each with its nitrogen
        /// and phosphorus levels taken from the fertilizer data set of the supplied product.
        /// </summary>
        public BusinessResult<List<PERSynthesisEffluentStock>> LoadEffluentStocks(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<List<PERSynthesisEffluentStock>> result = new BusinessResult<List<PERSynthesisEffluentStock>> { Value = new List<PERSynthesisEffluentStock>() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {


                // Quantities and nutrient levels are divided by the supply's unit conversion
                // factor in SQL. For example, ImportedQuantity 500 with Conversion 1000 becomes
                // 0.5. A NULL imported or exported quantity becomes 0 before the division. The
                // fertilizer data set must either belong to the stock's harvest year or have no
                // harvest year. PLevel is derived from the P2O5 column, while NLevel comes from N.
                string sqlQuery =
                                "   SELECT\r\n" +
						        "	    (ISNULL(PV.EffluentStock.ImportedQuantity, 0) / PV.Unit.Conversion)         AS ImportedQuantity,\r\n" +
						        "	    (ISNULL(PV.EffluentStock.ExportedQuantity,0) / PV.Unit.Conversion)          AS ExportedQuantity,\r\n" +
                                "       PV.FertilizerDataSet.P2O5 / PV.Unit.Conversion                              AS PLevel,\r\n" +
						        "	    PV.FertilizerDataSet.N / PV.Unit.Conversion                                 AS NLevel,\r\n" +
                                "       PV.EffluentStock.FertilizerProductionKindId\r\n" +
                                "FROM\r\n" +
						        "	PV.EffluentStock\r\n" +
						        "	INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.EffluentStock.DomainId AND PV.Supply.Id = PV.EffluentStock.FertilizerId)\r\n" +
						        "	INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId\r\n" +
						        "	INNER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND ( PV.FertilizerDataSet.HarvestYearId IS NULL OR PV.FertilizerDataSet.HarvestYearId = PV.EffluentStock.HarvestYearId))\r\n" +
                                "WHERE\r\n" +
                                "       PV.EFfluentStock.DomainId = @DomainId\r\n" +
						        "	AND PV.EffluentStock.HarvestYearId = @HarvestYearId\r\n" +
						        "	AND PV.EffluentStock.FarmId = @FarmId";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    // The three parameters bind the domain, harvest year and farm filters in the
                    // WHERE clause. The joins reuse the stock's own DomainId and HarvestYearId.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            // NLevel and PLevel fall back to 0 when the data set has no value.
                            // FertilizerProductionKind is cast as a nullable enum and becomes 0
                            // when the stock has no production kind.
                            PERSynthesisEffluentStock perSynthesisEffluentStock = new PERSynthesisEffluentStock
                            {
                                ImportedQuantity = SqlQueryService.GetDecimalFromDataReader(reader, "ImportedQuantity"),
                                ExportedQuantity = SqlQueryService.GetDecimalFromDataReader(reader, "ExportedQuantity"),
                                NLevel = SqlQueryService.GetNullableDecimalFromDataReader(reader, "NLevel") ?? 0.0M,
                                PLevel = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PLevel") ?? 0.0M,
                                FertilizerProductionKind = (FertilizerProductionKind?)SqlQueryService.GetNullableIntFromDataReader(reader, "FertilizerProductionKindId") ?? 0
                            };

                            // One object is appended per returned row, with no grouping or merging
                            // done in code.
                            result.Value.Add(perSynthesisEffluentStock);
                        }
                    }
                }

                // Completion follows the shared rule: only a successful result completes the
                // session.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns one PERSynthesisNormCrop per plot of kind 1, 2 or 4 for the farm and year that
        /// has a PER record linked to a norm crop.
        /// </summary>
        public BusinessResult<List<PERSynthesisNormCrop>> LoadNormCrops(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<List<PERSynthesisNormCrop>> result = new BusinessResult<List<PERSynthesisNormCrop>> { Value = new List<PERSynthesisNormCrop>() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {


                // Surface is divided by 10000, the same factor the crop query uses for its
                // SurfaceHa column. PlotPER and NormCrop are inner joins, so plots lacking either
                // are left out. The soil analysis correction is a left join restricted to
                // AnalysisDataId 8 on the plot's soil analysis. Correction is therefore NULL when
                // the plot has no soil analysis or no such correction line.
                string sqlQuery =
                                "   SELECT\tPV.Plot.Surface / 10000 as Surface,\r\n" +
                                "           PV.Plot.PVPlotKindId,\r\n" +
						        "	    PV.PlotPER.CustomYield,\r\n" +
						        "	    PV.PlotPER.StandardYield,\r\n" +
                                "       PV.PlotPER.N,\r\n" +
                                "       PV.PlotPER.P,\r\n" +
                                "       PV.NormCrop.Code,\r\n" +
                                "       PV.NormCrop.StandardYield AS NormCropStandardYield,\r\n" +
                                "       PV.NormCrop.NormCropKindId,\r\n" +
                                "       PV.SoilAnalysis_AnalysisDataCorrection.Correction\r\n" +
                                "FROM PV.Plot\r\n" +
						        "	INNER JOIN PV.PlotPER ON PV.Plot.Id = PV.PlotPER.PlotPERId AND PV.Plot.DomainId = PV.PlotPER.DomainId\r\n" +
						        "	INNER JOIN PV.NormCrop ON PV.PlotPER.NormCropId = PV.NormCrop.Id\r\n" +
                                "   LEFT OUTER JOIN PV.SoilAnalysis_AnalysisDataCorrection  ON (PV.SoilAnalysis_AnalysisDataCorrection.DomainId = PV.Plot.DomainId AND PV.SoilAnalysis_AnalysisDataCorrection.SoilAnalysisId = PV.Plot.SoilAnalysisId AND PV.SoilAnalysis_AnalysisDataCorrection.AnalysisDataId = 8)\r\n" +
                                "WHERE	PV.Plot.HarvestYearId = @HarvestYearId\r\n" +
						        "	AND PV.Plot.FarmId = @FarmId\r\n" +
						        "	AND PV.Plot.DomainId = @DomainId\r\n" +
                                "   AND PV.Plot.PVPlotKindId IN (1, 2, 4)";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    // @DomainId filters the plots. PlotPER and the correction table are then
                    // matched on the plot's own DomainId.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The query never refers to @LanlavikDomainId, so this parameter goes unused
                    // here.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Every returned row becomes one item, in server order.
                        while (reader.Read())
                        {

                            // Code is parsed from the norm crop code string through
                            // EnumValueOf<NormCropCode>. CustomYield, StandardYield and
                            // PCorrection keep NULL as null, while PlotN, PlotP and the norm
                            // crop's standard yield default to 0. PVPlotKind can only be 1, 2 or 4
                            // because of the query filter.
                            PERSynthesisNormCrop perSynthesisNormCrop = new PERSynthesisNormCrop
                            {
                                Surface = SqlQueryService.GetDecimalFromDataReader(reader, "Surface"),
                                CustomYield = SqlQueryService.GetNullableDecimalFromDataReader(reader, "CustomYield"),
                                StandardYield = SqlQueryService.GetNullableIntFromDataReader(reader, "StandardYield"),
                                PlotN = SqlQueryService.GetNullableDecimalFromDataReader(reader, "N") ?? 0M,
                                PlotP = SqlQueryService.GetNullableDecimalFromDataReader(reader, "P") ?? 0M,
                                Code = EnumHelperPV.EnumValueOf<NormCropCode>(SqlQueryService.GetStringFromDataReader(reader, "Code")),
                                StandardYieldNormCrop = SqlQueryService.GetNullableIntFromDataReader(reader, "NormCropStandardYield") ?? 0,
                                PVPlotKind = (PVPlotKinds)SqlQueryService.GetIntFromDataReader(reader, "PVPlotKindId"),
                                NormCropKind = (NormCropKinds)SqlQueryService.GetIntFromDataReader(reader, "NormCropKindId"),
                                PCorrection = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Correction")
                            };

                            // Items are added without any aggregation. Several plots with the same
                            // norm crop stay separate entries.
                            result.Value.Add(perSynthesisNormCrop);
                        }
                    }
                }

                // The session is completed only on success, as in the other loaders.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns the farm's validated fertilizer applications for the harvest year, grouped by
        /// nutrient content and unit conversion.
        /// </summary>
        public BusinessResult<List<PERSynthesisFertilizer>> LoadFertilizer(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<List<PERSynthesisFertilizer>> result = new BusinessResult<List<PERSynthesisFertilizer>> { Value = new List<PERSynthesisFertilizer>() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The query walks from each farm plot through its action supports to the supplies
                // used in those actions. It keeps supplies in SupplyCategory 4, except SupplyKind
                // 13, from actions whose status matches @ActionStatus and whose StartingDate falls
                // in the harvest year's YearId. Quantities are summed per distinct (N, P2O5,
                // Conversion) triple, so different products with identical content and unit merge
                // into one row. The fertilizer data set is a left join that accepts a row for the
                // action's harvest year or one with no harvest year.
                string sqlQuery =
                                "SELECT \r\n" +
                                "PV.FertilizerDataSet.N,\r\n" +
                                "PV.FertilizerDataSet.P2O5,\r\n" +
                                "PV.Unit.Conversion,\r\n" +
                                "SUM(PV.ActionSupport_Supply.Quantity) AS Quantity\r\n" +
                                "FROM PV.Plot\r\n" +
                                "INNER JOIN PV.ActionSupport ON PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId\r\n" +
                                "INNER JOIN PV.Action ON PV.ActionSupport.ActionId = PV.Action.Id AND PV.Action.DomainId = PV.ActionSupport.DomainId\r\n" +
                                "INNER JOIN PV.ActionSupport_Supply ON PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId\r\n" +
                                "                                    AND PV.ActionSupport_Supply.DomainId = PV.ActionSupport.DomainId\r\n" +
                                "INNER JOIN PV.Supply ON PV.Supply.Id = PV.ActionSupport_Supply.SupplyId AND PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId\r\n" +
                                "INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId\r\n" +
                                "INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId\r\n" +
                                "INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id\r\n" +
                                "LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)\r\n" +
                                "LEFT OUTER JOIN PV.FertilizerDataSet  ON PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND (PV.FertilizerDataSet.HarvestYearId = PV.Action.HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)\r\n" +
                                "INNER JOIN PV.HarvestYear ON PV.HarvestYear.Id = @HarvestYearId AND PV.Action.DomainId = PV.HarvestYear.DomainId       \r\n" +
                                "WHERE PV_System.SupplyKind.Id <> 13 AND PV_System.SupplyCategory.Id = 4\r\n" +
                                "AND PV.Plot.FarmId = @FarmId\r\n" +
                                "AND PV.Plot.DomainId = @DomainId\r\n" +
                                "AND YEAR(PV.Action.StartingDate) = PV.HarvestYear.YearId\r\n" +
                                "AND PV.Action.ActionStatusId = @ActionStatus\r\n" +
                                "GROUP BY PV.FertilizerDataSet.N, PV.FertilizerDataSet.P2O5, PV.Unit.Conversion";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // The status filter is bound to the integer value of ActionStatuses.Valid, so
                    // draft or other statuses do not count.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatus", (int)ActionStatuses.Valid));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Each row carries one nutrient and unit combination with its summed
                        // quantity.
                        while (reader.Read())
                        {

                            // P is filled from the P2O5 column. Conversion is returned as stored
                            // rather than applied, unlike LoadEffluentStocks, which divides
                            // quantities by it in SQL. TotalQty is the sum of
                            // ActionSupport_Supply.Quantity for the group.
                            PERSynthesisFertilizer perSynthesisFertilizer = new PERSynthesisFertilizer
                            {
                                N = SqlQueryService.GetDecimalFromDataReader(reader, "N"),
                                P = SqlQueryService.GetDecimalFromDataReader(reader, "P2O5"),
                                Conversion = SqlQueryService.GetDecimalFromDataReader(reader, "Conversion"),
                                TotalQty = SqlQueryService.GetDecimalFromDataReader(reader, "Quantity")
                            };

                            // The rows are added as they come, without an ORDER BY.
                            result.Value.Add(perSynthesisFertilizer);
                        }
                    }
                }

                // Completion is skipped when reading recorded an error in the result.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns the total worked surface of validated actions on the farm's plots whose
        /// operation's national reference is one fixed operation id, counted for the harvest year.
        /// </summary>
        public BusinessResult<PERSynthesisTechEpand> LoadTechEpand(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<PERSynthesisTechEpand> result = new BusinessResult<PERSynthesisTechEpand> { Value = new PERSynthesisTechEpand() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {


                // Each action is joined to its supports and the farm's plots. Its operation is
                // joined to the national reference operation through NationalId, and only the
                // operation id given in the WHERE clause is kept. The action's StartingDate year
                // must equal the harvest year's YearId. SUM without GROUP BY always produces a
                // single row, and its value is NULL when no action matches.
                string sqlQuery =
                                "\r\n" +
							    "					SELECT \r\n" +
							    "							SUM(PV.ActionSupport.WorkedSurface) AS SURF\r\n" +
							    "\r\n" +
							    "					FROM\r\n" +
							    "							PV.Action\r\n" +
                                "                           INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)\r\n" +
                                "                           INNER JOIN PV.Plot ON (ActionSupport.DomainId = PV.Plot.DomainId AND ActionSupport.SupportId = PV.Plot.SupportId)\r\n" +
                                "                           INNER JOIN PV.Operation ON (PV.Operation.Id = PV.Action.OperationId AND PV.Operation.DomainId = PV.Action.DomainId)\r\n" +
                                "                           INNER JOIN PV.Operation AS OpeRef ON OpeRef.Id = PV.Operation.NationalId\r\n" +
                                "                           INNER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = @HarvestYearId AND PV.HarvestYear.DomainId = PV.Action.DomainId)\r\n" +
							    "					WHERE\r\n" +
							    "							PV.Action.DomainId = @DomainId\r\n" +
							    "							AND\r\n" +
                                "                           PV.Action.ActionStatusId = @ActionStatusId\r\n" +
                                "                           AND\r\n" +
                                "                           PV.Plot.FarmId = @FarmId\r\n" +
                                "                           AND\r\n" +
                                "                           OpeRef.Id = '32649A22-27CD-4B87-B7DE-B25AAA49002C'\r\n" +
							    "							AND\r\n" +
                                "                           PV.HarvestYear.Id = @HarvestYearId\r\n" +
                                "                           AND\r\n" +
                                "                           YEAR(PV.Action.StartingDate) = PV.HarvestYear.YearId ";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Unlike LoadFertilizer, the status id here is obtained through
                    // DataAccessDalService.GetActionStatusesId rather than a direct cast of the
                    // enum.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", DataAccessDalService.GetActionStatusesId(ActionStatuses.Valid)));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Read is used once because the aggregate yields one row. If the query
                        // fails before a row is read, Surface keeps the default of the object
                        // created at the start.
                        if (reader.Read())
                        {
                            result.Value.Surface = SqlQueryService.GetDecimalFromDataReader(reader, "SURF");
                        }
                    }
                }

                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns the farm-level PER settings for the harvest year: methanisation product figures,
        /// elevation, conservation loss, dry matter margin, and the PLVH region kind with its
        /// threshold.
        /// </summary>
        public BusinessResult<PERSynthesisFarmPER> LoadFarmPER(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<PERSynthesisFarmPER> result = new BusinessResult<PERSynthesisFarmPER> { Value = new PERSynthesisFarmPER() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {


                // FarmPER is filtered by domain, year and farm. FarmPLVH is left joined on farm
                // and domain only, and RegionKind is left joined through the region kind id, so
                // the region columns are NULL when the farm has no PLVH record. The column aliases
                // are only names that the mapping below reads back.
                string sqlQuery =
                                "   SELECT\r\n" +
                                "         PV.FarmPER.SolidProductNMethanisation  AS EXPLOIT_PER_PRODUIT_SOLIDE_N\r\n" +
                                "       , PV.FarmPER.LiquidProductNMethanisation  AS EXPLOIT_PER_PRODUIT_LIQUIDE_N\r\n" +
                                "       , PV.FarmPER.SolidProductPMethanisation   AS EXPLOIT_PER_PRODUIT_SOLIDE_P\r\n" +
                                "       , PV.FarmPER.LiquidProductPMethanisation  AS EXPLOIT_PER_PRODUIT_LIQUIDE_P\r\n" +
                                "       , PV.FarmPER.VegetablesWasteMethanisation       AS EXPLOIT_PER_DECHETS_LEGUMES\r\n" +
                                "       , PV.FarmPER.Elevation\r\n" +
                                "       , PV.FarmPER.ConservationLoss\r\n" +
                                "       , PV.FarmPER.DryMatterBalanceMarginError\r\n" +
                                "       , PV.FarmPLVH.RegionKindId\r\n" +
                                "       , PV_System.RegionKind.Threshold\r\n" +
                                "FROM\r\n" +
                                "       PV.FarmPER\r\n" +
                                "       LEFT OUTER JOIN PV.FarmPLVH ON PV.FarmPER.FarmId = PV.FarmPLVH.FarmId AND PV.FarmPER.DomainId = PV.FarmPLVH.DomainId\r\n" +
                                "       LEFT JOIN PV_System.RegionKind ON PV.FarmPLVH.RegionKindId = PV_System.RegionKind.Id\r\n" +
                                "WHERE\r\n" +
                                "       PV.FarmPER.DomainId = @DomainId\r\n" +
                                "       AND PV.FarmPER.HarvestYearId = @HarvestYearId\r\n" +
                                "       AND PV.FarmPER.FarmId = @FarmId";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // At most one row is read. When the farm has no FarmPER row for the year,
                        // the value stays the empty PERSynthesisFarmPER created at the start.
                        if (reader.Read())
                        {

                            // Every field falls back to 0 when its column is NULL. Elevation is
                            // stored as Altitude, and RegionKind becomes the enum value 0 when no
                            // PLVH region is linked.
                            PERSynthesisFarmPER perSynthesisFarmPER = new PERSynthesisFarmPER
                            {
                                LiquidProductNMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(reader, "EXPLOIT_PER_PRODUIT_LIQUIDE_N") ?? 0M,
                                SolidProductNMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(reader, "EXPLOIT_PER_PRODUIT_SOLIDE_N") ?? 0M,
                                VegetablesWasteMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(reader, "EXPLOIT_PER_DECHETS_LEGUMES") ?? 0M,
                                SolidProductPMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(reader, "EXPLOIT_PER_PRODUIT_SOLIDE_P") ?? 0M,
                                LiquidProductPMethanisation = SqlQueryService.GetNullableDecimalFromDataReader(reader, "EXPLOIT_PER_PRODUIT_LIQUIDE_P") ?? 0M,
                                Altitude = SqlQueryService.GetNullableIntFromDataReader(reader, "Elevation") ?? 0,
                                ConservationLoss = SqlQueryService.GetNullableDecimalFromDataReader(reader, "ConservationLoss") ?? 0M,
                                DryMatterBalanceMarginError = SqlQueryService.GetNullableDecimalFromDataReader(reader, "DryMatterBalanceMarginError") ?? 0M,
                                RegionKind = (RegionKind)(SqlQueryService.GetNullableIntFromDataReader(reader, "RegionKindId") ?? 0),
                                RegionThreshold = SqlQueryService.GetNullableIntFromDataReader(reader, "Threshold") ?? 0
                            };

                            // The loaded object replaces the placeholder only when a row exists.
                            result.Value = perSynthesisFarmPER;
                        }
                    }
                }

                // Same rule as elsewhere: the session is completed only after a successful read.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns the farm's methanation entries for the harvest year, one per PERMethanation row,
        /// with the OFAG methanation kind cast to PERMethanationKind.
        /// </summary>
        public BusinessResult<List<PERSynthesisMethanation>> LoadMethanation(Guid harvestYearId, Guid farmId)
        {
            BusinessResult<List<PERSynthesisMethanation>> result = new BusinessResult<List<PERSynthesisMethanation>> { Value = new List<PERSynthesisMethanation>() };

            // BusinessResult est passé en param. L'erreur éventuelle sera remontée dans le résultat
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {

                // A single-table query. Each entry keeps its own quantity and nutrients, and
                // nothing is summed in SQL.
                string sqlQuery =
                                "SELECT \r\n" +
                                "       PV.PERMethanation.Quantity,\r\n" +
                                "       PV.PERMethanation.N,\r\n" +
                                "       PV.PERMethanation.P,\r\n" +
                                "       PV.PERMethanation.OFAGMethanationKindId\r\n" +
                                "FROM\r\n" +
                                "       PV.PERMethanation\r\n" +
                                "WHERE\r\n" +
                                "       PV.PERMethanation.DomainId = @DomainId\r\n" +
                                "       AND PV.PERMethanation.HarvestYearId = @HarvestYearId\r\n" +
                                "       AND PV.PERMethanation.FarmId = @FarmId";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    // Appel de la commande
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            // N and P default to 0 when NULL. Quantity and the kind id are read
                            // without a null fallback.
                            PERSynthesisMethanation perSynthesisMethanation = new PERSynthesisMethanation
                            {
                                Quantity = SqlQueryService.GetDecimalFromDataReader(reader, "Quantity"),
                                N = SqlQueryService.GetNullableDecimalFromDataReader(reader, "N") ?? 0.0M,
                                P = SqlQueryService.GetNullableDecimalFromDataReader(reader, "P") ?? 0M,
                                Kind = (PERMethanationKind)SqlQueryService.GetIntFromDataReader(reader, "OFAGMethanationKindId")
                            };

                            // Entries are appended in server order.
                            result.Value.Add(perSynthesisMethanation);
                        }
                    }
                }

                // The session is completed only when the result is still successful.
                if (result.IsSuccess) { session.Complete(); }
            }
            return result;
        }

        /// <summary>
        /// Returns the number of high-stalk fruit trees plus isolated trees over all of the farm's
        /// plots with a PER record for the harvest year.
        /// </summary>
        public BusinessResult<int> LoadFruitTreeNumber(Guid harvestYearId, Guid farmId)
        {
            // Value starts at 0 and is only overwritten when the query returns its row.
            BusinessResult<int> result = new BusinessResult<int>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // Each SUM skips NULLs, and a sum that is NULL because its whole column is NULL or
                // no plot matches counts as 0 in the addition.
                string sqlQuery =
                    "SELECT ISNULL(SUM(PER.FruitTreeHighStalkNumber), 0) + ISNULL(SUM(PER.IsolatedTreeNumber), 0) As Result\r\n" +
                    "FROM PV.Plot P\r\n" +
                    "INNER JOIN PV.PlotPER PER ON P.Id = PER.PlotPERId AND P.DomainId = PER.DomainId\r\n" +
                    "WHERE FarmId = @FarmId\r\n" +
                    "AND P.DomainId = @DomainId\r\n" +
                    "AND P.HarvestYearId = @HarvestYearId";

                using (DataAccessCommand command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The SQL already turns every NULL sum into 0, so the null fallback
                            // here only guards the read. For example, sums of 12 and NULL give 12.
                            result.Value = SqlQueryService.GetNullableIntFromDataReader(reader, "Result") ?? 0;
                        }
                    }
                }

                if (result.IsSuccess) { session.Complete(); }
            }

            return result;
        }

        /// <summary>
        /// Returns the minimum and maximum meadow yield for a norm crop code at a given altitude.
        /// Unlike the other loaders, it is not scoped to a farm or harvest year.
        /// </summary>
        public BusinessResult<(int ymin, int ymax)> LoadMeadowYieldValues(int altitude, string normCropCode)
        {

            // The tuple starts as (0, 0) and stays so when no yield band matches the altitude and
            // code.
            BusinessResult<(int ymin, int ymax)> result = new BusinessResult<(int ymin, int ymax)>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // BETWEEN is inclusive on both ends. For example, an altitude of 800 matches a
                // band with AltitudeMin 600 and AltitudeMax 800 as well as one starting at 800.
                // NormCrop is joined on both id and DomainId, so the code must exist in the same
                // domain as the yield table.
                string sqlQueryMeadow =
                "SELECT YieldMin, YieldMax\r\n" +
                "FROM PV_System.PERYieldMeadow PYM\r\n" +
                "INNER JOIN PV.NormCrop NC ON NC.Id = PYM.NormCropId AND NC.DomainId = PYM.DomainId\r\n" +
                "WHERE NC.DomainId = @DomainId\r\n" +
                "AND @Altitude BETWEEN PYM.AltitudeMin AND PYM.AltitudeMax\r\n" +
                "AND NC.Code = @NormCropCode";
                using (DataAccessCommand command = session.CreateSqlCommand(sqlQueryMeadow))
                {
                    // The yield table is stored under the Lanlavik domain, so the current user's
                    // domain is not used.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@Altitude", altitude));
                    // The norm crop code is passed as a string parameter, with the third argument
                    // of CreateStringParameter set to false.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@NormCropCode", normCropCode, false));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first matching row is read, and the query has no ORDER BY, so
                        // when several bands match, the one used depends on server row order.
                        if (reader.Read())
                        {
                            // Both bounds are read as non-nullable ints and stored together as
                            // (ymin, ymax).
                            result.Value = (SqlQueryService.GetIntFromDataReader(reader, "YieldMin"), SqlQueryService.GetIntFromDataReader(reader, "YieldMax"));
                        }
                    }
                }

                // The session is completed only when the lookup recorded no error.
                if (result.IsSuccess) { session.Complete(); }
            }

            // A caller cannot tell a missing band from a real (0, 0) pair through the value alone,
            // since both arrive as 0 and 0.
            return result;
        }
    }
}
