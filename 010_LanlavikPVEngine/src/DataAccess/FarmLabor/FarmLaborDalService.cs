/*
 * Loads farm labor records as a data reader for listing and printing, together with optional
 * per-person activity counts. LoadFarmLabor validates the filter and binds every SQL parameter.
 * GetRequestForLoadFarmLabor builds one T-SQL batch from the same filter. The batch fills
 * temporary tables with pre-aggregated supply and farm statistics, runs the final SELECT, then
 * drops the tables. The two methods must stay in step: each parameter or temporary table the SQL
 * refers to is added only under the same condition that emits the reference.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess.FarmLabor
{
    /// <summary>
    /// Holds no state, so each call builds its own command and SQL text.
    /// </summary>
    public class FarmLaborDalService
    {
        #region Chargement

        /// <summary>
        /// Charge un IDataReader de la main d'oeuvre.
        /// </summary>
        public IDataReader LoadFarmLabor(FarmLaborFilter filter, string orderBy, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Rejects a null filter before anything else, because both the parameter binding and
            // the SQL builder read its properties unconditionally.
            ParameterHelper.CheckNullParameter(filter, "filter");

            // A null businessResult is replaced by a local one, so the catch block always has a
            // target to analyze into.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            List<Guid> farmLaborIds = null;
            // A null or empty list both end up meaning "no ids" further down, since every later
            // use checks Any().
            if (filter.FarmLaborIds != null)
            {
                farmLaborIds = filter.FarmLaborIds;
            }

            Progiciel.Data.Connect connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // The SQL text is generated first, and the parameters are then bound to the
                // command it creates.
                SqlCommand command = connectLocal.CreateSqlCommand(GetRequestForLoadFarmLabor(filter, farmLaborIds, orderBy));
                command.Parameters.Clear();
                // @DomainId is bound on every call because every block of the batch filters on it.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // The table-valued @FarmLaborIds parameter exists only when the builder also
                // emitted the INSERT that reads it. Both use the same non-empty test.
                if (farmLaborIds != null && farmLaborIds.Any())
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborIds", farmLaborIds));
                }

                // The date parameters follow the same rule as dateCondition: each is added only
                // when its filter value has a value, matching the SQL fragment that references it.
                if (filter.StartingDate.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
                }

                if (filter.EndingDate.HasValue)
                {
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
                }

                // Paramètres pour les catégories et types des fournitures
                command.Parameters.Add(SqlQueryService.CreateIntParameter(
                    "@PhytoCategoryId",
                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Supply.SupplyCategories.Phyto), CultureInfo.InvariantCulture)));
                // Each enum is mapped to its string value and parsed as an invariant integer, so
                // it compares with the integer id columns in PV_System tables regardless of thread
                // culture.
                command.Parameters.Add(SqlQueryService.CreateIntParameter(
                    "@FertiCategoryId",
                    Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Supply.SupplyCategories.Ferti), CultureInfo.InvariantCulture)));
                command.Parameters.Add(SqlQueryService.CreateIntParameter(
                    "@FuelSupplyKindId",
                    Convert.ToInt32(EnumHelperPV.StringValueOf(SupplyKinds.Fuel), CultureInfo.InvariantCulture)));

                // Statuts des actions
                command.Parameters.Add(SqlQueryService.CreateIntParameter(
                    "@ActionRealizedId",
                    Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Realized), CultureInfo.InvariantCulture)));
                // Both status ids are bound even when actionStatusCondition uses only one or
                // neither; unused parameters are harmless in the batch.
                command.Parameters.Add(SqlQueryService.CreateIntParameter(
                    "@ActionPlannedId",
                    Convert.ToInt32(EnumHelperPV.StringValueOf(ActionStatuses.Planned), CultureInfo.InvariantCulture)));

                // Types de main d'oeuvre
                command.Parameters.Add(SqlQueryService.CreateStringParameter(
                    "@Farmer",
                    ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm.Farmer"), false));
                // These localized labels are returned by the CASE on FarmLaborKindId, so the TYPE
                // column is already translated when read.
                command.Parameters.Add(SqlQueryService.CreateStringParameter(
                    "@Permanent",
                    ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm.Permanent"), false));
                command.Parameters.Add(SqlQueryService.CreateStringParameter(
                    "@Casual",
                    ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm.Casual"), false));
                command.Parameters.Add(SqlQueryService.CreateStringParameter(
                    "@Other",
                    ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm.Other"), false));
                // Fallback label for any FarmLaborKindId outside 1, 2, 4 and 8.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Empty", string.Empty, false));

                // With CloseConnection, the connection is closed when the caller closes or
                // disposes the returned reader, so the caller owns that cleanup.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // Records the SQL error into businessResult, then rethrows it with its original
                // stack.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Returns the whole batch as one string. Its shape depends on the status flags, the dates,
        /// whether ids were given, and which output fields UsedFields requests.
        /// </summary>
        private static string GetRequestForLoadFarmLabor(FarmLaborFilter filter, List<Guid> farmLaborIds, string orderBy)
        {
            StringBuilder sql = new StringBuilder();

            // Construction des conditions WHERE
            string actionStatusCondition = "";
            // Flag pairs: 1/0 keeps planned actions, 0/1 realized, 1/1 either. Any other
            // combination, such as 0/0, adds no status filter.
            if (filter.IsPlannedAction == 1 && filter.IsRealizedAction == 0)
            {
                actionStatusCondition = " AND A.ActionStatusId = @ActionPlannedId ";
            }
            else if (filter.IsPlannedAction == 0 && filter.IsRealizedAction == 1)
            {
                actionStatusCondition = " AND A.ActionStatusId = @ActionRealizedId ";
            }
            else if (filter.IsPlannedAction == 1 && filter.IsRealizedAction == 1)
            {
                actionStatusCondition = " AND (A.ActionStatusId = @ActionPlannedId OR A.ActionStatusId = @ActionRealizedId)";
            }

            // Dates are compared on their date part only. An action from 10:00 on the 5th passes a
            // start filter of the 5th, and it must end on or before the ending day.
            string dateCondition = "";
            if (filter.StartingDate.HasValue)
            {
                dateCondition += " AND CAST(A.StartingDate AS DATE) >= CAST(@StartingDate AS DATE) ";
            }
            if (filter.EndingDate.HasValue)
            {
                dateCondition += " AND CAST(A.EndingDate AS DATE) <= CAST(@EndingDate AS DATE) ";
            }

            // This fragment goes into both aggregation queries. With no ids, it restricts them to
            // actions whose ThirdId is NULL.
            string thirdCondition = "";
            if (farmLaborIds != null && farmLaborIds.Any())
            {
                thirdCondition += " AND AST.ThirdId IN (SELECT Id FROM #FarmLaborIds) ";
            }
            else
            {
                thirdCondition += " AND AST.ThirdId IS NULL ";
            }

            // Création de table temporaire pour les IDs
            if (farmLaborIds != null && farmLaborIds.Any())
            {
                // The id list is copied into a temp table with a primary key, so a duplicated Guid
                // in the list fails the insert and raises a SqlException. DROP IF EXISTS lets the
                // batch run again on a connection where the table already exists.
                sql.Append(@"
DROP TABLE IF EXISTS #FarmLaborIds;
CREATE TABLE #FarmLaborIds (Id uniqueidentifier PRIMARY KEY);
INSERT INTO #FarmLaborIds SELECT Id FROM @FarmLaborIds;

");
            }

            // Table temporaire avec TOUTES les stats pré-agrégées
            sql.Append(@"
-- ============================================================
-- TABLE TEMPORAIRE avec INDEX CRÉÉ AVANT
-- ============================================================
DROP TABLE IF EXISTS #FarmLaborStats;
CREATE TABLE #FarmLaborStats (
    FarmLaborId uniqueidentifier,
    CountActionFarm int,
    FarmName nvarchar(200),
    CountActionPhyto int,
    CountActionFerti int,
    CountActionFuel int,
    PRIMARY KEY CLUSTERED (FarmLaborId)
);

-- Index créé AVANT insertion
CREATE NONCLUSTERED INDEX IX_Stats_FarmLaborId ON #FarmLaborStats(FarmLaborId);
DROP TABLE IF EXISTS #SupplyAggregated;
CREATE TABLE #SupplyAggregated (
    ThirdId uniqueidentifier, 
    CountPhyto int, 
    CountFerti int, 
    CountFuel int
);

");

            // Pré-agrégation des fournitures par Third
            bool needSupplyStats = filter.UsedFields == null ||
                                   filter.UsedFields.Contains("MAIN_DOEUVRE_INTERV_PHYTO_AVEC_PARAM") ||
                                   filter.UsedFields.Contains("MAIN_DOEUVRE_INTERV_FERTI_AVEC_PARAM") ||
                                   filter.UsedFields.Contains("MAIN_DOEUVRE_INTERV_CARBURANTS_AVEC_PARAM");

            // A null UsedFields counts as "all fields requested". Otherwise the supply aggregation
            // runs only if one of its three output columns is used. #SupplyAggregated is created
            // empty regardless, so the later LEFT JOIN always resolves.
            if (needSupplyStats)
            {
                // Counts action-supply rows, not distinct actions, per third. One action with two
                // phyto supplies and one fuel supply gives CountPhyto 2, CountFerti 0, CountFuel
                // 1. Phyto and ferti are matched by supply category, fuel by supply kind.
                sql.Append(@"
INSERT INTO #SupplyAggregated (ThirdId, CountPhyto, CountFerti, CountFuel)
SELECT 
    AST.ThirdId,
    SUM(CASE WHEN SK.SupplyCategoryId = @PhytoCategoryId THEN 1 ELSE 0 END) AS CountPhyto,
    SUM(CASE WHEN SK.SupplyCategoryId = @FertiCategoryId THEN 1 ELSE 0 END) AS CountFerti,
    SUM(CASE WHEN S.SupplyKindId = @FuelSupplyKindId THEN 1 ELSE 0 END) AS CountFuel
FROM PV.Action AS A 
INNER JOIN PV.ActionSupport_Third AS AST 
    ON A.DomainId = AST.DomainId AND A.Id = AST.ActionId
INNER JOIN PV.ActionSupport_Supply AS ASS 
    ON A.DomainId = ASS.DomainId AND A.Id = ASS.ActionId
INNER JOIN PV.Supply AS S  
    ON ASS.DomainId = S.DomainId AND ASS.SupplyId = S.Id
INNER JOIN PV_System.SupplyKind AS SK  
    ON S.SupplyKindId = SK.Id
WHERE 
    A.DomainId = @DomainId
");
                // Appended in this order directly after the WHERE clause, because each fragment
                // starts with AND.
                sql.Append(thirdCondition);
                sql.Append(actionStatusCondition);
                sql.Append(dateCondition);
                // OPTION (HASH JOIN) forces hash joins for every join of this INSERT. The trailing
                // semicolon also terminates the statement before the later WITH.
                sql.Append(@"
GROUP BY AST.ThirdId
OPTION (HASH JOIN);

");
            }

            // Pré-agrégation des stats d'exploitation
            bool needFarmStats = filter.UsedFields == null ||
                                 filter.UsedFields.Contains("MAIN_DOEUVRE_NB_EXPLOIT_INTERV") ||
                                 filter.UsedFields.Contains("MAIN_DOEUVRE_NOM_EXPLOIT_INTERV");

            // The farm block also runs when only supply stats are needed, because its second
            // INSERT is what moves #SupplyAggregated rows into #FarmLaborStats.
            if (needFarmStats || needSupplyStats)
            {
                // Première partie: stats d'exploitation
                sql.Append(@"
WITH FarmDistinct AS (
    SELECT DISTINCT
        AST.ThirdId,
        P.FarmId
    FROM PV.Action AS A 
    INNER JOIN PV.ActionSupport_Third AS AST 
        ON A.DomainId = AST.DomainId AND A.Id = AST.ActionId
    INNER JOIN PV.Plot AS P 
        ON P.DomainId = AST.DomainId AND P.SupportId = AST.SupportId
    WHERE 
        A.DomainId = @DomainId
");
                // Same filters as the supply query, so both statistics cover the same set of
                // actions.
                sql.Append(thirdCondition);
                sql.Append(actionStatusCondition);
                sql.Append(dateCondition);
                // FarmDistinct holds one row per (third, farm) pair, so COUNT(*) counts distinct
                // farms. A person active on plots of two farms gets 2, and MAX keeps the
                // alphabetically last farm name. #SupplyAggregated has one row per ThirdId, so
                // grouping also on its counts still yields one row per person, and the primary key
                // holds. The second INSERT adds people who have supply counts but no plot-linked
                // farm, with NULL farm columns. NOT EXISTS keeps it from duplicating a key.
                sql.Append(@"
)
INSERT INTO #FarmLaborStats (FarmLaborId, CountActionFarm, FarmName, CountActionPhyto, CountActionFerti, CountActionFuel)
SELECT 
    FD.ThirdId AS FarmLaborId,
    COUNT(*) AS CountActionFarm,
    MAX(Farm.Name) AS FarmName,
    ISNULL(SA.CountPhyto, 0) AS CountActionPhyto,
    ISNULL(SA.CountFerti, 0) AS CountActionFerti,
    ISNULL(SA.CountFuel, 0) AS CountActionFuel
FROM FarmDistinct FD
INNER JOIN PV.Third AS Farm 
    ON FD.FarmId = Farm.Id AND Farm.DomainId = @DomainId
LEFT JOIN #SupplyAggregated SA
    ON FD.ThirdId = SA.ThirdId
GROUP BY FD.ThirdId, SA.CountPhyto, SA.CountFerti, SA.CountFuel;

INSERT INTO #FarmLaborStats (FarmLaborId, CountActionFarm, FarmName, CountActionPhyto, CountActionFerti, CountActionFuel)
SELECT 
    SA.ThirdId AS FarmLaborId,
    NULL AS CountActionFarm,
    NULL AS FarmName,
    ISNULL(SA.CountPhyto, 0) AS CountActionPhyto,
    ISNULL(SA.CountFerti, 0) AS CountActionFerti,
    ISNULL(SA.CountFuel, 0) AS CountActionFuel
FROM #SupplyAggregated SA
WHERE SA.ThirdId IS NOT NULL
    AND NOT EXISTS (SELECT 1 FROM #FarmLaborStats FLS WHERE FLS.FarmLaborId = SA.ThirdId);

");
            }

            // Requête principale avec jointure à la table temporaire
            sql.Append(@"
-- ============================================================
-- REQUÊTE FINALE
-- ============================================================
SELECT
    FL.FarmLaborId AS ID,
    FL.StartingDate AS DATE_DEBUT,
    FL.EndingDate AS DATE_FIN,
    FL.FarmLaborOrder AS NUM_ORDRE,
    FL.ROPONumber AS NUM_ROPO,
    FL.ExpirationDate AS DATE_FIN_VALIDITE,
    FL.Identification AS NUM_INSEE,
    FL.IsVisible AS VISIBLE,
    FL.DeliveryDate AS DATE_DELIVRANCE,
    FL.DeliveryName AS NOM_DELIVRANCE,
    T.Name AS NOM,
    T.FirstName AS PRENOM,
    T.Address AS ADRESSE,
    T.PostalCode AS CODE_POSTAL,
    T.EmailAddress AS EMAIL,
    T.Fax AS FAX,
    T.Telephone AS TELEPHONE,
    T.MobilePhone AS TELEPHONE_PORTABLE,
    T.Region AS REGION,
    T.Comment AS COMMENTAIRE,
    C.Name AS COMMUNE,
    C.Code AS COMMUNE_NUM_INSEE,
    FG.Name AS NOM_GROUPE_EXPLOITATION,
    FG.Id AS IDT_GROUPE_EXPLOITATION,
    CASE FL.FarmLaborKindId 
        WHEN 1 THEN @Farmer
        WHEN 2 THEN @Permanent
        WHEN 4 THEN @Casual
        WHEN 8 THEN @Other
        ELSE @Empty
    END AS TYPE,
    T.NationalIdentification AS NUM_SIRET,
");
            // The text before this ends with a comma, and every later select item begins with one.
            // The generated expression, aliased DEPARTEMENT from location L, must therefore be a
            // single item with no leading or trailing comma.
            sql.Append(SqlQueryService.GetResourceString("L.NameResourceId", "DEPARTEMENT"));

            // Stats fournitures (seulement si nécessaire)
            if (needSupplyStats)
            {
                // Column aliases match the UsedFields codes that trigger them. The reader exposes
                // them only when requested, and a missing Stats row reads as NULL, not 0.
                sql.Append(@",
    Stats.CountActionPhyto AS MAIN_DOEUVRE_INTERV_PHYTO_AVEC_PARAM,
    Stats.CountActionFerti AS MAIN_DOEUVRE_INTERV_FERTI_AVEC_PARAM,
    Stats.CountActionFuel AS MAIN_DOEUVRE_INTERV_CARBURANTS_AVEC_PARAM");
            }

            // Stats exploitation (seulement si nécessaire)
            if (needFarmStats)
            {
                // When only farm stats are requested, #SupplyAggregated stays empty, so the supply
                // counts in Stats are 0 and are not selected.
                sql.Append(@",
    Stats.CountActionFarm AS MAIN_DOEUVRE_NB_EXPLOIT_INTERV,
    Stats.FarmName AS MAIN_DOEUVRE_NOM_EXPLOIT_INTERV");
            }

            // The inner joins drop any farm labor without a matching third, farm group or system
            // kind row. City and location are optional.
            sql.Append(@"
FROM PV.FarmLabor AS FL
INNER JOIN PV.Third AS T 
    ON T.Id = FL.FarmLaborId AND T.DomainId = FL.DomainId
INNER JOIN PV.FarmGroup AS FG 
    ON FG.DomainId = FL.DomainId AND FG.Id = FL.FarmGroupId
INNER JOIN PV_System.FarmLaborKind AS FLK 
    ON FLK.Id = FL.FarmLaborKindId
LEFT JOIN PV.City AS C 
    ON T.DomainId = C.DomainId AND T.CityId = C.Id
LEFT JOIN PV.Location AS L 
    ON L.Id = T.RegionLevel2LocationId
");

            // Jointure à la table temporaire
            if (needSupplyStats || needFarmStats)
            {
                // The join is emitted under the same condition as the Stats column references, so
                // the final SELECT never names a missing alias.
                sql.Append(@"LEFT JOIN #FarmLaborStats AS Stats 
    ON Stats.FarmLaborId = FL.FarmLaborId
");
            }

            // Every table filter relies on @DomainId, which LoadFarmLabor always binds.
            sql.Append(@"WHERE FL.DomainId = @DomainId
");

            // With ids, the rows are limited to the listed people. Without ids, the filter
            // requires FarmLaborId IS NULL.
            if (farmLaborIds != null && farmLaborIds.Any())
            {
                sql.Append(@"    AND FL.FarmLaborId IN (SELECT Id FROM #FarmLaborIds)
");
            }
            else
            {
                // This branch matches the "ThirdId IS NULL" choice made for the aggregation
                // queries.
                sql.Append(@"    AND FL.FarmLaborId IS NULL
");
            }

            // orderBy is inserted verbatim after the WHERE clause, so it must be empty or a
            // complete ORDER BY clause using names valid here.
            sql.Append(orderBy);

            // The drops run after the final SELECT in the same batch, leaving no temporary tables
            // on a pooled connection.
            sql.Append(@"

-- Nettoyage
DROP TABLE IF EXISTS #FarmLaborStats;
DROP TABLE IF EXISTS #SupplyAggregated;
DROP TABLE IF EXISTS #FarmLaborIds;
");

            return sql.ToString();
        }

        #endregion
    }
}
