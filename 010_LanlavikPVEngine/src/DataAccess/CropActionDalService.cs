/*
 * Loads the crop actions picked by a CropActionFilter into an in-memory table and returns that
 * table as a data reader. LoadCropActions builds a single SQL batch. Table variables first count
 * the supplies per category and the harvests linked to each action. The batch then works out the
 * wind-speed unit and each action's worked surface on the filter's crop, and a final SELECT joins
 * all of these onto each action. Each result row is copied into a DataTable whose columns come
 * from the static _fields map, so the map's keys must match the SELECT aliases exactly. The caller
 * reads the returned reader after the database session block has ended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Rights;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Stateless apart from the column map built once by the static constructor, so the single
    /// public method can be called from any caller without setup.
    /// </summary>
    public static class CropActionDalService
    {
        #region Fields

        /// <summary>
        /// Maps each output column name to the CLR type of its DataTable column. The same keys are
        /// used to build the table and to read every result row, so each key must appear as an
        /// alias in the final SELECT. The entries follow the SELECT's column order. Keep that order
        /// when adding a column, because the reader is opened with a sequential-access behavior and
        /// columns are read in this dictionary's order.
        /// </summary>
        private static readonly Dictionary<string, Type> _fields;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the class is first used and fills the read-only map. After that the map
        /// is only read, never changed.
        /// </summary>
        static CropActionDalService()
        {
            // The declared types decide what readers of the returned table see, not the SQL types.
            // For example, the _A_VALEUR flags come from CASE expressions yielding 1 or 0 but are
            // stored in short columns, and the supply counts come out as int.
            _fields = new Dictionary<string, Type>
            {
                #region Champs pré-remplis avec les données récupérées

                {"CULT_INTERV_IDINTERV", typeof (Guid)},
                {"CULT_INTERV_DATEDEBUT", typeof (DateTime)},
                {"CULT_INTERV_DATEFIN", typeof (DateTime)},
                {"CULT_INTERV_NB_JOURS", typeof (int)},
                {"CULT_INTERV_HEUREDEB", typeof (DateTime)},
                {"CULT_INTERV_HEUREFIN", typeof (DateTime)},
                {"CULT_INTERV_NOMOP", typeof (string)},
                {"CULT_INTERV_NOM_ORIGINE_EAU", typeof (string)},
                {"CULT_INTERV_NOM_TYPE_ENERGIE_RENOUVELABLE", typeof (string)},
                {"CULT_INTERV_SEMIS_DIRECT", typeof (short)},
                {"CULT_INTERV_PMG_AFFICHE", typeof (short)},
                {"CULT_INTERV_IDOPERATION", typeof (Guid)},
                {"CULT_INTERV_NOMCATEGINTERV", typeof (string)},
                {"CULT_INTERV_IDCATEGINTERV", typeof (int)},
                {"CULT_INTERV_SURFTRV", typeof (decimal)},
                {"CULT_INTERV_COMMENT", typeof (string)},
                {"CULT_INTERV_COMMENT_SANS_RETOUR_CHARIOT", typeof (string)},
                {"CULT_INTERV_MOTIVATIONCOMMENT", typeof (string)},
                {"CULT_INTERV_VOLBOUILLIE", typeof (decimal)},
                {"CULT_INTERV_NUMORDRE", typeof (int)},
                {"CULT_INTERV_DELAIENFOUISSEMENT", typeof (string)},
                {"CULT_INTERV_MODEENFOUISSEMENT", typeof (string)},
                {"CULT_INTERV_EFFICACITE", typeof (string)},
                {"CULT_INTERV_OPECODE", typeof (string)},
                {"CULT_INTERV_STATUT", typeof (string)},
                {"CULT_INTERV_IDT_STATUT", typeof (int)},
                {"CULT_INTERV_LIB_STATUT", typeof (string)},
                {"CULT_INTERV_MOTIVATION", typeof (string)},
                {"CULT_INTERV_DUREE", typeof (int)},
                {"CULT_INTERV_METEO_TEMPERATURE", typeof (decimal)},
                {"CULT_INTERV_METEO_TEMPERATURE_A_VALEUR", typeof (short)},
                {"CULT_INTERV_METEO_UNITE_TEMPERATURE", typeof (string)},
                {"CULT_INTERV_METEO_HYGROMETRIE", typeof (decimal)},
                {"CULT_INTERV_METEO_HYGROMETRIE_A_VALEUR", typeof (short)},
                {"CULT_INTERV_METEO_UNITE_HYGROMETRIE", typeof (string)},
                {"CULT_INTERV_METEO_PRECIPITATIONA3JOURS", typeof (decimal)},
                {"CULT_INTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR", typeof (short)},
                {"CULT_INTERV_METEO_UNITE_PRECIPITATIONA3JOURS", typeof (string)},
                {"CULT_INTERV_METEO_VITESSEDUVENT", typeof (decimal)},
                {"CULT_INTERV_METEO_VITESSEDUVENT_A_VALEUR", typeof (short)},
                {"CULT_INTERV_METEO_UNITE_CONVERSION_VITESSEDUVENT", typeof (decimal)},
                {"CULT_INTERV_METEO_UNITE_VITESSEDUVENT", typeof (string)},
                {"CULT_INTERV_METEO_DIRECTIONDUVENT", typeof (decimal)},
                {"CULT_INTERV_METEO_DIRECTIONDUVENT_A_VALEUR", typeof (short)},
                {"CULT_INTERV_METEO_LIBELLE_DIRECTIONDUVENT", typeof (string)},
                {"CULT_INTERV_METEO_TEMPS", typeof (string)},
                {"CULT_INTERV_METEO_CODE_TEMPS", typeof (string)},
                {"CULT_INTERV_NUM_JOUR_DATEDEBUT", typeof (int)},
                {"CULT_INTERV_NUM_JOUR_DATEFIN", typeof (int)},
                {"CULT_INTERV_JUSTIF_AGRONOMIQUE", typeof (string)},
                {"CULT_INTERV_NBRE_APPROS_PHYTOS", typeof (int)},
                {"CULT_INTERV_NBRE_APPROS_FERTI", typeof (int)},
                {"CULT_INTERV_NBRE_APPROS_SEMENCES", typeof (int)},
                {"CULT_INTERV_NBRE_APPROS_EAU_IRRIGATION", typeof (int)},
                {"CULT_INTERV_NBRE_APPROS_AUTRE", typeof (int)},
                {"CULT_INTERV_NBRE_PROD_RECOLTE", typeof (int)},
                {"CULT_INTERV_DATE_INNONDATION", typeof (DateTime)},
                {"CULT_INTERV_DATE_ASSECHEMENT", typeof (DateTime)},
                {"CULT_INTERV_AGRONOME_NOM", typeof (string)},
                {"CULT_INTERV_AGRONOME_AGREMENT", typeof (string)},
                {"CULT_INTERV_DATE_VALIDATION", typeof (DateTime)},
                {"CULT_INTERV_OBSERVATION", typeof (string)},
                {"CULT_INTERV_VALIDATION", typeof (short)},
                {"CULT_INTERV_CONFIRMATION_VALIDATION", typeof (short)},
                {"CULT_INTERV_CONTRAT", typeof (short)}

                #endregion
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns one row per action whose id is in filter.ActionIds, that belongs to the current
        /// domain, and that has at least one worked support on a plot of filter.CropId. Actions
        /// with no such plot are dropped by the inner join on the worked-surface table. Errors are
        /// meant to be collected in businessResult rather than returned.
        /// </summary>
        public static IDataReader LoadCropActions(CropActionFilter filter, BusinessResult businessResult)
        {
            // A caller that passes null still gets a working result object, but cannot see what
            // was recorded in it afterwards.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The table is built empty with one column per _fields entry. It is filled inside the
            // session and only turned into a reader after the session block has closed.
            using (var cropActionDataTable = GetCropActionDataTableDescription())
            {
                // The session takes the same businessResult, and its success state decides below
                // whether Complete is called.
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
                {
                    // The unit system chosen here only affects the wind-speed unit lookup further
                    // down. Temperature, hygrometry and precipitation units are fixed literals in
                    // the SELECT.
                    var unitSystemKind = FunctionManagerServerHelper.GetSolutionUnitSystemKind(new FunctionManager(), businessResult);

                    // The whole batch is built as one string by appending fragments. The DECLARE
                    // statements come first because the final SELECT joins on the table variables
                    // they fill.
                    var query = "";

                    #region Calcul du nombre de produits phyto par action

                    // Counts phyto supplies per action and per support, because the GROUP BY
                    // includes SupportId. For example, an action with 2 phyto supplies on one
                    // support and 3 on another yields rows (A, 2) and (A, 3), and the final SELECT
                    // keeps the MAX, 3, not the sum.
                    query += @"DECLARE @TableActionCountPhyto TABLE(ActionId uniqueidentifier, PhytoNumber int)
                                INSERT INTO @TableActionCountPhyto(ActionId, PhytoNumber)
                                (SELECT DISTINCT
                                        PV.ActionSupport_Supply.ActionId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
                                    FROM
                                        PV.ActionSupport_Supply
                                        INNER JOIN PV.Action  ON(PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Supply ON(PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                    WHERE PV.ActionSupport_Supply.DomainId = @DomainId ";

                    // The same id filter is appended to every count block. When the filter holds
                    // ids, only those actions are counted.
                    if (filter.ActionIds != null && filter.ActionIds.Count > 0)
                    {
                        query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        // With no ids, this condition matches no action whose Id has a value, so
                        // the count table stays empty instead of counting every action in the
                        // domain.
                        query += " AND PV.Action.Id IS NULL ";
                    }

                    // The category id arrives as an int parameter. The closing parenthesis ends
                    // the INSERT ... (SELECT ...) opened in the first fragment.
                    query += @" AND PV_System.SupplyCategory.Id = @PhytoCategoryId 
                             GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ) ";
                    #endregion

                    #region Calcul du nombre de produits ferti par action

                    // Same shape as the phyto block, only filtered on the fertiliser category id.
                    // The per-support counts are later reduced with MAX per action.
                    query += @"DECLARE @TableActionCountFerti TABLE(ActionId uniqueidentifier, FertiNumber int)
                                INSERT INTO @TableActionCountFerti(ActionId, FertiNumber)
                                (SELECT DISTINCT
                                        PV.ActionSupport_Supply.ActionId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
                                    FROM
                                        PV.ActionSupport_Supply
                                        INNER JOIN PV.Action  ON(PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Supply ON(PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                    WHERE PV.ActionSupport_Supply.DomainId = @DomainId ";

                    if (filter.ActionIds != null && filter.ActionIds.Count > 0)
                    {
                        query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " AND PV.Action.Id IS NULL ";
                    }

                    // Each count block has its own GROUP BY on action and support, so an action
                    // linked to several supports gets several rows here.
                    query += @" AND PV_System.SupplyCategory.Id = @FertiCategoryId 
                             GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ) ";
                    #endregion

                    #region Calcul du nombre de produits semence par action

                    // Same shape again for the seed category. The result feeds
                    // CULT_INTERV_NBRE_APPROS_SEMENCES.
                    query += @"DECLARE @TableActionCountSeed TABLE(ActionId uniqueidentifier, SeedNumber int)
                                INSERT INTO @TableActionCountSeed(ActionId, SeedNumber)
                                (SELECT DISTINCT
                                        PV.ActionSupport_Supply.ActionId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
                                    FROM
                                        PV.ActionSupport_Supply
                                        INNER JOIN PV.Action  ON(PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Supply ON(PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                    WHERE PV.ActionSupport_Supply.DomainId = @DomainId ";

                    if (filter.ActionIds != null && filter.ActionIds.Count > 0)
                    {
                        query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " AND PV.Action.Id IS NULL ";
                    }

                    // The seed count is tied to @SeedCategoryId, which is parsed from the Seeds
                    // supply category further down.
                    query += @" AND PV_System.SupplyCategory.Id = @SeedCategoryId 
                             GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ) ";
                    #endregion

                    #region Calcul du nombre de produits eau irrigation par action

                    // Irrigation water is selected by supply kind, not by category, so this block
                    // joins SupplyKind but not SupplyCategory.
                    query += @"DECLARE @TableActionCountWater TABLE(ActionId uniqueidentifier, WaterNumber int)
                                INSERT INTO @TableActionCountWater(ActionId, WaterNumber)
                                (SELECT DISTINCT
                                        PV.ActionSupport_Supply.ActionId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
                                    FROM
                                        PV.ActionSupport_Supply
                                        INNER JOIN PV.Action  ON(PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Supply ON(PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                    WHERE PV.ActionSupport_Supply.DomainId = @DomainId ";

                    if (filter.ActionIds != null && filter.ActionIds.Count > 0)
                    {
                        query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " AND PV.Action.Id IS NULL ";
                    }

                    // Only supplies of the water kind id are counted here, whatever their
                    // category.
                    query += @" AND PV_System.SupplyKind.Id = @WaterKindId 
                             GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ) ";
                    #endregion

                    #region Calcul du nombre de produits autre par action

                    // Counts supplies in the "other" category. The water kind is excluded below,
                    // so a water supply filed under that category is counted once, in the water
                    // table, and not twice.
                    query += @"DECLARE @TableActionCountOther TABLE(ActionId uniqueidentifier, OtherNumber int)
                                INSERT INTO @TableActionCountOther(ActionId, OtherNumber)
                                (SELECT DISTINCT
                                        PV.ActionSupport_Supply.ActionId,
                                        COUNT(PV.ActionSupport_Supply.SupplyId)
                                    FROM
                                        PV.ActionSupport_Supply
                                        INNER JOIN PV.Action  ON(PV.Action.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Action.Id = PV.ActionSupport_Supply.ActionId)
                                        INNER JOIN PV.Supply ON(PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
                                        INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
                                        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                    WHERE PV.ActionSupport_Supply.DomainId = @DomainId ";

                    if (filter.ActionIds != null && filter.ActionIds.Count > 0)
                    {
                        query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " AND PV.Action.Id IS NULL ";
                    }

                    // The <> on the water kind keeps the water and other counts from overlapping,
                    // for example when both belong to the same category.
                    query += @"     AND PV_System.SupplyKind.Id <> @WaterKindId
                                AND PV_System.SupplyCategory.Id = @OtherCategoryId 
                             GROUP BY PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportId ) ";
                    #endregion

                    #region Calcul du nombre de produits récoltes par action

                    // Counts harvests per action and per support from ActionSupport_Harvest. The
                    // inner join on HarvestKind adds no filter but drops harvests whose kind id
                    // has no matching row.
                    query += @"DECLARE @TableActionCountHarvest TABLE (ActionId uniqueidentifier, HarvestNumber int)
                                INSERT INTO @TableActionCountHarvest (ActionId, HarvestNumber) 
								(SELECT DISTINCT
										PV.ActionSupport_Harvest.ActionId,
                                        COUNT(PV.ActionSupport_Harvest.HarvestId)
									FROM
										PV.ActionSupport_Harvest  
										INNER JOIN PV.Action  ON (PV.Action.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.Action.Id = PV.ActionSupport_Harvest.ActionId)        
										INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Action.DomainId AND PV.ActionSupport_Harvest.HarvestId = PV.Harvest.Id)
                                        INNER JOIN PV_System.HarvestKind  ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id
                                    WHERE 
									    PV.ActionSupport_Harvest.DomainId = @DomainId ";

                    if (filter.ActionIds != null && filter.ActionIds.Count > 0)
                    {
                        query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " AND PV.Action.Id IS NULL ";
                    }

                    // The harvest block has no category condition, so only the GROUP BY and the
                    // closing parenthesis are appended after the id filter.
                    query += " GROUP BY PV.ActionSupport_Harvest.ActionId, PV.ActionSupport_Harvest.SupportId )";

                    #endregion

                    query += @"DECLARE @WindSpeedUnitSymbol nvarchar(200);
                                DECLARE @WindSpeedUnitConversion decimal(18,7);

                                SELECT
                                    @WindSpeedUnitSymbol = " + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @",
                                    @WindSpeedUnitConversion = Conversion
                                FROM PV.Unit
                                WHERE
                                    UnitUsageCode = 'WEATHER' AND
                                    UnitKindCode = 'SPEED' AND
                                    UnitSystemKindCode = '" + (unitSystemKind == UnitSystemKind.Imperial ? "IMPERIAL" : "METRIC") + @"'

                                DECLARE @TableActionWorkedSurface TABLE (ActionId uniqueidentifier, WorkedSurface decimal(18,7))
                                INSERT INTO @TableActionWorkedSurface (ActionId, WorkedSurface) 
                                (   SELECT  DISTINCT PV.ActionSupport.ActionId,
                                            SUM(PV.ActionSupport.WorkedSurface)
                                    FROM PV.ActionSupport
                                    INNER JOIN PV.Plot ON PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.ActionSupport.DomainId = PV.Plot.DomainId
                                    WHERE PV.ActionSupport.DomainId = @DomainId
                                    AND PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
                                    AND PV.Plot.CropId = @CropId
                                    GROUP BY PV.ActionSupport.ActionId
                                )

                                SELECT  PV.Action.Id                                                                            AS CULT_INTERV_IDINTERV, 
                                        PV.Action.StartingDate                                                                  AS CULT_INTERV_DATEDEBUT,
                                        PV.Action.EndingDate                                                                    AS CULT_INTERV_DATEFIN,
                                        DATEDIFF(DAY, PV.Action.StartingDate, PV.Action.EndingDate) + 1                         AS CULT_INTERV_NB_JOURS,
                                        DATEADD(MINUTE, PV.Action.StartTime % 10000, cast('00:00' as datetime))                 AS CULT_INTERV_HEUREDEB,
                                        DATEADD(MINUTE, PV.Action.FinishTime % 10000, cast('00:00' as datetime))                AS CULT_INTERV_HEUREFIN,
                                        PV.Operation.Name                                                                       AS CULT_INTERV_NOMOP,
                                        PV_System.WaterOrigin.Name                                                              AS CULT_INTERV_NOM_ORIGINE_EAU,
                                        PV_System.RenewableEnergy.Name                                                          AS CULT_INTERV_NOM_TYPE_ENERGIE_RENOUVELABLE,
                                        PV.Operation.DirectSowing                                                               AS CULT_INTERV_SEMIS_DIRECT,
                                        PV.Operation.DisplayPMG                                                                 AS CULT_INTERV_PMG_AFFICHE,
                                        PV.Operation.Id                                                                         AS CULT_INTERV_IDOPERATION," + SqlQueryService.GetResourceString("PV_System.OperationKind.NameResourceId", "CULT_INTERV_NOMCATEGINTERV") + @",
                                        PV_System.OperationKind.Id                                                              AS CULT_INTERV_IDCATEGINTERV,
                                        TableActionWorkedSurface.WorkedSurface                                                  AS CULT_INTERV_SURFTRV,
                                        PV.Action.Comment                                                                       AS CULT_INTERV_COMMENT,
                                        REPLACE(PV.Action.Comment, CHAR(13), ';')                                               AS CULT_INTERV_COMMENT_SANS_RETOUR_CHARIOT,
                                        PV.Action.MotivationComment                                                             AS CULT_INTERV_MOTIVATIONCOMMENT,
                                        PV.Action.DrenchVolume                                                                  AS CULT_INTERV_VOLBOUILLIE,
                                        PV.Action.ActionOrder                                                                   AS CULT_INTERV_NUMORDRE,
                                        PV.BurryingDelay.Name                                                                   AS CULT_INTERV_DELAIENFOUISSEMENT,
                                        PV.BurryingMode.Name                                                                    AS CULT_INTERV_MODEENFOUISSEMENT," + SqlQueryService.GetResourceString("PV_System.Efficiency.NameResourceId", "              CULT_INTERV_EFFICACITE") + @",
                                        OperationRef.Code                                                                       AS CULT_INTERV_OPECODE,
                                        PV_System.ActionStatus.Code                                                             AS CULT_INTERV_STATUT,
                                        PV_System.ActionStatus.Id                                                               AS CULT_INTERV_IDT_STATUT," + SqlQueryService.GetResourceString("PV_System.ActionStatus.NameResourceId", "            CULT_INTERV_LIB_STATUT") + @",
                                        PV.Motivation.Name                                                                      AS CULT_INTERV_MOTIVATION,
                                        PV.Action.Duration                                                                      AS CULT_INTERV_DUREE,
                                        PV.ActionWeather.Temperature                                                            AS CULT_INTERV_METEO_TEMPERATURE,
                                        (CASE WHEN PV.ActionWeather.Temperature IS NOT NULL THEN 1 ELSE 0 END)                  AS CULT_INTERV_METEO_TEMPERATURE_A_VALEUR,
                                        '°C'                                                                                    AS CULT_INTERV_METEO_UNITE_TEMPERATURE,
                                        PV.ActionWeather.Hygrometry                                                             AS CULT_INTERV_METEO_HYGROMETRIE,
                                        (CASE WHEN PV.ActionWeather.Hygrometry IS NOT NULL THEN 1 ELSE 0 END)                   AS CULT_INTERV_METEO_HYGROMETRIE_A_VALEUR,
                                        '%'                                                                                     AS CULT_INTERV_METEO_UNITE_HYGROMETRIE,
                                        PV.ActionWeather.ThreeDaysPrecipitation                                                 AS CULT_INTERV_METEO_PRECIPITATIONA3JOURS,
                                        (CASE WHEN PV.ActionWeather.ThreeDaysPrecipitation IS NOT NULL THEN 1 ELSE 0 END)       AS CULT_INTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR,
                                        'mm'                                                                                    AS CULT_INTERV_METEO_UNITE_PRECIPITATIONA3JOURS,
                                        PV.ActionWeather.WindSpeed                                                              AS CULT_INTERV_METEO_VITESSEDUVENT,
                                        (CASE WHEN PV.ActionWeather.WindSpeed IS NOT NULL THEN 1 ELSE 0 END)                    AS CULT_INTERV_METEO_VITESSEDUVENT_A_VALEUR,
                                        @WindSpeedUnitConversion                                                                AS CULT_INTERV_METEO_UNITE_CONVERSION_VITESSEDUVENT,
                                        @WindSpeedUnitSymbol                                                                    AS CULT_INTERV_METEO_UNITE_VITESSEDUVENT,
                                        PV.ActionWeather.WindDirection                                                          AS CULT_INTERV_METEO_DIRECTIONDUVENT,
                                        (CASE WHEN PV.ActionWeather.WindDirection IS NOT NULL THEN 1 ELSE 0 END)                AS CULT_INTERV_METEO_DIRECTIONDUVENT_A_VALEUR,
                                        PV.GetWindDirection(PV.ActionWeather.WindDirection, @LanguageCode, @CountryCode)
                                                                                                                                AS CULT_INTERV_METEO_LIBELLE_DIRECTIONDUVENT," + SqlQueryService.GetResourceString("PV_System.WeatherKind.ResourceId", "                 CULT_INTERV_METEO_TEMPS") + @",
                                        PV_System.WeatherKind.Code                                                              AS CULT_INTERV_METEO_CODE_TEMPS,
                                        DATEPART(weekday, PV.Action.StartingDate)                                               AS CULT_INTERV_NUM_JOUR_DATEDEBUT,
                                        DATEPART(weekday, PV.Action.EndingDate)                                                 AS CULT_INTERV_NUM_JOUR_DATEFIN,
                                        PV.Action.AgronomicJustification                                                        AS CULT_INTERV_JUSTIF_AGRONOMIQUE,
                                        TableActionCountPhyto.PhytoNumber                                                       AS CULT_INTERV_NBRE_APPROS_PHYTOS,
                                        TableActionCountFerti.FertiNumber                                                       AS CULT_INTERV_NBRE_APPROS_FERTI,
                                        TableActionCountSeed.SeedNumber                                                         AS CULT_INTERV_NBRE_APPROS_SEMENCES,
                                        TableActionCountWater.WaterNumber                                                       AS CULT_INTERV_NBRE_APPROS_EAU_IRRIGATION,
                                        TableActionCountOther.OtherNumber                                                       AS CULT_INTERV_NBRE_APPROS_AUTRE,
                                        TableActionCountHarvest.HarvestNumber                                                   AS CULT_INTERV_NBRE_PROD_RECOLTE,
                                        PV.CuadernoAction.FloodingDate                                                          AS CULT_INTERV_DATE_INNONDATION,
                                        PV.CuadernoAction.DryingDate                                                            AS CULT_INTERV_DATE_ASSECHEMENT,
                                        AgronomistThird.Name                                                                    AS CULT_INTERV_AGRONOME_NOM,
                                        AgronomistExternalThird.ApprovalNumber                                                  AS CULT_INTERV_AGRONOME_AGREMENT,
                                        PV.CuadernoAction.ValidationDate                                                        AS CULT_INTERV_DATE_VALIDATION,
                                        PV.CuadernoAction.ValidationComment                                                     AS CULT_INTERV_OBSERVATION,
                                        PV.CuadernoAction.Validation                                                            AS CULT_INTERV_VALIDATION,
                                        PV.CuadernoAction.ValidationConfirmation                                                AS CULT_INTERV_CONFIRMATION_VALIDATION,
                                        PV.CuadernoAction.ContractValidation                                                    AS CULT_INTERV_CONTRAT
                                FROM PV.Action
                                INNER JOIN PV.Operation ON PV.Action.OperationId = PV.Operation.Id AND PV.Action.DomainId = PV.Operation.DomainId
                                INNER JOIN PV_System.OperationKind ON PV.Operation.OperationKindId = PV_System.OperationKind.Id
                                INNER JOIN @TableActionWorkedSurface TableActionWorkedSurface ON TableActionWorkedSurface.ActionId = PV.Action.Id
                                INNER JOIN PV_System.ActionStatus ON PV_System.ActionStatus.Id = PV.Action.ActionStatusId
                                LEFT OUTER JOIN PV.Third AgronomistThird ON (AgronomistThird.Id = PV.Action.AgronomistThirdId AND AgronomistThird.DomainId = PV.Action.DomainId)
                                LEFT OUTER JOIN PV.ExternalThird AgronomistExternalThird ON (AgronomistExternalThird.ExternalThirdId = PV.Action.AgronomistThirdId AND AgronomistExternalThird.DomainId = PV.Action.DomainId)
                                LEFT OUTER JOIN PV.CuadernoAction ON (PV.Action.DomainId = PV.CuadernoAction.DomainId AND PV.Action.Id = PV.CuadernoAction.ActionId)
                                LEFT OUTER JOIN PV_System.WaterOrigin ON (PV_System.WaterOrigin.Id = PV.Operation.WaterOriginId)
                                LEFT OUTER JOIN PV_System.RenewableEnergy ON (PV_System.RenewableEnergy.Id = PV.Operation.RenewableEnergyId)
                                LEFT OUTER JOIN PV.BurryingDelay ON PV.BurryingDelay.Id = PV.Action.BurryingDelayId AND PV.BurryingDelay.DomainId = PV.Action.DomainId
                                LEFT OUTER JOIN PV.BurryingMode ON PV.BurryingMode.Id = PV.Action.BurryingModeId AND PV.BurryingMode.DomainId = PV.Action.DomainId
                                LEFT OUTER JOIN PV_System.Efficiency ON PV_System.Efficiency.Id = PV.Action.EfficiencyId
                                LEFT OUTER JOIN PV.Operation OperationRef ON PV.Operation.NationalId = OperationRef.Id
                                LEFT OUTER JOIN PV.Motivation ON PV.Motivation.Id = PV.Action.MotivationId AND PV.Motivation.DomainId = PV.Action.DomainId
                                LEFT OUTER JOIN PV.ActionWeather ON PV.ActionWeather.ActionId = PV.Action.Id AND PV.ActionWeather.DomainId = PV.Action.DomainId
                                LEFT OUTER JOIN PV_System.WeatherKind ON PV_System.WeatherKind.Id = PV.ActionWeather.WeatherKindId
                                LEFT OUTER JOIN (SELECT ActionId, MAX(PhytoNumber) AS PhytoNumber FROM @TableActionCountPhyto GROUP BY ActionId) TableActionCountPhyto ON TableActionCountPhyto.ActionId = PV.Action.Id
                                LEFT OUTER JOIN (SELECT ActionId, MAX(FertiNumber) AS FertiNumber FROM @TableActionCountFerti GROUP BY ActionId) TableActionCountFerti ON TableActionCountFerti.ActionId = PV.Action.Id
                                LEFT OUTER JOIN (SELECT ActionId, MAX(SeedNumber) AS SeedNumber FROM @TableActionCountSeed GROUP BY ActionId) TableActionCountSeed ON TableActionCountSeed.ActionId = PV.Action.Id
                                LEFT OUTER JOIN (SELECT ActionId, MAX(WaterNumber) AS WaterNumber FROM @TableActionCountWater GROUP BY ActionId) TableActionCountWater ON TableActionCountWater.ActionId = PV.Action.Id
                                LEFT OUTER JOIN (SELECT ActionId, MAX(OtherNumber) AS OtherNumber FROM @TableActionCountOther GROUP BY ActionId) TableActionCountOther ON TableActionCountOther.ActionId = PV.Action.Id
                                LEFT OUTER JOIN (SELECT ActionId, MAX(HarvestNumber) AS HarvestNumber FROM @TableActionCountHarvest GROUP BY ActionId) TableActionCountHarvest ON TableActionCountHarvest.ActionId = PV.Action.Id
                                WHERE PV.Action.Id IN (SELECT Id FROM @ActionIds)
                                AND PV.Action.DomainId = @DomainId";

                    // The command runs inside the session created above, so it shares that
                    // session's connection and any failure handling it applies.
                    using (var sqlCommand = session.CreateSqlCommand(query))
                    {
                        // Supplies the @DomainId that every statement in the batch filters on.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The ids are passed as a table-valued parameter, which the count blocks,
                        // the worked-surface block and the final WHERE read with SELECT Id FROM
                        // @ActionIds.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", filter.ActionIds));

                        // Limits the worked surface to plots of this crop. Because that table is
                        // inner-joined, it also limits which actions are returned.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", filter.CropId));

                        // Category ids are taken from the enum's string value and parsed with the
                        // invariant culture. A value that is not a whole number would make
                        // Convert.ToInt32 throw before the query runs.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PhytoCategoryId", Convert.ToInt32(Common.Supply.SupplyCategories.Phyto.StringValueOf(), CultureInfo.InvariantCulture)));

                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiCategoryId", Convert.ToInt32(Common.Supply.SupplyCategories.Fert.StringValueOf(), CultureInfo.InvariantCulture)));

                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedCategoryId", Convert.ToInt32(Common.Supply.SupplyCategories.Seeds.StringValueOf(), CultureInfo.InvariantCulture)));

                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OtherCategoryId", Convert.ToInt32(Common.Supply.SupplyCategories.Others.StringValueOf(), CultureInfo.InvariantCulture)));

                        // This one id serves both the water count and the exclusion in the "other"
                        // count, so the two blocks always agree on which supplies are water.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@WaterKindId", Convert.ToInt32(Common.SupplyKinds.Water.StringValueOf(), CultureInfo.InvariantCulture)));

                        // Passed to PV.GetWindDirection for the wind-direction label. An empty
                        // string is sent when no language name is available.
                        sqlCommand.Parameters.Add(new SqlParameter("@LanguageCode", ServiceContext.Current.Language.TwoLetterISOLanguageName ?? string.Empty));

                        // The country from the service context is turned into a string with the
                        // invariant culture and also feeds PV.GetWindDirection.
                        sqlCommand.Parameters.Add(new SqlParameter("@CountryCode", Convert.ToString(ServiceContext.Current.Country, CultureInfo.InvariantCulture) ?? string.Empty));

                        // The behavior is passed to ExecuteReader, and FillCropActionDataTable
                        // reads each column by the ordinal found for its name in _fields order.
                        using (var reader = sqlCommand.ExecuteReader(DataAccessCommandBehaviors.SequentialAccess))
                        {
                            while (reader.Read())
                            {
                                // Every result row becomes one DataTable row. Nothing is filtered
                                // or merged on the client side.
                                FillCropActionDataTable(cropActionDataTable, reader);
                            }
                        }
                    }

                    // Complete is only reached when nothing has marked businessResult as failed.
                    // Otherwise the session is disposed without it.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                // The rows were copied into memory while the session was open, so the returned
                // reader works over the DataTable and not over the SQL reader.
                return cropActionDataTable.CreateDataReader();
            }
        }

        /// <summary>
        /// Builds an empty table whose columns and types come straight from _fields. Adding a key
        /// there adds a column here and a read in FillCropActionDataTable.
        /// </summary>
        private static DataTable GetCropActionDataTableDescription()
        {
            // The table's Locale is the current culture, which the DataTable uses for
            // culture-sensitive work on its values.
            var dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };

            // Column names are the _fields keys unchanged, so callers of the returned reader see
            // the SQL aliases as column names.
            foreach (var field in _fields)
            {
                dataTable.Columns.Add(field.Key, field.Value);
            }

            return dataTable;
        }

        /// <summary>
        /// Copies the current reader row into a new table row, one column per _fields key, looking
        /// each value up by name.
        /// </summary>
        private static void FillCropActionDataTable(DataTable cropActionDataTable, DataAccessReaderResult reader)
        {
            // NewRow gives a row with the table's schema that is not part of Rows until it is
            // added below.
            var row = cropActionDataTable.NewRow();

            foreach (var field in _fields.Keys)
            {
                // The ordinal is found by name, so a key missing from the SELECT aliases leaves
                // GetOrdinal with nothing to find. Database NULLs come through as DBNull, which
                // the columns accept.
                row[field] = reader[reader.GetOrdinal(field)];
            }

            // The row is added only after all columns are set, so a failure on any column leaves
            // no half-filled row in the table.
            cropActionDataTable.Rows.Add(row);
        }

        #endregion
    }
}
