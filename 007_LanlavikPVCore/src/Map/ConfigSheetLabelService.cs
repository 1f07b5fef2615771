/*
 * Reads and rewrites the ordered list of variable labels attached to one sheet of a map category,
 * and deletes labels in bulk when sheets or users are removed. LoadSheetLabels and
 * UpdateSheetLabels first resolve the map kind and sheet id to a PV.MapCategorySheet row through
 * GetMapCategorySheetId, on the same open connection. They then work on the PV.SheetLabel rows
 * keyed by that id and the current domain. SQL errors in these two methods become violations on a
 * BusinessResult, through SqlDataExceptionHandlerSheetLabel, instead of being thrown. The two
 * delete methods run on a connection supplied by the caller and let SQL errors escape.
 */
using System;
using Lanlavik.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using System.Transactions;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Map;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Implémentation du service.
    /// </summary>
    public class ConfigSheetLabelService : ServiceBase, IConfigSheetLabelService
    {
        #region Private

        /// <summary>
        /// Returns the PV.MapCategorySheet id that links the given sheet to the map identified by
        /// mapKind, limited to the current domain on both joined tables. Guid.Empty means either
        /// that no row matched or that a SqlException occurred, and only the violation added to
        /// businessResult tells the two cases apart.
        /// </summary>
        private System.Guid GetMapCategorySheetId(Lanlavik.Progiciel.Data.Connect connection, MapKind mapKind, System.Guid sheetId, BusinessResult businessResult)
        {
            var mapCategorySheetId = Guid.Empty;

            var query = @"SELECT PV.MapCategorySheet.Id as Id
                                              FROM PV.MapCategorySheet 
                                              INNER JOIN PV.MapCategory  on PV.MapCategory.Id = PV.MapCategorySheet.MapCategoryId
                                              WHERE 
		                                            PV.MapCategory.MapId = @MapId
		                                            AND
		                                            PV.MapCategorySheet.SheetId = @SheetId
		                                            AND
		                                            PV.MapCategorySheet.DomainId = @DomainId
		                                            AND
		                                            PV.MapCategory.DomainId = @DomainId;";

            try
            {
                using (var command = connection.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("SheetId", sheetId));
                    // The map id is the enum's string value converted to an integer, so a mapKind
                    // whose string value is not numeric makes Convert.ToInt32 throw a
                    // FormatException, which the SqlException catch does not handle.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("MapId", Convert.ToInt32(EnumHelperPV.StringValueOf(mapKind))));

                    using (var dataReader = command.ExecuteReader())
                    {
                        // Only the first row is read; any further rows matched by the join are
                        // ignored.
                        if (dataReader.Read())
                        {
                            mapCategorySheetId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                var sqldataExceptionHandlerSheetLabel = new SqlDataExceptionHandlerSheetLabel();
                sqldataExceptionHandlerSheetLabel.Analyze(ex, businessResult);

                return System.Guid.Empty;
            }

            return mapCategorySheetId;
        }

        #endregion

        #region IConfigSheetLabelService Members

        /// <summary>
        /// charger les infos SheetLabel.
        /// </summary>
        /// <returns>Les données SheetLabel.</returns>
        public SheetLabelCollection LoadSheetLabels(MapKind mapKind, Guid sheetId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapKind, "mapKind");
            ParameterHelper.CheckNullParameter(sheetId, "sheetId");

            // A fresh result is created here so the out parameter is always assigned; failures in
            // the lookup and in the load both add violations to it.
            businessResult = new BusinessResult();

            using (var connection = new Lanlavik.Progiciel.Data.Connect())
            {
                SheetLabelCollection sheetLabelCollection = null;

                // The connection is opened once and shared with GetMapCategorySheetId, so the
                // lookup and the label query run on the same session.
                connection.Open();

                // A failed or empty lookup does not stop the method; the label query below then
                // runs with Guid.Empty as MapCategorySheetId.
                var mapCategorySheetId = GetMapCategorySheetId(connection, mapKind, sheetId, businessResult);

                var query = @"SELECT
                                        PV.SheetLabel.VariableId as VariableId,
                                        PV.SheetLabel.SheetLabelOrder as SheetLabelOrder
                                        FROM PV.SheetLabel 
                                        WHERE 
		                                            PV.SheetLabel.MapCategorySheetId = @MapCategorySheetId
		                                            AND
		                                            PV.SheetLabel.DomainId = @DomainId
                                        ORDER BY  PV.SheetLabel.SheetLabelOrder;";

                try
                {
                    using (var command = connection.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("MapCategorySheetId", mapCategorySheetId));

                        using (var dataReader = command.ExecuteReader())
                        {
                            // The collection is created as soon as the reader opens, so a sheet
                            // with no labels yields an empty collection; null is returned only
                            // after a SqlException.
                            sheetLabelCollection = new SheetLabelCollection();

                            // Rows arrive sorted by SheetLabelOrder, so the collection keeps that
                            // order; for stored orders 3, 1, 2 the labels are added as 1, 2, 3.
                            while (dataReader.Read())
                            {
                                var sheetLabel = new SheetLabel();
                                // The label's Id holds the referenced VariableId, not a key of the
                                // PV.SheetLabel row itself.
                                sheetLabel.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "VariableId");
                                sheetLabel.Order = SqlQueryService.GetIntFromDataReader(dataReader, "SheetLabelOrder");

                                sheetLabelCollection.Add(sheetLabel);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    var sqldataExceptionHandlerSheetLabel = new SqlDataExceptionHandlerSheetLabel();
                    sqldataExceptionHandlerSheetLabel.Analyze(ex, businessResult);

                    return null;
                }

                return sheetLabelCollection;
            }
        }

        /// <summary>
        /// Mettre à jour les infos SheetLabel.
        /// </summary>
        public void UpdateSheetLabels(MapKind mapKind, Guid sheetId, SheetLabelCollection sheetLabels, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapKind, "mapKind");
            ParameterHelper.CheckNullParameter(sheetId, "sheetId");

            var rule = new SheetLabelRuleService();
            // CheckSheetLabelUnicity assigns businessResult; when it reports violations nothing
            // below runs and the stored labels stay unchanged.
            rule.CheckSheetLabelUnicity(sheetLabels, out businessResult);

            if (!businessResult.HasViolations())
            {
                // The update replaces the whole label set of the sheet: all its labels in the
                // domain are deleted, then each incoming label is inserted again with its order.
                var queryDeleteSheetLabels = @"DELETE PV.SheetLabel 
                                        FROM PV.SheetLabel
                                        WHERE 
		                                            PV.SheetLabel.MapCategorySheetId = @MapCategorySheetId
		                                            AND
		                                            PV.SheetLabel.DomainId = @DomainId;";

                var queryInsertSheetLabels = @"INSERT INTO PV.SheetLabel (VariableId, MapCategorySheetId, DomainId, SheetLabelOrder)
                                            VALUES (@VariableId, @MapCategorySheetId, @DomainId, @SheetLabelOrder);";

                // RequiresNew gives this update its own transaction, independent of any ambient
                // one, so the delete and the inserts commit or roll back together and apart from
                // the caller's work.
                using (var transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (var connection = new Lanlavik.Progiciel.Data.Connect())
                    {
                        connection.Open();

                        // The lookup runs inside the scope on the same connection; a SQL failure
                        // here adds a violation, which skips the writes and keeps the scope from
                        // completing.
                        var mapCategorySheetIdConfigured = GetMapCategorySheetId(connection, mapKind, sheetId, businessResult);

                        // When no MapCategorySheet row matches, nothing is deleted or inserted and
                        // no violation is added, so the scope completes with no change and the
                        // caller sees no error.
                        if (!businessResult.HasViolations() && mapCategorySheetIdConfigured != System.Guid.Empty)
                        {
                            try
                            {
                                using (var command = connection.CreateSqlCommand(queryDeleteSheetLabels))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapCategorySheetId", mapCategorySheetIdConfigured));

                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                var sqldataExceptionHandlerSheetLabel = new SqlDataExceptionHandlerSheetLabel();
                                // A failed delete is recorded in businessResult; the inserts still
                                // run, but the violation keeps the scope from completing, so
                                // nothing is committed.
                                sqldataExceptionHandlerSheetLabel.Analyze(ex, businessResult);
                            }

                            foreach (var sheetLabel in sheetLabels)
                            {
                                // Null entries in the incoming collection are skipped rather than
                                // inserted.
                                if (sheetLabel != null)
                                {
                                    try
                                    {
                                        using (var command = connection.CreateSqlCommand(queryInsertSheetLabels))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", sheetLabel.Id));
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapCategorySheetId", mapCategorySheetIdConfigured));
                                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetLabelOrder", sheetLabel.Order));

                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    catch (SqlException ex)
                                    {
                                        var sqldataExceptionHandlerSheetLabel = new SqlDataExceptionHandlerSheetLabel();
                                        // Passing the label lets the handler attach a foreign key
                                        // violation on VariableId to that entity rather than to
                                        // the result as a whole.
                                        sqldataExceptionHandlerSheetLabel.Analyze(ex, sheetLabel, businessResult);

                                        // The first failed insert ends the loop; the remaining
                                        // labels are not attempted, and the recorded violation
                                        // leaves the transaction uncompleted.
                                        break;
                                    }
                                }
                            }
                        }

                        if (!businessResult.HasViolations())
                        {
                            // Complete is called only with no violations; disposing the scope
                            // without it rolls back the delete and any inserts already made.
                            transactionScope.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supprimer les infos SheetLabel dont la feuille a été supprimée.
        /// </summary>
        public void DeleteSheetLabel(Lanlavik.Progiciel.Data.Connect connection, List<System.Guid> mapCategorySheetIds)
        {
            // Runs on the caller's connection, so it takes part in whatever transaction the caller
            // holds; the sheet ids arrive as a table-valued parameter that the query reads with
            // Select Id From.
            var queryDeleteSheetLabels = @"DELETE FROM PV.SheetLabel
                                                                        WHERE (PV.SheetLabel.MapCategorySheetId IN (Select Id From @MapCategorySheetIds)
                                                                        OR PV.SheetLabel.MapSheetSettingsId IN
                                                                        (Select Id From PV.MapSheetSettings Where PV.MapSheetSettings.MapCategorySheetId IN (Select Id From @MapCategorySheetIds)))
                                                                        AND PV.SheetLabel.DomainId = @DomainId;";

            // Labels are matched directly on the given sheet ids or through PV.MapSheetSettings,
            // limited to the current domain; SQL errors propagate to the caller.
            using (var command = connection.CreateSqlCommand(queryDeleteSheetLabels))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapCategorySheetIds", mapCategorySheetIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Supprimer les infos SheetLabel dont l'user a été désactivé.
        /// </summary>
        public void DeleteSheetLabelForUser(Lanlavik.Progiciel.Data.Connect connection, List<Guid> thirdIds)
        {
            // Removes only the labels tied to PV.MapSheetSettings rows of the given ThirdIds in
            // the current domain; labels linked directly to a MapCategorySheet are left alone, and
            // SQL errors reach the caller because nothing catches them.
            var queryDeleteSheetLabels = @"DELETE FROM PV.SheetLabel
                                                                        WHERE PV.SheetLabel.MapSheetSettingsId IN
                                                                        (Select Id From PV.MapSheetSettings Where PV.MapSheetSettings.ThirdId IN (Select Id From @ThirdIds))
                                                                        AND PV.SheetLabel.DomainId = @DomainId;";

            using (var command = connection.CreateSqlCommand(queryDeleteSheetLabels))
            {
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
