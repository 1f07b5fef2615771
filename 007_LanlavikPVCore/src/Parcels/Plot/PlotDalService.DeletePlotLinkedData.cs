/*
 * Deletes rows attached to plots and runs a few plot lookups against SQL tables, with each
 * statement filtered on a domain id. Most delete helpers take a set of ids, a connection and a
 * shared BusinessResult. They return without touching the database when the result already failed,
 * so a chain of them stops after the first error. Errors are merged or written into that result,
 * except where a method builds its own. The read methods return map-object ids, geometries, SPE
 * kinds, the latest harvest year and a same-company check; some of them open and close their own
 * connection.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Guidance;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.Plot
{

    public partial class PlotDalService
    {

        /// <summary>
        /// Deletes the PT analysis rows of the given plots. It returns early when an earlier step
        /// already failed or the set is empty, so no statement is sent in those cases.
        /// </summary>
        private static void DeletePlotPtAnalyzes(IReadOnlyCollection<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            if (!br.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            // The ids travel as one table-valued parameter, so a single statement covers any
            // number of plots, and the domain filter leaves rows of other domains untouched.
            SqlQueryService.ExecuteNonQuery(@"
DELETE FROM PV.PlotPtAnalysis
WHERE PlotId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;
", conn, br, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }
        /// <summary>
        /// Uses the same guards and single-statement pattern as DeletePlotPtAnalyzes, applied to
        /// the traceability validation rows of the given plots.
        /// </summary>
        private static void DeleteTracabilityValidation(IReadOnlyCollection<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            if (!br.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            SqlQueryService.ExecuteNonQuery(@"
DELETE FROM PV.PlotTKTracabilityValidation
WHERE PlotId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;
", conn, br, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }

        /// <summary>
        /// Deletes the fertilisation method links of the given plots inside a data access session
        /// bound to the shared result.
        /// </summary>
        private static void DeletePlotFertiMethods(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            // The null check runs before the result check, so a null set reaches that helper even
            // when an earlier step has already failed.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string query =
@"
DELETE FROM PV.Plot_FertiMethod
WHERE PV.Plot_FertiMethod.PlotId IN (SELECT Id FROM @plotIds)
AND PV.Plot_FertiMethod.DomainId = @DomainId; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.ExecuteNonQuery();
                }
                // The session is completed only when the delete left no error in the result, so a
                // failed delete leaves it uncompleted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Removes links between plots of the given farms and specifications that carry a
        /// CompanyId, and keeps links to specifications without one. Unlike the private helpers it
        /// creates and returns its own result, so an earlier failure elsewhere never makes it skip.
        /// </summary>
        public static BusinessResult DeleteCompanySpecifications(IEnumerable<Guid> farmIds, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // For example, farm F holds plot P, which is linked to S1 (CompanyId set) and S2
                // (CompanyId null); only the P–S1 row is deleted. An empty farm list joins to
                // nothing and deletes nothing.
                string query =
        $@"  DELETE SP FROM PV.Specification_Plot SP
                                INNER JOIN PV.Specification S ON SP.SpecificationId = S.Id AND SP.DomainId = S.DomainId
                                INNER JOIN PV.Plot P ON SP.PlotId = P.Id AND SP.DomainId = P.DomainId
                                INNER JOIN @FarmIds FIds ON P.FarmId = FIds.Id
                                WHERE SP.DomainId = @DomainId 
                                AND S.CompanyId IS NOT NULL;";
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Deletes the listed action supports through the action service rather than by SQL in this
        /// class.
        /// </summary>
        private static void DeletePlotInActions(PlotFilter plotFilter, HashSet<Guid> supportIds, DeleteKinds deleteKinds, ConnectBase connectLocal, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // IsNullOrEmpty also returns early for a null set, whereas the sibling helpers only
            // test Count.
            if (supportIds.IsNullOrEmpty())
            {
                return;
            }

            // The action filter copies the sync filter and info levels from the plot filter and
            // turns off action recalculation for this delete.
            ActionFilter actionFilter = new ActionFilter()
            {
                SyncFilter = plotFilter.SyncFilter,
                FilterInfoLevels = plotFilter.FilterInfoLevels,
                IsCalcActionsDisabled = true
            };

            // The set is copied into a new list, and the service's result is merged into the
            // caller's, so its errors stop the helpers that follow.
            businessResult.Merge(new ActionDalService().DeleteActionSupports(actionFilter, new List<Guid>(supportIds), deleteKinds, ActionStatuses.None, connectLocal as Connect));
        }

        /// <summary>
        /// Deletes PAC rows whose own PlotPACId is one of the given ids. Rows of other plots that
        /// only point at these plots through AssociatedSpecificationPlotPACId are handled by
        /// DeletePlotPACAssociation.
        /// </summary>
        public static void DeletePlotPAC(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string query =
                            @"   DELETE FROM PV.PlotPAC
                                    WHERE PV.PlotPAC.PlotPACId IN (SELECT Id FROM @PlotIds)
                                    AND DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    command.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Sets to NULL, rather than deletes, the association column of PAC rows that point at any
        /// of the given plots. Those rows stay, but they lose their link to these plots.
        /// </summary>
        private static void DeletePlotPACAssociation(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string query =
                            @"UPDATE PV.PlotPAC SET
                                    PV.PlotPAC.AssociatedSpecificationPlotPACId = NULL
                                    WHERE PV.PlotPAC.AssociatedSpecificationPlotPACId IN (SELECT Id FROM @PlotIds)
                                    AND DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    command.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the ZNT kind rows of the given plots inside a TransactionScope with option
        /// Required, which joins an ambient transaction when one exists. An empty set still sends
        /// the statement, and its IN subquery then matches no rows.
        /// </summary>
        public static void DeletePlotZNTSpreadingSurfaces(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    string query =
                                           $@"DELETE PV.Plot_ZNTKind 
                                                            FROM PV.Plot_ZNTKind 
                                                            WHERE PV.Plot_ZNTKind.PlotId IN (SELECT Id FROM @plotIds)
                                                            AND DomainId = @DomainId;";

                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));
                        command.ExecuteNonQuery();
                    }

                    // The scope is completed only when the result has no violations; disposing it
                    // uncompleted rolls back the delete.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }

                }
                catch (SqlException ex)
                {
                    // The plot exception handler turns a SQL error into result entries instead of
                    // letting it propagate, and the scope is then disposed uncompleted.
                    new SqlDataExceptionHandlerPlot().Analyze(ex, businessResult);
                }
            }
        }

        /// <summary>
        /// Removes the reference lines attached to the given plots in two service calls, and merges
        /// each call's result into the shared one.
        /// </summary>
        private static void DeleteReferenceLines(FilterBase plotFilter, HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            //Get ref lines to delete
            List<Guid> referenceLineIds = GetPlotReferenceLines(plotIds, connect);
            // When the plots have no reference lines the method ends here, so neither service call
            // runs.
            if (referenceLineIds.IsNullOrEmpty())
            {
                return;
            }

            //Clear the acquisition id of the ref lines
            businessResult.Merge(ReferenceLineDalService.ClearRefLineAcquisitionId(referenceLineIds, connect));

            //Delete the resulting orphan ref lines
            businessResult.Merge(new ReferenceLineDalService().DeleteReferenceLines(new ReferenceLineFilter() { FilterInfoLevels = plotFilter.FilterInfoLevels, SyncFilter = plotFilter.SyncFilter }, null, referenceLineIds, DeleteReferenceLinesMode.ReferenceLineIds, connect));
        }

        /// <summary>
        /// Deletes the given support rows directly on the connection, with neither a session nor a
        /// transaction scope of its own. The plot exception handler turns SQL errors into result
        /// entries.
        /// </summary>
        private static void DeleteSupports(HashSet<Guid> supportIds, ConnectBase connectLocal, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (supportIds.Count == 0)
            {
                return;
            }

            string query =
@"DELETE FROM PV.Support
                                    WHERE PV.Support.Id IN (SELECT Id FROM @SupportIds) 
                                    AND DomainId = @DomainId;";
            try
            {
                using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerPlot().Analyze(ex, businessResult);
            }
        }

        /// <summary>
        /// For a single plot, clears the PAC associations that point at it from plots on a
        /// different islet. For example, plot A is the associated specification plot of plot B's
        /// PAC row: the link becomes NULL if A and B have different IsletIds, and stays if they
        /// share an islet.
        /// </summary>
        private static void DeletePlotPACAssociationInError(Guid plotId, ConnectBase connect, BusinessResult businessResult)
        {
            // With a null argument a local result is created, so errors from this call are
            // recorded there and the caller never sees them.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // The IF EXISTS test and the UPDATE use the same joins and conditions, so the
                // update runs only when some row would change. Because the joins equate DomainId,
                // the P and PPAC domain filters are equivalent.
                string query =
            @"
IF EXISTS 
(	
    SELECT P.Id 
    FROM PV.Plot P
    INNER JOIN PV.PlotPAC PPAC ON (PPAC.PlotPACId = P.Id AND PPAC.DomainId = P.DomainId)
    INNER JOIN PV.Plot ASP ON (ASP.Id = PPAC.AssociatedSpecificationPlotPACId AND ASP.DomainId = PPAC.DomainId)
    WHERE ASP.IsletId <> P.IsletId
    AND P.DomainId = @DomainId
    AND PPAC.AssociatedSpecificationPlotPACId = @PlotId
)
    UPDATE PPAC
    SET PPAC.AssociatedSpecificationPlotPACId = NULL
    FROM PV.PlotPAC PPAC
    INNER JOIN PV.Plot P ON (PPAC.PlotPACId = P.Id AND PPAC.DomainId = P.DomainId)
    INNER JOIN PV.Plot ASP ON (ASP.Id = PPAC.AssociatedSpecificationPlotPACId AND ASP.DomainId = PPAC.DomainId)
    WHERE ASP.IsletId <> P.IsletId
    AND PPAC.DomainId = @DomainId
    AND PPAC.AssociatedSpecificationPlotPACId = @PlotId";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@PlotId", plotId);

                    command.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes the plot source rows of the given plots, with the same null check, guards and
        /// session handling as DeletePlotFertiMethods.
        /// </summary>
        private static void DeletePlotSource(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string query =
@"
DELETE FROM PV.PlotSource
WHERE PlotId IN (SELECT Id FROM @plotIds) AND DomainId = @DomainId; ";

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Reads pairs of plot id and map object id, keeping only plots that have a geometry. The
        /// returned list can therefore be shorter than plotIds, which sets only the initial
        /// capacity.
        /// </summary>
        public static List<PlotIdMapObjectId> GetMapObjectsIds(IList<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            PlotQueryBuilder builder = new PlotQueryBuilder();
            builder.Fields.Set(new string[]
            {
                "PV.Plot.Id",
                "PV.Plot.MapObjectId",
            });

            builder.Ids = plotIds.ToList();
            builder.OnlyWithGeometry = true;
            builder.Build();

            List<PlotIdMapObjectId> plotIdMapObjectIds = new List<PlotIdMapObjectId>(plotIds.Count);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(builder.Query))
                {
                    builder.CopyParams(command.Parameters);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            PlotIdMapObjectId plotIdMapObjectId = new PlotIdMapObjectId();
                            plotIdMapObjectId.PlotId = reader.GetValue<Guid>("Id");
                            plotIdMapObjectId.MapObjectId = reader.GetValue<Guid>("MapObjectId");
                            plotIdMapObjectIds.Add(plotIdMapObjectId);
                        }
                    }
                    // The session is completed after the reader is fully read, and only while the
                    // result is still successful.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return plotIdMapObjectIds;
        }

        /// <summary>
        /// Get dict of Geometry form map object and plot Ids
        /// </summary>
        public static Dictionary<Guid, Lanlavik.IC.Core.Geometries.GeometryBase> GetGeometriesbyPlotIds(IList<Guid> plotIds, BusinessResult businessResult, ConnectBase connect)
        {
            // Maps each plot that has a geometry to a geometry built from its map object's WKB
            // bytes and SRS id; plots without a geometry are absent from the dictionary.
            Dictionary<Guid, Lanlavik.IC.Core.Geometries.GeometryBase> geomByPlotId = new Dictionary<Guid, Lanlavik.IC.Core.Geometries.GeometryBase>();

            PlotQueryBuilder builder = new PlotQueryBuilder();
            builder.Fields.Add("PV.Plot.Id", "PV.MapObject.BellatroWKB", "PV_System.SpatialReferenceSystem.SrsId");
            builder.Ids = plotIds;
            builder.OnlyWithGeometry = true;
            builder.Build();

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(builder.Query))
                {
                    builder.CopyParams(command.Parameters);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid plotId = SqlQueryService.GetGuidFromDataReader((IDataReader)reader, "Id");
                            // Dictionary.Add throws on a repeated key, so the query must return
                            // each plot id at most once.
                            geomByPlotId.Add(plotId, Lanlavik.IC.Core.Geometries.GeometryBase.FromWKB((byte[])reader["BellatroWKB"], reader.GetStringValue("SrsId")));
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return geomByPlotId;
        }

        /// <summary>
        /// Loads the SPE kinds with their localized names. It always asks for the three indexed
        /// codes, and adds the localization and suitable soil codes for ExtendedRules, so the query
        /// covers either 3 or 5 codes.
        /// </summary>
        public static SPEKindCollection LoadSPEKinds(LoadingLevel loadingLevel, Connect connect, BusinessResult businessResult)
        {
            // The collection is returned null only after a SQL error; when no rows match, an empty
            // collection is returned.
            SPEKindCollection spekinds = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query =
        $@"   SELECT
                                    PV_System.SPEKind.Id, PV_System.SPEKind.Code,
                                    {SqlQueryService.GetResourceString()} 
                                FROM PV_System.SPEKind
                                WHERE PV_System.SPEKind.DomainId = @DomainId
                                AND PV_System.SPEKind.Code IN (@SPEKinds);";
            // DalHelper chooses both the scope option and the local connection from the caller's
            // connection. The finally block gives the local connection back to DalHelper on every
            // path, including the early return.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // This query filters on the Lanlavik domain id rather than the current
                        // domain, since the kinds are system reference data.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        List<string> lstSPEKinds = new List<string>();
                        lstSPEKinds.Add(SPEKinds.Index1.StringValueOf());
                        lstSPEKinds.Add(SPEKinds.Index2.StringValueOf());
                        lstSPEKinds.Add(SPEKinds.Index3.StringValueOf());

                        if (loadingLevel == LoadingLevel.ExtendedRules)
                        {
                            lstSPEKinds.Add(SPEKinds.Localization.StringValueOf());
                            lstSPEKinds.Add(SPEKinds.SuitableSoil.StringValueOf());
                        }
                        // The helper receives the query text, the placeholder name and the codes,
                        // and its return value replaces CommandText. The code list is therefore
                        // applied through the SQL text, not added to Parameters.
                        command.CommandText = SqlQueryService.CreateStringListParameter(query, "@SPEKinds", lstSPEKinds);
                        spekinds = new SPEKindCollection();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                SPEKind spekind = new SPEKind();
                                spekind.SPEKindId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                spekind.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                spekind.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                // The enum value is parsed back from the code read in the same
                                // row.
                                spekind.Kind = Lanlavik.Data.EnumHelper.GetValueOfEnum<SPEKinds>(spekind.Code);
                                spekinds.Add(spekind);
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // On a SQL error the error goes into the result, null is returned, and the
                    // scope is left uncompleted.
                    new SqlDataExceptionHandlerPlot().Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return spekinds;
        }

        /// <summary>
        /// Finds the visible harvest year with the highest YearId that holds at least one plot of
        /// the given farms. It runs on a connection it opens and disposes itself, separate from any
        /// caller connection.
        /// </summary>
        public HarvestYear GetLastHarvestYearWithPlots(List<Guid> farmIds, BusinessResult businessResult)
        {
            HarvestYear harvestYear = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            using (Connect connectLocal = new Connect())
            {
                connectLocal.Open();
                // GROUP BY turns one row per plot into one row per harvest year, and ORDER BY
                // YearId DESC with TOP 1 keeps the latest. For example, plots in visible years 5
                // and 7 and in a hidden year 9 give the year 7 row.
                string query =
        $@"   SELECT TOP 1    
                                        PV.HarvestYear.Id,
                                        PV.HarvestYear.YearId,
                                        PV.HarvestYear.IsVisible
                                    FROM PV.Plot
                                    INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                                    WHERE PV.Plot.DomainId = @DomainId
                                    AND PV.HarvestYear.DomainId = @DomainId
                                    AND PV.Plot.FarmId IN (SELECT id FROM @Ids)
                                    AND PV.HarvestYear.IsVisible = 1
                                    GROUP BY PV.HarvestYear.Id, PV.HarvestYear.YearId, PV.HarvestYear.IsVisible
                                    ORDER BY PV.HarvestYear.YearId DESC;";

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // When no row comes back harvestYear stays null, the same value
                            // returned after a SQL error; only the result tells the two cases
                            // apart.
                            if (reader.Read())
                            {
                                harvestYear = new HarvestYear();
                                harvestYear.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                harvestYear.YearId = SqlQueryService.GetIntFromDataReader(reader, "YearId");
                                harvestYear.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerPlot().Analyze(ex, businessResult);
                    return null;
                }
            }

            return harvestYear;
        }

        /// <summary>
        /// Tells whether a plot's farm group has the same company as the destination farm's group.
        /// It checks this on its own connection.
        /// </summary>
        public static bool IsPlotSameDestinationCompany(Guid plotId, Guid destinationFarmId, BusinessResult br)
        {
            bool isSameDestination = false;

            if (br == null)
            {
                br = new BusinessResult();
            }


            ParameterHelper.CheckNullParameter(plotId, nameof(plotId));
            ParameterHelper.CheckNullParameter(destinationFarmId, nameof(destinationFarmId));

            using (Connect connectLocal = new Connect())
            {
                connectLocal.Open();
                // The table variable first collects the company id of the destination farm's
                // group. The second query returns the plot only when its own group's company is
                // among those ids. A null CompanyId never matches, because an equality join fails
                // on NULL.
                string query =
        $@"   
                    DECLARE @CompanyFarmDestination Table (CompanyId UniqueIdentifier)
                    
                    INSERT INTO @CompanyFarmDestination
                    SELECT PV.FarmGroup.CompanyId
                    FROM PV.Farm
                        INNER JOIN PV.FarmGroup ON (PV.Farm.DomainId = PV.FarmGroup.DomainId AND PV.Farm.FarmGroupId = PV.FarmGroup.Id)
                    WHERE
                        PV.Farm.FarmId = @FarmId
                        AND
                        PV.Farm.DomainId = @DomainId;

                    SELECT 
                        PV.Plot.Id
                    FROM 
                        PV.Plot
                        INNER JOIN PV.Farm ON (PV.Plot.DomainId = PV.Farm.DomainId AND PV.Plot.FarmId = PV.Farm.FarmId)
                        INNER JOIN PV.FarmGroup ON (PV.Farm.DomainId = PV.FarmGroup.DomainId AND PV.Farm.FarmGroupId = PV.FarmGroup.Id)
                        INNER JOIN @CompanyFarmDestination AS CompanyFarmDestination ON (PV.FarmGroup.CompanyId = CompanyFarmDestination.CompanyId)
                    WHERE
                        PV.Plot.DomainId = @DomainId
                        AND
                        PV.Plot.Id = @PlotId; ";

                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", destinationFarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Any returned row means the companies match. No row, or a SQL error
                            // reported into br, leaves the answer false.
                            if (reader.Read())
                            {
                                isSameDestination = true;
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerPlot().Analyze(ex, br);
                }
            }

            return isSameDestination;
        }
    }
}
