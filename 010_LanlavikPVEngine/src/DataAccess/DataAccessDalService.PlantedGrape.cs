/*
 * Builds and runs the read queries that feed page-layout printing of fertilizer delivery
 * spreadings, planted grapes, specifications and spreading units. Each query is returned as an
 * open IDataReader. Every method follows the same path. It checks the filter with
 * ParameterHelper.CheckNullParameter and gets a Connect from DalHelper.GetConnectLocal. It then
 * builds the SQL text from fixed fragments, optional id-list conditions and the caller's orderBy
 * suffix, and binds @DomainId plus any table-valued id parameters. The reader is opened with
 * CommandBehavior.CloseConnection, so the caller owns it and closing it releases the connection; a
 * SqlException is first analyzed into the BusinessResult, then rethrown.
 */
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Common;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;

using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        #region Public Methods 

        /// <summary>
        /// Extraction serveur d'une liste d'épandages organiques dans le cadre d'une mise en page
        /// </summary>
        /// <param name="filter">FertilizerDeliveryNoteManuringsFilter</param>
        /// <param name="orderBy">Code du Tri</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business Result</param>
        public static IDataReader LoadFertilizerDeliveryNoteManurings(FertilizerDeliveryNoteManuringsFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            // A null businessResult is replaced by a local instance so that Analyze in the catch
            // block always has a target. That instance is never handed back, so a caller that
            // passed null never sees the analysis.
            if (businessResult == null) businessResult = new BusinessResult();

            string sqlQuery;

            // The Connect is obtained before the try block, so an exception thrown while getting
            // it is not analyzed into businessResult.
            Connect tmp = DalHelper.GetConnectLocal(connect);
            try
            {
                // The query shape depends only on whether ManuringIds has at least one element. An
                // empty list never reaches the spreading table.
                if (filter.ManuringIds.Any())
                {
                    // Every join also matches on DomainId, except SPEKind from PV_System, which is
                    // joined by Id alone. The LEFT OUTER JOINs keep a spreading whose crop, plot
                    // or ZNT kind has no match, leaving that name NULL. NOM_PARCELLE falls back to
                    // the spreading's own PlotName when no Plot row matches: a PlotId with no plot
                    // in the domain gives the stored PlotName instead of NULL.
                    sqlQuery = @"SELECT 
                                    FertilizerDeliveryNote_Spreading.Id                 AS IDT,
                                    FertilizerDeliveryNote_Spreading.Date               AS DATE,
                                    FertilizerDeliveryNote_Spreading.WorkedSurface      AS SURFACE_TRAVAILLEE,
                                    FertilizerDeliveryNote_Spreading.Quantity           AS QUANTITE,
                                    FertilizerDeliveryNote_Spreading.IsletName          AS ILOT,

                                    (CASE
		                                WHEN Plot.Name IS NULL THEN FertilizerDeliveryNote_Spreading.PlotName
		                                ELSE Plot.Name 
	                                END)                                                AS NOM_PARCELLE,   

                                    Harvest.Name                                        AS NOM_CULTURE,
                                    ZNTKind.Name                                        AS ZNT_LIBELLE,
                                    " + SqlQueryService.GetResourceString("SPEKind.NameResourceId", "SPE_LIBELLE") + @"
                        FROM
                                    PV.FertilizerDeliveryNote_Spreading AS FertilizerDeliveryNote_Spreading
                                    LEFT OUTER JOIN PV.Harvest AS Harvest ON (FertilizerDeliveryNote_Spreading.DomainId = Harvest.DomainId AND FertilizerDeliveryNote_Spreading.CropId = Harvest.Id)
                                    LEFT OUTER JOIN PV.Plot AS Plot ON (FertilizerDeliveryNote_Spreading.DomainId = Plot.DomainId AND FertilizerDeliveryNote_Spreading.PlotId = Plot.Id)
                                    LEFT OUTER JOIN PV.ZNTKind AS ZNTKind ON (FertilizerDeliveryNote_Spreading.DomainId = ZNTKind.DomainId AND FertilizerDeliveryNote_Spreading.ZNTKindId = ZNTKind.Id)
                                    LEFT OUTER JOIN PV_System.SPEKind AS SPEKind ON FertilizerDeliveryNote_Spreading.SPEKindId = SPEKind.Id

                        WHERE
                                    FertilizerDeliveryNote_Spreading.DomainId = @DomainId
                                    AND
                                    FertilizerDeliveryNote_Spreading.Id IN (SELECT Id FROM @FertilizerDeliveryNote_SpreadingIds) ";
                }
                else
                {
                    // A SELECT without FROM returns exactly one row. So an empty id list yields
                    // one placeholder row, with NULL ids, dates and names and 0 for surface and
                    // quantity, rather than an empty reader.
                    sqlQuery = @"SELECT 
                                    NULL    AS IDT,
                                    NULL    AS DATE,
                                    0       AS SURFACE_TRAVAILLEE,
                                    0       AS QUANTITE,
                                    NULL    AS NOM_PARCELLE,   
                                    NULL    AS NOM_CULTURE,
                                    NULL    ZNT_LIBELLE,
                                    NULL    SPE_LIBELLE ";
                }
                // orderBy is appended as raw text to whichever of the two queries was chosen, so
                // an empty string leaves the query unsorted.
                sqlQuery = sqlQuery + orderBy;

                SqlCommand cmd = tmp.CreateSqlCommand(sqlQuery);
                // Clearing first means only the parameters added below are sent with the command.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // The table-valued parameter must expose an Id column, which the IN (SELECT Id
                // ...) subquery reads. It is bound in both branches, including when the
                // placeholder query never refers to it.
                SqlParameter tableParam = SqlQueryService.CreateGuidTableParameter("@FertilizerDeliveryNote_SpreadingIds", filter.ManuringIds);
                cmd.Parameters.Add(tableParam);

                // CloseConnection ties the connection's lifetime to the returned reader. Nothing
                // here closes either one, so the caller must dispose the reader to release the
                // connection.
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                // Only SqlException is caught. Analyze records the error in businessResult, and
                // throw; rethrows the same exception with its original stack trace, so callers
                // still see the failure.
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                throw;
            }
        }


        /// <summary>
        /// Extraction serveur des données de plantation dans le cadre d'une mise en page
        /// </summary>
        /// <param name="filter">PlantedGrapePrintingFilter</param>
        /// <param name="orderBy">Code du Tri</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business Result</param>
        public static IDataReader LoadPlantedGrape(PlantedGrapePrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            if (businessResult == null) businessResult = new BusinessResult();

            string sqlQuery;
            Connect tmp = DalHelper.GetConnectLocal(connect);
            try
            {
                // Plot is an INNER JOIN, so a planted grape whose PlotId has no Plot in the same
                // domain is left out. The other lookups are LEFT OUTER JOINs, so PLAN_SURFACE and
                // the CuadernoPlantedGrape columns are NULL when no row matches. The STUFF(... FOR
                // XML PATH('')) subquery concatenates the grape's grass cover activity codes,
                // ordered by code, each prefixed with a comma. STUFF then deletes the first
                // character, so codes B and A give ',A,B' and then 'A,B'.
                sqlQuery = @"SELECT 
                                    PlantedGrape.Id                                      AS  IDT,
                                    PlantedGrape.PlotId                                  AS  PLOT_ID,
                                    PlantedGrape.Surface                                 AS  SURFACE,
                                    MOB.MapSurface                                       AS  PLAN_SURFACE,
                                    PlantedGrape.SowingDate                              AS  DATE_DE_PLANTATION,
                                    PlantedGrape.SnatchingDate                           AS  DATE_ARRACHAGE,
                                    PlantedGrape.Density                                 AS  DENSITE,
                                    PlantedGrape.Comment                                 AS  COMMENTAIRES,
                                    PlantedGrape.RealVineFeetNumber                      AS  NBRE_PIEDS_REELS,
                                    PlantedGrape.DeadVineFeetNumber                      AS  NBRE_PIEDS_MORTS,
                                    PlantedGrape.SpaceBetweenFeet                        AS  ESPACE_ENTRE_LES_PIEDS,
                                    PlantedGrape.GapBetweenRows                          AS  ECART_ENTRE_LES_LIGNES,
                                    PlantedGrape.OvergraftingDate						 AS DATE_SUREGREFFAGE,
									PlantedGrape.FirstSheetDate							 AS DATE_PREMIERE_FEUILLE,
									PlantedGrape.Clone									 AS CLONE,
									PlantedGrape.SexualConfusion						 AS CONFUSION_SEXUELLE,
									PlantedGrape.PFI									 AS PFI,
                                    PlantedGrape.GrassingGapBetweenRows					AS CM_ENHERBES,
                                    PlantedGrape.ManagementKind                         AS MANAGEMENT,
                                    " + SqlQueryService.GetResourceString("Situation.NameResourceId", "SITUATION") + @",
                                    " + SqlQueryService.GetResourceString("HailProtect.NameResourceId", "TYPE_PROTECTION_GRELE") + @",
                                    " + SqlQueryService.GetResourceString("FrostProtect.NameResourceId", "TYPE_PROTECTION_GEL") + @",
                                    " + SqlQueryService.GetResourceString("Grassing.NameResourceId", "ENHERBEMENT") + @",
                                    Claim.Name                                          AS  REVENDICATION,
                                    " + SqlQueryService.GetResourceString("CutKind.NameResourceId", "TYPE_DE_COUPE") + @",
                                    Rootstock.Name                                      AS  PORTE_GREFFES_NOM,
                                    Rootstock.EDICode                                   AS  PORTE_GREFFES_CODE_EDI,
                                    Naming.Name                                         AS  APPELLATION_NOM,
                                    Naming.EDICode                                      AS APPELLATION_CODE_EDI,
                                    " + SqlQueryService.GetResourceString("TrellisingKind.NameResourceId", "TYPE_DE_PALISSAGE") + @",
                                    PV.CuadernoPlantedGrape.CoverageWidth               AS LARGEUR_COUVERTURE,
                                    PV.CuadernoPlantedGrape.FreeProjectionWidth         AS LARGEUR_PROJECTION_LIBRE,
                                    PV.CuadernoPlantedGrape.CoveredDate                 AS DATE_COUVERTURE,
                                    PV.CuadernoPlantedGrape.InertCoveredDate            AS DATE_COUVERTURE_INERTE,
                                    STUFF(
									(
		                                            SELECT ',' + SysGCA2.Code
		                                                FROM  PV_System.GrassCoverActivity AS SysGCA2
                                      left outer JOIN PV.CuadernoPlantedGrape_GrassCoverActivity AS GCA
										ON (GCA.DomainId = @DomainId
												AND PlantedGrape.Id = GCA.CuadernoPlantedGrapeId)
                                                       
                                             WHERE GCA.GrassCoverActivityId = SysGCA2.Id
                                             ORDER BY SysGCA2.Code
											 FOR XML PATH('')
											 ), 1, 1, '') AS COUVERTURE_HERBE_ACTIVITES,
                                    Plot.Name                                           AS NOM_PARCELLE_CULTURALE
                        FROM
                                    PV.PlantedGrape AS PlantedGrape
                                    INNER JOIN PV.Plot AS Plot ON (PlantedGrape.PlotId = Plot.Id AND PlantedGrape.DomainId = Plot.DomainId)
                                    LEFT OUTER JOIN PV.Claim AS Claim ON (PlantedGrape.DomainId = Claim.DomainId AND PlantedGrape.ClaimId = Claim.Id)
                                    LEFT OUTER JOIN PV.Rootstock AS Rootstock ON (PlantedGrape.DomainId = Rootstock.DomainId AND PlantedGrape.RootstockId = Rootstock.Id)
                                    LEFT OUTER JOIN PV.Naming AS Naming ON (PlantedGrape.DomainId = Naming.DomainId AND PlantedGrape.NamingId = Naming.Id)
                                    LEFT OUTER JOIN Pv.MapObject MOB ON MOB.Id = PlantedGrape.MapObjectId AND MOB.DomainId = PlantedGrape.DomainId 
                                    LEFT OUTER JOIN PV_System.CutKind AS CutKind ON PlantedGrape.CutKindId = CutKind.Id
                                    LEFT OUTER JOIN PV_System.TrellisingKind AS TrellisingKind ON PlantedGrape.TrellisingKindId = TrellisingKind.Id
                                    LEFT OUTER JOIN PV_System.Situation Situation ON Situation.Id = PlantedGrape.SituationId  
                                    LEFT OUTER JOIN PV_System.HailProtectionKind HailProtect ON HailProtect.Id = PlantedGrape.HailProtectionKindId
                                    LEFT OUTER JOIN PV_System.FrostProtectionKind FrostProtect ON FrostProtect.Id = PlantedGrape.FrostProtectionKindId
                                    LEFT OUTER JOIN PV_System.GrassingKind Grassing ON Grassing.Id = PlantedGrape.GrassingKindId
                                    LEFT OUTER JOIN PV.CuadernoPlantedGrape ON (PlantedGrape.Id = PV.CuadernoPlantedGrape.PlantedGrapeId AND PlantedGrape.Domainid = PV.CuadernoPlantedGrape.DomainId)
                                    
                        WHERE
                                    PlantedGrape.DomainId = @DomainId ";

                // The two id filters combine with AND. With both lists given, a row must be in
                // PlantedGrapeIds and on one of the PlotIds. A null or empty list adds no
                // condition, so with neither list every planted grape of the domain is returned.
                if (filter.PlantedGrapeIds != null && filter.PlantedGrapeIds.Count > 0)
                { sqlQuery += @" AND 
                                PlantedGrape.Id IN (SELECT Id FROM @PlantedGrapeIds) "; }

                if (filter.PlotIds != null && filter.PlotIds.Count > 0)
                { sqlQuery += @" AND PlantedGrape.PlotId IN (SELECT Id FROM @PlotIds) "; }

				// GROUP BY names every plain select column, the NameResourceId of each table
				// passed to GetResourceString, and PlantedGrape.Id, which the correlated subquery
				// reads. SQL Server rejects a select column missing from this list, so a column
				// added to the SELECT must be added here too. Rows that are equal in all these
				// columns collapse into one.
				sqlQuery += @" GROUP BY PlantedGrape.Id,PlantedGrape.PlotId,PlantedGrape.Surface,MOB.MapSurface,PlantedGrape.SowingDate,PlantedGrape.SnatchingDate,PlantedGrape.Density,PlantedGrape.Comment,PlantedGrape.RealVineFeetNumber,PlantedGrape.DeadVineFeetNumber,PlantedGrape.SpaceBetweenFeet,PlantedGrape.GapBetweenRows,PlantedGrape.OvergraftingDate
,PlantedGrape.FirstSheetDate,PlantedGrape.Clone,PlantedGrape.SexualConfusion,PlantedGrape.PFI,PlantedGrape.GrassingGapBetweenRows,PlantedGrape.ManagementKind,Situation.NameResourceId,HailProtect.NameResourceId,FrostProtect.NameResourceId,Grassing.NameResourceId,Claim.Name,CutKind.NameResourceId
,Rootstock.Name,Rootstock.EDICode,Naming.Name,Naming.EDICode,TrellisingKind.NameResourceId,PV.CuadernoPlantedGrape.CoverageWidth,PV.CuadernoPlantedGrape.FreeProjectionWidth,PV.CuadernoPlantedGrape.CoveredDate,PV.CuadernoPlantedGrape.InertCoveredDate,Plot.Name ";

				// orderBy comes after GROUP BY, so it can only sort on grouped columns or their
				// aliases.
				sqlQuery += orderBy;


                SqlCommand cmd = tmp.CreateSqlCommand(sqlQuery);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // These tests repeat the ones that extended the SQL text. A fragment naming
                // @PlantedGrapeIds or @PlotIds without its parameter makes SQL Server fail on an
                // undeclared variable, so both places must change together.
                if (filter.PlantedGrapeIds != null && filter.PlantedGrapeIds.Count > 0)
                {
                    SqlParameter pgTableParam = SqlQueryService.CreateGuidTableParameter("@PlantedGrapeIds", filter.PlantedGrapeIds);
                    cmd.Parameters.Add(pgTableParam);
                }

                if (filter.PlotIds != null && filter.PlotIds.Count > 0)
                {
                    SqlParameter plotTableParam = SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds);
                    cmd.Parameters.Add(plotTableParam);
                }

                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Extraction serveur des données d'un cahier des charges dans le cadre d'une mise en page
        /// </summary>
        /// <param name="filter">SpecificationPrintingFilter</param>
        /// <param name="orderBy">Code du Tri</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business Result</param>
        public static IDataReader LoadSpecification(SpecificationPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            if (businessResult == null) businessResult = new BusinessResult();

            string sqlQuery;

            Connect tmp = DalHelper.GetConnectLocal(connect);

            try
            {
                // Specification_Plot is a LEFT OUTER JOIN. A specification linked to three plots
                // therefore yields three rows with the same IDT and CDC_NOM, each with its own
                // CDC_NUMERO. A specification with no link yields one row with NULL CDC_NUMERO.
                sqlQuery =
                    @"    SELECT  PV.Specification.Id                     AS IDT,
                                        PV.Specification.Name                   AS CDC_NOM,
                                        PV.Specification_Plot.ContractNumber    AS CDC_NUMERO
                                FROM
                                        PV.Specification
                                        LEFT OUTER JOIN PV.Specification_Plot ON (PV.Specification.DomainId = PV.Specification_Plot.DomainId AND PV.Specification.Id = PV.Specification_Plot.SpecificationId)
                                WHERE 
                                        PV.Specification.DomainId = @DomainId ";

                if (filter.SpecificationIds != null && filter.SpecificationIds.Count > 0)
                {
                    sqlQuery += @"   AND PV.Specification.Id IN (SELECT Id FROM @SpecificationIds) ";
                }

                // Testing Specification_Plot.PlotId in the WHERE clause drops the NULL rows of the
                // outer join. With a selected plot, only specifications linked to that plot are
                // returned, one row per matching link.
                if (!GuidHelper.IsNullOrEmpty(filter.SelectedPlotId))
                {
                    sqlQuery += @"   AND PV.Specification_Plot.PlotId = @PlotId ";
                }

                sqlQuery += orderBy;

                SqlCommand cmd = tmp.CreateSqlCommand(sqlQuery);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (filter.SpecificationIds != null && filter.SpecificationIds.Count > 0)
                {
                    SqlParameter pgTableParam = SqlQueryService.CreateGuidTableParameter("@SpecificationIds", filter.SpecificationIds);
                    cmd.Parameters.Add(pgTableParam);
                }

                if (!GuidHelper.IsNullOrEmpty(filter.SelectedPlotId))
                {
                    // Value is read only after IsNullOrEmpty returned false, under the same test
                    // that added @PlotId to the SQL text.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", filter.SelectedPlotId.Value));
                }

                SqlDataReader listReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return listReader;
            }
            catch (SqlException e)
            {
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                throw;
            }
        }


        /// <summary>
        /// Extraction serveur des données des plans d'epandages dans le cadre d'une mise en page
        /// </summary>
        /// <param name="filter">SpreadingUnitPrintingFilter</param>
        /// <param name="orderBy">Code du Tri</param>
        /// <param name="connect">Connect</param>
        /// <param name="businessResult">Business Result</param>
        public static IDataReader LoadSpreadingUnit(SpreadingUnitPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            if (businessResult == null) businessResult = new BusinessResult();

            string sqlQuery;

            // When ids are given, the islet test and both selects filter on @SpreadingUnitIds and
            // the table parameter is added; otherwise neither is.
            bool hasSpreadingUnitIds = filter.SpreadingUnitIds != null && filter.SpreadingUnitIds.Count > 0;
            string spreadingUnitIdsFilter = hasSpreadingUnitIds ? "   AND PV.SpreadingUnit.Id IN (SELECT Id FROM @SpreadingUnitIds) " : "";

            Connect tmp = DalHelper.GetConnectLocal(connect);
            try
            {
                // The batch chooses one of two SELECTs at run time. ISNUMERIC gives 1 or 0 for
                // each IsletReference, and MIN is 1 only when every selected unit's reference is
                // numeric. For example, '12' and '3' give 1, while '12' and 'A' give 0. When no
                // unit matches, MIN is NULL, the IF test is not true, and the ELSE branch runs.
                sqlQuery = @"  
DECLARE @onlyNumIlot INT;

SET @onlyNumIlot = (SELECT MIN(IsNumeric(PV.SpreadingUnit.IsletReference))
FROM PV.SpreadingUnit WHERE 
                                        PV.SpreadingUnit.DomainId = @DomainId " + spreadingUnitIdsFilter + @") ;

IF @onlyNumIlot = 1

SELECT  PV.SpreadingUnit.Id                                 AS PE_IDT,  
                                        CAST(PV.SpreadingUnit.IsletReference AS int)        AS PE_ILOT_REFERENCE, 
                                        LandLender.Name                                     AS PE_TIERS_PRETEUR,
                                        LandLender.Name                                     AS PE_TIERS_PRETEUR_TRI_OBLIGATOIRE,
                                        PV.City.Code                                        AS PE_INSEE_COMMUNE,
                                        PV.City.Name                                        AS PE_NOM_COMMUNE,
                                        (ISNULL(PV.City.Name,'') + ISNULL(PV.SpreadingUnit.Name,''))          AS PE_COMMUNE_PLAN_EPANDAGE,
                                        PV.SpreadingUnit.Name                               AS PE_NOM,
                                        PV.SpreadingUnit.Surface                            AS PE_SURFACE,
                                        PV.SpreadingUnit.SPEManureSurface                   AS PE_SPE_FUMIER,
                                        PV.SpreadingUnit.SPELiquidManureSurface             AS PE_SPE_LISIER,
                                        PV.SpreadingUnit.SPEOtherSurface                    AS PE_SPE_AUTRE,
                                        PV.SpreadingUnit.IsSPEManureSurfaceCalcul           AS PE_SPE_FUMIER_EST_CALCULE,
                                        PV.SpreadingUnit.IsSPELiquidManureSurfaceCalcul     AS PE_SPE_LISIER_EST_CALCULE,
                                        PV.SpreadingUnit.IsSPEOtherSurfaceCalcul            AS PE_SPE_AUTRE_EST_CALCULE,"
                                                + SqlQueryService.GetResourceString("PV_System.CulturalPractice.NameResourceId", "PE_PRATIQUE_CULTURALE")
                                                + @",
                                        PV.SpreadingUnit.CulturalPracticeId                 AS PE_PRATIQUE_CULTURALE_IDT,
                                        PV.SpreadingUnit.CadastralReferences                AS PE_REFERENCES_CADASTRALES,
                                        PV.SpreadingUnit.Comment                            AS PE_COMMENTAIRES,
                                        PV.SpreadingUnit.GrassingGap                        AS PE_BANDE_HERBE,
                                        PV.SpreadingUnit.SpreadingAbilityId                 AS PE_NOTE_APTITUDE
                                FROM
                                        PV.SpreadingUnit
                                        LEFT OUTER JOIN PV.Third AS LandLender ON (PV.SpreadingUnit.DomainId = LandLender.DomainId AND PV.SpreadingUnit.LandLenderId = LandLender.Id)
                                        LEFT OUTER JOIN PV.City ON (PV.SpreadingUnit.DomainId = PV.City.DomainId AND PV.SpreadingUnit.CityId = PV.City.Id)
                                        LEFT OUTER JOIN PV_System.CulturalPractice ON PV.Spreadingunit.CulturalPracticeId = PV_System.CulturalPractice.Id
                                WHERE 
                                        PV.SpreadingUnit.DomainId = @DomainId " + spreadingUnitIdsFilter;

                // orderBy is appended once per branch, because the IF and the ELSE each hold a
                // separate SELECT needing its own ORDER BY. In the IF branch PE_ILOT_REFERENCE is
                // an int, so sorting on it puts 3 before 12. The ELSE branch compares the raw
                // values, where as text '12' comes before '3'.
                sqlQuery += orderBy;

                // Apart from the CAST on PE_ILOT_REFERENCE, this SELECT matches the IF branch
                // column for column, so the reader has the same column names whichever branch
                // runs; a column change must be made in both. PE_COMMUNE_PLAN_EPANDAGE joins the
                // city and unit names with no separator, and ISNULL turns a missing part into ''.
                // So city 'Alpha' with name 'B1' gives 'AlphaB1', and a NULL name still gives
                // 'Alpha'. LandLender.Name appears under two aliases.
                sqlQuery = sqlQuery + @"
                                ELSE
                        
SELECT  PV.SpreadingUnit.Id                                 AS PE_IDT,  
                                        PV.SpreadingUnit.IsletReference                     AS PE_ILOT_REFERENCE, 
                                        LandLender.Name                                     AS PE_TIERS_PRETEUR,
                                        LandLender.Name                                     AS PE_TIERS_PRETEUR_TRI_OBLIGATOIRE,
                                        PV.City.Code                                        AS PE_INSEE_COMMUNE,
                                        PV.City.Name                                        AS PE_NOM_COMMUNE,
                                        (ISNULL(PV.City.Name,'') + ISNULL(PV.SpreadingUnit.Name,''))          AS PE_COMMUNE_PLAN_EPANDAGE,
                                        PV.SpreadingUnit.Name                               AS PE_NOM,
                                        PV.SpreadingUnit.Surface                            AS PE_SURFACE,
                                        PV.SpreadingUnit.SPEManureSurface                   AS PE_SPE_FUMIER,
                                        PV.SpreadingUnit.SPELiquidManureSurface             AS PE_SPE_LISIER,
                                        PV.SpreadingUnit.SPEOtherSurface                    AS PE_SPE_AUTRE,
                                        PV.SpreadingUnit.IsSPEManureSurfaceCalcul           AS PE_SPE_FUMIER_EST_CALCULE,
                                        PV.SpreadingUnit.IsSPELiquidManureSurfaceCalcul     AS PE_SPE_LISIER_EST_CALCULE,
                                        PV.SpreadingUnit.IsSPEOtherSurfaceCalcul            AS PE_SPE_AUTRE_EST_CALCULE,"
                                                + SqlQueryService.GetResourceString("PV_System.CulturalPractice.NameResourceId", "PE_PRATIQUE_CULTURALE")
                                                + @",
                                        PV.SpreadingUnit.CulturalPracticeId                 AS PE_PRATIQUE_CULTURALE_IDT,
                                        PV.SpreadingUnit.CadastralReferences                AS PE_REFERENCES_CADASTRALES,
                                        PV.SpreadingUnit.Comment                            AS PE_COMMENTAIRES,
                                        PV.SpreadingUnit.GrassingGap                        AS PE_BANDE_HERBE,
                                        PV.SpreadingUnit.SpreadingAbilityId                 AS PE_NOTE_APTITUDE
                                FROM
                                        PV.SpreadingUnit
                                        LEFT OUTER JOIN PV.Third AS LandLender ON (PV.SpreadingUnit.DomainId = LandLender.DomainId AND PV.SpreadingUnit.LandLenderId = LandLender.Id)
                                        LEFT OUTER JOIN PV.City ON (PV.SpreadingUnit.DomainId = PV.City.DomainId AND PV.SpreadingUnit.CityId = PV.City.Id)
                                        LEFT OUTER JOIN PV_System.CulturalPractice ON PV.Spreadingunit.CulturalPracticeId = PV_System.CulturalPractice.Id
                                WHERE 
                                        PV.SpreadingUnit.DomainId = @DomainId " + spreadingUnitIdsFilter;

                sqlQuery += orderBy;
   

                // The whole DECLARE/SET/IF/ELSE batch is sent as one command text. The SET
                // statement returns no result set, so the reader yields the rows of the branch
                // that ran.
                SqlCommand cmd = tmp.CreateSqlCommand(sqlQuery);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // The parameter is bound under hasSpreadingUnitIds, the same flag that decides
                // whether spreadingUnitIdsFilter names @SpreadingUnitIds in the three places it is
                // spliced.
                if (hasSpreadingUnitIds)
                {
                    SqlParameter pgTableParam = SqlQueryService.CreateGuidTableParameter("@SpreadingUnitIds", filter.SpreadingUnitIds);
                    cmd.Parameters.Add(pgTableParam);
                }

                SqlDataReader listReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return listReader;
            }
            catch (SqlException e)
            {
                SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                throw;
            }
        }
        #endregion Public Methods 
    }
}
