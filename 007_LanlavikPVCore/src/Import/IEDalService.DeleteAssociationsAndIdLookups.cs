/*
 * Database helpers for the import service: deleting association items with their variable rows,
 * translating ids between crops, PAC crops, plots, supports, harvests and map objects, and
 * updating an action's drench volume. Each method that runs SQL here opens its own transaction
 * scope or DataAccessSession, runs one or two queries filtered on the current domain id, and turns
 * a SqlException into violations on a BusinessResult rather than letting it escape. The lookups
 * take the first matching row or collect every row, and the write methods commit only when their
 * result carries no violations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    public partial class IEDalService

    {
        #region Methods
        /// <summary>
        /// Removes association items and their variable rows inside one transaction. The ids are
        /// either business ids, which are first resolved to association item ids for the current
        /// domain and concept, or already association item ids, depending on deleteMode. An empty
        /// ids list returns before any database work. Nothing is committed if businessResult
        /// already holds violations when the method is called, or gains any during it.
        /// </summary>
        public static void DeleteAssociations(DeleteMode deleteMode, List<Guid> ids, Concept concept, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(ids, "ids");

            if (ids.Count == 0)
            {
                return;
            }

            // Without a caller-supplied result, violations go into a local result that the caller
            // never sees, but they still block the commit.
            if (businessResult is null)
            {
                businessResult = new BusinessResult();
            }
            SqlDataReader reader;
            SqlCommand command;
            string selectQueryCode = @"SELECT PV.IEAssociatedItem.Id AS IEAssociatedItemId 
                                       FROM PV.IEAssociatedItem 
                                       WHERE PV.IEAssociatedItem.BusinessId IN (SELECT code FROM @stringIdsToDelete) 
                                       AND PV.IEAssociatedItem.DomainId = @DomainId 
                                       AND ConceptId = @Concept;";

            string deleteQuery = @"DELETE FROM PV.IEAssociatedItem_Variable 
                                             WHERE PV.IEAssociatedItem_Variable.IEAssociatedItemId IN(SELECT id FROM @IEAssociatedItemIds) 
                                             AND DomainId = @DomainId";

            string deleteAssociatedItemQuery = @"DELETE FROM PV.IEAssociatedItem 
                                              WHERE PV.IEAssociatedItem.Id IN(SELECT id FROM @IEAssociatedItemIds) 
                                              AND DomainId = @DomainId";

            // The scope option comes from the caller's connection, so the deletes can join the
            // caller's transaction rather than always running on their own.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
                List<Guid> IEAssociatedItem = null;
                try
                {
                    // In FromBusinessIds mode the ids are business ids and are first translated into
                    // association item ids for this domain and concept. In any other mode they are
                    // taken to be association item ids already.
                    if (deleteMode == DeleteMode.FromBusinessIds)
                    {
                        using (command = connectLocal.CreateSqlCommand(selectQueryCode))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // The business ids are sent as their string form in a string table
                            // parameter, because the query matches BusinessId against the table's
                            // code column.
                            command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@stringIdsToDelete", ids.Select(item => item.ToString()).ToList()));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@Concept", (int)concept));
                            using (reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The list is created only when a row comes back, so it stays
                                    // null when no association matches and both deletes are
                                    // skipped.
                                    if (IEAssociatedItem is null)
                                    {
                                        IEAssociatedItem = new List<Guid>();
                                    }

                                    IEAssociatedItem.Add(SqlQueryService.GetGuidFromDataReader(reader, "IEAssociatedItemId"));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other mode uses the caller's list as is, without checking it against
                        // domain or concept; only the deletes' domain filter applies.
                        IEAssociatedItem = ids;
                    }

                    // Variable rows are deleted before the items they belong to, so no variable
                    // row is left pointing at an item that has been removed.
                    if (IEAssociatedItem is object && IEAssociatedItem.Count > 0)
                    {
                        using (command = connectLocal.CreateSqlCommand(deleteQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IEAssociatedItemIds", IEAssociatedItem));
                            command.ExecuteNonQuery();
                        }

                        using (command = connectLocal.CreateSqlCommand(deleteAssociatedItemQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IEAssociatedItemIds", IEAssociatedItem));
                            command.ExecuteNonQuery();
                        }
                    }

                    // HasViolations also sees violations put into the caller's result before this
                    // call, so those prevent the commit as well.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }

                catch (SqlException ex)
                {
                    // The exception is recorded in businessResult instead of being rethrown;
                    // Complete is skipped, so the scope rolls back when it is disposed.
                    new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                }

                finally
                {
                    // DalHelper decides whether the connection is closed here or left open for the
                    // caller who supplied it.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Resolves the PAC crop for a crop, then the PAC specification for the variety and that
        /// PAC crop. The second lookup runs even when the first returns null. Both calls report
        /// into a local result, so any violations are dropped and the caller only sees the returned
        /// ids.
        /// </summary>
        public static Guid? GetPACCropId(Guid cropId, Guid? varietyId, out Guid? pACSpecificationId)
        {
            var businessResult = new BusinessResult();
            pACSpecificationId = null;
            Guid? pACCropId = new CropDalService().GetPACCropId(cropId, false, businessResult);
            pACSpecificationId = new CropDalService().GetPACSpecificationId(varietyId, pACCropId, false, null, businessResult);
            return pACCropId;
        }

        /// <summary>
        /// Delegates to CropDalService; violations go into a new result that is discarded.
        /// </summary>
        public static Tuple<Guid?, Guid?> GetPERCropIds(Guid cropId)
        {
            return CropDalService.GetAssociatedPERCropIds(cropId, new BusinessResult());
        }

        /// <summary>
        /// Reverse lookup from a PAC crop id to the crop that references it in the current domain.
        /// The session commits only when the result is successful.
        /// </summary>
        public static BusinessResult<Guid> GetCropId(Guid cropPACId)
        {
            var result = new BusinessResult<Guid>();
            string query = @" SELECT PV.Crop.CropId
                                    FROM PV.Crop
                                    WHERE PV.Crop.PACCropId = @Id
                                        AND PV.Crop.DomainId = @DomainId";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@Id", cropPACId);
                    using (var reader = command.ExecuteReader())
                    {
                        // Every row overwrites Value, so the count tells whether the match was
                        // ambiguous. Example: two crops share the PAC crop, resultCount ends at 2
                        // and Value is reset to Guid.Empty. With no rows Value is never assigned.
                        int resultCount = 0;
                        while (reader.Read())
                        {
                            result.Value = reader.GetValue<Guid>("CropId");
                            resultCount += 1;
                        }

                        if (resultCount > 1)
                        {
                            result.Value = Guid.Empty;
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets an action's DrenchVolume from a per-hectare volume and the total worked surface of
        /// the action's supports. It runs in a new transaction that does not join any ambient one.
        /// Errors go into a local result that the caller never sees, so a failure only shows up as
        /// the update not being committed.
        /// </summary>
        public static void UpdateDrenchVolume(Guid actionId, decimal drenchVolumeByHa)
        {
            SqlDataReader reader;
            SqlCommand command;
            decimal worderSurface = 0;
            var businessResult = new BusinessResult();

            string query = @"SELECT SUM(WorkedSurface) As WorkedSurface
                                                        FROM  [PV].[ActionSupport] 
                                                        WHERE ActionId = @ActionId
                                                            AND DomainId = @DomainId;";

            string updateDrenchQuery = @"UPDATE PV.Action
                                                            SET
                                                                PV.Action.DrenchVolume = @DrenchVolume									
                                                            WHERE PV.Action.Id = @Id
                                                            AND PV.Action.DomainId = @DomainId;";
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {

                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        using (command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                            using (reader = command.ExecuteReader())
                            {
                                // Read is not checked because SUM without GROUP BY always returns
                                // exactly one row; that row holds NULL when the action has no
                                // supports.
                                reader.Read();

                                worderSurface = SqlQueryService.GetDecimalFromDataReader(reader, "WorkedSurface");
                            }
                        }

                        using (command = connect.CreateSqlCommand(updateDrenchQuery))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionId));
                            // The summed surface is divided by 10,000 before scaling. Example: 200
                            // per hectare with a summed surface of 25,000 gives 200 × 2.5 = 500.
                            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DrenchVolume", drenchVolumeByHa * (worderSurface / 1e4M)));
                            SqlQueryService.ExecuteUpdateQuery(command, businessResult);
                        }
                    }

                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerAction().Analyze(ex, businessResult);
                    }
                }

                // Both the read and the update commit together, and only when neither the
                // exception handler nor the update recorded a violation.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }

            }

        }

        /// <summary>
        /// Finds the parent of a plot. The parent must be a plot on the same farm and in the same
        /// harvest year whose code equals the child's ParentPlotCode, and it must not be of the
        /// trace kind. The join also requires the harvest year row to exist in the same domain as
        /// the plot. The read runs in a new transaction that is completed as soon as the query
        /// succeeds.
        /// </summary>
        public static BusinessResult<Guid> GetParentPlotId(Plot childPlot)
        {
            var result = new BusinessResult<Guid>();
            ParameterHelper.CheckNullParameter(childPlot, "childPlot");
            string query = @"   SELECT PV.Plot.Id as PlotId 
                                FROM PV.Plot 
                                INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                                WHERE PV.Plot.FarmId = @FarmId 
                                AND PV.Plot.Code = @Code
                                AND PV.Plot.DomainId = @DomainId 
                                AND PV.HarvestYear.Id = @HarvestYear
                                AND PV.Plot.PVPlotKindId <> @Trace ";
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", childPlot.PlotDescription.ParentPlotCode, false));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", childPlot.PlotDescription.FarmId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYear", childPlot.PlotDescription.HarvestYearId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", (int)SIGPACParcelKind.Trace));
                            using (var reader = command.ExecuteReader())
                            {
                                // Only the first row is used; the query has no ORDER BY, so if
                                // several plots match, which one is returned is not defined.
                                while (reader.Read())
                                {
                                    result.Value = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                                    break;
                                }
                            }
                        }

                        transaction.Complete();
                    }

                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the map object id stored on a plot in the current domain. When no plot matches,
        /// Value is never assigned; a SqlException goes into the result instead.
        /// </summary>
        public static BusinessResult<Guid> GetMapObjectId(Guid plotId)
        {
            var result = new BusinessResult<Guid>();
            ParameterHelper.CheckNullParameter(plotId, "plotId");

            string query = "SELECT PV.Plot.MapObjectId as MapObjectId from PV.Plot WHERE Id=@PlotId And DomainId = @DomainId";

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    result.Value = SqlQueryService.GetGuidFromDataReader(reader, "MapObjectId");
                                    break;
                                }
                            }
                        }

                        transaction.Complete();
                    }

                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the id of a plot that has the given support. If several plots share the support,
        /// the first row read is returned, and with no match Value is left unassigned.
        /// </summary>
        public static BusinessResult<Guid> GetPlotId(Guid supportId)
        {
            var result = new BusinessResult<Guid>();
            ParameterHelper.CheckNullParameter(supportId, "supportId");

            string query = "SELECT PV.Plot.Id as PlotId from PV.Plot WHERE SupportId=@SupportId And DomainId = @DomainId";

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId));
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    result.Value = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                                    break;
                                }
                            }
                        }

                        transaction.Complete();
                    }

                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the support id of a plot. The caller's connection is used, but the session
        /// requests a new transaction, so this read does not join the caller's transaction.
        /// </summary>
        public static BusinessResult<Guid> GetSupportId(Guid plotId, ConnectBase connect)
        {
            Guid supportId = Guid.Empty;
            var result = new BusinessResult<Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, result))
            {
                string query = @" SELECT P.SupportId 
                                            FROM PV.Plot P
                                            WHERE P.Id = @PlotId
                                             AND  P.DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@PlotId", plotId);

                    using (var reader = command.ExecuteReader())
                    {
                        // The return value of Read is not checked, so the code expects the plot to
                        // exist in the current domain.
                        reader.Read();

                        supportId = reader.GetGuidValue("SupportId");
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Value is assigned after the session is disposed, so it is set even when the result
            // carries violations; it then stays Guid.Empty if the read never completed.
            result.Value = supportId;

            return result;
        }

        /// <summary>
        /// Collects every harvest id linked to an action and support pair in the current domain.
        /// When no rows match, the result holds an empty list rather than null. The list is
        /// attached after the session ends, even when the session was not completed because of
        /// violations.
        /// </summary>
        public static BusinessResult<List<Guid>> GetHarvestIds(Guid actionId, Guid supportId, ConnectBase connect)
        {
            var harvestIds = new List<Guid>();
            var result = new BusinessResult<List<Guid>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, System.Transactions.TransactionScopeOption.RequiresNew, result))
            {
                string query = @" SELECT ASH.HarvestId 
                                            FROM PV.ActionSupport_Harvest AS ASH
                                            WHERE ASH.SupportId = @SupportId
                                                    AND ASH.ActionId = @ActionId
                                                AND  ASH.DomainId = @DomainId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@SupportId", supportId);
                    command.SetParam("@ActionId", actionId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            harvestIds.Add(reader.GetGuidValue("HarvestId"));
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            result.Value = harvestIds;

            return result;
        }
        #endregion

    }
}
