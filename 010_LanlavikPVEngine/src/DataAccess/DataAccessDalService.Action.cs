/*
 * Builds and runs one SQL Server batch that returns one row per requested action: the action's own
 * columns plus optional computed groups such as dose counts, labor and equipment costs, worked
 * surface, weather, operation and validation details. Each optional group is switched on by
 * filter.UsedFields, and a null list turns on every group. An enabled group can touch several
 * places in the batch: a temp-table step before the SELECT, its select columns, its joins after
 * FROM and its GROUP BY columns, and some groups also bind a command parameter. LoadAction appends
 * these in that order, adds the sort clause rebuilt by BuildOrderByClause and QuoteIdentifier,
 * binds the parameters and returns an open reader. The action id list decides both the SQL text
 * and whether @ActionIds is bound, so the two must stay in step.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using ServiceContext = Lanlavik.Progiciel.ServiceModel.ServiceContext;

#endregion

/// <summary>
/// The namespace in which are defined all data access interfaces and implementations associated to database tables.
/// </summary>
namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Data access class
    /// </summary>
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Loads actions from a specific filter
        /// </summary>
        /// <param name="filter">filter to load</param>
        /// <param name="orderBy">indicator of the order by</param>
        /// <param name="connect">Connect parameter</param>
        /// <param name="businessResult">the error management</param>
        /// <returns>The actions</returns>
        public IDataReader LoadAction(ActionPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // The filter is checked before anything reads it, and every later step dereferences it
            // without further null checks.
            ParameterHelper.CheckNullParameter(filter, "filter");
            // The batch text is built by appending to this string in a fixed order: temp-table
            // steps, SELECT list, FROM and joins, WHERE, GROUP BY, then ORDER BY.
            string query = String.Empty;
            // When UsedFields is null, every optional group is emitted anyway, so no sort names
            // need adding.
            if ((filter.UsedFields != null) && !String.IsNullOrEmpty(orderBy))
            {
                // The sort columns are added to UsedFields so their columns are also selected.
                // SELECT DISTINCT only accepts ORDER BY items that appear in the select list.
                filter.UsedFields.AddRange(GetOrderByFieldNames(orderBy));
            }

            // A missing businessResult is replaced by a local one so the equipment loader and the
            // SQL error handler below always have a target. In that case, whatever they record is
            // never seen by the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Null and empty id lists are treated alike. Both send every id predicate to its IS
            // NULL branch and leave @ActionIds unbound.
            var actionIds = filter.ActionIds;
            // A missing ETA id becomes Guid.Empty, which keeps etaId non-null so the .Value read
            // when binding @ETAId cannot throw.
            Guid? etaId = filter.ETAId ?? Guid.Empty;
            // Each enum choice is turned into the integer text attached to its value and parsed
            // with the invariant culture. These integers are only echoed back as constant columns
            // on every row. A text that is not an integer throws FormatException here, outside the
            // try block, so it never reaches the SQL error handler.
            var supplyProviderId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.SupplyProvider), CultureInfo.InvariantCulture);
            var supplyTakePlaceId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.SupplyTakePlace), CultureInfo.InvariantCulture);
            var fillingPlaceId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.FillingPlace), CultureInfo.InvariantCulture);
            var usingAntiDriftNozzlesId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.UsingAntiDriftNozzles), CultureInfo.InvariantCulture);
            var pulveRinsingPlaceId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.PulveRinsingPlace), CultureInfo.InvariantCulture);
            var evppDestinationId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.EVPPDestination), CultureInfo.InvariantCulture);
            var goodProgressWorkId = Convert.ToInt32(EnumHelperPV.StringValueOf(filter.GoodProgressWork), CultureInfo.InvariantCulture);
            var decisionMakerId = filter.DecisionMakerId;

            // A missing decision maker is replaced by Guid.Empty before it is bound as
            // @DecisionMakerId.
            if (decisionMakerId == null)
            {
                decisionMakerId = Guid.Empty;
            }

            // The command is built on this connection and run with
            // CommandBehavior.CloseConnection, so the connection is closed when the returned
            // reader is closed, not in this method.
            var connectLocal = DalHelper.GetConnectLocal(connect);

            // Parameter for the table valued (equipmentPrices)
            var equipmentPriceTableMetadata = EquipmentPriceDataRecord.CreateMetaData();
            // The record list starts empty and is filled only in the equipment-cost step. When it
            // is still empty at binding time, null is sent instead.
            var equipmentPriceSqlDataRecords = EquipmentPriceDataRecord.CreateSqlDataRecord();

            // Both stay null unless a weather field is requested. A non-null language later
            // decides whether the two wind-direction parameters used by PV.GetWindDirection in the
            // SELECT are bound.
            string windDirectionLanguage = null;
            string windDirectionCountry = null;

            // Only SqlException is caught. Any other exception, from the price loader or the
            // unit-system lookup, leaves without passing through the handler.
            try
            {
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NBRE_DOSE_DIFFERENTE"))
                {
                    // The batch opens by rebuilding, per intervention, how many distinct doses
                    // were applied. Each supply's rate is computed over all parcels of the action,
                    // then each parcel's own rate is compared to it. For example, 10 and 20 units
                    // of one supply on two parcels of 5 surface units each give a global rate of
                    // 30 / 10 = 3. Quantities are divided by the supply unit conversion and
                    // surfaces by the plot surface unit conversion. That unit comes from the
                    // current domain's setting and falls back to the @LanlavikDomainId setting when
                    // the domain has none.
                    query = "/****** Reproduction de l'algo de ActionRule.ActionProdFactIsDetail() ******/" + Environment.NewLine +

                        "/* Calcul des doses globales (sur l'ensemble des parcelles de chaque intervention) pour chaque appro */" + Environment.NewLine +
                        "DECLARE @GlobalSupplyRates TABLE(" + Environment.NewLine +
                        "    ActionId uniqueidentifier," + Environment.NewLine +
                        "    SupplyId uniqueidentifier," + Environment.NewLine +
                        "    Rate decimal(18,7)" + Environment.NewLine +
                        ");" + Environment.NewLine +

                        "INSERT INTO @GlobalSupplyRates(ActionId, SupplyId, Rate)" + Environment.NewLine +
                        "SELECT" + Environment.NewLine +
                        "    PV.ActionSupport_Supply.ActionId," + Environment.NewLine +
                        "    PV.ActionSupport_Supply.SupplyId," + Environment.NewLine +
                        "    SUM(PV.ActionSupport_Supply.Quantity / PV.Unit.Conversion) / SUM(PV.ActionSupport.WorkedSurface / ISNULL(Unit_2.Conversion,Unit_1.Conversion)) AS Rate" + Environment.NewLine +
                        "FROM" + Environment.NewLine +
                        "    PV.ActionSupport" + Environment.NewLine +
                        "    INNER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId)" + Environment.NewLine +
                        "    INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)" + Environment.NewLine +
                        "    INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId" + Environment.NewLine +
                        "    INNER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_1 ON UnitPlotKind_1.UnitPlotKindId = 1 AND UnitPlotKind_1.DomainId = @LanlavikDomainId" + Environment.NewLine +
                        "    INNER JOIN PV.Unit AS Unit_1 ON Unit_1.Id = UnitPlotKind_1.UnitId" + Environment.NewLine +
                        "    LEFT OUTER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_2 ON UnitPlotKind_2.UnitPlotKindId = 1 AND UnitPlotKind_2.DomainId = @DomainId" + Environment.NewLine +
                        "    LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = UnitPlotKind_2.UnitId" + Environment.NewLine +
                        "WHERE ";

                    // This predicate, and every later one on action ids, must follow the same test
                    // that decides whether @ActionIds is bound, because that parameter exists only
                    // when the list has items. With no ids, the IS NULL branch keeps the batch
                    // valid while matching only rows with a null action id.
                    if ((actionIds != null) && (actionIds.Count > 0))
                    {
                        query += " PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " PV.ActionSupport.ActionId IS NULL ";
                    }

                    // Each parcel-supply row whose rate lies outside the global rate ±0.0001
                    // counts 1, and 1 is added per action. In the example above, the parcels give
                    // 10 / 5 = 2 and 20 / 5 = 4 against a global 3, so both count and NbrDiffDose
                    // = 2 + 1 = 3. If every parcel matches the global rate, the result is 1.
                    query += " " + Environment.NewLine +
                        "GROUP BY" + Environment.NewLine +
                        "    PV.ActionSupport_Supply.ActionId," + Environment.NewLine +
                        "    PV.ActionSupport_Supply.SupplyId;" + Environment.NewLine +

                        Environment.NewLine +

                        "/* Comparaison des doses sur chaque parcelle aux doses globales avec une tolérence de précision */" + Environment.NewLine +
                        "DECLARE @TableActionTemp TABLE (ActionId uniqueidentifier, NbrDiffDose int);" + Environment.NewLine +
                        "DECLARE @Precision decimal(18,7) = 0.0001;" + Environment.NewLine +

                        "INSERT INTO @TableActionTemp (ActionId, NbrDiffDose) " + Environment.NewLine +
                        "    (SELECT " + Environment.NewLine +
                        "        ActionSupport_Supply.ActionId as ActionId," + Environment.NewLine +
                        "        SUM(" + Environment.NewLine +
                        "            CASE WHEN (PV.ActionSupport_Supply.Quantity / PV.Unit.Conversion) / (PV.ActionSupport.WorkedSurface / ISNULL(Unit_2.Conversion,Unit_1.Conversion)) NOT BETWEEN gsr.Rate - @Precision AND gsr.Rate + @Precision" + Environment.NewLine +
                        "                THEN 1 ELSE 0 END" + Environment.NewLine +
                        "           ) + 1" + Environment.NewLine +
                        "    FROM" + Environment.NewLine +
                        "        PV.ActionSupport" + Environment.NewLine +
                        "        INNER JOIN PV.ActionSupport_Supply ON PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId" + Environment.NewLine +
                        "        INNER JOIN @GlobalSupplyRates AS gsr ON gsr.ActionId = PV.ActionSupport_Supply.ActionId AND gsr.SupplyId = PV.ActionSupport_Supply.SupplyId" + Environment.NewLine +
                        "        INNER JOIN PV.Supply ON PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId" + Environment.NewLine +
                        "        INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId" + Environment.NewLine +
                        "        INNER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_1 ON UnitPlotKind_1.UnitPlotKindId = 1 AND UnitPlotKind_1.DomainId = @LanlavikDomainId" + Environment.NewLine +
                        "        INNER JOIN PV.Unit AS Unit_1 ON Unit_1.Id = UnitPlotKind_1.UnitId" + Environment.NewLine +
                        "        LEFT OUTER JOIN PV.UnitPlotKind_UnitSettings AS UnitPlotKind_2 ON UnitPlotKind_2.UnitPlotKindId = 1 AND UnitPlotKind_2.DomainId = @DomainId" + Environment.NewLine +
                        "        LEFT OUTER JOIN PV.Unit AS Unit_2 ON Unit_2.Id = UnitPlotKind_2.UnitId" + Environment.NewLine +
                        "    WHERE ";

                    // Same id predicate as in the global-rate step, so both steps read the same
                    // actions and each parcel row finds its global rate through the inner join.
                    if ((actionIds != null) && (actionIds.Count > 0))
                    {
                        query += " PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " PV.ActionSupport.ActionId IS NULL ";
                    }

                    // Closes the parenthesised SELECT of the INSERT. The next step's DECLARE is
                    // appended straight after it, since T-SQL needs no separator between these
                    // statements.
                    query += " " + Environment.NewLine +
                        "    GROUP BY PV.ActionSupport_Supply.ActionId);";
                }


                // Labor duration per action is the plain sum of ActionSupport_Third.Duration,
                // limited to one third when filter.FarmLaborId is set. For example, rows of 2 and
                // 1.5 give 3.5. Actions with no third rows get no temp row and read 0 through the
                // ISNULL in the SELECT.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DUREE_MO"))
                {
                    query += "DECLARE @TableActionFarmDurationTemp TABLE " +
                                                        "(ActionId uniqueidentifier, Duration decimal(18,7)) " +
                                                    "INSERT INTO @TableActionFarmDurationTemp (ActionId, Duration) " +
                                                    "    (SELECT " +
                                                                "PV.Action.Id," +
                                                                "SUM(PV.ActionSupport_Third.Duration) as Duration" +
                                                        " FROM" +
                                                        " PV.Action" +
                                                            " INNER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.DomainId = PV.Action.DomainId AND PV.ActionSupport_Third.ActionId = PV.Action.Id)" +
                                                        " WHERE ";

                    // This puts @FarmLabordId into the text. The parameter is bound later under
                    // the same GuidHelper test, so both conditions and the exact name must change
                    // together. The trailing AND is always followed by the id predicate below.
                    if (!GuidHelper.IsNullOrEmpty(filter.FarmLaborId))
                    {
                        query += " PV.ActionSupport_Third.ThirdId = @FarmLabordId" +
                                      " AND ";
                    }

                    if ((actionIds != null) && (actionIds.Count > 0))
                    {
                        query += " PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " PV.Action.Id IS NULL ";
                    }

                    // Each temp step ends with its GROUP BY and the closing parenthesis of its
                    // INSERT ... SELECT, which leaves at most one row per action in its table.
                    query += " GROUP BY PV.Action.Id ) ";
                }


                // Labor cost multiplies each third row's duration by the ThirdPrice whose period
                // holds the action's EndingDate, with a NULL start or end bound counting as open.
                // A row without such a price adds 0, so 3 hours at 20 plus 2 hours with no price
                // gives 60.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MAIN_DOEUVRE"))
                {
                    query += "DECLARE @TableActionFarmLaborCostTemp TABLE " +
                                                        "(ActionId uniqueidentifier, Cost decimal(18,7)) " +
                                                    "INSERT INTO @TableActionFarmLaborCostTemp (ActionId, Cost) " +
                                                    "    (SELECT " +
                                                                "PV.Action.Id," +
                                                                "SUM(PV.ActionSupport_Third.Duration * ISNULL(PV.ThirdPrice.Price, 0)) as Cost" +
                                                        " FROM" +
                                                        " PV.Action" +
                                                            " INNER JOIN PV.ActionSupport_Third ON (PV.ActionSupport_Third.DomainId = PV.Action.DomainId AND PV.ActionSupport_Third.ActionId = PV.Action.Id)" +
                                                            " LEFT OUTER JOIN PV.ThirdPrice ON (PV.ThirdPrice.DomainId = PV.ActionSupport_Third.DomainId AND PV.ThirdPrice.ThirdId = PV.ActionSupport_Third.ThirdId AND (PV.ThirdPrice.StartingDate IS NULL OR PV.Action.EndingDate >= PV.ThirdPrice.StartingDate) AND (PV.ThirdPrice.EndingDate IS NULL OR PV.Action.EndingDate <= PV.ThirdPrice.EndingDate))" +
                                                        " WHERE ";

                    if ((actionIds != null) && (actionIds.Count > 0))
                    {
                        query += " PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " PV.Action.Id IS NULL ";
                    }

                    query += " GROUP BY PV.Action.Id ) ";
                }


                // Equipment prices are loaded in .NET before the batch runs, for the harvest years
                // and equipment of the listed actions. They are copied into the record list that
                // becomes the @EquipmentPrices table-valued parameter.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MATERIEL"))
                {
                    var equipmentPriceLoader = new EquipmentPriceLoader(businessResult, connect);
                    var tuple = equipmentPriceLoader.GetHarvestYearIdsEquipmentIds(actionIds);
                    var equipmentPrices = equipmentPriceLoader.Load(tuple.Item2, tuple.Item1);
                    // Rows go into the record list declared above. If the loader returns none, the
                    // list stays empty and the parameter is later bound as null.
                    EquipmentPriceDataRecord.Insert(equipmentPriceSqlDataRecords, equipmentPriceTableMetadata, equipmentPrices.Content);

                    // Each equipment row costs Eq.Price times either the duration rounded to a
                    // whole number (IsHourUnit = 1) or the support's worked surface (IsHourUnit =
                    // 0). With a price of 10, a duration of 2.6 gives 10 × 3 = 30, and a surface
                    // of 4.5 gives 45. Equipment without a price for the action's harvest year
                    // yields NULL, which SUM skips. An action with no priced row reads 0 through
                    // ISNULL in the SELECT.
                    query += " DECLARE @TableActionEquipmentCostTemp TABLE " +
                                                        "(ActionId uniqueidentifier, Cost decimal(18,7)) " +
                                                    "INSERT INTO @TableActionEquipmentCostTemp (ActionId, Cost) " +
                                                    "    (SELECT " +
                                                                "PV.Action.Id," +
                                                                "SUM(Eq.Price * (CONVERT(int,ROUND(PV.ActionSupport_Equipment.Duration,0)) * Eq.IsHourUnit + PV.ActionSupport.WorkedSurface * (1-Eq.IsHourUnit))) as Cost" +
                                                        " FROM" +
                                                        " PV.Action" +
                                                            " INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)" +
                                                            " INNER JOIN PV.ActionSupport_Equipment ON (PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId)" +
                                                            " INNER JOIN PV.Equipment ON (PV.Equipment.DomainId = PV.ActionSupport_Equipment.DomainId AND PV.Equipment.Id = PV.ActionSupport_Equipment.EquipmentId)" +
                                                            " LEFT OUTER JOIN @EquipmentPrices Eq ON (PV.Equipment.DomainId = Eq.DomainId AND Eq.EquipmentId = PV.Equipment.Id AND Eq.HarvestYearId = PV.Action.HarvestYearId)" +
                                                        " WHERE ";

                    if ((actionIds != null) && (actionIds.Count > 0))
                    {
                        query += " PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                    }
                    else
                    {
                        query += " PV.Action.Id IS NULL ";
                    }

                    query += " GROUP BY PV.Action.Id ) ";
                }


                // The wind speed unit is read once into two variables so every row carries the
                // same symbol and conversion. An Imperial solution unit system selects IMPERIAL,
                // and any other kind selects METRIC. If no PV.Unit row matches, both variables
                // stay NULL.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_METEO_UNITE_CONVERSION_VITESSEDUVENT") || filter.UsedFields.Contains("INTERV_METEO_UNITE_VITESSEDUVENT"))
                {
                    var unitSystem = new FunctionManager();
                    var windSpeedSolutionUnitSystem = FunctionManagerServerHelper.GetSolutionUnitSystemKind(unitSystem, businessResult);
                    var unitSystemKind = windSpeedSolutionUnitSystem == UnitSystemKind.Imperial ? @"IMPERIAL" : @"METRIC";
                    // GetResourceString supplies the SQL expression for the symbol column, which
                    // is pasted into the text. unitSystemKind can only be one of the two literals
                    // chosen above.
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
                        UnitSystemKindCode = '" + unitSystemKind + @"'";
                }

                // The columns fed by @ETAId and the supply, filling, rinsing, EVPP, progress and
                // decision-maker parameters are constants, identical on every row. StartTime and
                // FinishTime keep only their value modulo 10000, read as minutes after midnight,
                // so 545 and 10545 both give 09:05. Both surface-unit columns come from a
                // correlated subquery over the action's plots. Each takes one row and accepts
                // units from the plot's own domain or from the @LanlavikDomainId domain.
                query += " SELECT DISTINCT" +
                                        " PV.Action.Id                  'INTERV_IDT'" +
                                        " , PV.Action.StartingDate      'INTERV_DATEDEB'" +
                                        " , PV.Action.EndingDate        'INTERV_DATEFIN'" +
                                        " , PV.Action.ActionStatusId    'INTERV_STATUT'" +
                                        " , PV.Action.ActionOrder       'INTERV_ORDRESAISIE'" +
                                        " , PV.Action.Comment           'INTERV_COMMENT'" +
                                        " , PV.Action.MotivationComment 'INTERV_COMMENT_MOTIV'" +
                                        " , PV.Action.DrenchVolume      'INTERV_VOLUMEBOUILLIE'" +
                                        " , PV.Action.Duration          'INTERV_DUREE'" +
                                        " , dateadd(minute, (PV.Action.StartTime) % 10000, cast('00:00' as datetime))    'INTERV_HEUREDEB'" +
                                        " , dateadd(minute, (PV.Action.FinishTime) % 10000, cast('00:00' as datetime))   'INTERV_HEUREFIN'" +
                                        " , @ETAId                      'INTERV_IDENTIFIANT_ETA'" +
                                        " , @SupplyProviderId           'INTERV_FOURNISSEUR_PRODUIT'" +
                                        " , @SupplyTakePlaceId          'INTERV_LIEU_PRODUIT_A_PRENDRE'" +
                                        " , @FillingPlaceId             'INTERV_LIEU_DE_REMPLISSAGE'" +
                                        " , @UsingAntiDriftNozzlesId    'INTERV_UTILISATION_BUSES_ANTIDERIVES'" +
                                        " , @PulveRinsingPlaceId        'INTERV_LIEU_RINCAGE_PULVE'" +
                                        " , @EVPPDestinationId          'INTERV_DESTINATION_EVVP'" +
                                        " , @GoodProgressWorkId         'INTERV_DEROULEMENT_CHANTIER'" +
                                        " , @DecisionMakerId            'INTERV_IDT_DECIDEUR_CHANTIER'" +

                                // Surface unit
                        @"				, (SELECT TOP 1 U.Conversion FROM PV.ActionSupport ASP
                                                            INNER JOIN PV.Support SU ON ASP.SupportId = SU.Id AND ASP.DomainId = SU.DomainId
                                                            INNER JOIN PV.Plot P ON SU.Id = P.SupportId AND SU.DomainId = P.DomainId
                                                            INNER JOIN PV.Unit U ON (P.SurfaceUnitId = U.Id AND (P.DomainId = U.DomainId OR U.DomainId = @LanlavikDomainId))
                                                            WHERE ASP.ActionId = PV.Action.Id) AS 'INTERV_CONVERSION_UNITE_SURF'" +
                                        @" , (SELECT TOP 1 U.Symbol FROM PV.ActionSupport ASP
                                                            INNER JOIN PV.Support SU ON ASP.SupportId = SU.Id AND ASP.DomainId = SU.DomainId
                                                            INNER JOIN PV.Plot P ON SU.Id = P.SupportId AND SU.DomainId = P.DomainId
                                                            INNER JOIN PV.Unit U ON (P.SurfaceUnitId = U.Id AND (P.DomainId = U.DomainId OR U.DomainId = @LanlavikDomainId))
                                                            WHERE ASP.ActionId = PV.Action.Id) AS 'INTERV_UNITE_SURF'" +

                                        @"
                                        , PV.Action.AgronomicJustification                          AS INTERV_JUSTIF_AGRONOMIQUE
                                        ";

                // From here on, each optional column is paired with a join added after FROM and a
                // GROUP BY entry under the identical condition. Dropping one of the three makes
                // the batch fail on an unknown alias or an ungrouped column. ISNULL returns 1 for
                // actions with no supply rows, meaning a single dose.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NBRE_DOSE_DIFFERENTE"))
                {
                    query += @" , ISNULL(TableActionTemp.NbrDiffDose,1) 'INTERV_NBRE_DOSE_DIFFERENTE' ";
                }

                // Actions absent from a cost or duration temp table come back as 0 instead of
                // NULL.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MAIN_DOEUVRE"))
                {
                    query += @" , ISNULL(TableActionFarmLaborCostTemp.Cost,0) as INTERV_COUT_GLOBAL_MAIN_DOEUVRE ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MATERIEL"))
                {
                    query += @" , ISNULL(TableActionEquipmentCostTemp.Cost,0) as INTERV_COUT_GLOBAL_MATERIEL ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DUREE_MO"))
                {
                    query += @" , ISNULL(TableActionFarmDurationTemp.Duration,0) as INTERV_DUREE_MO ";
                }

                // These read the variables set by the wind-speed step, so this condition must stay
                // identical to the one that declares them.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_METEO_UNITE_CONVERSION_VITESSEDUVENT") || filter.UsedFields.Contains("INTERV_METEO_UNITE_VITESSEDUVENT"))
                {
                    query += @" , @WindSpeedUnitConversion        AS INTERV_METEO_UNITE_CONVERSION_VITESSEDUVENT
                                  , @WindSpeedUnitSymbol            AS INTERV_METEO_UNITE_VITESSEDUVENT ";
                }

                // The agronomist name comes from PV.Third and the approval number from
                // PV.ExternalThird, both keyed by the action's AgronomistThirdId. Both come back
                // NULL when no matching row exists.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_AGRONOME_NOM") || filter.UsedFields.Contains("INTERV_AGRONOME_AGREMENT"))
                {
                    query += @"
                                , AgronomistThird.Name                      AS INTERV_AGRONOME_NOM
                                , AgronomistExternalThird.ApprovalNumber    AS INTERV_AGRONOME_AGREMENT
                                ";
                }

                // This condition is repeated for the CuadernoAction join and for two GROUP BY
                // blocks. Together, those two blocks list all seven columns selected here.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DATE_INNONDATION") || filter.UsedFields.Contains("INTERV_DATE_ASSECHEMENT") || filter.UsedFields.Contains("INTERV_DATE_VALIDATION") || filter.UsedFields.Contains("INTERV_OBSERVATION") || filter.UsedFields.Contains("INTERV_VALIDATION"))
                {
                    query += @"
                                ,PV.CuadernoAction.FloodingDate          AS INTERV_DATE_INNONDATION
                                ,PV.CuadernoAction.DryingDate             AS INTERV_DATE_ASSECHEMENT
                                ,PV.CuadernoAction.ValidationDate           AS INTERV_DATE_VALIDATION
                                ,PV.CuadernoAction.ValidationComment           AS INTERV_OBSERVATION
                                ,PV.CuadernoAction.Validation                   AS INTERV_VALIDATION
                                ,PV.CuadernoAction.ValidationConfirmation                   AS INTERV_CONFIRMATION_VALIDATION
                                ,PV.CuadernoAction.ContractValidation                   AS INTERV_CONTRAT
                                ";
                }

                // Operation columns rely on inner joins to PV.Operation and
                // PV_System.OperationKind. When this group is on, actions without a matching
                // operation or kind are left out of the result.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NOMOPE") || filter.UsedFields.Contains("INTERV_IDCATEGINTERV") || filter.UsedFields.Contains("INTERV_CODE_OPE_REF") || filter.UsedFields.Contains("INTERV_NOM_OPE_REF") || filter.UsedFields.Contains("INTERV_NOM_ORIGINE_EAU") || filter.UsedFields.Contains("INTERV_NOM_TYPE_ENERGIE_RENOUVELABLE") || filter.UsedFields.Contains("INTERV_SEMIS_DIRECT"))
                {
                    query += @" , PV.Operation.Name           'INTERV_NOMOPE'
                            , PV_System.OperationKind.Id  'INTERV_IDCATEGINTERV'
                            , OperationRef.Code           'INTERV_CODE_OPE_REF'
                            , OperationRef.Name           'INTERV_NOM_OPE_REF'
                            , PV_System.WaterOrigin.Name  'INTERV_NOM_ORIGINE_EAU'
                            , PV_System.RenewableEnergy.Name 'INTERV_NOM_TYPE_ENERGIE_RENOUVELABLE'
                            , PV.Operation.DirectSowing       'INTERV_SEMIS_DIRECT' ";
                }

                // Worked surface is summed over the action's supports, and the operation cost adds
                // a surface part and an hourly part. Surfaces 2 and 3 with SurfacePrice 10,
                // HourlyPrice 5 and Duration 4 give 10 × 5 + 5 × 4 = 70. A missing price counts as
                // 0. This aggregate is why the final SELECT is grouped.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_SOMME_SURF_TRAV") || filter.UsedFields.Contains("INTERV_COUT_OPERATION"))
                {
                    query += @" , SUM(PV.ActionSupport.WorkedSurface) 'INTERV_SOMME_SURF_TRAV'
                                  , (ISNULL(PV.OperationPrice.SurfacePrice,0) * SUM(PV.ActionSupport.WorkedSurface)) + (ISNULL(PV.OperationPrice.HourlyPrice,0) * PV.Action.Duration) AS INTERV_COUT_OPERATION ";
                }

                // The status label is the SQL expression returned by GetResourceString for the
                // given alias. It relies on the inner join to PV_System.ActionStatus and is
                // grouped on NameResourceId.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_LIB_STATUT"))
                {
                    query += @", " + SqlQueryService.GetResourceString("PV_System.ActionStatus.NameResourceId", "INTERV_LIB_STATUT");
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_MOTIV"))
                {
                    query += @" , PV.Motivation.Name          'INTERV_MOTIV' ";
                }

                // Weather values come from PV.ActionWeather through a left join. Each *_A_VALEUR
                // flag is 1 when its value exists and 0 otherwise, including when the action has
                // no weather row. The three units are fixed texts. The wind direction label comes
                // from PV.GetWindDirection with the current service context's language and
                // country.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_METEO_TEMPERATURE") || filter.UsedFields.Contains("INTERV_METEO_HYGROMETRIE") || filter.UsedFields.Contains("INTERV_METEO_PRECIPITATIONA3JOURS") || filter.UsedFields.Contains("INTERV_METEO_VITESSEDUVENT") || filter.UsedFields.Contains("INTERV_METEO_DIRECTIONDUVENT") || filter.UsedFields.Contains("INTERV_METEO_TEMPERATURE_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_HYGROMETRIE_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_VITESSEDUVENT_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_DIRECTIONDUVENT_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_UNITE_TEMPERATURE") || filter.UsedFields.Contains("INTERV_METEO_UNITE_HYGROMETRIE") || filter.UsedFields.Contains("INTERV_METEO_UNITE_PRECIPITATIONA3JOURS") || filter.UsedFields.Contains("INTERV_METEO_LIBELLE_DIRECTIONDUVENT") || filter.UsedFields.Contains("INTERV_METEO_TEMPS") || filter.UsedFields.Contains("INTERV_METEO_CODE_TEMPS"))
                {
                    // Capturing the language here makes it non-null, which later causes both
                    // wind-direction parameters to be bound. Prefixing String.Empty turns a null
                    // Country into an empty string.
                    windDirectionLanguage = ServiceContext.Current.Language.TwoLetterISOLanguageName;
                    windDirectionCountry = String.Empty + ServiceContext.Current.Country;
                    query += @" ,  PV.ActionWeather.Temperature            AS INTERV_METEO_TEMPERATURE
                                  ,  PV.ActionWeather.Hygrometry             AS INTERV_METEO_HYGROMETRIE
                                  ,  PV.ActionWeather.ThreeDaysPrecipitation AS INTERV_METEO_PRECIPITATIONA3JOURS
                                  ,  PV.ActionWeather.WindSpeed              AS INTERV_METEO_VITESSEDUVENT
                                  ,  PV.ActionWeather.WindDirection          AS INTERV_METEO_DIRECTIONDUVENT
                                  ,  (CASE WHEN PV.ActionWeather.Temperature IS NOT NULL THEN 1 ELSE 0 END)              AS INTERV_METEO_TEMPERATURE_A_VALEUR
                                  ,  (CASE WHEN PV.ActionWeather.Hygrometry IS NOT NULL THEN 1 ELSE 0 END)               AS INTERV_METEO_HYGROMETRIE_A_VALEUR
                                  ,  (CASE WHEN PV.ActionWeather.ThreeDaysPrecipitation IS NOT NULL THEN 1 ELSE 0 END)   AS INTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR
                                  ,  (CASE WHEN PV.ActionWeather.WindSpeed IS NOT NULL THEN 1 ELSE 0 END)                AS INTERV_METEO_VITESSEDUVENT_A_VALEUR
                                  ,  (CASE WHEN PV.ActionWeather.WindDirection IS NOT NULL THEN 1 ELSE 0 END)            AS INTERV_METEO_DIRECTIONDUVENT_A_VALEUR
                                  ,  '°C'                            AS INTERV_METEO_UNITE_TEMPERATURE             
                                  ,  '%'                             AS INTERV_METEO_UNITE_HYGROMETRIE                                                                        
                                  ,  'mm'                            AS INTERV_METEO_UNITE_PRECIPITATIONA3JOURS
                                  ,  PV.GetWindDirection(PV.ActionWeather.WindDirection, @WindDirectionLanguage, @WindDirectionCountry) AS INTERV_METEO_LIBELLE_DIRECTIONDUVENT
                                  , " + SqlQueryService.GetResourceString("PV_System.WeatherKind.ResourceId", "INTERV_METEO_TEMPS") + @"
                                  ,  PV_System.WeatherKind.Code      AS INTERV_METEO_CODE_TEMPS ";
                }

                // The efficiency label is another resource expression, grouped on NameResourceId
                // and joined through a left join.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_EFFICACITE"))
                {
                    query += @", " + SqlQueryService.GetResourceString("PV_System.Efficiency.NameResourceId", "INTERV_EFFICACITE");
                }

                // Every optional join below is added under the same condition as its select
                // columns.
                query += " FROM" +
                                    " PV.Action ";

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_AGRONOME_NOM") || filter.UsedFields.Contains("INTERV_AGRONOME_AGREMENT"))
                {
                    query += @"
                                LEFT OUTER JOIN PV.Third AS AgronomistThird ON (AgronomistThird.DomainId = PV.Action.DomainId AND AgronomistThird.Id = PV.Action.AgronomistThirdId )
                                LEFT OUTER JOIN PV.ExternalThird AgronomistExternalThird ON (AgronomistExternalThird.ExternalThirdId = PV.Action.AgronomistThirdId AND AgronomistExternalThird.DomainId = PV.Action.DomainId)
                                ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NBRE_DOSE_DIFFERENTE"))
                {
                    query += @" LEFT OUTER JOIN @TableActionTemp TableActionTemp ON (TableActionTemp.ActionId = PV.Action.Id) ";
                }


                // The cost and duration tables hold at most one row per action, because their
                // steps group by action. Joining them therefore does not multiply action rows.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MAIN_DOEUVRE"))
                {
                    query += " LEFT OUTER JOIN @TableActionFarmLaborCostTemp TableActionFarmLaborCostTemp ON (TableActionFarmLaborCostTemp.ActionId = PV.Action.Id) ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MATERIEL"))
                {
                    query += " LEFT OUTER JOIN @TableActionEquipmentCostTemp TableActionEquipmentCostTemp ON (TableActionEquipmentCostTemp.ActionId = PV.Action.Id) ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DUREE_MO"))
                {
                    query += " LEFT OUTER JOIN @TableActionFarmDurationTemp TableActionFarmDurationTemp ON (TableActionFarmDurationTemp.ActionId = PV.Action.Id) ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NOMOPE") || filter.UsedFields.Contains("INTERV_IDCATEGINTERV") || filter.UsedFields.Contains("INTERV_CODE_OPE_REF") || filter.UsedFields.Contains("INTERV_NOM_OPE_REF") || filter.UsedFields.Contains("INTERV_NOM_ORIGINE_EAU") || filter.UsedFields.Contains("INTERV_NOM_TYPE_ENERGIE_RENOUVELABLE") || filter.UsedFields.Contains("INTERV_SEMIS_DIRECT"))
                {
                    // OperationRef is a second alias of PV.Operation, matched on the action
                    // operation's NationalId, so the reference code and name can sit beside the
                    // action's own operation.
                    query += @" INNER JOIN PV.Operation ON (PV.Operation.DomainId = PV.Action.DomainId AND PV.Operation.Id = PV.Action.OperationId)
                                    LEFT OUTER JOIN PV_System.WaterOrigin ON (PV_System.WaterOrigin.Id = PV.Operation.WaterOriginId)
                                    LEFT OUTER JOIN PV_System.RenewableEnergy ON (PV_System.RenewableEnergy.Id = PV.Operation.RenewableEnergyId)
                                  INNER JOIN PV_System.OperationKind ON PV.Operation.OperationKindId = PV_System.OperationKind.Id 
                                  LEFT OUTER JOIN PV.Operation as OperationRef ON OperationRef.Id = PV.Operation.NationalId ";
                }

                //Code pour calcul des SURFACES TRAVAILLEES / INTERV_SOMME_SURF_TRAV et le pour le cout par op INTERV_COUT_OPERATION
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_SOMME_SURF_TRAV") || filter.UsedFields.Contains("INTERV_COUT_OPERATION"))
                {
                    // This inner join drops actions without any support row when surface or
                    // operation cost is requested. It also yields one row per support, which SUM
                    // then collapses. OperationPrice is matched on farm group, harvest year and
                    // operation.
                    query += " INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)" +
                                  " LEFT OUTER JOIN PV.OperationPrice ON (PV.OperationPrice.DomainId = PV.Action.DomainId AND PV.OperationPrice.FarmGroupId = PV.Action.FarmGroupId AND PV.OperationPrice.HarvestYearId = PV.Action.HarvestYearId AND PV.OperationPrice.OperationId = PV.Action.OperationId) ";
                }


                // Inner join: an action whose status id has no PV_System.ActionStatus row is
                // excluded when the label is requested.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_LIB_STATUT"))
                {
                    query += " INNER JOIN PV_System.ActionStatus ON PV_System.ActionStatus.Id = PV.Action.ActionStatusId ";
                }


                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_MOTIV"))
                {
                    query += " LEFT OUTER JOIN PV.Motivation ON (PV.Motivation.Id = PV.Action.MotivationId AND PV.Motivation.DomainId = PV.Action.DomainId) ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_METEO_TEMPERATURE") || filter.UsedFields.Contains("INTERV_METEO_HYGROMETRIE") || filter.UsedFields.Contains("INTERV_METEO_PRECIPITATIONA3JOURS") || filter.UsedFields.Contains("INTERV_METEO_VITESSEDUVENT") || filter.UsedFields.Contains("INTERV_METEO_DIRECTIONDUVENT") || filter.UsedFields.Contains("INTERV_METEO_TEMPERATURE_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_HYGROMETRIE_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_VITESSEDUVENT_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_DIRECTIONDUVENT_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_UNITE_TEMPERATURE") || filter.UsedFields.Contains("INTERV_METEO_UNITE_HYGROMETRIE") || filter.UsedFields.Contains("INTERV_METEO_UNITE_PRECIPITATIONA3JOURS") || filter.UsedFields.Contains("INTERV_METEO_LIBELLE_DIRECTIONDUVENT") || filter.UsedFields.Contains("INTERV_METEO_TEMPS") || filter.UsedFields.Contains("INTERV_METEO_CODE_TEMPS"))
                {
                    // Left joins, so an action with no weather row keeps its row, with NULL
                    // weather values.
                    query += " LEFT OUTER JOIN PV.ActionWeather ON (PV.ActionWeather.DomainId = PV.Action.DomainId AND PV.ActionWeather.ActionId = PV.Action.Id) " +
                                  " LEFT OUTER JOIN PV_System.WeatherKind ON PV_System.WeatherKind.Id = PV.ActionWeather.WeatherKindId  ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DATE_INNONDATION") || filter.UsedFields.Contains("INTERV_DATE_ASSECHEMENT") || filter.UsedFields.Contains("INTERV_DATE_VALIDATION") || filter.UsedFields.Contains("INTERV_OBSERVATION") || filter.UsedFields.Contains("INTERV_VALIDATION"))
                {
                    // Left join on action and domain. Actions without a validation row keep NULL
                    // validation columns.
                    query += @"
                                LEFT OUTER JOIN PV.CuadernoAction ON (PV.Action.Id = PV.CuadernoAction.ActionId AND PV.Action.DomainId = PV.CuadernoAction.DomainId)
                                ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_EFFICACITE"))
                {
                    query += " LEFT OUTER JOIN PV_System.Efficiency ON PV_System.Efficiency.Id = PV.Action.EfficiencyId ";
                }

                // Rows are always limited to the current domain through @DomainId. An empty id
                // list takes the IS NULL branch, which selects only actions with a null id rather
                // than every action in the domain.
                query += " WHERE" +
                    "\r\n\t\t\t\t\t\t\t\t\tPV.Action.DomainId = @DomainId ";
                // Filter for multiple actions
                if (actionIds.IsNotNullOrEmpty())
                {
                    query += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds) ";
                }
                else
                {
                    query += " AND PV.Action.Id IS NULL ";
                }
                // Every non-aggregated column of the SELECT must appear here. StartTime and
                // FinishTime are listed because the start and finish columns are computed from
                // them. The constant parameter columns need no entry.
                query += @"
                    GROUP BY
                                PV.Action.Id
                                , PV.Action.StartingDate
                                , PV.Action.EndingDate
                                , PV.Action.StartTime
                                , PV.Action.FinishTime
                                , PV.Action.ActionStatusId
                                , PV.Action.ActionOrder
                                , PV.Action.Comment
                                , PV.Action.MotivationComment
						        , PV.Action.DrenchVolume
                                , PV.Action.Duration
                                , PV.Action.AgronomicJustification
