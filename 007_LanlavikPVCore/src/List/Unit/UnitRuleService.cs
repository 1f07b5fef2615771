/*
 * Runs database checks on units before they are saved or deleted. CheckUnits calls the name and
 * symbol checks for each unit. Each check builds an IF EXISTS query that returns 1 when another
 * unit with the same usage code matches the name or symbol, directly or through its
 * resource-string column, and then records a critical Unicity violation on that property.
 * CheckUnitsUsed opens one connection, runs a fixed series of per-column table lookups plus a
 * UnitSettings lookup, collects every referenced id into a shared set and flags each one as
 * already used. SQL errors become violations in the result instead of propagating.
 */
namespace Lanlavik.PV.Core.List.Unit
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.ServiceModel;
    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Service des règles métier des unités.
    /// </summary>
    public class UnitRuleService : ServiceBase, IUnitRuleService
    {
        #region Methods

        /// <summary>
        /// Contrôle une liste d'unités.
        /// </summary>
        /// <param name="units">Liste des unités à contrôler.</param>
        /// <param name="businessResult">Résultat de contrôle.</param>
        public void CheckUnits(UnitCollection units, BusinessResult businessResult)
        {
            // Both checks run for every unit, so one unit can get a name violation and a symbol
            // violation in the same result. Each check opens its own connection.
            foreach (Unit unit in units)
            {
                this.CheckUnitNameUnicity(unit, businessResult);
                this.CheckUnitSymbolUnicity(unit, businessResult);
            }
        }

        /// <summary>
        /// Contrôle l'unicité du nom de l'unité.
        /// </summary>
        /// <param name="unit">Unité à contrôler.</param>
        /// <param name="businessResult">Résultat du contrôle.</param>
        public void CheckUnitNameUnicity(Unit unit, BusinessResult businessResult)
        {
            // A null result is replaced by a local instance, so any violation found in that case
            // is not visible to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // A null unit is rejected here, before any connection is opened.
            ParameterHelper.CheckNullParameter(unit, "unit");

            using (Connect connect = new Connect())
            {
                try
                {
                    // The match is on either the stored Name or the resource-based name column,
                    // within the same UnitUsageCode. Id <> @Id excludes the unit itself, so
                    // updating a unit does not collide with its own row. The DomainId group is
                    // left open here and closed further down.
                    string query =
                        "IF EXISTS (SELECT     PV.Unit.Id, " + SqlQueryService.GetFilterResourceString("PV.Unit.NameResourceId") + " \r\n" +
                        "                                 FROM       PV.Unit \r\n" +
                        "                                 WHERE (PV.Unit.Name = @Name OR " + SqlQueryService.GetFilterResourceString("PV.Unit.NameResourceId") + " = @Name) AND UnitUsageCode = @UnitUsageCode AND Id <> @Id AND (DomainId = @DomainId ";

                    // Non-referential units are compared against both the current domain and the
                    // Lanlavik domain, so a user unit cannot reuse a referential unit's name.
                    // Referential units are compared within @DomainId only.
                    if (unit.IsReferential != 1)
                    {
                        query += "OR DomainId = @LanlavikDomainId";
                    }

                    // The two closing parentheses end the DomainId group and the EXISTS subquery.
                    // The query then yields 1 if a clashing row exists and 0 otherwise.
                    query += "))" +
                        "\r\n                                        SELECT 1\r\n" +
                        "                                    ELSE\r\n" +
                        "                                        SELECT 0";
                    // The connection is opened inside the try, so a SqlException raised while
                    // opening it also goes to the data exception handler.
                    connect.Open();
                    SqlCommand command = connect.CreateSqlCommand(query);
                    // Values are bound as parameters; only the resource-string column expressions
                    // are concatenated into the SQL text.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", unit.Name, false));
                    // The usage enum is stored as a string code, so it is converted with
                    // EnumHelperPV before being compared with UnitUsageCode.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitUsageCode", EnumHelperPV.StringValueOf(unit.UnitUsage), false));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", unit.Id));
                    // The bound parameters must match the SQL built above. For a referential unit,
                    // the single parameter must supply @DomainId. Otherwise, both @DomainId and
                    // @LanlavikDomainId are bound.
                    if (unit.IsReferential == 1)
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    }

                    // The query ends with SELECT 1 or SELECT 0, so the scalar is an int and the
                    // cast holds. For example, a user unit named like a referential unit with the
                    // same usage returns 1.
                    int scalar = (int)command.ExecuteScalar();
                    if (scalar > 0)
                    {
                        // The name is passed as the message argument so the error text can quote
                        // it.
                        string[] fieldArguments = new String[] { unit.Name };

                        // The violation is attached to the Name property of this unit's entry in
                        // the result, at critical level.
                        businessResult.EntitiesRef[unit].PropertiesRef["Name"].Violations.Add(
                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                            BusinessViolationLevel.Critical,
                                            "Core.List.Unit.Message.UnitNameUnicityError",
                                            fieldArguments);
                    }
                }
                catch (SqlException originalException)
                {
                    // SQL failures are analysed into violations on the unit rather than thrown, so
                    // CheckUnits continues with the symbol check and the following units.
                    SqlDataExceptionHandler<Unit> sqlDataHandler = new SqlDataExceptionHandler<Unit>();
                    sqlDataHandler.Analyze(originalException, unit, businessResult);
                }
            }
        }

        /// <summary>
        /// Contrôle l'unicité du symbole de l'unité.
        /// </summary>
        /// <param name="unit">Unité à contrôler.</param>
        /// <param name="businessResult">Résultat du contrôle.</param>
        public void CheckUnitSymbolUnicity(Unit unit, BusinessResult businessResult)
        {
            // This uses the same null handling as the name check: violations recorded in a local
            // result are not seen by the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ParameterHelper.CheckNullParameter(unit, "unit");
            string query;
            using (Connect connect = new Connect())
            {
                try
                {
                    // This mirrors the name check, using Symbol and its resource column, with the
                    // same usage-code filter, self-exclusion and open DomainId group.
                    query = "IF EXISTS (SELECT PV.Unit.Id, " + SqlQueryService.GetFilterResourceString("PV.Unit.SymbolResourceId") + "\r\n" +
                                        "                            \r\n" +
                                        "                                           FROM PV.Unit\r\n" +
                                        "                                            WHERE (PV.Unit.Symbol = @Symbol OR " + SqlQueryService.GetFilterResourceString("PV.Unit.SymbolResourceId") + " = @Symbol)\r\n" +
                                        "                                                AND UnitUsageCode = @UnitUsageCode \r\n" +
                                        "                                                AND Id <> @Id \r\n" +
                                        "                                                AND (DomainId = @DomainId ";

                    // Non-referential units are also compared with units of the Lanlavik domain.
                    if (unit.IsReferential != 1)
                    {
                        query += "OR DomainId = @LanlavikDomainId";
                    }

                    // This closes the DomainId group and the EXISTS subquery; a result of 1 means
                    // another unit already uses the symbol.
                    query += "))\r\n" +
                                "                                SELECT 1\r\n" +
                                "                             ELSE\r\n" +
                                "                                SELECT 0;";
                    connect.Open();
                    SqlCommand command = connect.CreateSqlCommand(query);
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Symbol", unit.Symbol, false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitUsageCode", EnumHelperPV.StringValueOf(unit.UnitUsage), false));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", unit.Id));

                    // The parameter set must mirror the optional @LanlavikDomainId clause added to
                    // the query.
                    if (unit.IsReferential == 1)
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    }

                    // For example, the symbol kg on another unit id with the same usage code in a
                    // compared domain gives 1 and a violation, while the unit's own row is never
                    // counted.
                    int scalar = (int)command.ExecuteScalar();
                    if (scalar > 0)
                    {
                        string[] fieldArguments = new String[] { unit.Symbol };

                        // This is recorded on the Symbol property, separately from any Name
                        // violation on the same unit.
                        businessResult.EntitiesRef[unit].PropertiesRef["Symbol"].Violations.Add(
                                            BusinessErrorKindsPV.FieldRef.Unicity,
                                            BusinessViolationLevel.Critical,
                                            "Core.List.Unit.Message.UnitSymbolUnicityError",
                                            fieldArguments);
                    }
                }
                catch (SqlException originalException)
                {
                    // As with the name check, the SQL error is turned into violations on the unit
                    // instead of escaping.
                    SqlDataExceptionHandler<Unit> sqlDataHandler = new SqlDataExceptionHandler<Unit>();
                    sqlDataHandler.Analyze(originalException, unit, businessResult);
                }
            }
        }

        /// <summary>
        /// Contrôle si une unité est référencée dans un concept.
        /// </summary>
        /// <param name="deletedIds">Liste des ids à vérifier.</param>
        /// <param name="businessResult">Listes des Ids en erreur.</param>
        public void CheckUnitsUsed(List<Guid> deletedIds, out BusinessResult businessResult)
        {
            // The out result always starts fresh. Violations raised inside the per-table helpers
            // are collected separately in usedUnitsResult and merged at the end.
            businessResult = new BusinessResult();
            BusinessResult<HashSet<Unit>> usedUnitsResult = new BusinessResult<HashSet<Unit>>();
            // Duplicates in deletedIds collapse here, and the set is sent as a table-valued
            // parameter to every lookup.
            HashSet<Guid> unitIdsToCheck = new HashSet<Guid>(deletedIds);
            // This is a shared accumulator: every helper adds referenced ids into it, so a unit
            // used in several tables is still reported only once.
            HashSet<Guid> unitIds = new HashSet<Guid>();

            // Vérification de l'utilisation des unités pour chaque concept.
            using (Connect connect = new Connect())
            {
                try
                {
                    // One open connection serves all the lookups, which run one after another on
                    // it.
                    connect.Open();
                    // Each call checks one unit column of one table. A table with several unit
                    // columns, such as PV.Plot or PV.FertiPlot, is checked once per column.
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Crop", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Crop", "ResidueYieldUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Equipment", "CapacityUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Harvest", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Plot", "YieldUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Plot", "SurfaceUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Plot", "ResidueYieldUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.SoilAnalysis_AnalysisData", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Supply", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.Supply", "PurchaseUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.ActionSupport_Harvest", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.BotaSpecSettings_BotaSpec", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.UnitPlotKind_UnitSettings", "UnitId", unitIds, usedUnitsResult, connect);
                    // UnitSettings holds four unit columns and is queried by its own helper rather
                    // than once per column.
                    CheckUnitUsedInUnitSettings(unitIdsToCheck, unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.FertiPlot", "PenultimateYieldUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.FertiPlot", "PreviousYieldUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.FertiPlot", "YieldUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.NumericLegend", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.ItemSupplyEntry", "DisplayUnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.TransferInvoiceItem", "UnitId", unitIds, usedUnitsResult, connect);
                    CheckUnitsUsedInConcept(unitIdsToCheck, "PV.HarvestInvoiceLineDestination", "UnitId", unitIds, usedUnitsResult, connect);

                    // Each collected id becomes an entity entry holding only that id, with an
                    // Info-level UsingError violation.
                    foreach (var unitId in unitIds)
                    {
                        var unit = new Unit { Id = unitId };
                        businessResult.EntitiesRef[unit]
                            .Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Info, "Core.List.Unit.Message.UnitAlreadyUsed");
                    }

                    // Merging last brings in the SQL errors that the helpers caught themselves,
                    // alongside the usage violations.
                    businessResult.Merge(usedUnitsResult);
                }
                catch (SqlException exc)
                {
                    // This is reached when opening the connection or building a command fails; the
                    // SQL message becomes the violation argument.
                    var args = new String[] { exc.Message };
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.BadRequest, BusinessViolationLevel.Critical, "Core.List.Unit.Message.Message.UnitNotDeleted", args);
                }
            }
        }

        /// <summary>
        /// Vérifie si l'unité est utilisée dans UnitSettings.
        /// </summary>
        /// <param name="unitIdsToCheck">Ids des unités à check.</param>
        /// <param name="unitIds">Hashset dans lequel on ajoute les ids en cas d'erreur.</param>
        /// <param name="businessResult">Résultat du check.</param>
        /// <param name="connect">Connexion.</param>
        private static void CheckUnitUsedInUnitSettings(HashSet<Guid> unitIdsToCheck, HashSet<Guid> unitIds, BusinessResult<HashSet<Unit>> businessResult, Connect connect)
        {
            // The query matches UnitSettings rows in the current domain or the Lanlavik domain
            // where any of the four unit columns is in the checked set.
            string query =
                                    " SELECT  DistanceUnitId, \r\n" +
                                    "                                        SprayVolumeUnitId, \r\n" +
                                    "                                        PMGUnitId, \r\n" +
                                    "                                        SowingDensityUnitId\r\n" +
                                    "                                FROM PV.UnitSettings\r\n" +
                                    "                                WHERE PV.UnitSettings.DomainId IN (@DomainId, @LanlavikDomainId)\r\n" +
                                    "                                AND ((DistanceUnitId IN (SELECT Id FROM @UnitIds)) \r\n" +
                                    "                                    OR (SprayVolumeUnitId IN (SELECT Id FROM @UnitIds)) \r\n" +
                                    "                                    OR (PMGUnitId IN (SELECT Id FROM @UnitIds)) \r\n" +
                                    "                                    OR (SowingDensityUnitId IN (SELECT Id FROM @UnitIds)))";
            var command = connect.CreateSqlCommand(query);

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", unitIdsToCheck));

            try
            {
                // The reader is disposed before returning, so the shared connection is free for
                // the next lookup.
                using (var resultReader = command.ExecuteReader())
                {
                    while (resultReader.Read())
                    {
                        unitIds.Add(SqlQueryService.GetGuidFromDataReader(resultReader, "DistanceUnitId"));
                        unitIds.Add(SqlQueryService.GetGuidFromDataReader(resultReader, "SprayVolumeUnitId"));
                        unitIds.Add(SqlQueryService.GetGuidFromDataReader(resultReader, "PMGUnitId"));
                        unitIds.Add(SqlQueryService.GetGuidFromDataReader(resultReader, "SowingDensityUnitId"));
                    }
                }
            }
            catch (SqlException exc)
            {
                // A failure here is recorded on the shared usage result and does not stop the
                // remaining lookups in CheckUnitsUsed.
                var args = new String[] { exc.Message };
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.BadRequest, BusinessViolationLevel.Critical, "Core.List.Unit.Message.UnitNotDeleted", args);
            }
        }

        /// <summary>
        /// Vérifie si une unité est référencée dans un nomemclature concept.
        /// </summary>
        /// <param name="unitIdsToCheck">Ids des unités à check.</param>
        /// <param name="tableName">Table physique du concept à checker.</param>
        /// <param name="propertyName">Nom de la propriété de la table à checker.</param>
        /// <param name="unitIds">Hashset dans lequel on ajoute les ids en cas d'erreur.</param>
        /// <param name="businessResult">Résultat du check.</param>
        /// <param name="connect">Connexion.</param>
        private static void CheckUnitsUsedInConcept(HashSet<Guid> unitIdsToCheck, string tableName, string propertyName, HashSet<Guid> unitIds, BusinessResult<HashSet<Unit>> businessResult, Connect connect)
        {
            // string.Format fills {0} and {1} with the table and column names, which cannot be SQL
            // parameters. The only names used are the fixed ones passed by CheckUnitsUsed.
            string query =
                                    " SELECT {0}.{1} AS UnitId\r\n" +
                                    "                                FROM {0}\r\n" +
                                    "                                WHERE {0}.{1} IN (SELECT Id FROM @UnitIds)\r\n" +
                                    "                                AND {0}.DomainId IN (@DomainId, @LanlavikDomainId);";
            // InvariantCulture keeps the formatting independent of the current culture. For
            // example, PV.Plot and SurfaceUnitId give SELECT PV.Plot.SurfaceUnitId AS UnitId FROM
            // PV.Plot with the same WHERE filters.
            query = string.Format(System.Globalization.CultureInfo.InvariantCulture, query, tableName, propertyName);
            var command = connect.CreateSqlCommand(query);
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // Rows from both the current domain and the Lanlavik domain count as uses.
            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@UnitIds", unitIdsToCheck));

            try
            {
                using (var resultReader = command.ExecuteReader())
                {
                    while (resultReader.Read())
                    {
                        // The column is aliased UnitId, so the reader uses the same name whatever
                        // the source column is.
                        unitIds.Add(SqlQueryService.GetGuidFromDataReader(resultReader, "UnitId"));
                    }
                }
            }
            catch (SqlException exc)
            {
                // As in the UnitSettings helper, the error is recorded and the caller moves on to
                // the next table and column.
                var args = new String[] { exc.Message };
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.BadRequest, BusinessViolationLevel.Critical, "Core.List.Unit.Message.UnitNotDeleted", args);
            }
        }

        #endregion
    }
}
