/*
 * Builds and runs the read queries behind printed documents: per-intervention totals of equipment
 * and of harvests, and lists of average livestock, fodder and norm crops selected by id. Every
 * method follows the same path. It checks the filter, turns nullable filter values into local
 * defaults and gets a connection through DalHelper.GetConnectLocal. It then assembles the SQL text
 * by concatenation, with branches that must match the parameters added afterwards, appends the
 * caller's orderBy and executes. Each method returns the live SqlDataReader opened with
 * CommandBehavior.CloseConnection, so closing the reader also closes the connection. A
 * SqlException is recorded in businessResult through SqlDataExceptionHandler and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;


namespace Lanlavik.PV.Engine.DataAccess
{
	/// <DOCUSTOM name="type_description">
	/// Classe contenant les méthodes d'édition de document.
	/// </DOCUSTOM>
	public partial class DataAccessDalService
    {

        /// <summary>
        /// Returns one row per equipment name used on the intervention in filter.ActionId, with
        /// summed duration, summed worked surface and the smallest support order, optionally
        /// narrowed to one block number. Example: an equipment linked to two supports with
        /// durations 2 and 3 and worked surfaces 1.5 and 2 gives DUREE 5, SURF_TRAV 3.5, and
        /// NUM_ORDRE equal to the lower of the two support orders.
        /// </summary>
        public IDataReader LoadActionTotalEquipment(ActionTotalEquipmentFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Throws through ParameterHelper when filter is null, because every later step reads
            // filter members without a null test.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string commandText;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;

            // Stays Guid.Empty when the filter carries no action. That value is still sent as
            // @ActionId, so the query then looks for equipment links on Guid.Empty.
            Guid actionId = Guid.Empty;

            string blockNumber = string.Empty;
            
            
            // A result created here only gives the exception handler somewhere to record into; the
            // caller cannot see what it holds.
            if(businessResult == null)
                businessResult = new BusinessResult();

            if (filter.ActionId != null)
                actionId = filter.ActionId.Value;

            // A null block number is turned into an empty string, so a single emptiness test
            // drives both the SQL text and the parameter list.
            if (!string.IsNullOrEmpty(filter.BlockNumber))
                blockNumber = filter.BlockNumber;
            
            //ATTENTION METTRE LA CONNEXION DANS UN TRY CATCH SI ON A UN OUTPUT PARAMETER A RECUPERER
            connectLocal = DalHelper.GetConnectLocal(connect);

            // Only SqlException is caught. It can come from building the command or from executing
            // it.
            try
            {

                // The joins from ActionSupport are outer, but the WHERE clause below tests columns
                // of ActionSupport_Equipment. Only supports with an equipment link for the
                // requested action and domain therefore reach the aggregates. The inner join on
                // PV.Plot keeps only supports that have a plot row, and it is what lets the block
                // filter test PV.Plot.BlockNumber.
                commandText = @" SELECT
                                PV.Equipment.Name AS NOM,
                                SUM(PV.ActionSupport_Equipment.Duration) AS DUREE,
                                SUM(PV.ActionSupport.WorkedSurface) AS SURF_TRAV,
                                MIN(PV.ActionSupport_Equipment.SupportOrder) AS NUM_ORDRE
                            FROM
                                PV.ActionSupport
                                LEFT OUTER JOIN PV.ActionSupport_Equipment ON (PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId)
                                LEFT OUTER JOIN PV.Equipment ON (PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId)
                                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) ";
                commandText = commandText + @" WHERE
                                PV.ActionSupport_Equipment.DomainId = @DomainId
                                AND
                                PV.ActionSupport_Equipment.ActionId = @ActionId ";
                // With IsBlockNumberFilter false, no block condition is added and all blocks are
                // summed together. With it true, an empty block number selects plots whose
                // BlockNumber is NULL rather than matching an empty string.
                if (filter.IsBlockNumberFilter)
                {
                    if (!string.IsNullOrEmpty(blockNumber))
                        commandText = commandText + " AND PV.Plot.BlockNumber = @BlockNumber ";
                    else
                        commandText = commandText + " AND PV.Plot.BlockNumber IS NULL ";
                }
                // Grouping is on the name alone, so two equipment records sharing a name are
                // merged into one total row.
                commandText = commandText + @" GROUP BY
                                PV.Equipment.Name ";
                // orderBy is appended verbatim after GROUP BY. It must be empty or a complete
                // ORDER BY clause over grouped or aggregated columns such as NOM or NUM_ORDRE.
                commandText = commandText + orderBy;

                sqlCommand = connectLocal.CreateSqlCommand(commandText);
                // Clearing first means the collection holds exactly the parameters added below.
                sqlCommand.Parameters.Clear();

                //parametres obligatoire
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @DomainId and @ActionId are always added because the fixed WHERE clause always
                // references them.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                // Repeats the test used for the SQL text. @BlockNumber is sent only when the text
                // holds the equality test on it, and never for the IS NULL branch.
                if (filter.IsBlockNumberFilter && ! string.IsNullOrEmpty(blockNumber))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@BlockNumber", blockNumber, false));
                }

                //execution de la procedure
                sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

            }
            catch (SqlException sqlException)
            {

                // Analyze records the SQL error in businessResult. The bare throw then rethrows
                // the same exception with its original stack trace, so the caller both sees the
                // exception and finds the error recorded.
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }


            // Returned still open and positioned before the first row. Because it was opened with
            // CommandBehavior.CloseConnection, the caller must close or dispose it to release the
            // connection.
            return sqlDataReader;
        }


        /// <summary>
        /// Returns per-harvest totals for one intervention, optionally narrowed to one block
        /// number. The totals are summed movement quantities, the count of distinct movement codes,
        /// the count of distinct thirds and the summed worked surface. Each row also carries the
        /// unit symbol and conversion, plus descriptive columns of the harvest, its vegetal product
        /// and the action.
        /// </summary>
        public IDataReader LoadActionTotalHarvest(ActionTotalHarvestFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string commandText;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;

            // Guid.Empty when filter.ActionId is absent; it is still sent as @ActionId.
            Guid actionId = Guid.Empty;

            string blockNumber = string.Empty;


            if (businessResult == null)
                businessResult = new BusinessResult();

            if (filter.ActionId != null)
                actionId = filter.ActionId.Value;

            // Left empty when the filter has none, which later selects the BlockNumber IS NULL
            // branch if the block filter is on.
            if (!string.IsNullOrEmpty(filter.BlockNumber))
                blockNumber = filter.BlockNumber;

            //ATTENTION METTRE LA CONNEXION DANS UN TRY CATCH SI ON A UN OUTPUT PARAMETER A RECUPERER
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {

                // COUNT(DISTINCT ...) ignores NULL, so the CASE replaces a missing ThirdId with
                // one fixed value and all movements without a third count together as a single
                // distinct third. Example: movements with thirds A, A, NULL and NULL give
                // NB_TIERS_DIFF_MOUVEMENTS 2. UNITE takes the localized symbol built by
                // GetResourceString and falls back to PV.Unit.Symbol when that is NULL. The inner
                // join on PV.Action supplies DATE_DEBUT.
                commandText = @" SELECT
                                PV.Harvest.Name AS NOM,
                                SUM(PV.ActionSupport_HarvestMovement.Quantity) AS QUANTITE,
                                COUNT(DISTINCT PV.ActionSupport_HarvestMovement.Code) AS NB_MOUVEMENTS,
                                COUNT(DISTINCT case WHEN PV.ActionSupport_HarvestMovement.ThirdId IS NULL THEN '00000000-0000-0000-0000-000000000000' ELSE PV.ActionSupport_HarvestMovement.ThirdId END) AS NB_TIERS_DIFF_MOUVEMENTS,
                                SUM(PV.ActionSupport.WorkedSurface) AS SURF_TRAV,
                                ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS UNITE,
                                PV.Unit.Conversion AS CONVERSION,
                                MIN(PV.ActionSupport_Harvest.SupportOrder) AS NUM_ORDRE,
                                PV.Harvest.Id AS IDT_CULTURE,
                                PV.ActionSupport.ActionId AS IDT_INTERV,
                                PV.Harvest.HarvestKindId AS TYPE,
                                PV.Action.StartingDate AS DATE_DEBUT,
                                PV_System.VegetalProduct.Name        AS NOM_PRODUIT_VEGETAL
                            FROM
                                PV.ActionSupport
                                LEFT OUTER JOIN PV.ActionSupport_Harvest  ON (PV.ActionSupport_Harvest.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Harvest.SupportId = PV.ActionSupport.SupportId AND PV.ActionSupport_Harvest.ActionId = PV.ActionSupport.ActionId)
                                LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId)
                                LEFT OUTER JOIN PV.Harvest  ON (PV.Harvest.DomainId = PV.ActionSupport.DomainId AND PV.Harvest.Id = PV.ActionSupport_Harvest.HarvestId)
                                LEFT OUTER JOIN PV_System.VegetalProduct ON (PV_System.VegetalProduct.Id = PV.Harvest.VegetalProductId)
                                LEFT OUTER JOIN PV.Unit ON PV.ActionSupport_Harvest.UnitId = PV.Unit.Id
                                INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                INNER JOIN PV.Action on (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)";
                // Testing ActionSupport_Harvest columns here keeps only supports that have a
                // harvest line for this action and domain, even though that table is outer joined.
                commandText = commandText + @" WHERE
                                PV.ActionSupport_Harvest.DomainId = @DomainId
                                AND
                                PV.ActionSupport_Harvest.ActionId = @ActionId ";
                // Same block rule as for equipment: no condition when IsBlockNumberFilter is
                // false, equality on @BlockNumber when a number is given, and IS NULL otherwise.
                if (filter.IsBlockNumberFilter)
                {
                    if (!string.IsNullOrEmpty(blockNumber))
                        commandText = commandText + " AND PV.Plot.BlockNumber = @BlockNumber ";
                    else
                        commandText = commandText + " AND PV.Plot.BlockNumber IS NULL ";
                }
                // Every non-aggregated SELECT column must be listed here, including the unit
                // columns used by the UNITE expression, or the query fails to compile. Listing the
                // harvest id and the vegetal product name also keeps two harvests with the same
                // name on separate rows.
                commandText = commandText + @" GROUP BY
                                    PV.Harvest.Name,
                                    PV.Unit.SymbolResourceId,
                                    PV.Unit.Symbol,
                                    PV.Unit.Conversion,
                                    PV.Harvest.Id,
                                    PV.ActionSupport.ActionId,
                                    PV.Harvest.HarvestKindId,
                                    PV.Action.StartingDate,
                                    PV_System.VegetalProduct.Name ";
                // Appended verbatim after GROUP BY, so it must be empty or a full ORDER BY clause.
                commandText = commandText + orderBy;

                sqlCommand = connectLocal.CreateSqlCommand(commandText);
                sqlCommand.Parameters.Clear();

                //parametres obligatoire
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                // @BlockNumber is added only together with the text branch that references it.
                if (filter.IsBlockNumberFilter && !string.IsNullOrEmpty(blockNumber))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@BlockNumber", blockNumber, false));
                }

                //execution de la procedure
                sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

            }
            catch (SqlException sqlException)
            {

                // Records the error in businessResult, then rethrows it unchanged.
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }


            // The caller owns the open reader, and closing it closes the connection.
            return sqlDataReader;
        }

        /// <summary>
        /// Returns one row per average livestock record listed in filter.AverageLivestockIds. Each
        /// row holds the animal category, the matching national category, production and grazing
        /// figures, and two grazing summaries computed from PV.FortnightMeadowPresence in the same
        /// batch. The text is one batch of three statements: two table variables are declared and
        /// filled, then the final SELECT joins them.
        /// </summary>
        public IDataReader LoadAverageLivestock(global::PV.Engine.Entities.Printing.DalFilters.AverageLivestockPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {

            /// <DOCUSTOM name="LoadAverageLivestock">
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string commandText;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;

            // Left null when the filter carries no list. A null or empty list switches every
            // filter in the batch from IN over @AverageLivestockIds to an IS NULL test, and no
            // table parameter is sent.
            List<Guid> AverageLivestockIds = null;


            if (businessResult == null)
                businessResult = new BusinessResult();

            if (filter.AverageLivestockIds != null)
                AverageLivestockIds = filter.AverageLivestockIds;

            //ATTENTION METTRE LA CONNEXION DANS UN TRY CATCH SI ON A UN OUTPUT PARAMETER A RECUPERER
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {

                // Fills one row per livestock with the mean daily meadow duration over its
                // qualifying fortnights. The factor 15 cancels out: durations 8 and 4 give (8*15 +
                // 4*15) / (2*15.0) = 180 / 30 = 6. The 15.0 literal keeps the division from
                // becoming integer division before the value is stored as decimal(18,4).
                commandText = @"DECLARE @TableDailyDurationMeadowPresenceTemp TABLE 
                                (AverageLivestockId uniqueidentifier, DurationMeadowPresence decimal(18,4)) 
                                INSERT INTO @TableDailyDurationMeadowPresenceTemp (AverageLivestockId, DurationMeadowPresence) 
                                (SELECT
                                    AverageLivestockId,
                                    SUM(DailyDurationMeadowPresence * 15) / (COUNT(*) * 15.0)
                                FROM
                                    PV.FortnightMeadowPresence
                                WHERE
                                    DomainId = @DomainId ";
                // The IN clause reads the table-valued parameter @AverageLivestockIds, which is
                // added to the command only under this same condition.
                if (AverageLivestockIds != null && AverageLivestockIds.Count > 0)
                {
                    commandText = commandText + @"   AND
                                    AverageLivestockId IN (Select Id From @AverageLivestockIds) ";
                }
                else
                {
                    commandText = commandText + @"   AND
                                    AverageLivestockId IS NULL ";
                }
                // Only fortnights with a positive, non-null duration count. A livestock with none
                // gets no row here and later shows 0 through ISNULL in the final SELECT.
                commandText = commandText + @"       AND
                                    DailyDurationMeadowPresence > 0
                                    AND
                                    DailyDurationMeadowPresence IS NOT NULL
                                GROUP BY
                                    AverageLivestockId) ";

                // Second table: the number of qualifying fortnights times 15, so 3 fortnights give
                // 45. It repeats the domain, id and duration filters of the first table, so both
                // summaries describe the same fortnights. The column is declared as decimal
                // without precision, which SQL Server treats as decimal(18,0).
                commandText = commandText + @"DECLARE @TableDayByYearMeadowPresenceTemp TABLE 
                                (AverageLivestockId uniqueidentifier, DayByYearMeadowPresence decimal) 
                                INSERT INTO @TableDayByYearMeadowPresenceTemp (AverageLivestockId, DayByYearMeadowPresence) 
                                (SELECT
                                    AverageLivestockId,
                                    COUNT(*) * 15
                                FROM
                                    PV.FortnightMeadowPresence
                                WHERE
                                    DomainId = @DomainId ";
                if (AverageLivestockIds != null && AverageLivestockIds.Count > 0)
                {
                    commandText = commandText + @"   AND
                                    AverageLivestockId IN (Select Id From @AverageLivestockIds) ";
                }
                else
                {
                    commandText = commandText + @"   AND
                                    AverageLivestockId IS NULL ";
                }
                commandText = commandText + @"       AND
                                    DailyDurationMeadowPresence > 0
                                    AND
                                    DailyDurationMeadowPresence IS NOT NULL
                                GROUP BY
                                    AverageLivestockId) ";

                // UGB is the head count times the category's livestock unit, so 10 heads at 0.8
                // give 8. The national category is a second, outer-joined copy of
                // PV.AnimalCategory limited to @LanlavikDomainId, so categories without a national
                // link keep their row with NULL national columns. IDT_TRI_CATEGORIE maps the
                // listed national codes to fixed sort keys; any other code, or a NULL code, gets
                // 3, which falls between keys 2 and 4. CONSO_FOURRAGE_PERSO reports -1 when no
                // custom consumption is stored.
                commandText = commandText + @"SELECT
                                PV.AverageLivestock.Id                      as IDT_EFFECTIF,
                                " + SqlQueryService.GetResourceString("PV_System.AnimalCategoryKind.NameResourceId", "FAMILLE_ANIMAUX") + @" ,
                                PV.AnimalCategory.Name                      as CATEGORIE_ANIMAUX,
                                NationalAnimalCategory.Name                 as CATEGORIE_ANIMAUX_REFERENTIEL,
                                " + SqlQueryService.GetResourceString("PV_System.LivestockKind.NameResourceId", "TYPE_EFFECTIF") + @" ,
                                PV.AverageLivestock.Quantity                as NOMBRE_TETES,
                                PV.AverageLivestock.Quantity * PV.AnimalCategory.LivestockUnit as UGB,
                                PV.AverageLivestock.AttendanceTime          as TEMPS_DE_PRESENCE,
                                PV.AverageLivestock.BuildingPresence        as PRESENCE_EN_BATIMENT,
                                PV.AverageLivestock.MeadowPresence          as PRESENCE_EN_PATURAGE,
                                PV.AverageLivestock.N                       as PRODUCTION_ANNUEL_N,
                                PV.AverageLivestock.NManageable             as PRODUCTION_ANNUEL_N_MAITRISABLE,
                                PV.AverageLivestock.P                       as PRODUCTION_ANNUEL_P,
                                PV.AverageLivestock.K                       as PRODUCTION_ANNUEL_K,
                                NationalAnimalCategory.Code                 as CODE_CATEGORIE_ANIMAUX_REFERENTIEL,
                                (CASE NationalAnimalCategory.Code 
                                        WHEN 'VL' THEN 1
                                        WHEN 'AUTREVL' THEN 2
                                        WHEN 'BOVENGR' THEN 4
                                        WHEN 'BSTABLIBRE' THEN 5
                                        WHEN 'VSTABLIBRE' THEN 6
                                        WHEN 'PORC' THEN 7
                                        WHEN 'MILKGOAT' THEN 8
                                        WHEN 'MILKSHEEP' THEN 9
                                        ELSE 3
                                END)                                                        as IDT_TRI_CATEGORIE,
                                PV.AverageLivestock.MilkProduction                          as PROD_LAITIERE,
                                PV.AverageLivestock.TotalConcentrate                        as CONCENTRE_TOTAL,
                                PV.AverageLivestock.PotatoOrBeetFodder                      as AFFOURAGEMENT_PDT_BETT,
                                PV.AverageLivestock.FreeStall                       as AFFOURAGEMENT_LIBRE_SERVICE,
                                PV.AverageLivestock.CourseTime                              as NBRE_MOIS_PARCOURUS,
                                PV.AverageLivestock.AbsentUGB                               as ABSENCES_UGB,
                                PV.AverageLivestock.CourseTimeDay                           as NBRE_JOURS_PARCOURUS,
                                PV.AverageLivestock.MeadowPresenceDay                       as NBRE_JOURS_PATURAGE,
                                PV.AverageLivestock.MeadowPresenceHour                      as NBRE_HEURES_PAR_JOURS_PATURAGE,
                                PV.AverageLivestock.AverageDailyGain                        as GAIN_MOYEN_QUOTIDIEN,
                                PV.AverageLivestock.LiveWeight                              as POIDS_VIF,
                                ISNULL(TableDailyDurationMeadowPresenceTemp.DurationMeadowPresence, 0) as NBRE_HEURE_EXTERIEUR,
                                ISNULL(TableDayByYearMeadowPresenceTemp.DayByYearMeadowPresence, 0) as NBRE_JOUR_PAR_AND_EXTERIEUR,
                                PV_System.FertilizerProductionKind.Code                     as TYPE_PROD_ENGRAIS_FERME,
                                PV_System.FertilizerProductionKind.Id                       as IDT_TYPE_PROD_ENGRAIS_FERME,
                                NationalAnimalCategory.YearConsommation                     as CONSOMMATION_PAR_AN,
                                NationalAnimalCategory.N                                    as PRODUCTION_ANNUELLE_N_REFERENTIEL,
                                PV.AverageLivestock.AbsentDay                               as NBRE_JOURS_ABSENCE,
                                PV.AverageLivestock.CourseTimeNumber                        as NBRE_EN_PARCOURS,
                                PV.AverageLivestock.MeadowPresenceNumber                    as NBRE_EN_PATURE,
                                ISNULL(PV.AverageLivestock.CustomFodderConsumption, -1)     as CONSO_FOURRAGE_PERSO,
                                NationalAnimalCategory.AnimalCategoryKindId                 as CATEGORIE_ANIMAL_REFERENTIEL,
                                PV.AverageLivestock.SummeringDay                            as NBRE_JOURS_ESTIVAGE,
                                PV.AverageLivestock.SummeringNumber                         as NBRE_EN_ESTIVAGE,
                                PV.AverageLivestock.SummeringConcentrate                    as CONCENTRE_ESTIVAGE,
                                PV.AverageLivestock.GrassConsumption                        as CONSOMMATION_HERBE

                            FROM
                                PV.AverageLivestock
                                INNER JOIN PV.AnimalCategory ON PV.AnimalCategory.Id = PV.AverageLivestock.AnimalCategoryId
                                INNER JOIN PV_System.AnimalCategoryKind ON PV.AnimalCategory.AnimalCategoryKindId = PV_System.AnimalCategoryKind.Id
                                INNER JOIN PV_System.LivestockKind ON PV_System.LivestockKind.Id = PV.AnimalCategory.LivestockKindId
                                LEFT OUTER JOIN PV.AnimalCategory AS NationalAnimalCategory ON (PV.AnimalCategory.NationalId = NationalAnimalCategory.Id AND NationalAnimalCategory.DomainId = @LanlavikDomainId)
                                LEFT OUTER JOIN @TableDailyDurationMeadowPresenceTemp TableDailyDurationMeadowPresenceTemp ON (TableDailyDurationMeadowPresenceTemp.AverageLivestockId = PV.AverageLivestock.Id) 
                                LEFT OUTER JOIN @TableDayByYearMeadowPresenceTemp TableDayByYearMeadowPresenceTemp ON (TableDayByYearMeadowPresenceTemp.AverageLivestockId = PV.AverageLivestock.Id) 
                                LEFT OUTER JOIN PV_System.FertilizerProductionKind ON PV_System.FertilizerProductionKind.Id = PV.AverageLivestock.FertilizerProductionKindId ";
                // With ids, rows are limited to the caller's domain and the listed ids. Without
                // them, the WHERE clause tests Id IS NULL and carries no domain condition.
                if (AverageLivestockIds != null && AverageLivestockIds.Count > 0)
                {
                    commandText = commandText + " WHERE (PV.AverageLivestock.DomainId = @DomainId AND PV.AverageLivestock.Id IN (SELECT Id FROM @AverageLivestockIds)) ";
                }
                else
                {
                    commandText = commandText + " WHERE PV.AverageLivestock.Id IS NULL ";
                }
                // orderBy follows the WHERE clause directly and must be empty or a full ORDER BY
                // clause.
                commandText = commandText + orderBy;

                sqlCommand = connectLocal.CreateSqlCommand(commandText);
                sqlCommand.Parameters.Clear();

                //parametres obligatoire
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @DomainId is referenced by both table variable inserts whatever the branch, and
                // @LanlavikDomainId by the national category join, so both are always added.
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                
                // Same test that inserted the IN clauses. Without ids, the text names no
                // @AverageLivestockIds.
                if (AverageLivestockIds != null && AverageLivestockIds.Count > 0)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AverageLivestockIds", AverageLivestockIds));
                }

                //execution de la procedure
                sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

            }
            catch (SqlException sqlException)
            {

                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }


            // Returned open; the caller closes it, which also closes the connection.
            return sqlDataReader;
            /// </DOCUSTOM>
        }
        /// <DOCUSTOM name="LoadXxx_methodes">
        public IDataReader LoadFodder(global::PV.Engine.Entities.Printing.DalFilters.FodderPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            /// <DOCUSTOM name="LoadFodder">
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(filter, "filter");

            // Loads one row per fodder record listed in filter.FodderIds, with no aggregation.
            // Each row holds the kind name and code, quantity, dry matter, surface, N, P, standard
            // yield, fodder code and category.
            Connect connectLocal;
            string commandText;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;

            // Null when the filter has no list. A null or empty list makes the query test
            // PV.Fodder.Id IS NULL and skips the table parameter.
            List<Guid> fodderIds = null;


            if (businessResult == null)
                businessResult = new BusinessResult();

            if (filter.FodderIds != null)
                fodderIds = filter.FodderIds;

            //ATTENTION METTRE LA CONNEXION DANS UN TRY CATCH SI ON A UN OUTPUT PARAMETER A RECUPERER
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {

                // FodderCode is inner joined and limited to @LanlavikDomainId, so a fodder whose
                // code has no row in that domain is left out. FodderCategory is outer joined with
                // the same domain condition, so PLVH_TYPE_FOURRAGE is NULL when the kind has no
                // matching category.
                commandText = @"SELECT
                                PV.FodderKind.Name AS NOM,
                                PV.FodderKind.Code AS CODE,
                                PV.Fodder.Quantity AS QUANTITE,
                                PV.Fodder.DryMatter AS MATIERE_SECHE,
                                PV.Fodder.Surface AS SURFACE,
                                PV.Fodder.N AS N,
                                PV.Fodder.P AS P,
                                PV.Fodder.StandardYield AS RDT_STANDARD,
                                PV_System.FodderCode.Id AS IDT_TYPE,
                                " + SqlQueryService.GetResourceString("PV_System.FodderCode.NameResourceId", "TYPE") + @",
                                PV_System.FodderCategory.Code AS PLVH_TYPE_FOURRAGE
                            FROM
                                PV.Fodder
                                INNER JOIN PV.FodderKind ON PV.Fodder.FodderKindId = PV.FodderKind.Id 
                                INNER JOIN PV_System.FodderCode ON PV_System.FodderCode.Id = PV.Fodder.FodderCodeId AND PV_System.FodderCode.DomainId = @LanlavikDomainId
                                LEFT OUTER JOIN PV_System.FodderCategory ON PV.FodderKind.FodderCategoryId = PV_System.FodderCategory.Id AND PV_System.FodderCategory.DomainId = @LanlavikDomainId ";
                // The domain condition on PV.Fodder is written only in the branch that has ids.
                if (fodderIds != null && fodderIds.Count > 0)
                {
                    commandText = commandText + @" WHERE
                                        PV.Fodder.DomainId = @DomainId
                                        AND
                                        PV.Fodder.Id IN (SELECT Id FROM @FodderIds) ";
                }
                else
                {
                    commandText = commandText + " WHERE PV.Fodder.Id IS NULL ";
                }
                // orderBy follows the WHERE clause directly and must be empty or a full ORDER BY
                // clause.
                commandText = commandText + orderBy;

                sqlCommand = connectLocal.CreateSqlCommand(commandText);
                sqlCommand.Parameters.Clear();

                //parametres obligatoire
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @LanlavikDomainId is needed in both branches because the FodderCode and
                // FodderCategory joins use it.
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                // Same test as the one that wrote the IN clause, so @FodderIds is sent only when
                // the text references it.
                if (fodderIds != null && fodderIds.Count > 0)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FodderIds", fodderIds));
                }

                //execution de la procedure
                sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

            }
            catch (SqlException sqlException)
            {

                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }


            return sqlDataReader;
            /// </DOCUSTOM>
        }

        public IDataReader LoadNormCrop(global::PV.Engine.Entities.Printing.DalFilters.NormCropPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            /// <DOCUSTOM name="LoadNormCrop">
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(filter, "filter");

            Connect connectLocal;
            string commandText;
            SqlCommand sqlCommand;
            SqlDataReader sqlDataReader;

            // A null or empty list switches the condition after the trailing AND to Id IS NULL and
            // skips @NormCropIds.
            List<Guid> normCropIds = null;


            if (businessResult == null)
                businessResult = new BusinessResult();

            if (filter.NormCropIds != null)
                normCropIds = filter.NormCropIds;

            //ATTENTION METTRE LA CONNEXION DANS UN TRY CATCH SI ON A UN OUTPUT PARAMETER A RECUPERER
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {

                // The fixed text ends with AND, so one of the two branches below must always be
                // appended to complete the WHERE clause.
                commandText = @"SELECT
                                PV.NormCrop.Id AS ID_UNIQUE,
                                PV.NormCrop.Name AS NOM,
                                PV.NormCrop.NormCropKindId AS ID_CATEGORIE,
                                PV.NormCrop.StandardYield AS RDT_STD,
                                PV.NormCrop.N AS N,
                                PV.NormCrop.P AS P,
                                PV.NormCrop.K AS K,
                                PV.NormCrop.Mg AS MG,
                                PV.NormCrop.Code AS CODE,
                                PV.NormCrop.NType AS NTYPE,
                                PV.NormCrop.PType AS PTYPE,
                                " + SqlQueryService.GetResourceString("PV_System.NormCropKind.NameResourceId", "CATEGORIE") + @"
                            FROM
                                PV.NormCrop
                                INNER JOIN PV_System.NormCropKind ON PV_System.NormCropKind.Id = PV.NormCrop.NormCropKindId 
                            WHERE
                                PV.NormCrop.DomainId = @LanlavikDomainId
                                AND ";
                // With ids, the IN subquery reads the table-valued parameter added under the same
                // test further down.
                if (normCropIds != null && normCropIds.Count > 0)
                {
                    commandText = commandText + " PV.NormCrop.Id IN (SELECT Id FROM @NormCropIds) ";
                }
                else
                {
                    commandText = commandText + " PV.NormCrop.Id IS NULL ";
                }
                // Appended straight after the WHERE condition; must be empty or a full ORDER BY
                // clause.
                commandText = commandText + orderBy;

                sqlCommand = connectLocal.CreateSqlCommand(commandText);
                sqlCommand.Parameters.Clear();

                //parametres obligatoire
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @LanlavikDomainId is referenced by the WHERE clause in both branches.
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                if (normCropIds != null && normCropIds.Count > 0)
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@NormCropIds", normCropIds));
                }

                //execution de la procedure
                sqlDataReader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);

            }
            catch (SqlException sqlException)
            {

                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }


            // Returned open; the caller closes it, which closes the connection.
            return sqlDataReader;
            /// </DOCUSTOM>
        }
    }
}