";
                // The prices are grouped because the operation cost uses them outside the SUM.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_SOMME_SURF_TRAV") || filter.UsedFields.Contains("INTERV_COUT_OPERATION"))
                {
                    query += " , PV.OperationPrice.SurfacePrice" +
                                  " , PV.OperationPrice.HourlyPrice ";
                }


                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NBRE_DOSE_DIFFERENTE"))
                {
                    query += @" , TableActionTemp.NbrDiffDose ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MAIN_DOEUVRE"))
                {
                    query += @" , TableActionFarmLaborCostTemp.Cost ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DUREE_MO"))
                {
                    query += @" , TableActionFarmDurationTemp.Duration ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MATERIEL"))
                {
                    query += " , TableActionEquipmentCostTemp.Cost ";
                }

                // First of the two validation GROUP BY blocks. The second, under the same
                // condition, adds the remaining five columns.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DATE_INNONDATION") || filter.UsedFields.Contains("INTERV_DATE_ASSECHEMENT") || filter.UsedFields.Contains("INTERV_DATE_VALIDATION") || filter.UsedFields.Contains("INTERV_OBSERVATION") || filter.UsedFields.Contains("INTERV_VALIDATION"))
                {
                    query += @"
                                , PV.CuadernoAction.FloodingDate
                                , PV.CuadernoAction.DryingDate
                                ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_AGRONOME_NOM") || filter.UsedFields.Contains("INTERV_AGRONOME_AGREMENT"))
                {
                    query += @"
                                , AgronomistThird.Name
                                , AgronomistExternalThird.ApprovalNumber
                                ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_DATE_INNONDATION") || filter.UsedFields.Contains("INTERV_DATE_ASSECHEMENT") || filter.UsedFields.Contains("INTERV_DATE_VALIDATION") || filter.UsedFields.Contains("INTERV_OBSERVATION") || filter.UsedFields.Contains("INTERV_VALIDATION"))
                {
                    query += @"
                                ,PV.CuadernoAction.ValidationDate
                                ,PV.CuadernoAction.ValidationComment
                                ,PV.CuadernoAction.Validation
                                ,PV.CuadernoAction.ValidationConfirmation
                                ,PV.CuadernoAction.ContractValidation
                                ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_NOMOPE") || filter.UsedFields.Contains("INTERV_IDCATEGINTERV") || filter.UsedFields.Contains("INTERV_CODE_OPE_REF") || filter.UsedFields.Contains("INTERV_NOM_OPE_REF") || filter.UsedFields.Contains("INTERV_NOM_ORIGINE_EAU") || filter.UsedFields.Contains("INTERV_NOM_TYPE_ENERGIE_RENOUVELABLE") || filter.UsedFields.Contains("INTERV_SEMIS_DIRECT"))
                {
                    // Lists the same seven operation columns as the SELECT, including those of the
                    // OperationRef alias.
                    query += @" , PV.Operation.Name
                                  , PV_System.OperationKind.Id
                                  , OperationRef.Code
                                  , OperationRef.Name 
                                    , PV_System.WaterOrigin.Name
                                    , PV_System.RenewableEnergy.Name
                                    , PV.Operation.DirectSowing ";
                }


                // The status label is grouped on the resource id column passed to
                // GetResourceString in the SELECT.
                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_LIB_STATUT"))
                {
                    query += @" , PV_System.ActionStatus.NameResourceId ";
                }


                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_MOTIV"))
                {
                    query += " , PV.Motivation.Name ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_METEO_TEMPERATURE") || filter.UsedFields.Contains("INTERV_METEO_HYGROMETRIE") || filter.UsedFields.Contains("INTERV_METEO_PRECIPITATIONA3JOURS") || filter.UsedFields.Contains("INTERV_METEO_VITESSEDUVENT") || filter.UsedFields.Contains("INTERV_METEO_DIRECTIONDUVENT") || filter.UsedFields.Contains("INTERV_METEO_TEMPERATURE_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_HYGROMETRIE_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_PRECIPITATIONA3JOURS_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_VITESSEDUVENT_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_DIRECTIONDUVENT_A_VALEUR") || filter.UsedFields.Contains("INTERV_METEO_UNITE_TEMPERATURE") || filter.UsedFields.Contains("INTERV_METEO_UNITE_HYGROMETRIE") || filter.UsedFields.Contains("INTERV_METEO_UNITE_PRECIPITATIONA3JOURS") || filter.UsedFields.Contains("INTERV_METEO_LIBELLE_DIRECTIONDUVENT") || filter.UsedFields.Contains("INTERV_METEO_TEMPS") || filter.UsedFields.Contains("INTERV_METEO_CODE_TEMPS"))
                {
                    // WeatherKind.ResourceId is grouped because the weather description in the
                    // SELECT is built from it.
                    query += " " +
                                  " ,  PV.ActionWeather.Temperature" +
                                  " ,  PV.ActionWeather.Hygrometry" +
                                  " ,  PV.ActionWeather.ThreeDaysPrecipitation" +
                                  " ,  PV.ActionWeather.WindSpeed" +
                                  " ,  PV.ActionWeather.WindDirection" +
                                  " ,  PV_System.WeatherKind.ResourceId" +
                                  " ,  PV_System.WeatherKind.Code ";
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_EFFICACITE"))
                {
                    query += ", PV_System.Efficiency.NameResourceId ";
                }

                // The sort clause goes last, after GROUP BY. Its columns must be in the DISTINCT
                // select list, which is why the sort names were added to UsedFields at the start.
                query += BuildOrderByClause(orderBy);

                var command = connectLocal.CreateSqlCommand(query);
                // Parameters are cleared first, so only those added below go with the batch.
                command.Parameters.Clear();
                // @DomainId and @LanlavikDomainId are always bound, because the WHERE clause and
                // the surface-unit subqueries read them on every path.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ETAId", etaId.Value));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("SupplyProviderId", supplyProviderId));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("SupplyTakePlaceId", supplyTakePlaceId));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("FillingPlaceId", fillingPlaceId));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("UsingAntiDriftNozzlesId", usingAntiDriftNozzlesId));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("PulveRinsingPlaceId", pulveRinsingPlaceId));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("EVPPDestinationId", evppDestinationId));
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("GoodProgressWorkId", goodProgressWorkId));
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("DecisionMakerId", decisionMakerId));

                // Bound under the same test that put @FarmLabordId into the duration step, and the
                // name must match that text exactly.
                if (!GuidHelper.IsNullOrEmpty(filter.FarmLaborId))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLabordId", filter.FarmLaborId.Value));
                }

                // Bound only when the weather columns, which call PV.GetWindDirection with these
                // two names, were added.
                if (windDirectionLanguage != null)
                {
                    command.Parameters.Add(new SqlParameter("@WindDirectionLanguage", SqlDbType.NVarChar) { Value = windDirectionLanguage });
                    command.Parameters.Add(new SqlParameter("@WindDirectionCountry", SqlDbType.NVarChar) { Value = windDirectionCountry });
                }

                if ((filter.UsedFields == null) || filter.UsedFields.Contains("INTERV_COUT_GLOBAL_MATERIEL"))
                {
                    // Bound only when the equipment-cost step references @EquipmentPrices, as a
                    // PV.EquipmentPriceTableType table. An empty record list is sent as null
                    // because SqlClient rejects an empty SqlDataRecord sequence. The table then
                    // arrives empty and every equipment cost reads 0.
                    command.Parameters.Add(SqlQueryService.CreateSqlDataRecordParameter("@EquipmentPrices", "PV.EquipmentPriceTableType", equipmentPriceSqlDataRecords.Count > 0 ? equipmentPriceSqlDataRecords : null));
                }

                if (actionIds.IsNotNullOrEmpty())
                {
                    // Bound only for a non-empty list, the same test used for every IN (SELECT Id
                    // FROM @ActionIds) in the text.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                }

                // CommandBehavior.CloseConnection ties the connection's lifetime to the reader.
                // The caller owns the reader, and closing or disposing it closes the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException ex)
            {
                // The handler records the SQL error in businessResult before the exception is
                // rethrown with its original stack. When the caller passed null, that record lands
                // only in the local instance.
                new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the ORDER BY clause with each column name quoted as an identifier
        /// </summary>
        /// <param name="orderBy">the ORDER BY clause</param>
        /// <returns>The ORDER BY clause to append to the query</returns>
        private static string BuildOrderByClause(string orderBy)
        {
            // Null, empty or blank input yields no ORDER BY at all.
            if (String.IsNullOrWhiteSpace(orderBy))
            {
                return String.Empty;
            }

            // Surrounding spaces and trailing semicolons are removed, and a leading ORDER BY in
            // any letter case is dropped. So "order by A desc;" and "A desc" both end as " ORDER
            // BY [A] DESC ".
            var text = orderBy.Trim().TrimEnd(';').Trim();
            if (text.StartsWith("ORDER BY", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring("ORDER BY".Length);
            }

            var items = new List<string>();
            // Terms are split on commas, and empty ones, as in "A,,B", are skipped. For example,
            // "PV.Action.Id desc, INTERV_DATEDEB" becomes " ORDER BY [PV].[Action].[Id] DESC,
            // [INTERV_DATEDEB] ".
            foreach (var item in text.Split(','))
            {
                var term = item.Trim();
                if (term.Length == 0)
                {
                    continue;
                }

                var direction = String.Empty;
                // A trailing DESC or ASC counts only after a space, in any letter case, and is
                // written back in upper case. The cuts of 5 and 4 characters remove " DESC" and "
                // ASC" with their leading space.
                if (term.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase))
                {
                    direction = " DESC";
                    term = term.Substring(0, term.Length - 5).Trim();
                }
                else if (term.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase))
                {
                    direction = " ASC";
                    term = term.Substring(0, term.Length - 4).Trim();
                }

                // The remaining name is split on dots and each part is quoted separately, so a
                // schema-qualified column stays qualified.
                items.Add(String.Join(".", term.Split('.').Select(QuoteIdentifier)) + direction);
            }

            // If every term was empty, nothing is appended. Otherwise the clause has spaces on
            // both sides so it can follow the GROUP BY text directly.
            return items.Count == 0 ? String.Empty : " ORDER BY " + String.Join(", ", items) + " ";
        }

        /// <summary>
        /// Quotes a single identifier part with brackets
        /// </summary>
        /// <param name="part">the identifier part</param>
        /// <returns>The quoted identifier part</returns>
        private static string QuoteIdentifier(string part)
        {
            // A part already wrapped in brackets is unwrapped and its doubled ]] turned back into
            // ], so quoting is never applied twice. "[Id]" and "Id" both give "[Id]", and "[a]]b]"
            // gives "[a]]b]" again.
            var name = part.Trim();
            if (name.Length >= 2 && name.StartsWith("[", StringComparison.Ordinal) && name.EndsWith("]", StringComparison.Ordinal))
            {
                name = name.Substring(1, name.Length - 2).Replace("]]", "]");
            }

            // Any ] left in the name is doubled, the escape T-SQL uses inside bracketed
            // identifiers, so the part remains a single identifier: "a]b" becomes "[a]]b]".
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
