/*
 * Computes surface totals and a weeding ratio for one farm and harvest year, one scalar SQL query
 * per figure, and packs them into a PACEcoPlan. Load is the entry point: it logs a trace event,
 * calls each Load method in turn, then derives ArableSurface from eight of the loaded totals. Most
 * category totals get their crop codes from GetCategoryCrops and their SQL text from
 * BuildSurfaceQuery, which writes the code lists into the text through BuildSubListQuery. Every
 * query runs through ExecuteQuery, which binds the same fixed parameter set from FarmId,
 * HarvestYearId and the domain, so FarmId, HarvestYearId and Connect must be set before Load. BR
 * is shared by all steps: once it reports failure, ExecuteQuery runs nothing more.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Engine.DataAccess.PAC;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>Data access operations on ECO PLAN</summary>.
    public sealed class PACEcoPlanDal
    {
        private Lanlavik.Data.BusinessResult _br;
        /// <summary>
        /// Sums the surface of plots in the farm and year that belong to an islet and whose
        /// description carries an organic agriculture conduct; unlike most other queries here it
        /// has no filter on the main plot kind.
        /// </summary>
        private const string OrganicPlotsSurfaceQuery = $@"SELECT ISNULL(SUM(P.Surface), 0) AS Surface
FROM PV.Plot P
INNER JOIN PV.PlotDescription PD ON P.Id = PD.PlotId AND P.DomainId = PD.DomainId
INNER JOIN PV.PlotPAC PP ON P.Id = PP.PlotPACId AND P.DomainId = PP.DomainId
WHERE P.DomainId = @DomainId
AND P.FarmId = @FarmId
AND P.HarvestYearId = @HarvestYearid
AND P.IsletId IS NOT NULL
AND PD.OrganicAgricultureConductId IS NOT NULL;";

        /// <summary>Business Result for the result
        /// </summary>
        public Lanlavik.Data.BusinessResult BR
        {
            get
            {
                // Created on first read, so BR is never null when read; assigning null makes the
                // next read create a new one.
                if (_br == null)
                    _br = new Lanlavik.Data.BusinessResult();
                return _br;
            }
            // Lets a caller share its own BusinessResult, so a failure it already holds also stops
            // the queries here.
            set { _br = value; }
        }

        /// <summary>Farm identifier</summary>
        public Guid FarmId { get; set; }

        /// <summary>Current harvest year identifier</summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>PACEcoPlanDal Connect property
        /// </summary>
        public Lanlavik.Data.ConnectBase Connect { get; set; }

        /// <summary>
        /// Loads PACEcoPlan
        /// </summary>
        /// <returns>PACEcoPlan</returns>
        public PACEcoPlan Load()
        {
            // The event is logged before any query runs, so it is recorded even when the loads
            // then fail.
            TraceEvent();
            var pacEcoPlan = new PACEcoPlan();

            // Each figure is loaded by its own query; if one fails and BR turns to failure, every
            // later figure in this list comes back as 0 rather than raising.
            pacEcoPlan.PerennialCropSurface = LoadPerennialCropSurface();
            pacEcoPlan.TempMeadowFallowSurface = LoadTempMeadowFallowSurface();
            pacEcoPlan.FodderVegetablesSurface = LoadFodderVegetablesSurface();
            pacEcoPlan.OtherCropSurface = LoadOtherCropSurface();
            pacEcoPlan.WinterCerealSurface = LoadWinterCerealSurface();
            pacEcoPlan.SpringCerealSurface = LoadSpringCerealSurface();
            pacEcoPlan.RootCropSurface = LoadRootCropSurface();
            pacEcoPlan.WinterOleaginousSurface = LoadWinterOleaginousSurface();
            pacEcoPlan.SpringOleaginousSurface = LoadSpringOleaginousSurface();
            pacEcoPlan.PrecPermanentMeadowSurface = LoadPrecPermanentMeadowSurface();
            pacEcoPlan.PrecSauSurface = LoadPrecSauSurface();
            pacEcoPlan.WeadingRatio = LoadWeadingRatio();
            pacEcoPlan.AgriculturalUsefulSurface = LoadAgriculturalUsefulSurface();
            pacEcoPlan.MeadowAndPermanentPastureSurface = LoadMeadowAndPermanentPastureSurface();
            pacEcoPlan.MeadowAndPermanentPastureTillableSurface = LoadMeadowAndPermanentPastureTillableSurface();
            pacEcoPlan.MeadowAndPermanentPastureTilledSurface = LoadMeadowAndPermanentPastureTilledSurface();
            pacEcoPlan.PerennialCropSurfaceWithGrass = LoadPerennialCropSurface();
            pacEcoPlan.OrganicPlotsSurface = LoadOrganicPlotsSurface();

            // Arable surface leaves out perennial crops and meadow figures; e.g. other 10, fodder
            // 5, winter cereal 20, spring cereal 0, root 3, spring oleaginous 2, winter oleaginous
            // 4 and temporary meadow 6 give 50.
            pacEcoPlan.ArableSurface = pacEcoPlan.OtherCropSurface + pacEcoPlan.FodderVegetablesSurface + pacEcoPlan.WinterCerealSurface + pacEcoPlan.SpringCerealSurface + pacEcoPlan.RootCropSurface +
                                       pacEcoPlan.SpringOleaginousSurface + pacEcoPlan.WinterOleaginousSurface + pacEcoPlan.TempMeadowFallowSurface;


            // Set to "1" whatever the weeding ratio query returned.
            pacEcoPlan.IsWeadingCompleted = "1";

            return pacEcoPlan;
        }

        /// <summary>
        /// Sends the farm and harvest year identifiers, as strings, with the
        /// "PAC.Edition_Eco_regimes" event.
        /// </summary>
        private void TraceEvent()
        {
            TraceEventParameters traceEvementParameters = new TraceEventParameters();
            traceEvementParameters.SetProperty("FarmId", FarmId.ToString());
            traceEvementParameters.SetProperty("HarvestYearId", HarvestYearId.ToString());
            Trace.TrackEvent("PAC.Edition_Eco_regimes", traceEvementParameters);
        }

        /// <summary>
        /// Returns the Code values of the PACCrop rows in the given categories; the enum values go
        /// to SQL as an int table parameter, and no match gives an empty list.
        /// </summary>
        private List<string> GetCategoryCrops(params PACEcoPlanCategory[] categories)
        {
            var categoryIds = categories.Select(item => (int)item).ToList();

            var pacCropIds = new List<string>();
            var queryGetCrops = @"   SELECT PAAC.Code 
                                FROM PV.PACCrop PAAC
                                WHERE DomainId = @DomainId
                                AND PACEcoPlanCategoryId IN (SELECT Id FROM @PacEcoPlanCategoryIds)";
            // Opens its own session even when BR already reports failure, unlike ExecuteQuery.
            using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            {
                using (var command = dalSession.CreateSqlCommand(queryGetCrops))
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PacEcoPlanCategoryIds", categoryIds));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            pacCropIds.Add(SqlQueryService.GetStringFromDataReader(reader, "Code"));
                        }
                    }
                }

                // The session is completed only while BR still reports success.
                if (BR.IsSuccess)
                    dalSession.Complete();
                return pacCropIds;
            }
        }



        /// <summary>
        /// Loads AgriculturalUsefulSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadAgriculturalUsefulSurface()
        {
            // Sums plot surface for the current year, main plot kind, plots in an islet and crops
            // flagged IsSAU.
            string query = @"SELECT 
		ISNULL(SUM(P.Surface),0) AS SURFACE
FROM
		PV.Plot P
        INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = P.Id AND PV.PlotPAC.DomainId = P.DomainId)
        INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId
WHERE
		P.DomainId = @DomainId
AND
		P.HarvestYearId = @HarvestYearId
AND
		PV.PACCrop.IsSAU = 1                                            
AND
		P.FarmId = @FarmId 
AND
		P.PVPlotKindId = @MainPVPlotKindId
AND             
        P.IsletId IS NOT NULL;";


            return ExecuteDecimalQuery(query);
        }

        /// <summary>
        /// Loads Category crop surface
        /// </summary>
        /// <param name="categories">Categories</param>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadCategoryCropSurface(params PACEcoPlanCategory[] categories)
        {
            // Uses the short BuildSurfaceQuery overload, so only the current year and plots in an
            // islet are counted.
            string query = BuildSurfaceQuery(GetCategoryCrops(categories).ToArray());
            return ExecuteDecimalQuery(query);
        }

        /// <summary>
        /// Loads Category crop surface
        /// </summary>
        /// <param name="excludedPACCropIds">excludedPACCropIds</param>
        /// <param name="categories">Categories</param>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadCategoryCropSurface(IEnumerable<string> excludedPACCropIds, params PACEcoPlanCategory[] categories)
        {
            // Passes false for isIsletObligatory, so plots with no islet are counted too, and the
            // excluded codes are removed with a NOT IN clause.
            string query = BuildSurfaceQuery(null, GetCategoryCrops(categories).ToArray(), excludedPACCropIds, false, false);
            return ExecuteDecimalQuery(query);
        }

        /// <summary>
        /// Loads Category crop surface
        /// </summary>
        /// <param name="pacCropIds">pacCropIds</param>
        /// <param name="categories">Categories</param>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadOtherCategoryCropSurface(IEnumerable<string> pacCropIds, params PACEcoPlanCategory[] categories)
        {
            // The given codes are added to the category codes as extra included codes, not
            // excluded ones; LoadOtherCropSurface passes "ACP" here while LoadPerennialCropSurface
            // passes it as an exclusion.
            var categoryCrops = GetCategoryCrops(categories).ToArray();
            if (categoryCrops.Length > 0)
                pacCropIds = pacCropIds.Concat(categoryCrops);

            string query = BuildSurfaceQuery(pacCropIds.ToArray());
            return ExecuteDecimalQuery(query);
        }

        /// <summary>
        /// Loads Category crop surface
        /// </summary>
        /// <param name="pacCropIds">Crop Ids</param>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadCropSurface(params string[] pacCropIds)
        {
            // Counts only the crop codes given, for the current year and plots in an islet.
            string query = BuildSurfaceQuery(pacCropIds);
            return ExecuteDecimalQuery(query);
        }


        /// <summary>
        /// Loads PrecPermanentMeadowSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadPrecPermanentMeadowSurface()
        {
            // Reads the previous harvest year, with plots required to belong to an islet, for the
            // CultivatedHerbageArea codes.
            var query = BuildSurfaceQuery(null, GetCategoryCrops(PACEcoPlanCategory.CultivatedHerbageArea).ToArray(), null, true, true);
            return ExecuteDecimalQuery(query);
        }


        /// <summary>
        /// Loads PrecSauSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadPrecSauSurface()
        {
            // Same sums as LoadAgriculturalUsefulSurface but for the harvest year whose YearId is
            // one below the current one in the same domain; if there is none, the subquery yields
            // NULL, no plot matches and ISNULL returns 0.
            string query =
                @"SELECT 
		ISNULL(SUM(P.Surface),0) AS SURFACE
FROM
		PV.Plot P
        INNER JOIN PV.PlotPAC PA ON (PA.PlotPACId = P.Id AND PA.DomainId = P.DomainId)
        INNER JOIN PV.PACCrop C ON C.Id = PA.PACCropId
WHERE   P.DomainId = @DomainId
AND	    C.IsSAU = 1       
AND     P.HarvestYearId = (SELECT HYPrec.Id FROM PV.HarvestYear HYPrec JOIN PV.HarvestYear HY ON (HYPrec.YearId = (HY.YearId - 1) AND HYPrec.DomainId = P.DomainId) WHERE HY.Id = @HarvestYearId)
AND	    P.FarmId = @FarmId
AND		P.PVPlotKindId = @MainPVPlotKindId
AND     P.IsletId IS NOT NULL;";


            return ExecuteDecimalQuery(query);
        }

        private decimal LoadOrganicPlotsSurface()
        {
            return ExecuteDecimalQuery(OrganicPlotsSurfaceQuery);
        }

        /// <summary>
        /// Loads WeadingRatio
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadWeadingRatio()
        {
            // Gives a surface-weighted mean of the interplanting cover coefficient, times 100;
            // e.g. 10 ha with code '002' (0.75) and 30 ha with code '005' (0.33) give (7.5 + 9.9)
            // / 40 * 100 = 43.5.
            var query = new StringBuilder();

            // Plots with no cover code or code '008' are dropped by the WHERE clause; a code
            // outside '001' to '007' makes the CASE NULL, so that plot adds to the divisor but not
            // to the dividend. With no rows, SUM(Surface) is NULL, the divisor becomes 1 and the
            // result is 0.
            query.AppendLine(
                @"SELECT
(
    ISNULL(
        SUM(
            CASE IC.Code
            WHEN '001' THEN 1 
            WHEN '002' THEN 0.75 
            WHEN '003' THEN 0.66
            WHEN '004' THEN 0.50
            WHEN '005' THEN 0.33
            WHEN '006' THEN 0.25
            WHEN '007' THEN 0
            END
            * P.Surface)
    ,0)
    /
    ISNULL(
        SUM(
            P.Surface)
    ,1)
) * 100.00
FROM PV.Plot P
INNER JOIN      PV.PlotPAC PA ON (PA.PlotPACId = P.Id AND PA.DomainId = P.DomainId)
INNER JOIN      PV.PACCrop PACC ON PA.PACCropId = PACC.Id
INNER JOIN      PV_System.AgriculturalSurfaceCategory AGSC ON AGSC.Id = PACC.AgriculturalSurfaceCategoryId
LEFT OUTER JOIN PV_System.InterplantingCover IC ON PA.InterplantingCoverId = IC.Id AND IC.DomainId = @LanlavikDomainId
WHERE           P.DomainId = @DomainId
AND             P.FarmId = @FarmId
AND             P.HarvestYearId = @HarvestYearId
AND             P.IsletId IS NOT NULL
AND             P.PVPlotKindId = @MainPVPlotKindId
AND             IC.Code IS NOT NULL
AND             IC.Code <> '008'");

            // Limits the ratio to PerennialCrop codes; if that category has no codes,
            // BuildSubListQuery returns an empty string and no crop filter is added.
            query.AppendLine(BuildSubListQuery("PACC.Code", GetCategoryCrops(PACEcoPlanCategory.PerennialCrop), isIncluded: true, startWithAnd: true));

            query.Append(";");


            return ExecuteDecimalQuery(query.ToString());
        }

        /// <summary>
        /// Loads TempMeadowFallowSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadTempMeadowFallowSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.TempMeadowFallow);
        }

        /// <summary>
        /// Loads FodderVegetablesSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadFodderVegetablesSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.FodderAndVegetable);
        }

        /// <summary>
        /// Loads OtherCropSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadOtherCropSurface()
        {
            // "ACP" is counted here together with the OtherCrop codes.
            return LoadOtherCategoryCropSurface(new List<string> { "ACP" }, PACEcoPlanCategory.OtherCrop);
        }

        /// <summary>
        /// Loads WinterCerealSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadWinterCerealSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.WinterCereal);
        }

        /// <summary>
        /// Loads SpringCerealSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadSpringCerealSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.SpringCereal);
        }

        /// <summary>
        /// Loads RootCropSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadRootCropSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.RootCrop);
        }

        /// <summary>
        /// Loads WinterOleaginousSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadWinterOleaginousSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.WinterOleaginousAndProtein);
        }

        /// <summary>
        /// Loads SpringOleaginousSurface
        /// </summary>
        /// <returns>System.Decimal.
        /// </returns>
        private decimal LoadSpringOleaginousSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.SpringOleaginousAndProtein);
        }

        /// <summary>
        /// Loads PerennialCropSurface
        /// </summary>
        /// <returns>System.Decimal</returns>
        private decimal LoadPerennialCropSurface()
        {
            // "ACP" is left out of the perennial figure, and plots with no islet are counted as
            // well.
            return LoadCategoryCropSurface(new List<string> { "ACP" }, PACEcoPlanCategory.PerennialCrop);
        }

        /// <summary>
        /// Loads MeadowAndPermanentPastureSurface
        /// </summary>
        /// <returns>System.Decimal</returns>
        private decimal LoadMeadowAndPermanentPastureSurface()
        {
            return LoadCategoryCropSurface(PACEcoPlanCategory.CultivatedHerbageArea);
        }

        /// <summary>
        /// Loads MeadowAndPermanentPastureTillableSurface
        /// </summary>
        /// <returns>System.Decimal</returns>
        private decimal LoadMeadowAndPermanentPastureTillableSurface()
        {
            // Counts the full PPH and SPH surface, ploughed or not.
            return LoadCropSurface("PPH", "SPH");
        }

        /// <summary>
        /// Loads MeadowAndPermanentPastureTilledSurface
        /// </summary>
        /// <returns>System.Decimal</returns>
        private decimal LoadMeadowAndPermanentPastureTilledSurface()
        {
            // The inner join on PloughingPeriod drops PPH and SPH plots that have no ploughing
            // period; only period codes '001' to '012' count.
            string query =
                @"SELECT 
		ISNULL(SUM(P.Surface),0) AS SURFACE
FROM
		PV.Plot P
        INNER JOIN PV.PlotPAC PPAC ON (PPAC.PlotPACId = P.Id AND PPAC.DomainId = P.DomainId)
        INNER JOIN PV.PACCrop PACC ON PACC.Id = PPAC.PACCropId
        INNER JOIN PV_System.PloughingPeriod PP ON PP.Id = PPAC.PloughingPeriodId
WHERE
		P.DomainId = @DomainId
AND
		P.HarvestYearId = @HarvestYearId
AND
		PACC.Code IN ('PPH','SPH')               
AND
		PP.Code IN ('001','002','003','004','005','006','007','008','009','010','011','012')    
AND
		P.FarmId = @FarmId 
AND
		P.PVPlotKindId = @MainPVPlotKindId
AND             
        P.IsletId IS NOT NULL;";

            return ExecuteDecimalQuery(query);
        }

        /// <summary>
        /// Build a query to load surface from pac codes
        /// </summary>
        /// <param name="pacCropIds">Id of Pac Crops</param>
        /// <returns>query</returns>
        public string BuildSurfaceQuery(params string[] pacCropIds)
        {
            // Public shortcut: no categories, no exclusions, current harvest year, plots required
            // to belong to an islet.
            return BuildSurfaceQuery(null, pacCropIds, null, false, true);
        }



        /// <summary>
        /// Build a query to load surface from pac codes
        /// </summary>
        /// <param name="pacCropCategoryIds">Category</param>
        /// <param name="pacCropIds">Id of Pac Crops</param>
        /// <returns>query</returns>
        public string BuildSurfaceQuery(IEnumerable<int> pacCropCategoryIds, IEnumerable<string> pacCropIds, IEnumerable<string> excludedPACCropIds, bool usePrecHarvestYear, bool isIsletObligatory)
        {
            // An empty list lets the Any and Concat calls below run without null checks.
            if (pacCropIds == null)
                pacCropIds = new List<string>();

            // Category ids add the codes returned by PACDal.LoadPacCropCodes to the included
            // codes; the ids are also matched against PACCA.Id in the filter further down.
            if (pacCropCategoryIds != null && pacCropCategoryIds.Any())
            {
                var pacDal = new PACDal();
                pacCropIds = pacCropIds.Concat(pacDal.LoadPacCropCodes(pacCropCategoryIds));
            }

            var query = new StringBuilder();

            // The SUM weights each plot by its crop's surface category. IR crops count the share
            // of their interplanted crops whose code is in the list: 12 ha TwoCrops with only crop
            // 1 listed gives (1 + 0) / 2.0 * 12 = 6, and another specification gives 0. BA crops
            // count their full surface only when the associated plot's crop is listed and is TA,
            // CP or PP. Any other crop counts its full surface. The code list sits in each LEFT
            // JOIN condition, so an unlisted interplanted crop joins as NULL and counts 0.
            query.AppendLine($@"SELECT          ISNULL(
SUM
(
CASE PACC.AgriculturalSurfaceCategoryId
WHEN @IR THEN				
		CASE PACC.PACSpecificationCategoryId
		WHEN @TwoCrops THEN 
			(((CASE WHEN (InterplantingPACCrop1.AgriculturalSurfaceCategoryId IS NOT NULL) THEN 1 ELSE 0 END) + (CASE WHEN (InterplantingPACCrop2.AgriculturalSurfaceCategoryId IS NOT NULL) THEN 1 ELSE 0 END)) / 2.0) * Surface
		WHEN @ThreeCrops THEN 
			(((CASE WHEN (InterplantingPACCrop1.AgriculturalSurfaceCategoryId IS NOT NULL) THEN 1 ELSE 0 END) + (CASE WHEN (InterplantingPACCrop2.AgriculturalSurfaceCategoryId IS NOT NULL) THEN 1 ELSE 0 END) + (CASE WHEN (InterplantingPACCrop3.AgriculturalSurfaceCategoryId IS NOT NULL) THEN 1 ELSE 0 END)) / 3.0) * Surface
		ELSE
		0
		END
WHEN @BA THEN				
		CASE PACCropAssociatedPlotPAC.AgriculturalSurfaceCategoryId 
            WHEN @TA THEN Surface
            WHEN @CP THEN Surface
            WHEN @PP THEN Surface
		    ELSE 0
		END
ELSE 
    Surface
END
)

,0) 
as surface
FROM                PV.Plot P
INNER JOIN          PV.PlotPAC PPAC ON (PPAC.PlotPACId = P.Id AND PPAC.DomainId = P.DomainId)
INNER JOIN          PV.PACCrop PACC ON PPAC.PACCropId = PACC.Id
LEFT OUTER JOIN     PV_System.PACCropCategory PACCA ON PACCA.Id = PACC.PACCropCategoryId
LEFT OUTER JOIN     PV.PACCrop as InterplantingPACCrop1 ON (InterplantingPACCrop1.Id = PPAC.InterplantingPACCrop1Id AND {BuildSubListQuery("InterplantingPACCrop1.Code", pacCropIds, isIncluded: true, startWithAnd: false)})
LEFT OUTER JOIN     PV.PACCrop as InterplantingPACCrop2 ON (InterplantingPACCrop2.Id = PPAC.InterplantingPACCrop2Id AND {BuildSubListQuery("InterplantingPACCrop2.Code", pacCropIds, isIncluded: true, startWithAnd: false)})
LEFT OUTER JOIN     PV.PACCrop as InterplantingPACCrop3 ON (InterplantingPACCrop3.Id = PPAC.InterplantingPACCrop3Id AND {BuildSubListQuery("InterplantingPACCrop3.Code", pacCropIds, isIncluded: true, startWithAnd: false)})
LEFT OUTER JOIN     PV.PlotPAC as AssociatedPlotPAC ON (AssociatedPlotPAC.PlotPACId = PPAC.AssociatedSpecificationPlotPACId AND AssociatedPlotPAC.DomainId = PPAC.DomainId)
LEFT OUTER JOIN     PV.PACCrop as PACCropAssociatedPlotPAC ON (PACCropAssociatedPlotPAC.Id = AssociatedPlotPAC.PACCropId AND {BuildSubListQuery("PACCropAssociatedPlotPAC.Code", pacCropIds, isIncluded: true, startWithAnd: false)})
WHERE               P.DomainId = @DomainId
AND                 P.FarmId = @FarmId
AND                 P.PVPlotKindId = @MainPVPlotKindId");

            // When false, plots without an islet are included.
            if (isIsletObligatory)
                query.AppendLine(@"AND P.IsletId IS NOT NULL");

            // The previous-year branch uses the same YearId - 1 lookup as LoadPrecSauSurface.
            if (!usePrecHarvestYear)
                query.AppendLine(@"AND P.HarvestYearId = @HarvestYearId");
            else
                query.AppendLine("AND P.HarvestYearId = (SELECT HYPrec.Id FROM PV.HarvestYear HYPrec JOIN PV.HarvestYear HY ON (HYPrec.YearId = (HY.YearId - 1) AND HYPrec.DomainId = P.DomainId) WHERE HY.Id = @HarvestYearId)");


            // Adds the include filter only when at least one list has entries, joining the two
            // lists with OR only when both do; e.g. categories {3} and codes {"X"} give "AND (
            // PACCA.Id IN ('3') OR PACC.Code IN ('X') )".
            if ((pacCropCategoryIds != null && pacCropCategoryIds.Any()) || pacCropIds.Any())
                query.AppendLine(
                    $@"    
AND             (
                {BuildSubListQuery("PACCA.Id", pacCropCategoryIds, isIncluded: true, startWithAnd: false)}
                {(pacCropCategoryIds != null && pacCropCategoryIds.Any() && pacCropIds.Any() ? "OR" : string.Empty)}
                {BuildSubListQuery("PACC.Code", pacCropIds, isIncluded: true, startWithAnd: false)}
                ) ");

            // With no exclusions this appends an empty line.
            query.AppendLine(BuildSubListQuery("PACC.Code", excludedPACCropIds, false, true));

            query.Append(";");
            return query.ToString();
        }

        /// <summary>
        /// Build sub request under a request
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="column">Column</param>
        /// <param name="ids">Ids</param>
        /// <param name="isIncluded">Is included or not included</param>
        /// <param name="startWithAnd">starts with AND</param>
        /// <returns>subRequest</returns>
        private static string BuildSubListQuery<T>(string column, IEnumerable<T> ids, bool isIncluded, bool startWithAnd)
        {
            // Returns an empty string for a null or empty list, so callers can append the result
            // unconditionally.
            var subRequest = string.Empty;
            if (ids != null && ids.Any())
            {
                // Values are converted with the invariant culture and single quotes are doubled;
                // e.g. "PACC.Code" with {"PPH", "O'X"}, included, startWithAnd true gives " AND
                // PACC.Code  IN ('PPH','O''X')".
                var escapedIds = ids.Select(id => Convert.ToString(id, CultureInfo.InvariantCulture).Replace("'", "''"));
                subRequest = $@" {(startWithAnd ? "AND" : "")} {column} {(isIncluded ? "" : "NOT")} IN ('{string.Join("','", escapedIds)}')";
            }
            return subRequest;
        }

        /// <summary>
        /// Execute a surface query
        /// </summary>
        /// <param name="query">Sql query to execute</param>
        /// <returns>Result of query.</returns>
        private decimal ExecuteDecimalQuery(string query)
        {
            // If an earlier step set BR to failure, ExecuteQuery returns null, which reads as 0.
            var value = ExecuteQuery(query);
            // Only a decimal result is returned; null or a result of any other type reads as 0.
            return value is decimal surface ? surface : 0;
        }

        /// <summary>
        /// Execute a get query
        /// </summary>
        /// <param name="query">Sql query to execute</param>
        /// <returns>Result of query.</returns>
        private object ExecuteQuery(string query)
        {
            // Returns null without touching the database when BR already reports failure.
            object result = null;
            if (BR.IsSuccess)
            {
                using (var dalSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
                {
                    using (var command = dalSession.CreateSqlCommand(query))
                    {
                        // The same thirteen parameters are bound for every query, whether or not
                        // its text uses them.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@MainPVPlotKindId", (int)PVPlotId.Main));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@TA", (int)PACCropAgriculturalSurfaceCategoryId.TA));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@IR", (int)PACCropAgriculturalSurfaceCategoryId.IR));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@BA", (int)PACCropAgriculturalSurfaceCategoryId.BA));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@PP", (int)PACCropAgriculturalSurfaceCategoryId.PP));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CP", (int)PACCropAgriculturalSurfaceCategoryId.CP));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@TwoCrops", (int)PACSpecificationCategoryId.TwoCrops));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThreeCrops", (int)PACSpecificationCategoryId.ThreeCrops));

                        // ExecuteScalar gives the first column of the first row, which for these
                        // queries is the single aggregate.
                        result = command.ExecuteScalar().CommandResult;
                    }

                    // As in GetCategoryCrops, the session is completed only while BR still reports
                    // success.
                    if (BR.IsSuccess)
                        dalSession.Complete();
                }
            }
            return result;
        }
    }
}
