/*
 * Reads equipment maintenance data for one farm and returns it as readers over in-memory
 * DataTables: equipment kinds, one row per maintenance, the supplies and farm labor of a single
 * maintenance, and cost totals per equipment. The public methods read through DataAccessSession
 * objects. Those sessions are opened on Connect, except in LoadEquipmentMaintenances, LoadSupplies
 * and LoadFarmLabors, which pass a null connection. The SQL is assembled from the period kind and
 * the depreciation flag, and the bound parameters have to match the clauses that were appended.
 * Cost figures come from MaintenanceCostLoader and MaintenanceCostComputer and are looked up per
 * farm and item. LoadEquipmentCosts chains the private loaders on one session connection in a
 * fixed order and stops as soon as a step leaves the shared BR unsuccessful.
 */
namespace Lanlavik.PV.Engine.DataAccess.Equipment
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Engine.Economic;
    using Lanlavik.PV.Engine.Economic.Equipments;
    using EquipmentMaintenance = Lanlavik.PV.Common.Equipment.EquipmentMaintenance;
    using Equipment = Lanlavik.PV.Common.Equipment.Equipment;

    /// <summary>
    /// An instance carries the connection and the business result that every call on it shares, so
    /// an error recorded by one call is still visible to the calls that follow.
    /// </summary>
    public sealed class EquipmentMaintenanceDAL
    {
        public static readonly string EquipmentRepartitionQuery = "       \r\n                            DECLARE @EquipmentsRepartition TABLE (EquipmentId UNIQUEIDENTIFIER, HarvestYearId UNIQUEIDENTIFIER, Repartition DECIMAL(18,7) NOT NULL, PRIMARY KEY (EquipmentId, HarvestYearId));\r\n\r\n                            WITH FarmCountCTE (FarmGroupId, DomainId, FarmCount) AS\r\n                            (\r\n                                SELECT F.FarmGroupId, F.DomainId, COUNT(F.FarmId)\r\n                                FROM PV.Farm F\r\n                                INNER JOIN PV.Farm F_Selected ON F.FarmGroupId = F_Selected.FarmGroupId AND F.DomainId = F_Selected.DomainId\r\n                                WHERE F.DomainId = @DomainId\r\n                                AND F_Selected.FarmId = @FarmId\r\n                                GROUP BY F.FarmGroupId, F.DomainId\r\n                            )\r\n                            INSERT INTO @EquipmentsRepartition (EquipmentId, HarvestYearId, Repartition)\r\n                            SELECT \r\n                                        EIds.Id\r\n                                        , HY.Id\r\n                                        , ISNULL(ER.Percentage, Round(1.0 / CTE.FarmCount,4,0)) AS Repartition\r\n                                FROM    @EquipmentIds EIds\r\n                            INNER JOIN  PV.Equipment E ON EIds.Id = E.Id AND E.DomainId = @DomainId\r\n                            INNER JOIN  FarmCountCTE CTE ON E.FarmGroupId = CTE.FarmGroupId AND E.DomainId = CTE.DomainId AND E.FarmGroupId IS NOT NULL\r\n                            CROSS JOIN  PV.HarvestYear HY\r\n                            LEFT OUTER  JOIN PV.EquipmentRepartition ER ON EIds.Id = ER.EquipmentId AND ER.FarmId = @FarmId AND ER.HarvestYearId = HY.Id  AND ER.DomainId = @DomainId\r\n                            WHERE       HY.DomainId = @DomainId;";

        /// <summary>
        /// Backing field for BR, created on first read.
        /// </summary>
        private BusinessResult _br;

        /// <summary>
        /// Connection used by LoadEquipmentKinds and LoadEquipmentCosts for their sessions.
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Every session and the cost loader on this instance report into this one object. The
        /// methods test IsSuccess after each step, so a failure from an earlier call also stops
        /// later calls unless the caller replaces BR.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                {
                    _br = new BusinessResult();
                }

                return _br;
            }

            set => _br = value;
        }

        private static string BuildQueryForLoadEquipmentKinds(PeriodKind periodKind, bool displayDepreciation)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT DISTINCT EK.Id AS ID_FAMILLE,");
            query.AppendLine(SqlQueryService.GetResourceStringFromTarget("EK.NameResourceId", "NOM"));
            query.AppendLine("FROM PV_System.EquipmentKind EK\r\nINNER JOIN PV.Equipment E ON EK.Id = E.EquipmentKindId\r\nINNER JOIN @EquipmentIds EIds ON E.Id = EIds.Id AND E.DomainId = @DomainId\r\nINNER JOIN PV.EquipmentMaintenance EM ON E.Id = EM.EquipmentId AND E.DomainId = EM.DomainId\r\nINNER JOIN PV.Farm F ON E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId");
            // When depreciation is hidden, this left join is paired with the IS NULL test below,
            // so any maintenance that has a depreciation row is dropped.
            if (!displayDepreciation)
            {
                query.AppendLine("LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.Id = EMD.EquipmentMaintenanceId AND EM.DomainId = EMD.DomainId");
            }

            // Equipment kinds are system rows stored under the Lanlavik domain, while the equipment
            // belongs to the caller's domain.
            query.AppendLine("WHERE EK.DomainId = @LanlavikDomainId\r\nAND E.DomainId = @DomainId");
            if (!displayDepreciation)
            {
                query.AppendLine("AND EMD.EquipmentMaintenanceId IS NULL");
            }

            // HarvestYear filters on one year; Range keeps maintenances whose start date lies
            // between both dates inclusive. Any other period kind adds no period filter at all.
            if (periodKind == PeriodKind.HarvestYear)
            {
                query.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
            }
            else if (periodKind == PeriodKind.Range)
            {
                query.AppendLine("AND (EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate)");
            }

            // Restricting F to @FarmId limits the result to equipment whose farm group contains
            // that farm.
            query.AppendLine("AND F.FarmId = @FarmId\r\nORDER BY NOM;");
            return query.ToString();
        }

        /// <summary>
        /// Column names and types here are the contract of the reader that LoadEquipmentKinds
        /// returns.
        /// </summary>
        private static DataTable CreateEquipmentKindsDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "ID_FAMILLE", typeof(int) },
                    { "NOM", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Runs the kinds query and copies every row into a detached table, so the returned reader
        /// stays usable after the session and command have been disposed. If nothing matches, the
        /// reader is empty.
        /// </summary>
        public IDataReader LoadEquipmentKinds(LoadEquipmentKindsParameters parameters)
        {
            var table = CreateEquipmentKindsDataTable();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<EquipmentMaintenance>>(this.Connect, this.BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(BuildQueryForLoadEquipmentKinds(parameters.PeriodKind, parameters.DisplayDepreciation)))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", parameters.EquipmentIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", parameters.FarmId));
                    // Period parameters are bound only for the period kind whose clause the
                    // builder appended. The two must change together, or the SQL will reference an
                    // unbound parameter.
                    if (parameters.PeriodKind == PeriodKind.HarvestYear)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", parameters.HarvestYearId));
                    }
                    else if (parameters.PeriodKind == PeriodKind.Range)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", parameters.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", parameters.EndingDate));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            table.Rows.Add(
                                SqlQueryService.GetInt32FromDataReader(reader, "ID_FAMILLE"),
                                SqlQueryService.GetStringFromDataReader(reader, "NOM"));
                        }
                    }
                }

                // The session is completed only while BR still reports success; otherwise it is
                // disposed without Complete.
                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The reader is created from the table after the session's using block has ended, so
            // it does not depend on the database connection.
            return table.CreateDataReader();
        }

        /// <summary>
        /// One row per equipment. The last five columns receive SupplyCost, FarmLaborCost,
        /// FarmLaborDuration, SupplierCost and DeprecCost, in that order, in LoadEquipmentCosts.
        /// </summary>
        private static DataTable CreateEquipmentCostsDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "ID_MATERIEL", typeof(Guid) },
                    { "NOM", typeof(string) },
                    { "IMMATRICULATION", typeof(string) },
                    { "DATE_ACHAT", typeof(DateTime) },
                    { "DATE_DERNIER_CONTROLE", typeof(DateTime) },
                    { "REFERENCE_CONTROLE", typeof(string) },
                    { "COUT_APPROS", typeof(decimal) },
                    { "COUT_MOS", typeof(decimal) },
                    { "DUREE_MOS", typeof(decimal) },
                    { "COUT_FACTURE", typeof(decimal) },
                    { "COUT_AMORTISSABLE", typeof(decimal) }
                }
            };
        }

        /// <summary>
        /// Builds the query that returns the OtherSupplyId of every supply line on the maintenances
        /// that match the filters. There is no DISTINCT, so a supply used by several maintenances
        /// appears once per use.
        /// </summary>
        private static string BuildQueryForGetSupplyIds(PeriodKind periodKind, bool displayDepreciation)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT EMS.OtherSupplyId\r\nFROM @EquipmentIds EIds\r\nINNER JOIN PV.Equipment E ON EIds.Id = E.Id AND E.DomainId = @DomainId\r\nINNER JOIN PV.EquipmentMaintenance EM ON E.Id = EM.EquipmentId AND E.DomainId = EM.DomainId\r\nINNER JOIN PV.EquipmentMaintenanceSupply EMS ON EM.Id = EMS.EquipmentMaintenanceId AND EM.DomainId = EMS.DomainId");
            if (!displayDepreciation)
            {
                query.AppendLine("LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.Id = EMD.EquipmentMaintenanceId AND EM.DomainId = EMD.DomainId");
            }

            // An @EquipmentKindId of 0 disables the kind filter and keeps every kind.
            query.AppendLine("INNER JOIN PV.Farm F ON E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId\r\nWHERE (@EquipmentKindId = 0 OR E.EquipmentKindId = @EquipmentKindId)\r\nAND F.FarmId = @FarmId");
            if (!displayDepreciation)
            {
                query.AppendLine("AND EMD.EquipmentMaintenanceId IS NULL");
            }

            if (periodKind == PeriodKind.HarvestYear)
            {
                query.AppendLine("AND EM.HarvestYearId = @HarvestYearId;");
            }
            else if (periodKind == PeriodKind.Range)
            {
                query.AppendLine("AND (EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate);");
            }

            return query.ToString();
        }

        /// <summary>
        /// Runs the supply-id query on the given connection. LoadEquipmentCosts passes its own
        /// session's connection here. The returned list is empty when no supply line matches.
        /// </summary>
        private List<Guid> GetSupplyIds(LoadEquipmentCostsParameters parameters, ConnectBase connect)
        {
            List<Guid> supplyIds = new List<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<EquipmentMaintenance>>(connect, this.BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(BuildQueryForGetSupplyIds(parameters.PeriodKind, parameters.DisplayDepreciation)))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@EquipmentKindId", parameters.EquipmentKindId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", parameters.EquipmentIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", parameters.FarmId));
                    if (parameters.PeriodKind == PeriodKind.HarvestYear)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", parameters.HarvestYearId));
                    }
                    else if (parameters.PeriodKind == PeriodKind.Range)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", parameters.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", parameters.EndingDate));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            supplyIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "OtherSupplyId"));
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return supplyIds;
        }

        /// <summary>
        /// Builds the query for the header fields of each listed equipment that has at least one
        /// maintenance passing the same kind, farm, depreciation and period filters as the
        /// maintenance query.
        /// </summary>
        private static string BuildQueryForLoadEquipmentInfo(bool displayDepreciation, PeriodKind periodKind)
        {
            var query = new StringBuilder();
            // The join to EquipmentMaintenance yields one row per maintenance, and DISTINCT
            // collapses them back to one row per equipment.
            query.AppendLine("SELECT DISTINCT E.Id\r\n, E.Name\r\n, E.Registration\r\n, E.PurchaseDate\r\n, E.LastControlDate\r\n, E.ControlReference\r\nFROM @EquipmentIds EIds\r\nINNER JOIN PV.Equipment E ON EIds.Id = E.Id AND E.DomainId = @DomainId\r\nINNER JOIN PV.EquipmentMaintenance EM ON E.Id = EM.EquipmentId AND E.DomainId = EM.DomainId");
            if (!displayDepreciation)
            {
                query.AppendLine("LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.Id = EMD.EquipmentMaintenanceId AND EM.DomainId = EMD.DomainId");
            }

            query.AppendLine("INNER JOIN PV.Farm F ON E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId\r\nWHERE (@EquipmentKindId = 0 OR E.EquipmentKindId = @EquipmentKindId)\r\nAND F.FarmId = @FarmId");
            if (!displayDepreciation)
            {
                query.AppendLine("AND EMD.EquipmentMaintenanceId IS NULL");
            }

            if (periodKind == PeriodKind.HarvestYear)
            {
                query.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
            }
            else if (periodKind == PeriodKind.Range)
            {
                query.AppendLine("AND (EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate)");
            }

            // Ordering by name sets the row order of the table produced by LoadEquipmentCosts.
            query.AppendLine("ORDER BY E.Name;");
            return query.ToString();
        }

        /// <summary>
        /// Shape of the per-maintenance reader. NB_CAMPAGNES_AMORTIS receives the HarvestYearCount
        /// from the depreciation row and is null when the maintenance has none.
        /// </summary>
        private static DataTable CreateEquipmentMaintenanceDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                   { "ID", typeof(Guid) },
                   { "DATE_DEBUT", typeof(DateTime) },
                   { "NOM_OPERATION", typeof(string) },
                   { "DUREE", typeof(decimal) },
                   { "NOM_STATUT", typeof(string) },
                   { "COMMENTAIRE", typeof(string) },
                   { "NOM_FOURNISSEUR", typeof(string) },
                   { "COUT_FOURNISSEUR", typeof(decimal) },
                   { "NB_CAMPAGNES_AMORTIS", typeof(decimal) }
                }
            };
        }

        /// <summary>
        /// Turns the maintenance info, keyed by maintenance id, into rows. Duration and supplier
        /// cost are already scaled by the farm's repartition share in the SQL.
        /// </summary>
        public IDataReader LoadEquipmentMaintenances(LoadEquipmentCostsParameters parameters)
        {
            var table = CreateEquipmentMaintenanceDataTable();

            // A null connection is passed, so this runs in its own session rather than on Connect.
            Dictionary<Guid, EquipmentMaintenanceInfo> maintenanceInfos = this.LoadEquipmentMaintenanceInfo(parameters, null);

            foreach (var item in maintenanceInfos)
            {
                table.Rows.Add(
                    item.Key,
                    item.Value.StartingDate,
                    item.Value.OperationName,
                    item.Value.Duration,
                    item.Value.StatusLabel,
                    item.Value.Comment,
                    item.Value.SupplierName,
                    item.Value.SupplierCost,
                    item.Value.HarvestYearCount);
            }

            return table.CreateDataReader();
        }

        private static DataTable CreateSupplyDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "NOM_APPRO", typeof(string) },
                    { "QUANTITE", typeof(decimal) },
                    { "SYMBOLE_UNITE", typeof(string) },
                    { "CONVERSION_UNITE", typeof(decimal) },
                    { "COMMENTAIRE", typeof(string) },
                    { "COUT", typeof(decimal) },
                    { "NUM_LOTS", typeof(string) }
                }
            };
        }

        /// <summary>
        /// Returns the supply lines of one maintenance. Quantity and cost are taken from the
        /// computed cost of that maintenance for the given farm, so they are the farm's share
        /// rather than the stored totals.
        /// </summary>
        public IDataReader LoadSupplies(Guid equipmentMaintenanceId, Guid farmId, SupplyCostKind supplyCostKind)
        {
            var table = CreateSupplyDataTable();
            // Costs are computed for this single maintenance before the query runs, in a separate
            // load that uses a null connection.
            var costs = LoadCosts(equipmentMaintenanceId.Yield(), supplyCostKind, null);

            // The batch runs in three steps. It first copies the maintenance's supply ids into
            // @NumbersTB. It then gives each supply its batch codes as one string, built by FOR
            // XML PATH(''), with ';' after every code. Finally it returns the supply rows with
            // that string minus its last character. For codes A and B the string is 'A;B;' with
            // LEN 4, and SUBSTRING(s, 0, 4) returns the 3 characters from position 1, which is
            // 'A;B'. A supply with no batch codes keeps NULL.
            string query =
                @" DECLARE @NumbersTB TABLE (OtherSupplyId uniqueidentifier, SupplyBatchNumbers nvarchar(500), DomainId int);

                                INSERT INTO @NumbersTB
                                SELECT OtherSupplyId, null, DomainId
                                FROM PV.EquipmentMaintenanceSupply EMS
                                WHERE EMS.EquipmentMaintenanceId = @EquipmentMaintenanceId
                                AND EMS.DomainId = @DomainId;

                                UPDATE T
                                SET SupplyBatchNumbers = 
                                (SELECT STUFF(SBN.Code, 1, 0, '') + ';'
                                FROM PV.EquipmentMaintenanceSupply_SupplyBatchNumber EMS_S
                                INNER JOIN PV.SupplyBatchNumber SBN ON SBN.Id = EMS_S.SupplyBatchNumberId AND SBN.DomainId = EMS_S.DomainId
                                WHERE EMS_S.EquipmentMaintenanceId = @EquipmentMaintenanceId
                                AND EMS_S.OtherSupplyId = T.OtherSupplyId
                                FOR XML PATH(''))
                                FROM @NumbersTB T;

                                SELECT 
                                S.Id as SupplyId,
                                S.Name AS SupplyName,
                                U.Symbol,
                                U.Conversion,
                                EMS.Comment,
                                SUBSTRING(T.SupplyBatchNumbers,0, LEN(T.SupplyBatchNumbers)) AS SupplyBatchNumbers
                                FROM PV.EquipmentMaintenanceSupply EMS
                                INNER JOIN PV.Supply S ON S.Id = EMS.OtherSupplyId
                                INNER JOIN PV.Unit U ON U.Id = S.UnitId
                                LEFT OUTER JOIN @NumbersTB T ON T.OtherSupplyId = EMS.OtherSupplyId AND T.DomainId = EMS.DomainId
                                WHERE EMS.EquipmentMaintenanceId = @EquipmentMaintenanceId
                                AND EMS.DomainId = @DomainId
                                ;";

            // The session is opened with a null connection, as in LoadFarmLabors.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Equipment>>((ConnectBase)null, this.BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentMaintenanceId", equipmentMaintenanceId));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var supplyId = reader.GetValue<Guid>("SupplyId");
                            var supplyName = reader.GetStringValue("SupplyName");
                            var symbol = reader.GetStringValue("Symbol");
                            var conversion = reader.GetValue<decimal>("Conversion");
                            var comment = reader.GetStringValue("Comment");
                            var batchNumber = reader.GetStringValue("SupplyBatchNumbers");
                            // Null when the maintenance has no computed cost or the farm and
                            // supply pair has no entry. The same null applies to the quantity
                            // below.
                            var cost = GetCostFarmValue(
                                costs,
                                equipmentMaintenanceId,
                                supplyId,
                                farmId,
                                item => item.FarmSupplyCosts);
                            var quantity = GetCostFarmValue(
                                costs,
                                equipmentMaintenanceId,
                                supplyId,
                                farmId,
                                item => item.FarmSupplyQuantities);

                            // Argument order follows the columns of CreateSupplyDataTable;
                            // quantity comes before the unit symbol.
                            table.Rows.Add(
                                supplyName,
                                quantity,
                                symbol,
                                conversion,
                                comment,
                                cost,
                                batchNumber);
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return table.CreateDataReader();
        }

        /// <summary>
        /// Looks up one per-farm figure of a maintenance. It takes the maintenance's cost, picks
        /// one of its dictionaries through getValues, and reads the entry keyed by the farm and
        /// item. It returns null if any of these is missing, including when getValues returns null.
        /// </summary>
        private static decimal? GetCostFarmValue(
            Dictionary<Guid, EquipmentMaintenanceCost> costs,
            Guid equipmentMaintenanceId,
            Guid supplyId,
            Guid farmId,
            Func<EquipmentMaintenanceCost, Dictionary<Tuple<Guid, Guid>, decimal>> getValues)
        {
            decimal? result = null;
            if (costs.TryGetValue(equipmentMaintenanceId, out EquipmentMaintenanceCost cost))
            {
                var item = getValues(cost);
                // The key is (farmId, itemId) with the farm first. The second element is whatever
                // id the caller passes, which may be a supply id or a farm labor id.
                if (item != null && item.TryGetValue(new Tuple<Guid, Guid>(farmId, supplyId), out decimal value))
                {
                    result = value;
                }
            }

            return result;
        }

        private static DataTable CreateFarmLaborDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "NOM_MAINDOEUVRE", typeof(string) },
                    { "DUREE", typeof(decimal) },
                    { "COUT", typeof(decimal) }
                }
            };
        }

        /// <summary>
        /// Returns the farm labor of one maintenance, with duration and cost taken from the
        /// computed costs for the given farm in the same way as LoadSupplies.
        /// </summary>
        public IDataReader LoadFarmLabors(Guid equipmentMaintenanceId, Guid farmId, SupplyCostKind supplyCostKind)
        {
            var table = CreateFarmLaborDataTable();

            var costs = LoadCosts(equipmentMaintenanceId.Yield(), supplyCostKind, null);

            // ' ' + FirstName is NULL when FirstName is NULL, so ISNULL leaves just Name without a
            // trailing space.
            string query =
                @" SELECT 
                                EMF.FarmLaborId,
                                T.Name + ISNULL(' ' + T.FirstName,'') AS FarmLaborName
                                FROM PV.EquipmentMaintenanceFarmLabor EMF
                                INNER JOIN PV.Third T ON T.Id = EMF.FarmLaborId AND T.DomainId = EMF.DomainId
                                WHERE EMF.EquipmentMaintenanceId = @EquipmentMaintenanceId
                                AND EMF.DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<Equipment>>((ConnectBase)null, this.BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EquipmentMaintenanceId", equipmentMaintenanceId));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var farmLaborId = reader.GetValue<Guid>("FarmLaborId");
                            var farmLaborName = reader.GetStringValue("FarmLaborName");
                            // The labor id goes into the supplyId argument and is matched against
                            // the labor dictionaries.
                            var cost = GetCostFarmValue(
                               costs,
                               equipmentMaintenanceId,
                               farmLaborId,
                               farmId,
                               item => item.FarmFarmLaborCosts);
                            var duration = GetCostFarmValue(
                                costs,
                                equipmentMaintenanceId,
                                farmLaborId,
                                farmId,
                                item => item.FarmFarmLaborDurations);

                            table.Rows.Add(
                                farmLaborName,
                                duration,
                                cost);
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return table.CreateDataReader();
        }

        /// <summary>
        /// Loads the header data of each equipment that has a matching maintenance, in name order,
        /// on the given connection. An empty list means no equipment matched.
        /// </summary>
        private List<EquipmentInfo> LoadEquipmentInfo(LoadEquipmentCostsParameters parameters, ConnectBase connect)
        {
            var result = new List<EquipmentInfo>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<Equipment>>(connect, BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(BuildQueryForLoadEquipmentInfo(parameters.DisplayDepreciation, parameters.PeriodKind)))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@EquipmentKindId", parameters.EquipmentKindId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", parameters.EquipmentIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", parameters.FarmId));
                    if (parameters.PeriodKind == PeriodKind.HarvestYear)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", parameters.HarvestYearId));
                    }
                    else if (parameters.PeriodKind == PeriodKind.Range)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", parameters.StartingDate));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", parameters.EndingDate));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            EquipmentInfo info = new EquipmentInfo();
                            info.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            info.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            info.Registration = SqlQueryService.GetStringFromDataReader(reader, "Registration");
                            // Purchase and last control dates may be null; they are read with an
                            // Unspecified DateTimeKind.
                            info.PurchaseDate = SqlQueryService.GetNullableDateFromDataReader(reader, "PurchaseDate", DateTimeKind.Unspecified);
                            info.LastControlDate = SqlQueryService.GetNullableDateFromDataReader(reader, "LastControlDate", DateTimeKind.Unspecified);
                            info.ControlReference = SqlQueryService.GetStringFromDataReader(reader, "ControlReference");
                            result.Add(info);
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        private static string BuildQueryForLoadEquipmentMaintenanceInfo(bool displayDepreciation, PeriodKind periodKind, int equipmentKindId)
        {
            var query = new StringBuilder();
            // The repartition prefix must come first, because the SELECT below joins to the table
            // variable that it declares.
            query.AppendLine(EquipmentRepartitionQuery);
            // Duration and SupplierCost are multiplied by the farm's share. With a duration of 10
            // and a share of 0.3333, Duration is 3.333. When no repartition row matches the
            // equipment and the maintenance's harvest year, the factor is 1. The repartition key
            // (EquipmentId, HarvestYearId) is the table's primary key, so this join adds at most
            // one row per maintenance.
            query.AppendLine(@"
                    SELECT 
                    EM.Id AS EquipmentMaintenanceId,
                    EM.StartingDate,
                    O.Name as OperationName,
                    EM.Duration * ISNULL(ER.Repartition,1) AS Duration,
                    EMS_Resource.Text as StatusLabel,
                    EM.Comment,
                    T.Name + ISNULL(' ' + T.FirstName,'') as SupplierName,
                    EMSU.Cost * ISNULL(ER.Repartition,1) as SupplierCost,
                    EMD.HarvestYearCount,
                    CAST(CASE WHEN EMD.EquipmentMaintenanceId IS NULL THEN 0 ELSE 1 END AS BIT) AS IsDeprec
                    FROM @EquipmentIds EIds
                    INNER JOIN PV.Equipment E ON EIds.Id = E.Id AND E.DomainId = @DomainId
                    INNER JOIN PV.EquipmentMaintenance EM ON E.Id = EM.EquipmentId AND E.DomainId = EM.DomainId
                    INNER JOIN PV.Operation O ON O.Id = EM.OperationId AND O.DomainId = EM.DomainId
                    INNER JOIN PV_System.EquipmentMaintenanceStatus EMS ON EMS.Id = EM.EquipmentMaintenanceStatusId
                    INNER JOIN PV.Farm F ON E.FarmGroupId = F.FarmGroupId AND E.DomainId = F.DomainId
                    LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.Id = EMD.EquipmentMaintenanceId AND EM.DomainId = EMD.DomainId
                    LEFT OUTER JOIN PV.EquipmentMaintenanceSupplier EMSU ON EMSU.EquipmentMaintenanceId = EM.Id AND EMSU.DomainId = EM.DomainId
                    LEFT OUTER JOIN PV.Third T ON T.Id = EMSU.ThirdId AND T.DomainId = EMSU.DomainId
                    LEFT OUTER JOIN @EquipmentsRepartition ER ON ER.EquipmentId = E.Id AND ER.HarvestYearId = EM.HarvestYearId");
            // Adds the join that supplies the localized status text under the alias EMS_Resource,
            // which the SELECT reads as StatusLabel. Here EMS is the status table, not a supply
            // table.
            query.AppendLine(SqlQueryService.GetResourceStringJoin("EMS", "EMS_Resource", "NameResourceId", out var _));
            query.AppendLine("WHERE F.FarmId = @FarmId");
            // The kind clause is appended only for a nonzero kind, which gives the same result as
            // the "= 0 OR" test used in the other builders.
            if (equipmentKindId != 0)
            {
                query.AppendLine("AND E.EquipmentKindId = @EquipmentKindId");
            }

            if (!displayDepreciation)
            {
                query.AppendLine("AND EMD.EquipmentMaintenanceId IS NULL");
            }

            if (periodKind == PeriodKind.HarvestYear)
            {
                query.AppendLine("AND EM.HarvestYearId = @HarvestYearId");
            }
            else if (periodKind == PeriodKind.Range)
            {
                query.AppendLine("AND (EM.StartingDate >= @StartingDate AND EM.StartingDate <= @EndingDate)");
            }

            query.AppendLine("ORDER BY EM.StartingDate, O.Name;");
            return query.ToString();
        }

        /// <summary>
        /// Runs the maintenance query on the given connection, or in a separate session when
        /// connect is null. It returns the rows keyed by maintenance id, and the result is empty if
        /// nothing matches.
        /// </summary>
        private Dictionary<Guid, EquipmentMaintenanceInfo> LoadEquipmentMaintenanceInfo(LoadEquipmentCostsParameters parameters, ConnectBase connect)
        {
            var result = new Dictionary<Guid, EquipmentMaintenanceInfo>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<EquipmentMaintenance>>(connect, this.BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(BuildQueryForLoadEquipmentMaintenanceInfo(parameters.DisplayDepreciation, parameters.PeriodKind, parameters.EquipmentKindId)))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@EquipmentKindId", parameters.EquipmentKindId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", parameters.EquipmentIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", parameters.FarmId));
                    // The harvest year and both dates are always bound, whatever the period kind.
                    // The nullable date parameters allow a harvest-year request with no dates.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", parameters.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", parameters.StartingDate));
                    command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", parameters.EndingDate));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid id = SqlQueryService.GetGuidFromDataReader(reader, "EquipmentMaintenanceId");
                            bool isDeprec = SqlQueryService.GetBoolFromDataReader(reader, "IsDeprec");
                            DateTime startingDate = SqlQueryService.GetDateFromDataReader(reader, "StartingDate", DateTimeKind.Unspecified);
                            string operationName = SqlQueryService.GetStringFromDataReader(reader, "OperationName");
                            decimal? duration = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Duration");
                            string statusLabel = SqlQueryService.GetStringFromDataReader(reader, "StatusLabel");
                            string comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                            string supplierName = SqlQueryService.GetStringFromDataReader(reader, "SupplierName");
                            decimal? supplierCost = SqlQueryService.GetNullableDecimalFromDataReader(reader, "SupplierCost");
                            int? harvestYearCount = SqlQueryService.GetNullableIntFromDataReader(reader, "HarvestYearCount");
                            // Dictionary.Add throws on a repeated key, so the query has to return
                            // each maintenance at most once.
                            result.Add(id, new EquipmentMaintenanceInfo
                            {
                                Id = id,
                                IsDeprec = isDeprec,
                                StartingDate = startingDate,
                                OperationName = operationName,
                                Duration = duration,
                                StatusLabel = statusLabel,
                                Comment = comment,
                                SupplierName = supplierName,
                                SupplierCost = supplierCost,
                                HarvestYearCount = harvestYearCount,
                            });
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the listed maintenances with MaintenanceCostLoader. It then computes each one's
        /// cost from the loader's repartitions, supply prices and third prices for the requested
        /// cost kind, and keys the result by maintenance id. An empty id list gives an empty
        /// dictionary whenever the loader returns no maintenances.
        /// </summary>
        private Dictionary<Guid, EquipmentMaintenanceCost> LoadCosts(IEnumerable<Guid> equipmentMaintenanceIds, SupplyCostKind supplyCostKind, ConnectBase connect)
        {
            var result = new Dictionary<Guid, EquipmentMaintenanceCost>();
            MaintenanceCostLoader loader = new MaintenanceCostLoader(connect, BR);
            loader.Load(equipmentMaintenanceIds);
            foreach (var equipmentMaintenance in loader.Maintenances)
            {
                // The loaded data is shared by every Compute call in the loop; only the
                // maintenance changes from one call to the next.
                EquipmentMaintenanceCost cost = MaintenanceCostComputer.Compute(
                    equipmentMaintenance,
                    loader.Repartitions,
                    loader.SupplyPrices,
                    loader.ThirdPrices,
                    supplyCostKind);
                result.Add(equipmentMaintenance.Id, cost);
            }

            return result;
        }

        /// <summary>
        /// Builds one cost row per matching equipment by chaining the loaders on a single session
        /// connection: supply ids, then supply prices, maintenance info, equipment info and finally
        /// computed costs. After each step it checks BR, and on the first failure it returns an
        /// empty reader.
        /// </summary>
        public IDataReader LoadEquipmentCosts(LoadEquipmentCostsParameters parameters)
        {
            var table = CreateEquipmentCostsDataTable();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<EquipmentMaintenance>>(this.Connect, this.BR))
            {
                // Helpers that receive session.Connection run their queries on this outer
                // session's connection.
                List<Guid> supplyIds = this.GetSupplyIds(parameters, session.Connection);

                // Returning from inside the using block disposes the session without calling
                // Complete.
                if (!BR.IsSuccess)
                {
                    return table.CreateDataReader();
                }

                // Supply prices for the collected supply ids, the farm and the harvest year are
                // computed here, before the maintenance costs are loaded and computed.
                VelreTo engine = new VelreTo();
                engine.ComputeSupplyPrices(supplyIds, parameters.FarmId, parameters.HarvestYearId, session.Connection, BR);

                if (!BR.IsSuccess)
                {
                    return table.CreateDataReader();
                }

                // Provides both the maintenance ids for LoadCosts and the IsDeprec flag used in
                // the totals below.
                Dictionary<Guid, EquipmentMaintenanceInfo> maintenanceInfos = this.LoadEquipmentMaintenanceInfo(parameters, session.Connection);

                if (!BR.IsSuccess)
                {
                    return table.CreateDataReader();
                }

                List<EquipmentInfo> equipmentInfos = this.LoadEquipmentInfo(parameters, session.Connection);

                if (!BR.IsSuccess)
                {
                    return table.CreateDataReader();
                }

                // Costs are computed only for the maintenances that passed the kind, farm,
                // depreciation and period filters.
                Dictionary<Guid, EquipmentMaintenanceCost> maintenanceCosts = LoadCosts(maintenanceInfos.Keys, parameters.SupplyCostKind, session.Connection);

                if (!BR.IsSuccess)
                {
                    return table.CreateDataReader();
                }

                // Each returned equipment gets its own accumulator, so equipment without any
                // computed cost still appears in the output.
                Dictionary<Guid, EquipmentCost> equipmentCosts = new Dictionary<Guid, EquipmentCost>();
                foreach (var equipmentId in equipmentInfos.Select(item => item.Id))
                {
                    equipmentCosts.Add(equipmentId, new EquipmentCost());
                }

                foreach (var equipmentMaintenanceCosts in maintenanceCosts)
                {
                    var equipmentId = equipmentMaintenanceCosts.Value.EquipmentId;
                    // The indexer throws KeyNotFoundException if a cost names equipment that is
                    // missing from equipmentInfos. Both queries apply the same filters, so a
                    // matching maintenance's equipment is normally listed.
                    var costs = equipmentCosts[equipmentId];
                    // Each ByFarm dictionary is indexed by the requested farm, and the indexer
                    // throws if that farm has no entry.
                    costs.SupplyCost += equipmentMaintenanceCosts.Value.SupplyCostByFarm[parameters.FarmId];
                    costs.FarmLaborDuration += equipmentMaintenanceCosts.Value.FarmLaborDurationByFarm[parameters.FarmId];
                    costs.FarmLaborCost += equipmentMaintenanceCosts.Value.FarmLaborCostByFarm[parameters.FarmId];
                    costs.SupplierCost += equipmentMaintenanceCosts.Value.SupplierCostByFarm[parameters.FarmId];
                    // For a depreciated maintenance, supply, labor and supplier cost are also
                    // added to DeprecCost, on top of the separate totals above. With supply 100,
                    // labor 50 and supplier 20, each column rises by its own part and DeprecCost
                    // rises by 170.
                    if (maintenanceInfos[equipmentMaintenanceCosts.Value.EquipmentMaintenanceId].IsDeprec)
                    {
                        costs.DeprecCost += equipmentMaintenanceCosts.Value.SupplyCostByFarm[parameters.FarmId]
                            + equipmentMaintenanceCosts.Value.FarmLaborCostByFarm[parameters.FarmId]
                            + equipmentMaintenanceCosts.Value.SupplierCostByFarm[parameters.FarmId];
                    }
                }

                // Rows follow the name order of equipmentInfos, and the arguments follow the
                // column order of CreateEquipmentCostsDataTable.
                foreach (var info in equipmentInfos)
                {
                    var costs = equipmentCosts[info.Id];

                    table.Rows.Add(
                        info.Id,
                        info.Name,
                        info.Registration,
                        info.PurchaseDate,
                        info.LastControlDate,
                        info.ControlReference,
                        costs.SupplyCost,
                        costs.FarmLaborCost,
                        costs.FarmLaborDuration,
                        costs.SupplierCost,
                        costs.DeprecCost);
                }

                // Reached only when every step succeeded, since each failure returns earlier; the
                // check also covers anything recorded while building rows.
                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return table.CreateDataReader();
        }
    }
}
