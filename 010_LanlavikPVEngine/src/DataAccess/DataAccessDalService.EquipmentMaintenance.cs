/*
 * Reads equipment, supply and equipment maintenance data for printed reports and returns each
 * result as an IDataReader. The supply-by-farm and action-equipment loaders build SQL text, bind
 * parameters and return a live reader opened with CommandBehavior.CloseConnection, so the caller
 * owns that reader and its connection. The maintenance loaders first resolve the caller's right
 * functions, optionally load a currency symbol or cost data, then run their query inside a
 * DataAccessSession and copy every row into an in-memory DataTable, whose reader is returned after
 * the session has closed. GetSupportIds turns plot identifiers into distinct support identifiers,
 * and the small Get...Id helpers turn enum values into database integers through their string
 * values.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using Lanlavik.Data;
    using Lanlavik.Data.MWC;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.Fertilizing;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Engine.Economic;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Rights;

    #endregion Using Directives

    /// <summary>
    ///  Provides access to database.
    /// </summary>
    public partial class DataAccessDalService
    {
        #region Public Methods

        /// <summary>
        /// Loads the supply plot action farm.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        public static IDataReader LoadSupplyPlotActionFarm(SupplyPlotActionFarmPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // The filter is checked first because every later step reads its properties; the
            // maintenance loaders further down return null on a null filter instead.
            ParameterHelper.CheckNullParameter(filter, "filter");
            Connect connectToUse;
            String query;
            SqlCommand dbCommand;
            IDataReader reader;

            // Stays null unless the filter carries a harvest; only a set value is bound to
            // @HarvestYearId, which both SupplyPrice joins use to pick the prices of that harvest
            // year.
            Guid? harvestId = null;
            // Guid.Empty means no supply was given; the @SupplyId parameter is bound only for a
            // non-empty value.
            Guid supplyId = Guid.Empty;
            // Starts as an empty list so the Count check before binding @PlotIds works even when
            // the filter has no selection.
            List<Guid> plotIdsSelected = new List<Guid>();

            // A local BusinessResult gives the SqlException handler something to record into when
            // the caller passed none; in that case the caller never sees what was recorded.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            //Parameters
            if (filter.HarvestId.IsNullOrEmpty() == false)
            {
                harvestId = filter.HarvestId;
            }
            if (filter.SupplyId.IsNullOrEmpty() == false)
            {
                supplyId = filter.SupplyId.Value;
            }
            if (filter.PlotIdsSelected != null)
            {
                plotIdsSelected = filter.PlotIdsSelected;
            }

            //Local DB
            connectToUse = DalHelper.GetConnectLocal(connect);

            // Passes the filter's own list and the caller's connect, since GetSupportIds resolves
            // the local connection itself. Several selected plots on one support yield that
            // support once.
            List<Guid> supportIds = GetSupportIds(filter.PlotIdsSelected, connect);

            // mise a jour des prix si besoin
            if (filter.PlotIdsSelected != null && filter.PlotIdsSelected.Any())
            {
                // Prices are recomputed for the supports of the selected plots before the query
                // reads PV.SupplyPrice; with no plot selected the step is skipped.
                VelreTo.ComputeSupplyPrices(supportIds, connectToUse);
            }

            try
            {
                // Returns one row per farm name with the summed quantity and two cost totals. Each
                // line's price comes from the farm's purchase farm (F.PurchaseFarmId) when that
                // farm has a SupplyPrice row for the harvest year, otherwise from the plot farm's
                // own row. Example: quantity 10, purchase-farm price 2.5 and own price 3 give 25;
                // without a purchase-farm row it gives 30. When neither row exists the product is
                // NULL and SUM skips it. TOTAL_APPRO_PMP repeats this with WeightedAveragePrice.
                query = " " +
                        "                           SELECT" +
                        "                                Third.Name                                  AS NOM_EXPLOITATION," +
                        "                                SUM(ASS.Quantity)                           AS TOTAL_APPRO_QUANTITE," +
                        "                                SUM(ISNULL(Sp_FarmPurchase.Price, PV.SupplyPrice.Price) * ASS.Quantity)       AS TOTAL_APPRO_PU," +
                        "                                SUM(ISNULL(Sp_FarmPurchase.WeightedAveragePrice, PV.SupplyPrice.WeightedAveragePrice) * ASS.Quantity)       AS TOTAL_APPRO_PMP" +

                        "                            FROM" +
                        "                                PV.Supply AS Supply" +
                        "                                INNER JOIN PV.ActionSupport_Supply AS ASS ON (ASS.DomainId = Supply.DomainId AND ASS.SupplyId = Supply.Id)" +
                        "                                INNER JOIN PV.Action AS Action ON (Action.DomainId = ASS.DomainId AND Action.Id = ASS.ActionId )" +
                        "                                INNER JOIN PV.Plot AS Plot ON (Plot.DomainId = ASS.DomainId AND Plot.SupportId = ASS.SupportId)" +
                        "                                INNER JOIN PV.Third AS Third ON (Third.DomainId = Plot.DomainId AND Third.Id = Plot.FarmId) " +
                        "                                        LEFT OUTER JOIN PV.SupplyPrice ON (ASS.DomainId = PV.SupplyPrice.DomainId AND ASS.SupplyId = PV.SupplyPrice.SupplyId AND Plot.FarmId = PV.SupplyPrice.FarmId AND PV.SupplyPrice.HarvestYearId = @HarvestYearId ) " +
                        "                                        LEFT OUTER JOIN PV.Farm AS F ON (Plot.DomainId = F.DomainId AND Plot.FarmId = F.FarmId ) " +
                        "                                        LEFT OUTER JOIN PV.SupplyPrice AS Sp_FarmPurchase ON (F.DomainId = Sp_FarmPurchase.DomainId AND Sp_FarmPurchase.SupplyId = ASS.SupplyId AND Sp_FarmPurchase.HarvestYearId = @HarvestYearId AND Sp_FarmPurchase.FarmId = F.PurchaseFarmId)" +
                        "" +
                        "                            WHERE" +
                        "                                Supply.DomainId = @DomainId" +
                        "                                AND" +
                        "                                Supply.Id = @SupplyId" +
                        "                                AND" +
                        "                                Plot.Id IN (SELECT Id FROM @PlotIds)" +
                        "                                AND" +
                        "                                Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";

                // PeriodKindId 1 keeps only actions lying wholly inside the window: an action
                // running from day 10 to day 12 of a window spanning days 1 to 31 is kept, one
                // starting before day 1 is dropped. Any other value applies no date condition.
                if (filter.PeriodKindId == 1)
                {
                    query = query +
                        "                                AND " +
                        "                                Action.StartingDate >= @StartingDate " +
                        "                                AND " +
                        "                                Action.EndingDate <= @EndingDate ";
                }

                // Grouping is by Third.Name alone, so two farms with the same name end up summed
                // in a single row.
                query = query +
                        "" +
                        "                            GROUP BY Third.Name ";

                // orderBy is appended verbatim after GROUP BY, so it must be a complete ORDER BY
                // clause over the output columns, or an empty string.
                query = query + orderBy;

                dbCommand = connectToUse.CreateSqlCommand(query);
                // Clearing makes the command carry only the parameters bound below.
                dbCommand.Parameters.Clear();

                // Binds @DomainId, which restricts PV.Supply rows to the current domain; every
                // join then carries the same domain on.
                dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (supplyId.IsNullOrEmpty() == false)
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                }
                if (harvestId.IsNullOrEmpty() == false)
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestId.Value));
                }

                // The plot list goes in as a table-valued parameter read with SELECT Id FROM
                // @PlotIds.
                if (plotIdsSelected != null && plotIdsSelected.Count > 0)
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIdsSelected));
                }

                // Always bound; an empty status list matches no action, so the report comes back
                // empty.
                dbCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", filter.ActionStatus));

                // Must stay on the same condition as the date clause above: the two dates are
                // bound exactly when the query text refers to them.
                if (filter.PeriodKindId == 1)
                {
                    dbCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
                    dbCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
                }

                // CloseConnection ties the connection's lifetime to the reader, so the caller must
                // close or dispose the returned reader.
                reader = dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException exc)
            {
                // The handler records the SQL error details into businessResult, then the bare
                // throw rethrows the original exception with its stack trace.
                SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(exc, businessResult);
                throw;
            }

            // Only reached when ExecuteReader succeeded, so reader is always assigned here.
            return reader;
        }

        /// <summary>
        /// Loads equipment of action.
        /// </summary>
        /// <param name="actionId">The action identifier.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        public static IDataReader LoadActionEquipment(Guid? actionId, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // actionId is nullable only at the signature; its Value is read unconditionally when
            // the parameter is bound.
            ParameterHelper.CheckNullParameter(actionId, "actionId");
            SqlCommand dbCommand;
            IDataReader result;
            StringBuilder commandText;
            Connect connectLocal;
            commandText = new StringBuilder();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                // DISTINCT collapses an equipment linked to the action through several
                // ActionSupport_Equipment rows into one row. The LEFT JOIN on PV.Unit keeps
                // equipment without a capacity unit, with null unit columns, while the INNER JOIN
                // on EquipmentKind drops equipment with no kind. The FAMILLE column is the kind's
                // localized name produced by GetResourceString.
                commandText.Append("\r\n                            SELECT DISTINCT" +
                                "                                    ASE.ActionId                                AS ACTIONID," +
                                "                                    E.Id                                        AS IDT," +
                                "                                    E.Name                                      AS NOM," +
                                "                                    E.Capacity                                  AS CAPACITE," +
                                "                                    E.ROMANumber                                AS NUM_ROMA," +
                                "                                    E.EquipmentOrder                            AS NUM_ORDRE_MATERIEL," +
                                "                                    E.ControlReference                          AS REFERENCE_CONTROLE," +
                                "                                    E.Registration                              AS IMMATRICULATION," +
                                "                                    PV.Unit.Symbol                              AS UNITE_CAPACITE," +
                                "                                    PV.Unit.Conversion                          AS CONV_UNITE_CAPACITE," +
                                "                                    E.Comment                                   AS COMMENTAIRE," +
                                "                                    E.PurchaseDate                              AS DATE_ACHAT," +
                                "                                    E.LastControlDate                           AS DATE_DERNIER_CTRL_TECH," +
                                "                                    " + SqlQueryService.GetResourceString("PV_System.EquipmentKind.NameResourceId", "FAMILLE") + "," +
                                "                                    PV_System.EquipmentKind.Id                  AS FAMILLE_IDT," +
                                "                                    E.IsSelfPropelled                           AS AUTOMOTEUR," +
                                "                                    E.HorsePower                                AS PUISSANCE," +
                                "                                    E.Property                                  AS PROPRIETE," +
                                "                                    E.REGANINumber                              AS NUM_REGANIP," +
                                "                                    E.ManualApplication                         AS APPLICATION_MANUEL" +
                                "                            FROM" +
                                "                                PV.ActionSupport_Equipment AS ASE" +
                                "                                INNER JOIN PV.Equipment AS E ON (ASE.DomainId = E.DomainId AND ASE.EquipmentId = E.Id)" +
                                "                                LEFT OUTER JOIN PV.Unit  ON PV.Unit.Id = E.CapacityUnitId" +
                                "                                INNER JOIN PV_System.EquipmentKind ON PV_System.EquipmentKind.Id = E.EquipmentKindId" +
                                "                            WHERE" +
                                "                                ASE.DomainId = @DomainId" +
                                "                                AND" +
                                "                                ASE.ActionId = @ActionId" +
                                "                                  ");

                // orderBy follows the WHERE clause directly, with only trailing spaces between
                // them, so it must start with ORDER BY or be empty.
                commandText.Append(orderBy);

                dbCommand = connectLocal.CreateSqlCommand(commandText.ToString());
                dbCommand.Parameters.Clear();

                dbCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Binds the identifier checked at the start of the method.
                dbCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId.Value));

                // As in the supply loader, closing the returned reader also closes the connection.
                result = dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException exc)
            {
                SqlDataExceptionHandler<object> handler = new SqlDataExceptionHandler<object>();
                handler.Analyze(exc, businessResult);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns the distinct supports under the given plots of the current domain, in no
        /// guaranteed order. Example: plots A and B on support S1 and plot C on support S2 give S1
        /// and S2. Identifiers of plots outside the domain simply contribute nothing.
        /// </summary>
        public static List<Guid> GetSupportIds(List<Guid> plotIds, Connect connect)
        {
            List<Guid> actionSupportIds = new List<Guid>();

            // The local connection is resolved here, so callers may pass either connect object.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            // GROUP BY yields each support once, which is why the list needs no duplicate check.
            const string query =
                    @"    SELECT PV.Plot.SupportId
                                FROM PV.Plot
                                WHERE PV.Plot.DomainId = @DomainId
                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) 
                                GROUP BY PV.Plot.SupportId ";

            var command = connectLocal.CreateSqlCommand(query);
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // The plot list is sent as a table-valued parameter, so any number of plots costs a
            // single round trip.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
            // Only the reader is disposed here; the connection is not tied to it with
            // CloseConnection.
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Each support identifier is read from the SupportId column named in the
                    // SELECT.
                    actionSupportIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SupportId"));
                }
            }

            return actionSupportIds;
        }

        /// <summary>
        /// Returns the distinct supports of plots linked to the action through PV.ActionSupport,
        /// filtered by crop and optionally by farm.
        /// </summary>
        private static List<Guid> GetSupportIds(Guid actionId, Guid? cropId, Guid? farmId, Connect connect)
        {
            List<Guid> actionSupportIds = new List<Guid>();

            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            string query =
                    @"    
SELECT PV.Plot.SupportId
FROM PV.Plot
    INNER JOIN PV.ActionSupport ON PV.ActionSupport.DomainId = PV.Plot.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId
WHERE PV.Plot.DomainId = @DomainId 
    AND PV.ActionSupport.ActionId = @ActionId ";

            // A null cropId does not mean any crop: it keeps only plots without a crop. Example:
            // with no crop given, a plot of the action having a crop is excluded.
            if (cropId.HasValue)
            {
                query += " AND PV.Plot.CropId = @CropId ";
            }
            else
            {
                query += " AND PV.Plot.CropId IS NULL ";
            }
            // Unlike the crop, a null farmId applies no farm condition at all.
            if (farmId.HasValue)
            {
                query += " AND PV.Plot.FarmId = @FarmId ";
            }

            // Grouping removes supports repeated across several matching plots.
            query += " GROUP BY PV.Plot.SupportId ";

            var command = connectLocal.CreateSqlCommand(query);
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
            // Parameters are added under the same conditions as the clauses above, so each name in
            // the text is always bound.
            if (cropId.HasValue)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
            }
            if (farmId.HasValue)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
            }
            // Reads every row before returning; the connection stays open after the reader is
            // disposed.
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    actionSupportIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SupportId"));
                }
            }

            return actionSupportIds;
        }

        /// <summary>
        /// Gets the identifier of the action status.
        /// </summary>
        /// <param name="actionStatuses">The action statuses.</param>
        public static Int32 GetActionStatusesId(ActionStatuses actionStatuses)
        {
            // The enum value's string value is parsed as an integer with the invariant culture, so
            // the current culture never changes the result; a string value of "3" gives 3. A
            // non-numeric string value raises FormatException.
            return Convert.ToInt32(EnumHelperPV.StringValueOf(actionStatuses), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the FertilizerType identifier of the supply fertilizer kind.
        /// </summary>
        /// <param name="supplyFertilizerKind">The supply fertilizer kind.</param>
        private static Int32 GetSupplyFertilizerKindId(SupplyFertilizerKinds supplyFertilizerKind)
        {
            // Same conversion as for action statuses: the string value attached to the kind,
            // parsed with the invariant culture.
            return Convert.ToInt32(EnumHelperPV.StringValueOf(supplyFertilizerKind), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the identifier of the FertilizerType list kind.
        /// </summary>
        /// <param name="fertiListDataKind">Kind of the FertilizerType list data.</param>
        private static Int32 GetFertiListDataKindId(FertiListDataKind fertiListDataKind)
        {
            // Same conversion again; the result is the integer the database uses for the list
            // kind.
            return Convert.ToInt32(EnumHelperPV.StringValueOf(fertiListDataKind), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the identifier of the FertilizerType element.
        /// Important !! : Values of FertilizerElements enum should be the identifiers
        /// in the value list FertilizerElements.
        /// </summary>
        /// <param name="fertiElement">The FertilizerType element.</param>
        public static Int32 GetFertiElementId(FertiElements fertiElement)
        {
            // Int32.Parse rather than Convert.ToInt32: a null string value raises
            // ArgumentNullException here instead of quietly giving 0.
            return Int32.Parse(EnumHelperPV.StringValueOf(fertiElement), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the SQL condition that keeps the fertilizer data set row of the given harvest year,
        /// or else the generic row (NULL harvest year) only when the fertilizer has no row for that year.
        /// The arguments are SQL identifiers or parameter names of the calling query, never values.
        /// The subquery uses the alias FDS_Y, so the calling query must not use that alias.
        /// </summary>
        /// <param name="fertilizerDataSet">The name or alias of PV.FertilizerDataSet in the calling query.</param>
        /// <param name="domainId">The domain identifier column or parameter.</param>
        /// <param name="supplyId">The fertilizer supply identifier column or parameter.</param>
        /// <param name="harvestYearId">The harvest year identifier column or parameter.</param>
        internal static string FertilizerDataSetYearMatch(string fertilizerDataSet, string domainId, string supplyId, string harvestYearId)
        {
            // The outer parentheses let callers AND the text with other conditions. Example: a
            // fertilizer with a generic row and a row for year A keeps only the year A row when
            // the query asks for year A, and only the generic row when it asks for year B; a
            // fertilizer with only a generic row keeps it for every year.
            return "(" + fertilizerDataSet + ".HarvestYearId = " + harvestYearId
                + " OR (" + fertilizerDataSet + ".HarvestYearId IS NULL AND NOT EXISTS (SELECT 1 FROM PV.FertilizerDataSet FDS_Y WHERE FDS_Y.DomainId = " + domainId
                + " AND FDS_Y.FertilizerSupplyId = " + supplyId
                + " AND FDS_Y.HarvestYearId = " + harvestYearId + ")))";
        }

        /// <summary>
        /// Loads the EquipmentMaintenanceDescription data.
        /// </summary>
        /// <param name="functionManager">Right functions list</param>
        public static IDataReader LoadEquipmentMaintenanceDescription(EquipmentMaintenanceFilter filter, BusinessResult businessResult, Connect connect, FunctionManager functionManager = null)
        {
            // Returns null rather than an empty reader, so callers must check the result.
            if (filter == null)
            {
                return null;
            }

            // One row per requested maintenance of the domain. Maintenances without depreciation
            // data keep a null ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT, and the national operation
            // name is looked up in the @LanlavikDomainId domain through Operation.NationalId, null
            // when absent. The INNER JOINs drop maintenances lacking equipment, farm group,
            // harvest year, kind, operation or status. Status and kind names are localized through
            // GetResourceString.
            string query = @"   SELECT	FarmGroup.Id AS IDT_GROUPE_EXPLOITATION,
		                                    FarmGroup.Name AS NOM_GROUPE_EXPLOITATION,
		                                    HarvestYear.YearId AS ENTRETIEN_CAMPAGNE,
		                                    EquipmentMaintenance.Id AS ENTRETIEN_IDT,
		                                    Equipment.Name AS MATERIEL_NOM,
		                                    EquipmentMaintenance.StartingDate AS ENTRETIEN_DATE_DEBUT,
		                                    EquipmentMaintenance.Duration AS ENTRETIEN_DUREE,
		                                    Operation.Name AS ENTRETIEN_NOM_OPERATION,
		                                    ReferentialOperation.Name AS ENTRETIEN_NOM_OPERATION_REF," + SqlQueryService.GetResourceString("EquipmentMaintenanceStatus.NameResourceId", "ENTRETIEN_STATUT") +
                                            @",
		                                    EquipmentMaintenance.Comment AS ENTRETIEN_COMMENT,
		                                    Equipment.Registration AS MATERIEL_IMMATRICULATION," + SqlQueryService.GetResourceString("EquipmentKind.NameResourceId", "MATERIEL_TYPE") +
                                            @",
		                                    Equipment.PurchaseDate AS MATERIEL_DATE_ACHAT,
		                                    Equipment.LastControlDate AS MATERIEL_DATE_CTRL,
		                                    Equipment.ControlReference AS MATERIEL_REF_CTRL,
		                                    Equipment.Comment AS MATERIEL_COMMENT,
                                            EquipmentMaintenanceDeprec.HarvestYearCount AS ENTRETIEN_NOMBRE_CAMPAGNE_AMORTISSEMENT
                                    FROM PV.EquipmentMaintenance EquipmentMaintenance
                                        LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EquipmentMaintenanceDeprec ON (EquipmentMaintenanceDeprec.EquipmentMaintenanceId = EquipmentMaintenance.Id AND EquipmentMaintenanceDeprec.DomainId = EquipmentMaintenance.DomainId)
                                        INNER JOIN PV.Equipment Equipment ON (Equipment.DomainId = EquipmentMaintenance.DomainId AND Equipment.Id = EquipmentMaintenance.EquipmentId)
                                        INNER JOIN PV.FarmGroup FarmGroup ON (farmgroup.DomainId = Equipment.DomainId AND FarmGroup.Id = Equipment.FarmGroupId)
                                        INNER JOIN PV.HarvestYear HarvestYear ON (HarvestYear.DomainId  = EquipmentMaintenance.DomainId AND HarvestYear.Id = EquipmentMaintenance.HarvestYearId)
                                        INNER JOIN PV_System.EquipmentKind EquipmentKind ON (EquipmentKind.Id = Equipment.EquipmentKindId)
                                        INNER JOIN PV.Operation Operation ON (Operation.DomainId = EquipmentMaintenance.DomainId AND Operation.Id = EquipmentMaintenance.OperationId)
                                        INNER JOIN PV_System.EquipmentMaintenanceStatus EquipmentMaintenanceStatus ON (EquipmentMaintenanceStatus.Id = EquipmentMaintenance.EquipmentMaintenanceStatusId)
                                        LEFT OUTER JOIN PV.Operation ReferentialOperation ON (ReferentialOperation.Id = Operation.NationalId AND ReferentialOperation.DomainId = @LanlavikDomainId)
                                    WHERE EquipmentMaintenance.Id IN (SELECT Id FROM @EquipmentMaintenanceIds)
                                        AND EquipmentMaintenance.DomainId = @DomainId
                                    ORDER BY NOM_GROUPE_EXPLOITATION, IDT_GROUPE_EXPLOITATION,
                                             MATERIEL_NOM,
                                             ENTRETIEN_DATE_DEBUT, ENTRETIEN_NOM_OPERATION, ENTRETIEN_IDT";

            // The table's columns must match what FillEquipmentMaintenanceDescriptionDataTable
            // writes for each row.
            DataTable descriptionDataTable = GetEquipmentMaintenanceDescriptionDataTable();

            //activation of functions
            BusinessResult businessResultGetFunctionForCost = new BusinessResult();
            // Rights are loaded only when the caller did not pass them; any messages are merged
            // into businessResult, which, unlike the first two loaders, is used without a null
            // check and so must be supplied.
            if (functionManager == null)
            {
                functionManager = ComputeRightDalService.GetFunctions(connect, businessResultGetFunctionForCost, false);
                businessResult.Merge(businessResultGetFunctionForCost);
            }

            //Chargement symbol monnaie
            FunctionPV function = GetFunction143(functionManager);
            // Stays null unless the caller holds the function returned by GetFunction143 with a
            // RightType other than None; that null is passed on to every row fill.
            String currencySymbol = null;
            if (function != null && function.RightType != RightType.None)
            {
                currencySymbol = LoadCurrencySymbolForEquipmentMaintenanceCosts(businessResult, functionManager);
            }

            // RequiresNew gives the query its own transaction, independent of any ambient one.
            // Complete is called only when businessResult holds no failure, including failures
            // recorded earlier while loading rights or the currency; otherwise the scope ends
            // without completing.
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //Parameters
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", filter.Ids));

                    //Filling data
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // The whole reader is consumed inside the session, so the data outlives
                        // the connection and transaction.
                        while (dataReader.Read())
                        {
                            FillEquipmentMaintenanceDescriptionDataTable(descriptionDataTable, dataReader, currencySymbol);
                        }
                    }
                }

                //Complete the transaction
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // The returned reader reads the in-memory table, so it holds no connection.
            IDataReader reader = descriptionDataTable.CreateDataReader();
            return reader;
        }

        /// <summary>
        /// Loads the EquipmentMaintenanceFarmLabor data.
        /// </summary>
        /// <param name="functionManager">Right functions list</param>
        public static IDataReader LoadEquipmentMaintenanceFarmLabor(EquipmentMaintenanceFilter filter, BusinessResult businessResult, Connect connect, FunctionManager functionManager = null)
        {
            // Same null contract as the description loader.
            if (filter == null)
            {
                return null;
            }

            // One row per link between a maintenance and a labor. The name is Name plus a space
            // plus FirstName, or an empty string when FirstName is NULL, so a labor without first
            // name gets a trailing space.
            const string query = @"   SELECT  EquipmentMaintenanceFarmLabor.EquipmentMaintenanceId AS ENTRETIEN_ID,
                                        FarmLabor.FarmLaborId AS ENTRETIEN_MAINDOEUVRE_ID,
                                        FarmLaborKind.Code AS ENTRETIEN_PRODFACT_NOM_TYPE,
		                                Third.Name + ' ' + ISNULL(Third.FirstName, '') AS ENTRETIEN_PRODFACT_NOM,
                                        EquipmentMaintenanceFarmLabor.Duration AS ENTRETIEN_PRODFACT_DURATION
                                    FROM  PV.EquipmentMaintenanceFarmLabor EquipmentMaintenanceFarmLabor
                                        INNER JOIN PV.FarmLabor FarmLabor ON (FarmLabor.DomainId = EquipmentMaintenanceFarmLabor.DomainId AND FarmLabor.FarmLaborId = EquipmentMaintenanceFarmLabor.FarmLaborId)
                                        INNER JOIN PV.Third Third ON (Third.DomainId = FarmLabor.DomainId AND Third.Id = FarmLabor.FarmLaborId)
                                        INNER JOIN PV_System.FarmLaborKind FarmLaborKind ON (FarmLabor.FarmLaborKindId = FarmLaborKind.Id)
                                    WHERE EquipmentMaintenanceFarmLabor.EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                                        AND EquipmentMaintenanceFarmLabor.DomainId = @DomainId
                                    ORDER BY ENTRETIEN_PRODFACT_NOM_TYPE, ENTRETIEN_PRODFACT_NOM";

            // Same row layout builder as the supplier loader, called here with its first flag set.
            DataTable descriptionDataTable = GetEquipmentMaintenanceProdFactDataTable(true, false);

            // Economic settings are loaded on every call but only used by the cost loading below.
            EconomicUserSettings currentEconomicUserSettings = VelreTo.LoadUserSettings(connect, businessResult);

            //activation of functions
            BusinessResult businessResultGetFunctionForCost = new BusinessResult();
            // Same rights resolution as the description loader; messages from it land in
            // businessResult.
            if (functionManager == null)
            {
                functionManager = ComputeRightDalService.GetFunctions(connect, businessResultGetFunctionForCost, false);
                businessResult.Merge(businessResultGetFunctionForCost);
            }

            //Chargement calcul cout                      
            FunctionPV function = GetFunction143(functionManager);
            // The map of costs by maintenance stays empty unless the cost function is granted.
            Dictionary<Guid, EquipmentMaintenanceCost> farmLaborCostByEntretien = new Dictionary<Guid, EquipmentMaintenanceCost>();
            if (function != null && function.RightType != RightType.None)
            {
                // One load covers the costs of all maintenances in filter.Ids before the rows are
                // read.
                farmLaborCostByEntretien = LoadEquipmentMaintenanceProdFactEconomicDatas(currentEconomicUserSettings, businessResult, connect, filter);
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //Parameters
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", filter.Ids));

                    //Filling data
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Both identifiers are read before the branch because only the costed
                            // path needs them to pick a cost.
                            Guid equipmentMaintenanceId = dataReader.GetGuidValue("ENTRETIEN_ID");
                            Guid farmLaborId = dataReader.GetGuidValue("ENTRETIEN_MAINDOEUVRE_ID");
                            // With the right granted, a row is written once for each entry of this
                            // maintenance's CostByFarmLabor whose key equals the row's labor.
                            // Example: costs {L1: 120, L2: 80} give one row with 80 for labor L2
                            // and no row at all for labor L3. Without the right, every link is
                            // written once with a null cost.
                            if (function != null && function.RightType != RightType.None)
                            {

                                foreach (KeyValuePair<Guid, decimal> pair in farmLaborCostByEntretien[equipmentMaintenanceId].CostByFarmLabor)
                                {
                                    if (pair.Key == farmLaborId)
                                    {
                                        FillMaintenanceProdFactDataTable(descriptionDataTable, dataReader, pair.Value, false, false, true);
                                    }
                                }
                            }
                            else
                            {
                                // Same final flags as above; only the cost is null.
                                FillMaintenanceProdFactDataTable(descriptionDataTable, dataReader, null, false, false, true);
                            }
                        }
                    }
                }

                //Complete the transaction
                if (businessResult.IsSuccess)
                {
                    // As in the other loaders, an earlier failure in businessResult keeps the
                    // transaction from completing.
                    dataAccessSession.Complete();
                }
            }

            // Like the description loader, this reader reads the filled in-memory table and holds
            // no connection.
            IDataReader reader = descriptionDataTable.CreateDataReader();
            return reader;
        }

        /// <summary>
        /// Loads the EquipmentMaintenanceSupplier data.
        /// </summary>
        /// <param name="functionManager">Right functions list</param>
        public static IDataReader LoadEquipmentMaintenanceSupplier(EquipmentMaintenanceFilter filter, BusinessResult businessResult, Connect connect, FunctionManager functionManager = null)
        {
            // Same null contract as the other maintenance loaders.
            if (filter == null)
            {
                return null;
            }

            // @SupplierKindName is a parameter, not a column, so every row carries the same
            // localized label and the ORDER BY in effect sorts by supplier name alone. The name is
            // built as in the labor query.
            const string query = @"   SELECT  EquipmentMaintenanceSupplier.EquipmentMaintenanceId AS ENTRETIEN_ID, 
                                        @SupplierKindName AS ENTRETIEN_PRODFACT_NOM_TYPE, 
		                                Third.Name + ' ' + ISNULL(Third.FirstName, '') AS ENTRETIEN_PRODFACT_NOM
                                    FROM  PV.EquipmentMaintenanceSupplier EquipmentMaintenanceSupplier
                                        INNER JOIN PV.Third Third ON (Third.DomainId = EquipmentMaintenanceSupplier.DomainId AND Third.Id = EquipmentMaintenanceSupplier.ThirdId)
                                    WHERE EquipmentMaintenanceSupplier.EquipmentMaintenanceId IN (SELECT Id FROM @EquipmentMaintenanceIds)
                                        AND EquipmentMaintenanceSupplier.DomainId = @DomainId
                                    ORDER BY ENTRETIEN_PRODFACT_NOM_TYPE, ENTRETIEN_PRODFACT_NOM";

            // Same builder as the labor loader with its first flag cleared.
            DataTable descriptionDataTable = GetEquipmentMaintenanceProdFactDataTable(false, false);

            // Loaded on every call but only used when the cost function is granted.
            EconomicUserSettings currentEconomicUserSettings = VelreTo.LoadUserSettings(connect, businessResult);

            //activation of functions
            BusinessResult businessResultGetFunctionForCost = new BusinessResult();
            if (functionManager == null)
            {
                // Rights are loaded only when none were passed; messages from that load are merged
                // into the caller's businessResult.
                functionManager = ComputeRightDalService.GetFunctions(connect, businessResultGetFunctionForCost, false);
                businessResult.Merge(businessResultGetFunctionForCost);
            }
            FunctionPV function = GetFunction143(functionManager);
            // The same cost map as in the labor loader is built; only its SupplierCost values are
            // read here.
            Dictionary<Guid, EquipmentMaintenanceCost> farmLaborCostByEntretien = new Dictionary<Guid, EquipmentMaintenanceCost>();
            if (function != null && function.RightType != RightType.None)
            {
                farmLaborCostByEntretien = LoadEquipmentMaintenanceProdFactEconomicDatas(currentEconomicUserSettings, businessResult, connect, filter);
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    //Parameters
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", filter.Ids));
                    // The label comes from application resources, so its text follows the
                    // application's language.
                    command.SetParam("@SupplierKindName", ApplicationResources.Instance.GetString("Core.Third.ThirdKindControl.SupplierThirdKindLabel"));

                    //Filling data
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid equipmentMaintenanceId = dataReader.GetGuidValue("ENTRETIEN_ID");
                            // Every supplier row of a maintenance gets that maintenance's whole
                            // SupplierCost. Example: two suppliers on a maintenance with
                            // SupplierCost 300 both show 300.
                            if (function != null && function.RightType != RightType.None)
                            {
                                EquipmentMaintenanceCost currentEquipmentMaintenanceCost =
                                    farmLaborCostByEntretien[equipmentMaintenanceId];
                                FillMaintenanceProdFactDataTable(descriptionDataTable, dataReader, currentEquipmentMaintenanceCost.SupplierCost, false, false, false);
                            }
                            else
                            {
                                // Without the right the supplier row is still written, with a null
                                // cost.
                                FillMaintenanceProdFactDataTable(descriptionDataTable, dataReader, null, false, false, false);
                            }
                        }
                    }
                }
                //Complete the transaction
                if (businessResult.IsSuccess)
                {
                    // Complete runs only when businessResult holds no failure, including failures
                    // recorded before the query.
                    dataAccessSession.Complete();
                }
            }

            // The returned reader reads the in-memory table, not the database.
            IDataReader reader = descriptionDataTable.CreateDataReader();
            return reader;
        }
        #endregion Public Methods
    }
}
