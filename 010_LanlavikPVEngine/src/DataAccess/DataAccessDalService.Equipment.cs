/*
 * Builds and runs the SQL reads behind printed reports on effluent stock, equipment, external
 * thirds and farm groups, each scoped to the current domain through @DomainId. Four of the public
 * loaders follow the same path: take the ids from the filter, get a connection through
 * DalHelper.GetConnectLocal, assemble the SQL text, bind the domain parameter plus a table-valued
 * id list when there are ids, and return a live reader whose closing also closes the connection.
 * LoadEquipment also adds correlated subquery columns, produced by the private static builders,
 * that refer to its outer alias E. LoadEffluentStockCalculatedProperties instead reads inside a
 * transaction scope, releases its connection itself and returns a one-row in-memory table. Every
 * loader passes SQL errors to SqlDataExceptionHandler with the business result and then rethrows
 * them.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;
    using System.Transactions;
    using Lanlavik.Data;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess.Equipment;
    using Lanlavik.PV.Engine.Printing.DalFilters;

    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Actual access to data media for Service.
    /// </summary>
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Loads the effluent stock.
        /// </summary>
        /// <param name="filter">The effluent stock filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The database connection.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>List of rows</returns>
        public IDataReader LoadEffluentStock(global::PV.Engine.Entities.Printing.DalFilters.EffluentStockPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Fails early on a missing filter, before any connection is taken. A null
            // businessResult is tolerated and replaced below, so the exception handler always has
            // an object to fill.
            ParameterHelper.CheckNullParameter(filter, "filter");

            Connect local;
            string sqlCommandText;
            SqlCommand command;
            SqlDataReader rows;

            List<Guid> effluentStockIds = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The id list is taken from the filter as it is. A null list leaves effluentStockIds
            // null, and the WHERE choice below treats that the same as an empty list.
            if (filter.EffluentStockIds != null)
            {
                effluentStockIds = filter.EffluentStockIds;
            }

            // The connection comes from the caller's Connect or is a local one. On success it is
            // not closed here, because the reader returned below is opened with
            // CommandBehavior.CloseConnection.
            local = DalHelper.GetConnectLocal(connect);

            try
            {
                // Each stock row is inner-joined to its supply, unit, supply kind and the
                // fertilizer data set that FertilizerDataSetYearMatch ties to the stock's harvest
                // year, so a stock lacking any of these is dropped. The production kind, component
                // unit and fertilizer material are left-joined and come back NULL when missing.
                // The unit symbol uses the localized text when there is one and the raw symbol
                // otherwise. QUANTITE_GEREE is production plus prior-year stock plus imports minus
                // exports, e.g. 100 + 20 + 30 - 10 = 140, and a NULL in any of the four makes it
                // NULL.
                sqlCommandText = @"SELECT
										PV.EffluentStock.Id                         AS STOCK_EFFLUENT_ID,
										PV.EffluentStock.FarmId                     AS EXPLOIT_ID,
										PV.Supply.Id                                AS EFFLUENT_ID,
										PV.Supply.Name                              AS NOM_EFFLUENT,
										PV.EffluentStock.EstimatedProduction        AS PRODUCTION_ESTIMEE,
										PV.EffluentStock.PreviousHarvestYearStock   AS REPORT_N_MOINS_UN,
										PV.EffluentStock.ImportedQuantity           AS QTE_IMPORTEE,
										PV.EffluentStock.ExportedQuantity           AS QTE_EXPORTEE,
										PV.Unit.Conversion                          AS TAUX_CONVERSION_UNITE_EFFLUENT,
										ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS UNITE_EFFLUENT,
										PV.FertilizerDataSet.N                      AS TENEUR_N,
										Unit_2.Conversion                           AS COEFF_UNITE_TENEUR_N,
										PV.Third.Name                               AS EXPLOIT_NOM,
										PV.EffluentStock.Treatment                  AS N_ELIM_PAR_TRAIT,
										PV.EffluentStock.EstimatedProduction + PV.EffluentStock.PreviousHarvestYearStock + PV.EffluentStock.ImportedQuantity - PV.EffluentStock.ExportedQuantity            AS QUANTITE_GEREE,
                                        PV.FertilizerDataSet.P2O5                   AS TENEUR_P,
                                        PV.FertilizerDataSet.K2O                    AS TENEUR_K,
                                        PV_System.FertilizerProductionKind.Code     AS TYPE_PROD_ENGRAIS_FERME,
                                        PV_System.FertilizerProductionKind.Id       AS IDT_TYPE_PROD_ENGRAIS_FERME,
                                        PV_System.CuadernoFertilizerMaterial.Name   AS NOM_MAT_FERT_EFFLUENT,
                                        PV.EffluentStock.EndingStock                AS STOCK_FIN
							FROM
								   PV.EffluentStock
								   INNER JOIN PV.Third  ON (PV.Third.DomainId = PV.EffluentStock.DomainId AND PV.Third.Id = PV.EffluentStock.FarmId)
								   INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.EffluentStock.DomainId AND PV.Supply.Id = PV.EffluentStock.FertilizerId)
								   INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
								   INNER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "PV.EffluentStock.HarvestYearId") + @")
								   INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
								   LEFT OUTER JOIN PV.Unit as Unit_2 ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId
                                   LEFT OUTER JOIN PV_System.FertilizerProductionKind ON PV_System.FertilizerProductionKind.Id = PV.EffluentStock.FertilizerProductionKindId
                                   LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
                                   LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
                                ";

                // Without ids, the condition Id IS NULL takes the place of the list, so an empty
                // or null list never widens the query to every stock row. Only the id branch also
                // filters on @DomainId.
                if (effluentStockIds != null && effluentStockIds.Count > 0)
                {
                    sqlCommandText += " WHERE (PV.EffluentStock.DomainId = @DomainId AND PV.EffluentStock.Id IN (SELECT Id FROM @EffluentStockIds)) ";
                }
                else
                {
                    sqlCommandText += " WHERE PV.EffluentStock.Id IS NULL ";
                }

                // orderBy is appended verbatim after the WHERE clause, so it has to be a complete
                // clause such as ORDER BY ... or an empty string. A null string concatenates as
                // empty.
                sqlCommandText += orderBy;

                command = local.CreateSqlCommand(sqlCommandText);
                // Clearing first means that only the parameters added here are sent. @DomainId is
                // bound in both branches, including the no-id branch whose text does not use it.
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (effluentStockIds != null && effluentStockIds.Count > 0)
                {
                    // The ids travel as one table-valued parameter that the query reads with
                    // SELECT Id FROM @EffluentStockIds, so the SQL text does not change with the
                    // list length. It is bound under the same condition that added the IN clause,
                    // which keeps the text and the parameters in step.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EffluentStockIds", effluentStockIds));
                }

                // The reader, and through CloseConnection the connection too, passes to the
                // caller, who must close the reader to release them.
                rows = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                // The handler records the SQL error in businessResult. The bare throw then
                // rethrows it with its original stack trace, so the caller still receives the
                // SqlException.
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }

            return rows;
        }

        /// <summary>
        /// Actions the equipment duration query.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The equipment duration query.</returns>
        private static string ActionEquipmentDurationQuery(EquipmentPrintingFilter filter)
        {
            // Returns a parenthesized scalar subquery aliased DUREE_UTILISATION. It only works as
            // a column in LoadEquipment's SELECT, because it correlates on that query's outer
            // alias E. It sums the equipment's action durations over plots of @FarmId, and SUM
            // over no rows gives NULL, not 0.
            StringBuilder sqlCommandText = new StringBuilder();
            sqlCommandText.AppendLine("(");

            // The raw PeriodKindId is cast to PeriodKind. None turns the column into a typed NULL,
            // so the column list keeps its shape and no period parameter is referenced.
            PeriodKind kind = (PeriodKind)filter.PeriodKindId;
            if (kind != PeriodKind.None)
            {
                sqlCommandText.AppendLine(@"    SELECT SUM(ASE.Duration) 
                                    FROM PV.ActionSupport_Equipment ASE 
                                    JOIN PV.Action A ON A.Id = ASE.ActionId AND A.DomainId = ASE.DomainId 
                                    JOIN PV.Plot P ON P.SupportId = ASE.SupportId AND P.DomainId = ASE.DomainId
                                    WHERE E.Id = ASE.EquipmentId 
                                    AND E.DomainId = ASE.DomainId
                                    AND P.FarmId = @FarmId");

                // HarvestYear keeps only actions of @HarvestYearId. A non-None kind other than
                // HarvestYear or Dates adds no period condition and sums every action on the farm.
                if (kind == PeriodKind.HarvestYear)
                {
                    sqlCommandText.AppendLine("AND A.HarvestYearId = @HarvestYearId");
                }
                else if (kind == PeriodKind.Dates)
                {
                    // Dates keeps only actions lying wholly inside the range. An action from the
                    // 1st to the 10th counts for a range from the 1st to the 31st, but not for a
                    // range ending on the 5th.
                    sqlCommandText.AppendLine("AND A.StartingDate >= @StartingDate AND A.EndingDate <= @EndingDate");
                }
            }
            else
            {
                sqlCommandText.AppendLine("cast(null as int)");
            }

            sqlCommandText.AppendLine(") as DUREE_UTILISATION ");
            return sqlCommandText.ToString();
        }

        /// <summary>
        /// Equipments the maintenance duration query.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The equipment maintenance duration query.</returns>
        private static string EquipmentMaintenanceDurationQuery(EquipmentPrintingFilter filter)
        {
            // Builds DUREE_ENTRETIEN, a subquery correlated on E that sums maintenance durations,
            // each scaled by the equipment's repartition for that maintenance's harvest year. A
            // 10-hour maintenance with repartition 0.5 adds 5, while one with no repartition row
            // adds the full 10 through ISNULL(..., 1). Unlike ActionEquipmentDurationQuery, it
            // tests the raw PeriodKindId against 0, 1 and 2.
            StringBuilder sqlCommandText = new StringBuilder();

            if (filter.PeriodKindId != 0)
            {
                // @EquipmentsRepartition is never added as a command parameter. It therefore has
                // to come from the EquipmentMaintenanceDAL.EquipmentRepartitionQuery text that
                // LoadEquipment places before its SELECT when the period kind is not None.
                sqlCommandText.AppendLine(@"(   SELECT SUM(EM.Duration * ISNULL(ER.Repartition,1)) FROM PV.EquipmentMaintenance EM 
                                    LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EMD.EquipmentMaintenanceId = EM.Id AND EMD.DomainId = EM.DomainId
                                    LEFT OUTER JOIN @EquipmentsRepartition ER ON ER.EquipmentId = E.Id AND ER.HarvestYearId = EM.HarvestYearId
                                    WHERE EM.EquipmentId = E.Id AND EM.DomainId = E.DomainId");

                // 2 limits maintenance to @HarvestYearId, and 1 to maintenances starting between
                // @StartingDate and @EndingDate inclusive. Any other non-zero value keeps every
                // maintenance of the equipment.
                if (filter.PeriodKindId == 2)
                {
                    sqlCommandText.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
                }
                else if (filter.PeriodKindId == 1)
                {
                    sqlCommandText.AppendLine("AND EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate");
                }

                // Without DisplayDepreciation, only maintenances whose left-joined depreciation
                // row is missing or has a NULL HarvestYearCount are summed.
                if (!filter.DisplayDepreciation)
                {
                    sqlCommandText.AppendLine("AND EMD.HarvestYearCount IS NULL");
                }

                sqlCommandText.AppendLine(")");
            }
            else
            {
                // Period kind 0 gives a constant NULL column, so neither the period parameters nor
                // the repartition table are referenced.
                sqlCommandText.AppendLine("CAST(null as int)");
            }

            // The alias goes on its own line after the closing parenthesis or the NULL, and
            // LoadEquipment appends a comma after the returned text.
            sqlCommandText.AppendLine("AS DUREE_ENTRETIEN");
            return sqlCommandText.ToString();
        }

        /// <summary>
        /// Equipments the maintenance query.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The has equipment maintenance query.</returns>
        private static string HasEquipmentMaintenanceQuery(EquipmentPrintingFilter filter)
        {
            // Builds the DISPOSE_ENTRETIENS flag, which is 1 when the equipment has at least one
            // maintenance passing the same period and depreciation conditions as
            // EquipmentMaintenanceDurationQuery, and 0 otherwise. It only tests existence, so it
            // needs no repartition table.
            StringBuilder sqlCommandText = new StringBuilder();
            if (filter.PeriodKindId != 0)
            {
                sqlCommandText.AppendLine("CASE WHEN EXISTS (SELECT 1 FROM PV.EquipmentMaintenance EM LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EMD.EquipmentMaintenanceId = EM.Id AND EMD.DomainId = EM.DomainId WHERE EM.EquipmentId = E.Id AND EM.DomainId = E.DomainId");

                if (filter.PeriodKindId == 2)
                {
                    sqlCommandText.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
                }
                else if (filter.PeriodKindId == 1)
                {
                    sqlCommandText.AppendLine("AND EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate");
                }

                if (!filter.DisplayDepreciation)
                {
                    sqlCommandText.AppendLine("AND EMD.HarvestYearCount IS NULL");
                }

                // The parenthesis closes the EXISTS subquery before THEN. The AppendLine newlines
                // keep each added condition from running into the text before it.
                sqlCommandText.AppendLine(")THEN 1 ELSE 0 END");
            }
            else
            {
                // Period kind 0 gives the constant 0, so the flag is never NULL.
                sqlCommandText.AppendLine("0");
            }

            sqlCommandText.AppendLine("AS DISPOSE_ENTRETIENS");
            return sqlCommandText.ToString();
        }

        /// <summary>
        /// Loads the equipment.
        /// </summary>
        /// <param name="filter">The equipment filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The database connection.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>List of rows</returns>
        public IDataReader LoadEquipment(EquipmentPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Assembles the equipment query in a fixed order: optional repartition prelude, base
            // columns, three computed columns, FROM and joins, domain and id filter, optional
            // maintenance filter, then orderBy.
            ParameterHelper.CheckNullParameter(filter, "filter");
            Connect local;
            string sqlCommandText = string.Empty;
            SqlCommand command;
            SqlDataReader rows;

            List<Guid> equipmentIds = null;
            // kind decides whether the repartition prelude is added, while the parameter binding
            // below tests PeriodKindId against 0 directly.
            PeriodKind kind = (PeriodKind)filter.PeriodKindId;

            if (filter.EquipmentIds != null)
            {
                equipmentIds = filter.EquipmentIds;
            }

            local = DalHelper.GetConnectLocal(connect);

            try
            {
                // The repartition text goes first, before SELECT, so what it provides is in place
                // when the maintenance-duration subquery reads @EquipmentsRepartition.
                if (kind != PeriodKind.None)
                {
                    sqlCommandText += EquipmentMaintenanceDAL.EquipmentRepartitionQuery;
                }

                // Purchase data is left-joined below, so MONTANT_ACHAT and NB_CAMPAGNES_AMORTIS
                // are NULL for equipment without a purchase row. The capacity unit is optional in
                // the same way.
                sqlCommandText += @"       SELECT
                                    E.Id                 as ID,
                                    " + SqlQueryService.GetResourceString("PV_System.EquipmentKind.NameResourceId", "FAMILLE") + @",
									E.Name               as NOM,
                                    E.Registration       as IMMATRICULATION,
                                    E.Capacity           as CAPACITE,
                                    E.HorsePower         as PUISSANCE,
                                    E.Comment            as COMMENTAIRE,
                                    E.IsVisible          as VISIBLE,
                                    E.IsSelfPropelled    as AUTOMOTEUR,
									E.EquipmentOrder     as NUM_ORDRE,
									E.ROMANumber         as NUM_ROMA,
									E.PurchaseDate       as DATE_ACHAT,
									E.LastControlDate    as DATE_DERNIER_CONTROL,
                                    PV.FarmGroup.Name    as NOM_GROUPE_EXPLOITATION,
                                    E.FarmGroupId        as IDT_GROUPE_EXPLOITATION,
                                    E.CompanyId          as IDT_SOCIETE,
                                    E.ControlReference   as REFERENCE_CONTROLE,
                                    E.Property           AS PROPRIETE,
                                    E.REGANINumber          AS NUM_REGANIP,
                                    PV.Unit.Symbol                  as UNITE_CAPACITE,
                                    PV.Unit.Conversion              as CONV_UNITE_CAPACITE,
                                    EP.Amount                       as MONTANT_ACHAT,
                                    EP.DepreciationHarvestYearCount as NB_CAMPAGNES_AMORTIS,
                                    E.ManualApplication as APPLICATION_MANUEL,";
                // The three computed columns end the SELECT list. The first two are followed by a
                // comma and the third is not, because FROM comes next. All three correlate on E,
                // so the FROM clause has to keep the alias E for PV.Equipment.
                sqlCommandText += ActionEquipmentDurationQuery(filter) + ",";
                sqlCommandText += EquipmentMaintenanceDurationQuery(filter) + ",";
                sqlCommandText += HasEquipmentMaintenanceQuery(filter);

                sqlCommandText += @" FROM
									   PV.Equipment E
                                   INNER JOIN PV_System.EquipmentKind ON PV_System.EquipmentKind.Id = E.EquipmentKindId
                                   LEFT OUTER JOIN PV.FarmGroup ON (PV.FarmGroup.Id = E.FarmGroupId AND PV.FarmGroup.DomainId = E.DomainId)
                                   LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = E.CapacityUnitId
                                   LEFT OUTER JOIN PV.EquipmentPurchase EP ON (EP.EquipmentId = E.Id AND EP.DomainId = E.DomainId)
                             WHERE
								   E.DomainId = @DomainId
                                    ";

                // Equipment is limited to the domain in both branches. Without ids, E.Id IS NULL
                // takes the place of the list, so an empty or null list does not return every
                // equipment of the domain.
                if (equipmentIds != null && equipmentIds.Count > 0)
                {
                    sqlCommandText += " AND E.Id IN (SELECT Id FROM @EquipmentIds) ";
                }
                else
                {
                    sqlCommandText += " AND E.Id IS NULL ";
                }

                // The optional EXISTS filter extends the WHERE clause, so it has to come before
                // orderBy. It adds nothing when OnlyWithEquiMaint is off.
                sqlCommandText += OnlyEquipWithMaintenanceQuery(filter); 

                sqlCommandText += orderBy;

                command = local.CreateSqlCommand(sqlCommandText);
                command.Parameters.Clear();

                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (equipmentIds != null && equipmentIds.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                }

                // All four period parameters are bound together whenever PeriodKindId is non-zero,
                // whichever of them the chosen kind uses. The maintenance filter references them
                // only for kinds 1 and 2, both non-zero, so they are bound whenever it needs them.
                if (filter.PeriodKindId != 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", filter.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", filter.EndingDate));
                }

                // As in the other loaders, closing the returned reader also closes the connection.
                rows = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                // The error is recorded in businessResult and then rethrown unchanged.
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }

            return rows;
        }

        /// <summary>
        /// Onlies the equip with maintenance query.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>The simple query</returns>
        private static string OnlyEquipWithMaintenanceQuery(EquipmentPrintingFilter filter)
        {
            // Returns either an empty string or an AND EXISTS condition for LoadEquipment's WHERE
            // clause, keeping only equipment with a maintenance that passes the period and
            // depreciation rules. The text starts with a newline so it does not fuse with what
            // comes before it.
            StringBuilder sqlCommandText = new StringBuilder();

            if (filter.OnlyWithEquiMaint)
            {
                sqlCommandText.AppendLine(@"
AND EXISTS (SELECT 1 FROM PV.EquipmentMaintenance EM 
LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EMD.EquipmentMaintenanceId = EM.Id AND EMD.DomainId = EM.DomainId WHERE EM.EquipmentId = E.Id AND EM.DomainId = E.DomainId");

                // Unlike the column builders, this one applies even when PeriodKindId is 0. No
                // period condition is then added, and any maintenance of the equipment qualifies,
                // subject to the depreciation rule.
                if (filter.PeriodKindId == 2)
                {
                    sqlCommandText.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
                }
                else if (filter.PeriodKindId == 1)
                {
                    sqlCommandText.AppendLine("AND EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate");
                }

                if (!filter.DisplayDepreciation)
                {
                    sqlCommandText.AppendLine("AND EMD.HarvestYearCount IS NULL");
                }

                sqlCommandText.AppendLine(")");
            }

            return sqlCommandText.ToString();
        }

        /// <summary>
        /// Loads the effluent stock calculated properties.
        /// </summary>
        /// <param name="filter">The dal filter.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>A reader over the calculated properties.</returns>
        /// <exception cref="SqlException">Mapped exception</exception>
        public IDataReader LoadEffluentStockCalculatedProperties(global::PV.Engine.Entities.Printing.DalFilters.EffluentStockCalculatedPropertiesPrintingFilter filter, Connect connect, BusinessResult businessResult)
        {
            // Computes one nitrogen quantity, QUANTITE_N, for a fertilizer, farm and harvest year.
            // It returns the value as a one-row in-memory table rather than a live database
            // reader.
            ParameterHelper.CheckNullParameter(filter, "filter");

            SqlDataReader rows;
            // Ids absent from the filter are sent as Guid.Empty rather than as NULL parameters.
            Guid fertilizerId = Guid.Empty;
            Guid farmId = Guid.Empty;
            Guid harvestYearId = Guid.Empty;
            // quantityN stays 0 when the query is skipped, so the returned row still carries a
            // number.
            int quantityN = 0;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.SupplyId.HasValue)
            {
                fertilizerId = filter.SupplyId.Value;
            }

            if (filter.FarmId.HasValue)
            {
                farmId = filter.FarmId.Value;
            }

            if (filter.HarvestYearId.HasValue)
            {
                harvestYearId = filter.HarvestYearId.Value;
            }

            // The read runs inside a transaction scope whose option DalHelper derives from the
            // caller's Connect. The connection is obtained inside the scope so that it can enlist
            // in it.
            using (TransactionScope transScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect local = DalHelper.GetConnectLocal(connect);

                try
                {
                    // The query runs only when the caller asks for all fields, meaning UsedFields
                    // is null, or when UsedFields names QUANTITE_N.
                    if ((filter.UsedFields == null) || (filter.UsedFields.Contains("QUANTITE_N")))
                    {
                        // For each livestock line: N times Quantity times AttendanceTime / 12,
                        // then times BuildingPresence / AttendanceTime, times Distribution / 100.
                        // The lines are summed and cast to INT, dropping any fraction. Example: N
                        // 10, Quantity 50, AttendanceTime 12, BuildingPresence 6, Distribution 50
                        // gives 10 x 50 x 1 = 500, x 6 / 12 = 250, x 50 / 100 = 125.
                        // AttendanceTime > 0 keeps the division from reaching zero.
                        var sqlCommandText = @"
SELECT
	CAST(SUM((((PV.AverageLivestock.N * PV.AverageLivestock.Quantity * (PV.AverageLivestock.AttendanceTime / 12))* PV.AverageLivestock.BuildingPresence / PV.AverageLivestock.AttendanceTime)* PV.AverageLivestock_Fertilizer.Distribution)/100) AS INT) AS QUANTITE_N
FROM PV.AverageLivestock
    INNER JOIN PV.AverageLivestock_Fertilizer ON (PV.AverageLivestock.DomainId = PV.AverageLivestock_Fertilizer.DomainId AND PV.AverageLivestock.Id = PV.AverageLivestock_Fertilizer.AverageLivestockId)
WHERE
	PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId
	AND PV.AverageLivestock.FarmId = @FarmId
	AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
	AND PV.AverageLivestock.DomainId = @DomainId
    AND PV.AverageLivestock.AttendanceTime > 0; ";

                        SqlCommand command = local.CreateSqlCommand(sqlCommandText);
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizerId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        // A plain reader is used here, without CloseConnection, because the
                        // finally block releases the connection.
                        rows = command.ExecuteReader();

                        // SUM yields a single row, and the loop keeps the last value it reads.
                        while (rows.Read())
                        {
                            quantityN = SqlQueryService.GetIntFromDataReader(rows, "QUANTITE_N");
                        }

                        // The reader is closed before the finally block releases the local
                        // connection.
                        rows.Close();
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the connection goes back through
                    // DalHelper even when the SqlException is rethrown.
                    DalHelper.DisposeConnectLocal(local, connect);
                }
            }

            // The DataTable reader does not depend on the connection, which is already released at
            // this point. The table's locale is set explicitly to the current culture.
            DataTable resultDataTable = new DataTable() { Locale = CultureInfo.CurrentCulture };
            resultDataTable.Columns.Add("QUANTITE_N", typeof(int));
            resultDataTable.Rows.Add(quantityN);
            return resultDataTable.CreateDataReader();
        }

        /// <summary>
        /// Loads the external third.
        /// </summary>
        /// <param name="filter">The dal filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>List of rows</returns>
        /// <exception cref="SqlException">Mapped exception</exception>
        public IDataReader LoadExternalThird(PV.Engine.Printing.DalFilters.ExternalThirdPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            Connect local;
            string sqlCommandText;
            SqlCommand command;
            SqlDataReader rows;

            List<Guid> externalThirdIds = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.ExternalThirdIds != null)
            {
                externalThirdIds = filter.ExternalThirdIds;
            }

            local = DalHelper.GetConnectLocal(connect);

            try
            {
                // Starts from every third in the domain and left-joins both the external-third and
                // the farm records. ISNULL takes the external-third value first and the farm value
                // otherwise, so a third that is a farm still gets an identifier and a farm group.
                // When neither record exists, both columns are NULL.
                sqlCommandText = @" 
								SELECT
								    ISNULL(PV.ExternalThird.ExternalThirdId, PV.Farm.FarmId)    AS TIERS_EXTERNE_IDENFIANT,
	                                PV.ExternalThird.ApprovalNumber                             AS TIERS_EXTERNE_NUM_AGREMENT,                                            
	                                PV.ExternalThird.PoliceNumber                               AS TIERS_EXTERNE_POLICE_ASSURANCE,
	                                ISNULL(PV.ExternalThird.FarmGroupId, PV.Farm.FarmGroupId)   AS TIERS_EXTERNE_IDT_GROUPE_EXPLOIT,
                                    PV.ExternalThird.CompanyId                                  AS TIERS_EXTERNE_IDT_SOCIETE,                                            
                                    PV.Third.Name                                               AS TIERS_EXTERNE_NOM,
                                    PV.Third.Comment                                            AS TIERS_EXTERNE_COMMENTAIRE,
                                    PV.Third.NationalIdentification                             AS TIERS_EXTERNE_NUM_SIRET,
                                    PV.Third.FirstName                                          AS TIERS_EXTERNE_PRENOM,
                                    PV.Third.Address                                            AS TIERS_EXTERNE_ADRESSE,
                                    PV.Third.AddressComplement                                  AS TIERS_EXTERNE_COMPLEMENT_ADRESSE,
                                    PV.Third.PostalCode                                         AS TIERS_EXTERNE_CODE_POSTAL,
                                    PV.Third.EmailAddress                                       AS TIERS_EXTERNE_EMAIL,
                                    PV.Third.Fax                                                AS TIERS_EXTERNE_FAX,
                                    PV.Third.Telephone                                          AS TIERS_EXTERNE_TELEPHONE,
                                    PV.Third.MobilePhone                                        AS TIERS_EXTERNE_TELEPHONE_PORTABLE,
                                    PV.Third.Region                                             AS TIERS_EXTERNE_REGION,
                                    PV.City.Name                                                AS TIERS_EXTERNE_COMMUNE,
                                    " + SqlQueryService.GetResourceString("PV.Location.NameResourceId", "TIERS_EXTERNE_PAYS") + @"
                                FROM PV.Third
                                    LEFT OUTER JOIN PV.ExternalThird ON (PV.Third.Id = PV.ExternalThird.ExternalThirdId AND PV.Third.DomainId = PV.ExternalThird.DomainId)
                                    LEFT OUTER JOIN PV.Farm ON (PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId)
                                    LEFT OUTER JOIN PV.City ON (PV.Third.DomainId = PV.City.DomainId AND PV.Third.CityId = PV.City.Id)
                                    LEFT OUTER JOIN PV.Location ON PV.Location.Id = PV.Third.CountryLocationId
                                WHERE
                                    PV.Third.DomainId = @DomainId ";

                // The list is bound as @ThirdIds, not under the filter's property name. Without
                // ids, the IS NULL branch keeps an empty list from selecting every third in the
                // domain.
                if (externalThirdIds != null && externalThirdIds.Count > 0)
                {
                    sqlCommandText += " AND PV.Third.Id IN (SELECT Id FROM @ThirdIds) ";
                }
                else
                {
                    sqlCommandText += " AND PV.Third.Id IS NULL ";
                }

                sqlCommandText += orderBy;

                command = local.CreateSqlCommand(sqlCommandText);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (externalThirdIds != null && externalThirdIds.Count > 0)
                {
                    // The parameter is bound under the same condition as the IN clause, so the
                    // text never refers to an unbound table parameter.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", externalThirdIds));
                }

                // The caller owns the reader, and closing it closes the connection.
                rows = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                // The error is recorded in businessResult and then rethrown unchanged.
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }

            return rows;
        }

        /// <summary>
        /// Loads the farm group.
        /// </summary>
        /// <param name="filter">The internal printing dal filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>List of rows</returns>
        /// <exception cref="SqlException">Mapped exception</exception>
        public IDataReader LoadFarmGroup(PV.Engine.Printing.DalFilters.FarmGroupFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            Connect local;
            string sqlCommandText;
            SqlCommand command;
            SqlDataReader rows;

            List<Guid> farmGroupIds = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (filter.FarmGroupIds != null)
            {
                farmGroupIds = filter.FarmGroupIds;
            }

            local = DalHelper.GetConnectLocal(connect);

            try
            {
                // Returns only the name and id of the domain's farm groups. Rows are selected
                // through the filter's ids, and an empty or null list falls to the IS NULL branch
                // below.
                sqlCommandText = @"SELECT
                                PV.FarmGroup.Name AS NOM,
                                PV.FarmGroup.Id AS IDT
							FROM
								PV.FarmGroup 
                            WHERE
                                PV.FarmGroup.DomainId = @DomainId ";

                if (farmGroupIds != null && farmGroupIds.Count > 0)
                {
                    sqlCommandText += " AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds) ";
                }
                else
                {
                    sqlCommandText += " AND PV.FarmGroup.Id IS NULL ";
                }

                sqlCommandText += orderBy;

                command = local.CreateSqlCommand(sqlCommandText);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (farmGroupIds != null && farmGroupIds.Count > 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                }

                // Closing the returned reader also closes the connection.
                rows = command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException sqlException)
            {
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                throw;
            }

            return rows;
        }
    }
}
