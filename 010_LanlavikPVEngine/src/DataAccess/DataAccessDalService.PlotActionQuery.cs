/*
 * Builds the text of a T-SQL batch that lists plot actions for printing, one row per action and
 * worked support, with operation, status, cost, weather, validation and, when a plot is given,
 * plot and fertilisation columns. The single method appends fragments to one string in a fixed
 * order: table-variable declarations, a per-action worked-surface total, the wind-speed unit
 * variables, the select list, the joins, the WHERE clause and the caller's ordering. Two flags
 * computed at the start (ids present, plot present) and filter.AllExportFields decide which
 * fragments are added. Each conditional select-list fragment has a join fragment under the same
 * condition, so the two must always be edited together.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        private static string LoadPlotActionQuery(PlotActionPrintingFilter filter, List<Guid> actionIds, Guid plotId, string orderBy)
        {
            // Each later step appends to this string, so the order of the appends is the order of
            // the statements in the batch. A statement that uses a table variable or a SQL
            // variable therefore has to be appended after the statement that declares it.
            string query = string.Empty;

            // This result is passed to the unit-system lookup below.
            var businessResult = new Lanlavik.Data.BusinessResult();

            // This is true only when the list is non-null and holds at least one id. It switches
            // both the worked-surface filter and the final WHERE between the @ActionIds subquery
            // and ActionId IS NULL.
            var areListActionsEmpty = actionIds != null && actionIds.Count > 0;
            // An empty or missing plot id removes all plot columns, plot joins and the plot filter
            // from the query.
            var isPlotEmpty = GuidHelper.IsNullOrEmpty(plotId);

            // The table variables declared here must come before every statement that reads them,
            // including @ActionIds and the per-category count tables joined further down. The same
            // filter and flags must drive both the declarations and their later use.
            query += LoadPlotActionTablesQuery(filter, areListActionsEmpty, !isPlotEmpty);

            // This holds the total worked surface of each action across all its supports. It is
            // the denominator that splits an action's duration and hourly cost between its
            // supports. An action with no support rows has no entry here, so those shares come out
            // NULL.
            query += @"DECLARE @TablePlotActionWorkedSurface TABLE (ActionId uniqueidentifier, WorkedSurface decimal(18,7))
                                INSERT INTO @TablePlotActionWorkedSurface (ActionId, WorkedSurface) 
								(SELECT DISTINCT
										PV.ActionSupport.ActionId,
										SUM(PV.ActionSupport.WorkedSurface)
									FROM
										PV.ActionSupport  
								WHERE 
									PV.ActionSupport.DomainId = @DomainId ";

            // The total is scoped by @DomainId and the action list only, not by plot. When a plot
            // is given, supports on other plots still count towards the denominator, so each
            // plot's share stays a fraction of the whole action. For example, an action worked on
            // supports of 10 ha and 20 ha yields one row (ActionId, 30) whichever plot is printed.
            if (areListActionsEmpty)
            {
                // IN only tests membership, so an id listed twice in @ActionIds does not double
                // any support's surface in the sum.
                query += " AND PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds) ";
            }
            else
            {
                // With no ids the condition is still emitted, so the INSERT always stays a
                // complete statement.
                query += " AND PV.ActionSupport.ActionId IS NULL ";
            }

            // GROUP BY yields exactly one total per ActionId, so the later LEFT JOIN on this table
            // adds one value to each row without multiplying rows. The closing parenthesis ends
            // the sub-select opened after the INSERT column list.
            query += " GROUP BY PV.ActionSupport.ActionId )";

            // Determine wind speed unit according to the solution unit system kind
            var solutionUnitSystemKind = Lanlavik.PV.Common.Right.FunctionManagerServerHelper.GetSolutionUnitSystemKind(new Rights.FunctionManager(), businessResult);
            // These variables are filled once, before the main SELECT, so every row gets the same
            // wind-speed unit and conversion. If no PV.Unit row matches, both stay NULL.
            query += @"
                    DECLARE @WindSpeedUnitSymbol nvarchar(200);
                    DECLARE @WindSpeedUnitConversion decimal(18,7);
                    SELECT
                        @WindSpeedUnitSymbol = " + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @",
                        @WindSpeedUnitConversion = Conversion
                    FROM PV.Unit
                    WHERE
                        UnitUsageCode = 'WEATHER' AND
                        UnitKindCode = 'SPEED' AND
                        UnitSystemKindCode = '" + (solutionUnitSystemKind == Common.UnitSystemKind.Imperial ? "IMPERIAL" : "METRIC") + @"'";

            // Per-support cost is surface × surface price + (duration × support surface / total
            // surface) × hourly price. A missing price counts as 0. For example, 10 ha × 50 + (6 h
            // × 10 / 30) × 30 = 500 + 60 = 560.
            query += @"SELECT DISTINCT
										PV.Action.Id                    AS PINTERV_IDINTERV,
                                    (PV.Action.DrenchVolume 
									    / ( SELECT    SUM (PV.ActionSupport.WorkedSurface) 
									    FROM      PV.ActionSupport 
									    WHERE     PV.ActionSupport.ActionId = PV.Action.Id 
											    AND PV.ActionSupport.DomainId = @DomainId
									    )  )  AS PINTERV_VOLBOUILLIE_BYHA,
                                    PV.HarvestYear.YearId           AS PINTERV_ANNEECAMP,
										PV.ActionSupport.SupportId      AS PINTERV_IDSUPPORT,
                                    PV.ActionSupport.SPEKindId      AS PINTERV_IDSPEKIND,
                                    PV.ActionSupport.ZNTKindId          AS PINTERV_IDZNTKIND,
										PV.Action.StartingDate          AS PINTERV_DATEDEBUT,
                                    dateadd(minute, (PV.Action.StartTime) % 10000, cast('00:00' as datetime))   AS PINTERV_HEUREDEB,
                                    dateadd(minute, (PV.Action.FinishTime) % 10000, cast('00:00' as datetime))  AS PINTERV_HEUREFIN,
                                    DATEPART(weekday, PV.Action.StartingDate) AS PINTERV_NUM_JOUR_DATEDEBUT,
										PV.Action.EndingDate            AS PINTERV_DATEFIN,
                                    DATEDIFF(DAY, PV.Action.StartingDate, PV.Action.EndingDate) + 1  AS PINTERV_NB_JOURS,
                                    DATEPART(weekday, PV.Action.EndingDate) AS PINTERV_NUM_JOUR_DATEFIN,
										PV.Operation.Name               AS PINTERV_NOMOP,
                                    PV.Operation.DisplayPMG         AS PINTERV_PMG_AFFICHE,
                                    PV_System.WaterOrigin.Name      AS PINTERV_NOM_ORIGINE_EAU,
                                    PV_System.RenewableEnergy.Name  AS PINTERV_NOM_TYPE_ENERGIE_RENOUVELABLE,
                                    PV.Operation.DirectSowing       AS PINTERV_SEMIS_DIRECT,
										PV.Operation.Id                 AS PINTERV_IDOPERATION," + SqlQueryService.GetResourceString("PV_System.OperationKind.NameResourceId", "PINTERV_NOMCATEGINTERV") + @",
										PV_System.OperationKind.Id      AS PINTERV_IDCATEGINTERV," + SqlQueryService.GetResourceString("PV_System.ActionStatus.NameResourceId", "PINTERV_LIB_STATUT") + @",
										PV.ActionSupport.WorkedSurface  AS PINTERV_SURFTRV,
                                    PV.ActionSupport.Comment        AS PINTERV_COMMENT_PARC,
                                    PV.ActionSupport.SupportOrder AS PINTERV_SUPPORTORDER,
										PV.Action.Comment               AS PINTERV_COMMENT,
                                    REPLACE(PV.Action.Comment,CHAR(13),';')     AS PINTERV_COMMENT_SANS_RETOUR_CHARIOT,
										PV.Action.MotivationComment     AS PINTERV_MOTIVATIONCOMMENT,
										PV.Action.DrenchVolume          AS PINTERV_VOLBOUILLIE,
										PV.Action.ActionOrder           AS PINTERV_NUMORDRE,
										PV.BurryingDelay.Name           AS PINTERV_DELAIENFOUISSEMENT,
										PV.BurryingMode.Name            AS PINTERV_MODEENFOUISSEMENT,
                                    PV.BurryingDelay.NationalId     AS PINTERV_IDDELAIENFOUISSEMENT,
                                    PV.BurryingMode.NationalId      AS PINTERV_IDMODEENFOUISSEMENT,
										PV.ActionSupport.RecognitionId             AS PINTERV_ACTIONSUPPORTID,
										PV_System.ActionStatus.Code     AS PINTERV_STATUT,
                                    PV_System.ActionStatus.Id       AS PINTERV_IDT_STATUT,
										PV.Action.Duration              AS PINTERV_DUREE,
										PV.GrowthStage.Code             AS PINTERV_STADECODE,
                                    PV.CuadernoAction.DryingDate    AS PINTERV_DATE_ASSECHEMENT,
                                    PV.CuadernoAction.FloodingDate  AS PINTERV_DATE_INNONDATION,
                                    PV.GrowthStage.Name             AS PINTERV_STADE,
                                    PV_SYSTEM.BotanicalSpecies.Code AS PINTERV_STADE_ESPECEBOTACODE,
                                    OperationRef.Id                 AS PINTERV_OPEIDRN,
										OperationRef.Code               AS PINTERV_OPECODE,
                                             OperationRef.CodeEventKind AS PINTERV_OPECODERN,
                                             OperationRef.Name AS PINTERV_NOMOPRN,
                                    ISNULL(OperationRef.IsPostTreatment, 0)             AS PINTERV_TRAITEMENT_POST_RECOLTE,
                                    PV_System.PhenologicalStage.Name    AS PINTERV_NOM_STADE_PHENOLOGIQUE,
                                    PV.Motivation.Name              AS PINTERV_MOTIVATION,
										Motiv.Code                      AS PINTERV_MOTIVATIONCODE,
                                    Motiv.SiexCode                  AS PINTERV_MOTIVATIONCODESIEX,
                                    PV.Action.EfficiencyId          AS PINTERV_EFFICACITECODE,
                                    PV.Action.FarmGroupId           AS PINTERV_IDFARMGROUP,
                                    TablePlotActionWorkedSurface.WorkedSurface AS PINTERV_TOTALSURFTRAV,
                                    (PV.ActionSupport.WorkedSurface * ISNULL(PV.OperationPrice.SurfacePrice,0)) + (((PV.Action.Duration * PV.ActionSupport.WorkedSurface) / NULLIF(TablePlotActionWorkedSurface.WorkedSurface, 0)) * ISNULL(PV.OperationPrice.HourlyPrice,0)) AS PINTERV_COUT_OPERATION," + SqlQueryService.GetResourceString("PV_System.Efficiency.NameResourceId", "PINTERV_EFFICACITE") + @", 
                                    (PV.Action.Duration / NULLIF(TablePlotActionWorkedSurface.WorkedSurface, 0))* PV.ActionSupport.WorkedSurface AS PINTERV_DUREE_PARC,
                                    PV.Action.AgronomicJustification    AS PINTERV_JUSTIF_AGRONOMIQUE,
                                    CONVERT(VARCHAR(22), PV.Action.LastModificationUTCDate, 127)    AS PINTERV_LASTMODIFICATIONDATE,
                                    (CASE
                                        WHEN PV.Action.ActionOriginId > 1
                                        THEN " + SqlQueryService.GetResourceString("PV_System.ActionOrigin.NameResourceId") + @"
		                                ELSE
                                            (CASE
                                                WHEN PV.Users.FirstName IS NOT NULL AND PV.Users.LastName IS NOT NULL AND LEN(PV.Users.FirstName) <> 0 AND LEN(PV.Users.LastName) <> 0
                                                THEN CONCAT(PV.Users.FirstName, ' ', PV.Users.LastName)
                                                ELSE PV.Users.Login
                                            END)
                                    END) AS PINTERV_LASTUSER ";

            // The count columns exist only when not every export field is requested. The joins to
            // the count tables use the same condition, and the two must change together.
            if (!filter.AllExportFields)
            {
                // The fixed columns above treat StartTime and FinishTime modulo 10000 as minutes
                // after midnight, so 510 gives 08:30 and 10510 gives the same. PINTERV_NB_JOURS
                // counts both end days, so a same-day action gives 1. PINTERV_LASTUSER uses the
                // origin name when ActionOriginId is above 1, then the full name when both parts
                // are non-empty, else the login. Each count below comes from a table variable that
                // is left-joined on ActionId, so an action with no row in that table gets NULL,
                // not 0.
                query += @",
                                    TablePlotActionCountPhyto.PhytoNumber               AS PINTERV_NBRE_APPROS_PHYTOS,
                                    TablePlotActionCountFertilizer.FertilizerNumber     AS PINTERV_NBRE_APPROS_FERTI,
                                    TablePlotActionCountSeed.SeedNumber                 AS PINTERV_NBRE_APPROS_SEMENCES,
                                    TablePlotActionCountWater.WaterNumber               AS PINTERV_NBRE_APPROS_EAU_IRRIGATION,
                                    TablePlotActionCountOther.OtherNumber               AS PINTERV_NBRE_APPROS_AUTRE,
                                    TablePlotActionCountHarvest.HarvestNumber           AS PINTERV_NBRE_PROD_RECOLTE,
                                    TablePlotActionCountNecoPhyto.PhytoNumber           AS PINTERV_NBRE_APPROS_PHYTO_NECO ";
            }
            else
            {
                // Each STUFF block joins ',' + SiexCode across the action's good practices of one
                // kind with FOR XML PATH(''), then removes the leading comma. For example, codes A
                // and B become ",A,B" and then "A,B". Kind 1 fills the FERTILISATION column and
                // kind 2 fills the IRRIGATION column. When the action has no match, the sub-select
                // is NULL and so is the column. The agronomist aliases used here are joined in a
                // later fragment that is added on every path.
                query += @",
                                    PV.OperationPrice.SurfacePrice                      AS PINTERV_COUT_SURFACE_OPERATION,
                                    PV.OperationPrice.HourlyPrice                       AS PINTERV_COUT_HORAIRE_OPERATION,
                                    PV.OperationPrice.PieceWorkPayement                 AS PINTERV_COUT_TACHE,
                                    PV.CuadernoAction.DryingDate                        AS PINTERV_DATEASSECHEMENT,
                                    PV_System.PhenologicalStage.SIEXCode                AS PINTERV_STADEPHENOLOGIQUE,
                                    OperationRef.Code                                   AS PINTERV_OPERATIONCODE,
                                    OperationRef.SiexCode                               AS PINTERV_OPERATIONSIEXCODE,
                                    AgronomistThird.NationalIdentification              AS PINTERV_AGRONOMIST,
                                    AgronomistExternalThird.ApprovalNumber                      AS PINTERV_AGRONOMISTROPO,
                                    PV_System.WaterOrigin.SiexCode                      AS PINTERV_WATERORIGINCODESIEX,

                                    STUFF((
                                                        SELECT ',' + GoodPractice.SiexCode
                                                      FROM  PV.CuadernoAction_GoodPractice AS CA_GP  INNER JOIN  PV_System.GoodPractice AS GoodPractice ON (CA_GP.GoodPracticeId = GoodPractice.Id)
                                                      WHERE PV.CuadernoAction.ActionId = CA_GP.ActionId AND GoodPractice.GoodPracticeKindId = 1
                                                      FOR XML PATH('')
                                                         ), 1, 1, '') AS PINTERV_GOODPRACTICECODESIEX_FERTILISATION,

                                    STUFF((
                                                        SELECT ',' + GoodPractice.SiexCode
                                                      FROM  PV.CuadernoAction_GoodPractice AS CA_GP  INNER JOIN  PV_System.GoodPractice AS GoodPractice ON (CA_GP.GoodPracticeId = GoodPractice.Id)
                                                      WHERE PV.CuadernoAction.ActionId = CA_GP.ActionId AND GoodPractice.GoodPracticeKindId = 2
                                                      FOR XML PATH('')
                                                         ), 1, 1, '') AS PINTERV_GOODPRACTICECODESIEX_IRRIGATION

                                    ";
            }

            // The leading comma continues the select list, because each preceding branch ends
            // without one.
            query += @"
                                    ,AgronomistThird.Name                                AS PINTERV_AGRONOME_NOM,
                                    AgronomistExternalThird.ApprovalNumber              AS PINTERV_AGRONOME_AGREMENT,
                                    PV.CuadernoAction.ValidationDate                    AS PINTERV_VALIDATIONDATE,
                                    ISNULL(PV.CuadernoAction.Validation,0)              AS PINTERV_VALIDATION,
                                    PV.CuadernoAction.ValidationComment                 AS PINTERV_VALIDATIONCOMMENT,
                                    ISNULL(PV.CuadernoAction.ValidationConfirmation,0)  AS PINTERV_VALIDATIONCONFIRMATION,
                                    ISNULL(PV.CuadernoAction.ContractValidation,0)      AS PINTERV_VALIDATIONCONTRAT ";

            // Weather of the intervention
            query += @",
                                    PV.ActionWeather.Temperature    AS PINTERV_METEO_TEMPERATURE,
                                    PV.ActionWeather.Temperature    AS INTERV_METEO_TEMPERATURE,
                                    (CASE WHEN PV.ActionWeather.Temperature IS NOT NULL THEN 1 ELSE 0 END) AS PINTERV_METEO_TEMPERATURE_A_VALEUR,
                                    '°C'                            AS PINTERV_METEO_UNITE_TEMPERATURE,
                                    PV.ActionWeather.Hygrometry     AS PINTERV_METEO_HYGROMETRIE,
                                    (CASE WHEN PV.ActionWeather.Hygrometry IS NOT NULL THEN 1 ELSE 0 END) AS PINTERV_METEO_HYGROMETRIE_A_VALEUR,
                                    '%'                             AS PINTERV_METEO_UNITE_HYGROMETRIE,
                                    PV.ActionWeather.ThreeDaysPrecipitation AS PINTERV_METEO_PRECIPITATIONA3JOURS,
                                    (CASE WHEN PV.ActionWeather.ThreeDaysPrecipitation IS NOT NULL THEN 1 ELSE 0 END) AS PINTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR,
                                    'mm'                            AS PINTERV_METEO_UNITE_PRECIPITATIONA3JOURS,
                                    PV.ActionWeather.WindSpeed      AS PINTERV_METEO_VITESSEDUVENT,
                                    (CASE WHEN PV.ActionWeather.WindSpeed IS NOT NULL THEN 1 ELSE 0 END) AS PINTERV_METEO_VITESSEDUVENT_A_VALEUR,
                                    @WindSpeedUnitConversion        AS PINTERV_METEO_UNITE_CONVERSION_VITESSEDUVENT,
                                    @WindSpeedUnitSymbol            AS PINTERV_METEO_UNITE_VITESSEDUVENT,
                                    PV.ActionWeather.WeatherKindId      AS PINTERV_METEO_IDTEMPS,
                                    PV.ActionWeather.WindDirection  AS PINTERV_METEO_DIRECTIONDUVENT,
                                    (CASE WHEN PV.ActionWeather.WindDirection IS NOT NULL THEN 1 ELSE 0 END) AS PINTERV_METEO_DIRECTIONDUVENT_A_VALEUR,
                                    PV.GetWindDirection(PV.ActionWeather.WindDirection, '" + Progiciel.ServiceModel.ServiceContext.Current.Language.TwoLetterISOLanguageName + "', '" + Progiciel.ServiceModel.ServiceContext.Current.Country + @"') AS PINTERV_METEO_LIBELLE_DIRECTIONDUVENT,
                                    " + SqlQueryService.GetResourceString("PV_System.WeatherKind.ResourceId", "PINTERV_METEO_TEMPS") + @",
                                    PV_System.WeatherKind.Code      AS PINTERV_METEO_CODE_TEMPS";

            // Plot-level columns are added only when a plot is given. Their joins and the WHERE on
            // @PlotId are added under the same condition further down.
            if (!isPlotEmpty)
            {
                // PINTERV_VOLBOUILLIE_PARC splits the drench volume by surface. For example, 300
                // spread over supports totalling 30 gives 10 per unit, and 100 for a 10 ha
                // support. The cover-kind list uses FOR XML PATH('') with TYPE and .value() to
                // turn the concatenation back into plain text before STUFF removes the first
                // comma, so codes 3 and 7 give "3,7". These columns read PV.Plot, PV.Third,
                // FertiPlot and the plot-side crop and variety aliases, which exist only in the
                // plot join block.
                query += @" , PV.Plot.Id                      AS PINTERV_IDPLOT,
                                    PV.Plot.Code                    AS PINTERV_CODEPARC,
										PV.Plot.MainPlotId              AS PINTERV_IDMAINPLOT,
										PV.Plot.HarvestYearId           AS PINTERV_CAMPAGNE,
										PV.Plot.PVPlotKindId          AS PINTERV_PLOTIDTYPECULT,
                                    PV.Third.NationalIdentification AS PINTERV_FARMSIRET,
                                    PV.Third.Name                   AS PINTERV_RAISONSOCIAL,
                                    ReferentialCrop.SiexCode				AS PINTERV_CODESIEXCULTURE,
										(PV.Action.DrenchVolume 
										  / ( SELECT    SUM (PV.ActionSupport.WorkedSurface) 
										  FROM      PV.ActionSupport 
										  WHERE     PV.ActionSupport.ActionId = PV.Action.Id 
												AND PV.ActionSupport.DomainId = @DomainId
											) 
										  * PV.ActionSupport.WorkedSurface)     AS PINTERV_VOLBOUILLIE_PARC,
                                    PV.Plot.Surface                 AS PINTERV_PSURFACE,
                                    FertiPlotResult_N.DoseBeforeIntake  AS PINTERV_PARC_FUM_DOSE_N_AVANT_APPORT,
                                    FertiPlotResult_P.DoseBeforeIntake  AS PINTERV_PARC_FUM_DOSE_P_AVANT_APPORT,
                                    FertiPlotResult_K.DoseBeforeIntake  AS PINTERV_PARC_FUM_DOSE_K_AVANT_APPORT,
                                    PV.FertiPlot.ObjectiveYield          AS PINTERV_PARC_FUM_OBJCTIVEYIELD,
                                    PV.FertiPlot.Id                     AS PINTERV_PARC_FUM_ID,
                                    FertiPlotYieldUnit.UnitKindCode     AS PINTERV_PARC_FUM_OBJCTIVEYIELD_UNITKIND,
                                    FertiPlotPrevious1RNCrop.SiexCode        AS PINTERV_PARC_FUM_PREVIOUS1RNCROPSIEXCODE,
                                    PV.FertiPlotDescription.ComputeToolUse AS PINTERV_PARC_FUM_ISCOMPUTETOOLUSE,
                                    CropRNC00852.SiexCode              AS PINTERV_CODESIEXCULTUREC00852,
                                    CropRNC00704.SiexCode              AS PINTERV_CODESIEXCULTUREC00704,
                                    VarietyPlotRef.SiexCode             AS PINTERV_CODEVARIETEPARC,
                                    IrrigationKindPlot.SiexCode         AS PINTERV_CODESIEXTYPEIRRIGATIONPARC,
                                     STUFF((
            SELECT ',' + CAST(CK.Code AS varchar(10))
            FROM PV.CuadernoPlot_CoverKind CP_CK
		    JOIN PV_System.CoverKind CK ON CK.Id = CP_CK.CoverKindId
            WHERE CP_CK.PlotId = PV.Plot.Id
            FOR XML PATH(''), TYPE).value('.', 'varchar(40)'), 1, 1, '')              AS PINTERV_CODETYPECOUV
								";
            }

            // PV.Action is joined to its supports row by row, so an action worked on several
            // supports yields one row per support. DISTINCT in the select collapses only rows that
            // are fully identical.
            query += @" FROM         
									PV.Action
									INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                    INNER JOIN PV.HarvestYear ON (PV.HarvestYear.DomainId = PV.Action.DomainId AND PV.Action.HarvestYearId = PV.HarvestYear.Id)
									INNER JOIN PV.Operation ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)
                                    LEFT OUTER JOIN PV.CuadernoAction ON (PV.CuadernoAction.ActionId = PV.Action.Id AND PV.CuadernoAction.DomainId = PV.Action.DomainId)
                                    LEFT OUTER JOIN PV_System.WaterOrigin ON (PV.Operation.WaterOriginId = PV_System.WaterOrigin.Id)
                                    LEFT OUTER JOIN PV_System.RenewableEnergy ON (PV_System.RenewableEnergy.Id = PV.Operation.RenewableEnergyId)
									LEFT OUTER JOIN PV.Operation as OperationRef ON  (OperationRef.Id = PV.Operation.NationalId) 
									INNER JOIN PV_System.OperationKind ON PV.Operation.OperationKindId = PV_System.OperationKind.Id 
									LEFT OUTER JOIN PV.BurryingDelay ON (PV.BurryingDelay.DomainId = PV.Action.DomainId AND PV.BurryingDelay.Id = PV.Action.BurryingDelayId) 
									LEFT OUTER JOIN  PV.BurryingMode ON (PV.BurryingMode.DomainId = PV.Action.DomainId AND PV.BurryingMode.Id = PV.Action.BurryingModeId) 
									INNER JOIN PV_System.ActionStatus ON (PV_System.ActionStatus.Id = PV.Action.ActionStatusId) 
									LEFT OUTER JOIN PV.GrowthStage ON (PV.GrowthStage.Id = PV.ActionSupport.GrowthStageId AND PV.GrowthStage.DomainId = PV.Action.DomainId) 
                                    LEFT OUTER JOIN PV_System.BotanicalSpecies ON (PV_System.BotanicalSpecies.Id = PV.GrowthStage.BotanicalSpeciesId) 
									LEFT OUTER JOIN PV.Motivation ON (PV.Motivation.Id = PV.Action.MotivationId AND PV.Motivation.DomainId = PV.Action.DomainId) 
									LEFT OUTER JOIN PV.Motivation AS Motiv ON (Motiv.Id = PV.Motivation.ReferentialMotivationId)
                                    LEFT OUTER JOIN PV_System.Efficiency ON PV_System.Efficiency.Id = PV.Action.EfficiencyId  
                                    LEFT OUTER JOIN @TablePlotActionWorkedSurface TablePlotActionWorkedSurface ON (TablePlotActionWorkedSurface.ActionId = PV.Action.Id)
                                    LEFT OUTER JOIN PV.ActionWeather ON (PV.ActionWeather.DomainId = PV.Action.DomainId AND PV.ActionWeather.ActionId = PV.Action.Id)
                                    LEFT OUTER JOIN PV_System.WeatherKind ON PV_System.WeatherKind.Id = PV.ActionWeather.WeatherKindId
                                    LEFT OUTER JOIN PV.OperationPrice ON (PV.OperationPrice.DomainId = PV.Action.DomainId AND PV.OperationPrice.FarmGroupId = PV.Action.FarmGroupId AND PV.OperationPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.OperationPrice.OperationId = PV.Action.OperationId)
                                    LEFT OUTER JOIN PV.Users ON (PV.Users.Id = PV.Action.LastUserModificationUserId AND PV.Users.DomainId = PV.Action.DomainId)
                                    LEFT OUTER JOIN PV_System.ActionOrigin ON (PV_System.ActionOrigin.Id = PV.Action.ActionOriginId)
                                    LEFT OUTER JOIN PV.Crop AS CropRNC00852 ON (CropRNC00852.DomainId = @LanlavikDomainId AND CropRNC00852.CodeRN = 'C00852')
                                    LEFT OUTER JOIN PV.Crop AS CropRNC00704 ON (CropRNC00704.DomainId = @LanlavikDomainId AND CropRNC00704.CodeRN = 'C00704')
                                    LEFT OUTER JOIN PV_System.PhenologicalStage ON (PV_System.PhenologicalStage.Id = PV.ActionSupport.PhenologicalStageId)
                                    
";

            // These joins match the count columns added in the non-AllExportFields branch of the
            // select list.
            if (!filter.AllExportFields)
            {
                // Each alias repeats its table-variable name without the '@', which is how the
                // count columns in the select list resolve. Every join matches on ActionId alone.
                // A table holding one row per action therefore keeps one output row per support.
                query += @"                                   
                                    LEFT OUTER JOIN @TablePlotActionCountPhyto TablePlotActionCountPhyto ON (TablePlotActionCountPhyto.ActionId = PV.Action.Id)   
                                    LEFT OUTER JOIN @TablePlotActionCountFertilizer TablePlotActionCountFertilizer ON (TablePlotActionCountFertilizer.ActionId = PV.Action.Id)   
                                    LEFT OUTER JOIN @TablePlotActionCountSeed TablePlotActionCountSeed ON (TablePlotActionCountSeed.ActionId = PV.Action.Id)   
                                    LEFT OUTER JOIN @TablePlotActionCountWater TablePlotActionCountWater ON (TablePlotActionCountWater.ActionId = PV.Action.Id)   
                                    LEFT OUTER JOIN @TablePlotActionCountOther TablePlotActionCountOther ON (TablePlotActionCountOther.ActionId = PV.Action.Id)
                                    LEFT OUTER JOIN @TablePlotActionCountHarvest TablePlotActionCountHarvest ON (TablePlotActionCountHarvest.ActionId = PV.Action.Id)
                                    LEFT OUTER JOIN @TablePlotActionCountNecoPhyto TablePlotActionCountNecoPhyto ON (TablePlotActionCountNecoPhyto.ActionId = PV.Action.Id) ";
            }

            // Agronomist data comes from the action's AgronomistThirdId through two left joins, so
            // the name and the approval number are each NULL when there is no matching row.
            query += @"   
                                    LEFT OUTER JOIN PV.Third AgronomistThird ON (AgronomistThird.Id = PV.Action.AgronomistThirdId AND AgronomistThird.DomainId = PV.Action.DomainId)
                                    LEFT OUTER JOIN PV.ExternalThird AgronomistExternalThird ON (AgronomistExternalThird.ExternalThirdId = PV.Action.AgronomistThirdId AND AgronomistExternalThird.DomainId = PV.Action.DomainId)
";

            // This block must stay in step with the plot columns added earlier, because those
            // columns read PV.Plot, PV.Third, FertiPlot and the crop aliases joined here. The
            // INNER JOINs keep only supports that map to a plot of the same domain.
            if (!isPlotEmpty)
            {
                // A support is linked to its plot through PV.Plot.SupportId. Because these are
                // INNER JOINs, a support without a plot in the action's domain drops out of the
                // result. The N, P and K results join FertiPlotResult three times under separate
                // aliases, one per element code, so they come out as side-by-side columns. This
                // fragment also opens the WHERE clause with "((" and leaves it open for the branch
                // below.
                query += @"   INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) 
                                    INNER JOIN PV.Third ON (PV.Plot.DomainId = PV.Third.DomainId AND PV.Plot.FarmId = PV.Third.Id)
                                    
                                    LEFT OUTER JOIN PV.Crop ON (PV.Crop.DomainId = PV.Plot.DomainId AND PV.Crop.CropId = PV.Plot.CropId)
                                    LEFT OUTER JOIN PV.Crop AS ReferentialCrop ON (ReferentialCrop.DomainId = @LanlavikDomainId AND PV.Crop.NationalCropId = ReferentialCrop.CropId)
                                    LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id AND PV.FertiPlot.FarmId = PV.Plot.FarmId)
                                    LEFT OUTER JOIN PV.FertiPlotDescription ON (PV.FertiPlotDescription.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotDescription.DomainId = PV.FertiPlot.DomainId)
                                    LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_N ON (FertiPlotResult_N.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_N.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_N.FertiElementId = @FertiNElementCode)
                                    LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_P ON (FertiPlotResult_P.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_P.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_P.FertiElementId = @FertiPElementCode)
                                    LEFT OUTER JOIN PV.FertiPlotResult AS FertiPlotResult_K ON (FertiPlotResult_K.DomainId = PV.FertiPlot.DomainId AND FertiPlotResult_K.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_K.FertiElementId = @FertiKElementCode)
                                    LEFT OUTER JOIN PV.Unit FertiPlotYieldUnit on FertiPlotYieldUnit.Id = PV.FertiPlot.YieldUnitId
                                    LEFT OUTER JOIN PV.Crop AS FertiPlotPrevious1Crop ON (FertiPlotPrevious1Crop.CropId =  FertiPlot.PreviousCropId AND FertiPlotPrevious1Crop.DomainId = FertiPlot.DomainId)
                                    LEFT OUTER JOIN PV.Crop AS FertiPlotPrevious1RNCrop ON (FertiPlotPrevious1RNCrop.CropId =  FertiPlotPrevious1Crop.NationalCropId AND FertiPlotPrevious1RNCrop.DomainId = @NationalDomainId)
                                    LEFT OUTER JOIN PV.Variety AS VarietyPlot ON (VarietyPlot.DomainId = PV.Plot.DomainId AND VarietyPlot.VarietyId = PV.Plot.VarietyId)
                                    LEFT OUTER JOIN PV.Variety AS VarietyPlotRef ON (VarietyPlotRef.DomainId = @LanlavikDomainId AND VarietyPlot.NationalVarietyId = VarietyPlotRef.VarietyId)
                                    LEFT OUTER JOIN PV_System.IrrigationKind AS IrrigationKindPlot ON (IrrigationKindPlot.Id = PV.Plot.IrrigationKindId)
                                    LEFT OUTER JOIN PV.CuadernoPlot ON PV.CuadernoPlot.DomainId = PV.Plot.DomainId AND PV.CuadernoPlot.PlotId = PV.Plot.Id

                                    WHERE  ((PV.Plot.DomainId = @DomainId AND PV.Plot.Id = @PlotId)  ";

                // When this is 1, rows from plots whose MainPlotId is the chosen plot and whose
                // kind is @PrevUndersownPlot are also included. Both branches close the "(("
                // opened above before appending AND.
                if (filter.IsUndersownActionIncluded == 1)
                {
                    // With the flag set to 1, the text reads "WHERE ((chosen plot) OR (undersown
                    // child) ) AND". Rows from a plot P are returned along with rows from any plot
                    // whose MainPlotId is P and whose kind equals @PrevUndersownPlot.
                    query += " OR (PV.Plot.DomainId = @DomainId AND PV.Plot.MainPlotId = @PlotId AND PV.Plot.PVPlotKindId = @PrevUndersownPlot) )  AND ";
                }
                else
                {
                    // Any value other than 1 takes this branch, so the text becomes "WHERE
                    // ((chosen plot) ) AND" and only rows on the chosen plot remain.
                    query += " ) AND ";
                }
            }
            else
            {
                // With no plot, nothing has opened a WHERE yet, so the action filter below starts
                // it here.
                query += " WHERE ";
            }

            // This condition is appended directly after either " WHERE " or a trailing " AND ".
            // Both branches must therefore emit a full predicate, or the batch would end in a
            // dangling keyword. The flag is the same one that chose the worked-surface filter, so
            // the totals and the rows cover the same actions.
            if (areListActionsEmpty)
            {
                // Here the action's own domain is checked. In the plot path, the plot's domain is
                // also matched against @DomainId.
                query += " (PV.Action.DomainId = @DomainId AND PV.Action.Id IN (SELECT Id FROM @ActionIds)) ";
            }
            else
            {
                // This branch has no domain condition. With a null or empty list, the query is
                // still complete but keeps only rows whose action Id is NULL.
                query += " PV.Action.Id IS NULL ";
            }

            // orderBy is appended as-is right after the action filter, so it has to be a complete
            // trailing clause or empty.
            query += orderBy;

            // The batch is returned exactly as assembled. The SQL variables it reads are not bound
            // here and must be supplied wherever it runs.
            return query;
        }
    }
}
