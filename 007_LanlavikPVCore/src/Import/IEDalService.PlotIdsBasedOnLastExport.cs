/*
 * Reads and changes import and export data in short SQL sessions. Each method builds a query,
 * binds its inputs (most of them also the current domain id), reads rows into a BusinessResult or
 * a Guid set, and completes its session only when no failure or violation was recorded.
 * GetPlotIdsBasedOnLastExportTimeStamp opens one session and hands its connection to private
 * helpers, one per customer kind and plot kind. Each helper runs a nested session on that
 * connection, merges its errors into a shared partial result and returns a set of plot ids, and
 * the caller unions those sets. The other methods look up farms by OAD phyto validation or SPE/ZNT
 * calculation for a harvest year, run an import script, check whether an import task exists and
 * delete a converter together with its formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Service providing entry points for USE Import feature
    /// </summary>
    public partial class IEDalService
    {
        #region GetFarmIdsWithOADPhytoValidate 
        /// <summary>
        /// Get FarmIds With OAD phyto validate
        /// Get FarmId By OADPhytoValidation
        /// </summary>
        /// <param name="oadPhyto"></param>
        /// <param name="harvestYearId"></param>
        public static BusinessResult<Dictionary<Guid, bool>> GetFarmIdsWithOADPhytoValidate(OADPhytoKind oadPhyto, Guid harvestYearId)
        {
            // The same result object is handed to the session below, so its IsSuccess after the
            // read decides whether session.Complete runs.
            var br = new BusinessResult<Dictionary<Guid, bool>>();

            // The two inner joins keep a validation row only when the farm has at least one plot
            // in the same domain and harvest year tagged with the same OAD phyto kind. GROUP BY
            // then collapses a farm's many plots into one row per FarmId and IsValidated pair.
            string query = " SELECT  oad.FarmId , oad.IsValidated\r\n" +
                           "FROM PV.OADPhytoValidating oad \r\n" +
                           "INNER JOIN PV.Plot ON PV.Plot.DomainId = oad.DomainId AND PV.Plot.FarmId = oad.FarmId AND PV.Plot.HarvestYearId = oad.HarvestYearId\r\n" +
                           "INNER JOIN PV.OADPhytoKind_Plot ON PV.Plot.Id = PV.OADPhytoKind_Plot.PlotId AND PV.Plot.DomainId = PV.OADPhytoKind_Plot.DomainId AND PV.OADPhytoKind_Plot.OADPhytoKindId = oad.OADPhytoKindId\r\n" +
                           "WHERE oad.OADPhytoKindId = @OADPhyto \r\n" +
                           "AND  oad.HarvestYearId = @HarvestYearId \r\n" +
                           "AND  oad.DomainId = @DomainId\r\n" +
                           "GROUP BY oad.FarmId , oad.IsValidated;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Clear();
                    // The domain comes from GetCurrentDomainId rather than from a parameter, so
                    // results are limited to the current domain.
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The enum is bound as its int value, which the query compares with
                    // oad.OADPhytoKindId.
                    dataAccessCommand.SetParam("@OADPhyto", (int)oadPhyto);
                    dataAccessCommand.SetParam("@HarvestYearId", harvestYearId);
                    using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                    {
                        // Value is only assigned once the reader is open. When no row matches, the
                        // caller gets an empty dictionary rather than none.
                        br.Value = new Dictionary<Guid, bool>();
                        while (reader.Read())
                        {
                            // IsValidated is read as a short, and only the value 1 maps to true; 0
                            // or any other value gives false. Dictionary.Add throws if a FarmId
                            // comes back a second time with another IsValidated value.
                            br.Value.Add(reader.GetValue<Guid>("FarmId"), reader.GetValue<short>("IsValidated") == 1);
                        }
                    }
                    // When a failure was recorded into br, Complete is skipped and the session
                    // ends without being completed.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return br;
        }
        #endregion

        #region SpecifGetFarmWithPacageWithSPECacl
        /// <summary>
        /// Lists the farms in filter.FarmIds that have a PACIdentification and, in the filter's
        /// harvest year, at least one plot of kind 1 with IsSPEManureSurfaceCalcul at 1 or 2 or a
        /// ZNT row marked calculated. Each farm comes back with its id, the Name from PV.Third and
        /// its PACIdentification.
        /// </summary>
        internal static BusinessResult<List<FarmInfoExport>> GetFarmWithPacageWithSPECacl(DefaultFilterSettings filter)
        {
            var br = new BusinessResult<List<FarmInfoExport>>();
            br.Value = new List<FarmInfoExport>();

            #region SQL Query
            // DISTINCT is needed because a farm can have several qualifying plots, and the left
            // join to Plot_ZNTKind repeats a plot once per ZNT row. Without it the same farm would
            // be listed several times. A farm with no PV.Third row of the same id and domain is
            // dropped by the inner join.
            string query = @"SELECT Distinct Farm.PACIdentification, Farm.FarmId, Third.Name 
                                FROM [PV].[Plot]
                            INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Plot.DomainId AND  PV.Farm.FarmId = Plot.FarmId And PV.Farm.PACIdentification IS Not Null)
                            INNER JOIN PV.Third ON (PV.Third.Id = PV.Plot.FarmId AND PV.Third.DomainId = PV.Plot.DomainId)
                            INNER JOIN @ids I ON (I.Id = PV.Farm.FarmId) 
                            LEFT OUTER JOIN PV.Plot_ZNTKind PZNT on PZNT.PlotId = PV.Plot.Id
                            Where ([PV].[Plot].IsSPEManureSurfaceCalcul = 1 OR [PV].[Plot].IsSPEManureSurfaceCalcul = 2 OR PZNT.IsCalculated = 1) AND PV.Plot.PVPlotKindId = 1
                            AND  Plot.HarvestYearId = @HarvestYearId 
                            AND  Plot.DomainId = @DomainId;";
            #endregion

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.SetParam("@HarvestYearId", filter.HarvestYearId);
                    // The farm filter travels as a Guid table parameter that the query inner-joins
                    // as @ids, so only farms listed in filter.FarmIds can match.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", filter.FarmIds));

                    using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            FarmInfoExport farmInfo = new FarmInfoExport();
                            // Columns are read by name through SqlQueryService helpers, so
                            // renaming a column in the SELECT list means changing these names as
                            // well.
                            farmInfo.Id = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            farmInfo.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            farmInfo.Pacage = SqlQueryService.GetStringFromDataReader(reader, "PACIdentification");

                            br.Value.Add(farmInfo);
                        }
                    }
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }
        #endregion

        /// <summary>
        /// SPE31: PermanentCalculation
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        internal static BusinessResult<bool> GetFarmWithCalculatedSPEZNTExistance(DefaultFilterSettings filter)
        {
            // Value starts as false, so a query that finds no row, or fails before reading one,
            // reports that no such plot exists. Only a row actually read sets it to true.
            BusinessResult<bool> br = new BusinessResult<bool>() { Value = false };
            #region SQLQuery
            // Unlike the farm listing above, any of three SPE flags counts here, each only with
            // the value 1. TOP 1 stops at the first matching plot because only existence is
            // needed.
            string query = @"   Select Top 1 P.Id
                                FROM PV.Plot P
                                LEFT OUTER JOIN PV.Plot_ZNTKind PZNT on PZNT.PlotId = P.Id
                                WHERE   (      P.IsSPEManureSurfaceCalcul = 1
                                            OR P.IsSPELiquidManureSurfaceCalcul = 1
                                            OR P.IsSPEOtherSurfaceCalcul = 1
                                            OR PZNT.IsCalculated = 1 
                                        )
                                    AND P.PVPlotKindId = 1
	                                AND P.HarvestYearId = @HarvestYearId
                                    AND P.DomainId = @DomainId
                                    AND P.FarmId in (Select Id From @ids);";
            #endregion

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.SetParam("@HarvestYearId", filter.HarvestYearId);
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ids", filter.FarmIds));

                    using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            br.Value = true;
                        }
                    }
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Returns the plots in plotIds that need exporting again since lastExportTimeStamp. The
        /// AMA/AMP queries run for every customer kind, and the partner queries run only for AMO.
        /// The HashSet keeps an id once even when several queries find it, for example a main plot
        /// reported both directly and through one of its CIP plots.
        /// </summary>
        public static BusinessResult<List<Guid>> GetPlotIdsBasedOnLastExportTimeStamp(CustomerKind customerKind, IList<Guid> plotIds, DateTime? lastExportTimeStamp, bool hasSubscriptionCode)
        {
            BusinessResult<List<Guid>> br = new BusinessResult<List<Guid>>();
            br.Value = new List<Guid>();

            HashSet<Guid> result = new HashSet<Guid>();

            // One session is opened here and its connection is given to each helper, which opens
            // its own session on that connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // One partialBr is shared by all helper calls, and each helper merges its own
                // errors into it. An earlier failure therefore stays visible at every later check.
                BusinessResult partialBr = new BusinessResult();

                // AMA/AMP
                result.UnionWith(GetAmaAmpPlotIdsBasedOnLastExportTimestamp(customerKind, plotIds, lastExportTimeStamp, partialBr, session.Connection));
                // On the first failure, br is returned with an empty Value and the errors merged
                // in. The return happens inside the using block, so the remaining helper queries
                // are not run.
                if (!partialBr.IsSuccess)
                {
                    br.Value.Clear();
                    br.Merge(partialBr);
                    return br;
                }

                // AMA/AMP with CIP
                result.UnionWith(GetAmaAmpCIPPlotIdsBasedOnLastExportTimestamp(customerKind, plotIds, lastExportTimeStamp, partialBr, session.Connection));
                if (!partialBr.IsSuccess)
                {
                    br.Value.Clear();
                    br.Merge(partialBr);
                    return br;
                }

                // For AMO, the AMA/AMP helpers above have already covered farm groups of client
                // kind 1 with a CustomerId. These two calls add the farm groups that fall outside
                // that condition.
                if (customerKind == CustomerKind.AMO)
                {
                    // AMO/Partners (with and without subscription code)
                    result.UnionWith(GetAmoPartnerAmoPlotIdsBasedOnLastExportTimestamp(plotIds, lastExportTimeStamp, hasSubscriptionCode, partialBr, session.Connection));
                    if (!partialBr.IsSuccess)
                    {
                        br.Value.Clear();
                        br.Merge(partialBr);
                        return br;
                    }

                    // AMO/Partners with CIP (with and without subscription code)
                    result.UnionWith(GetAmoPartnerAmoCIPPlotIdsBasedOnLastExportTimestamp(plotIds, lastExportTimeStamp, hasSubscriptionCode, partialBr, session.Connection));
                    if (!partialBr.IsSuccess)
                    {
                        br.Value.Clear();
                        br.Merge(partialBr);
                        return br;
                    }
                }
            }

            // Only after every helper succeeds is the deduplicated set copied into the list. Its
            // order follows the HashSet and carries no meaning.
            br.Value = result.ToList();
            return br;
        }

        /// <summary>
        /// Get plotId from plotIds (possibly filtered) where at least one linked element has been updated since the last export.
        /// This concernes :
        ///     - AMO and Partner (CustomerKind is AMO, OrganismTypeId is Customer, SubscritionCode is provided)
        ///         * Plot
        ///         * Farm
        ///         * Specification
        ///         * SpecificationPlot
        ///         * FarmGroupCollabPlatform
        ///     - AMO and Partner (CustomerKind is AMO, OrganismType is NOT Customer, SubscritionCode is NOT provided)
        ///         * Specification
        ///         * Plot
        ///     - AMA/AMP 
        ///         * Plot
        ///         * SpecificationPlot
        ///         * FarmGroupCollabPlatform
        /// </summary>
        /// <param name="customerKind"></param>
        /// <param name="plotIds"></param>
        /// <param name="lastExportTimeStamp"></param>
        /// <param name="br"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        private static HashSet<Guid> GetAmaAmpPlotIdsBasedOnLastExportTimestamp(CustomerKind customerKind, IList<Guid> plotIds, DateTime? lastExportTimeStamp, BusinessResult br, ConnectBase connect)
        {
            // The helper records its own errors in partialBr and merges them into the caller's br
            // at the end, so it only has to return the id set.
            BusinessResult partialBr = new BusinessResult();
            HashSet<Guid> resultList = new HashSet<Guid>();

            string declarePartQuery = string.Empty;
            string selectFromPartQuery = string.Empty;
            string joinsQuery = string.Empty;
            string whereQuery = string.Empty;

            #region Select/Declare Part of query
            declarePartQuery += " SELECT Plot.Id ";
            #endregion

            #region FromWhere Part Of Query
            // The selected ids come in as a Guid table parameter and are inner-joined to PV.Plot,
            // so an id with no PV.Plot row is dropped.
            selectFromPartQuery += "  FROM @plotIds SelectedPlots ";
            #endregion

            #region Join Part of query
            joinsQuery += @"  JOIN PV.Plot Plot ON Plot.Id = SelectedPlots.Id 
                        JOIN PV.Farm Farm ON Farm.FarmId = Plot.FarmId ";
            #endregion

            #region Where part of query
            // The domain check forms the base WHERE clause, so every condition added below starts
            // with AND.
            whereQuery += @" WHERE Plot.DomainId = @DomainId 
                            AND Farm.DomainId = @DomainId ";

            // For AMA, a plot is kept only if it is attached to a specification that has a
            // collaboration platform entry for the farm's group. With a timestamp, the plot is
            // returned when any of the three dates is strictly later than the last export.
            // Example: with an export at T, a plot modified at T plus one minute is returned,
            // while a plot whose three dates are all at or before T is not.
            if (customerKind == CustomerKind.AMA)
            {
                joinsQuery += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                            JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                            JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId 
                            JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";

                // With no timestamp, no date condition is added, so every plot that passes the
                // joins counts as changed.
                if (lastExportTimeStamp.HasValue)
                {
                    whereQuery += @" AND ( SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                 OR Plot.LastModificationUTCDate > @LastExportTimeStamp
                                 OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";
                }
            }
            else if (customerKind == CustomerKind.AMO)
            {
                // The AMO branch joins the same specification and platform tables. It keeps only
                // farm groups with OrganismClientKindId 1 and a CustomerId longer than zero.
                joinsQuery += @" JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
                joinsQuery += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                            JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                            JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id 
                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id  ";
                if (lastExportTimeStamp.HasValue)
                {
                    whereQuery += @" AND (SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                    OR Plot.LastModificationUTCDate > @LastExportTimeStamp
                                    OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp) ";
                }
            }
            #endregion

            // The parts are joined in SELECT, FROM, JOIN, WHERE order. For a customer kind other
            // than AMA or AMO, only the base plot and farm domain filter is in the text, so every
            // selected plot in the domain is returned whatever the timestamp.
            string query = declarePartQuery + selectFromPartQuery + joinsQuery + whereQuery + "; ";

            // This session runs on the caller's connection and reports into partialBr rather than
            // into the caller's result.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, partialBr))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    // Input Parameters
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
                    // @LastExportTimeStamp is bound even when it is null and no condition in the
                    // text uses it.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportTimeStamp));

                    // Execution
                    using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Adding to a HashSet keeps one entry when a plot is repeated by
                            // several specification or platform rows.
                            resultList.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                }

                if (partialBr.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The merge happens after the session is disposed, so the caller sees this query's
            // errors in br.
            br.Merge(partialBr);
            return resultList;
        }

        /// <summary>
        /// Returns AMO partner plots. These are selected plots whose farm group has an
        /// OrganismClientKindId other than 1, or an empty or null CustomerId. The AMO branch of the
        /// AMA/AMP helper requires the reverse.
        /// </summary>
        private static HashSet<Guid> GetAmoPartnerAmoPlotIdsBasedOnLastExportTimestamp(IList<Guid> plotIds, DateTime? lastExportTimeStamp, bool hasSubscriptionCode, BusinessResult br, ConnectBase connect)
        {
            BusinessResult partialBr = new BusinessResult();
            HashSet<Guid> resultList = new HashSet<Guid>();

            string query = "SELECT Plot.Id ";
            string fromQuery = "  FROM @plotIds SelectedPlots ";
            string joinQuery = @"  JOIN PV.Plot Plot ON Plot.Id = SelectedPlots.Id 
                        JOIN PV.Farm Farm ON Farm.FarmId = Plot.FarmId ";
            string whereQuery = @" WHERE Plot.DomainId = @DomainId 
                            AND Farm.DomainId = @DomainId ";

            // The FarmGroup join filters the group's client kind and CustomerId, but not its
            // DomainId; the domain is checked only on Plot, Farm and Cdc.
            joinQuery += " JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";

            // With a subscription code, the plot must be attached to a specification, so plots
            // without one are not returned. A change is then any of the specification's platform
            // linking date, the attachment date or the plot's modification date being later than
            // the last export.
            if (hasSubscriptionCode)
            {
                // FARM WITH CDC
                joinQuery +=
                                @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = Plot.Id
                                    JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId ";

                if (lastExportTimeStamp.HasValue)
                {
                    whereQuery += @" AND (Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp
                                        OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                        OR Plot.LastModificationUTCDate > @LastExportTimeStamp) ";
                }
            }
            else
            {
                // Without a subscription code, no specification join is made and only the plot's
                // own modification date is compared.
                if (lastExportTimeStamp.HasValue)
                {
                    whereQuery += @" AND Plot.LastModificationUTCDate > @LastExportTimeStamp ";
                }
            }

            // The WHERE part always begins with the domain condition, so the appended date filters
            // can start with AND.
            query = query + fromQuery + joinQuery + whereQuery + "; ";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, partialBr))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    // Input Parameters
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportTimeStamp));

                    // Execution
                    using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultList.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                }

                if (partialBr.IsSuccess)
                {
                    session.Complete();
                }
            }

            br.Merge(partialBr);
            return resultList;
        }

        /// <summary>
        /// Handles CIP plots. Selected ids are matched to plots of kind 4, and for each qualifying
        /// one the id of its main plot is returned, not the selected id. A change on a CIP plot
        /// therefore marks its main plot for export.
        /// </summary>
        private static HashSet<Guid> GetAmaAmpCIPPlotIdsBasedOnLastExportTimestamp(CustomerKind customerKind, IList<Guid> plotIds, DateTime? lastExportTimeStamp, BusinessResult br, ConnectBase connect)
        {
            BusinessResult partialBr = new BusinessResult();
            HashSet<Guid> resultList = new HashSet<Guid>();

            string declarePartQuery = string.Empty;
            string selectFromPartQuery = string.Empty;
            string joinsQuery = string.Empty;
            string whereQuery = string.Empty;

            #region Select/Declare Part of query
            declarePartQuery += " SELECT CIPPlot.MainPlotId ";
            #endregion

            #region FromWhere Part Of Query
            selectFromPartQuery += " FROM @plotIds SelectedPlots ";
            #endregion

            #region Join Part of query
            // Here the domain is enforced in the join conditions, because the WHERE part below is
            // only written when a timestamp is given.
            joinsQuery += @" JOIN PV.Plot CIPPlot ON CIPPlot.Id = SelectedPlots.Id AND CIPPlot.PVPlotKindId = 4 AND CIPPlot.DomainId = @DomainId
                                        JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId
                                        JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId  ";
            #endregion

            #region Where part of query
            if (customerKind == CustomerKind.AMA)
            {
                // The specification attachment is looked up on the main plot, while the
                // modification date compared below is the CIP plot's. Editing only the CIP plot is
                // therefore enough to report its main plot.
                joinsQuery += @"  JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                             JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                                             JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = @DomainId 
                                             JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id 
                                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";

                if (lastExportTimeStamp.HasValue)
                {
                    // The WHERE keyword is part of this text because no base condition comes
                    // before it. With a null timestamp the query has no WHERE clause, and every
                    // CIP plot that passes the joins is returned.
                    whereQuery += @" WHERE SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                        OR CIPPlot.LastModificationUTCDate > @LastExportTimeStamp
                                                        OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp";
                }
            }
            else if (customerKind == CustomerKind.AMO)
            {
                // As in the AMA/AMP helper, the AMO branch keeps only farm groups of client kind 1
                // with a CustomerId longer than zero.
                joinsQuery += " JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND OrganismClientKindId = 1 AND LEN(CustomerId) > 0 ";
                joinsQuery +=
                                @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                            JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId
                                            JOIN PV.FarmGroupCollabPlatform FarmGroupCollab ON FarmGroupCollab.FarmGroupId = FarmGroup.Id
                                                AND FarmGroupCollab.DomainId = @DomainId AND FarmGroupCollab.SpecificationId = Cdc.Id ";

                if (lastExportTimeStamp.HasValue)
                {
                    whereQuery += @" WHERE SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                        OR CIPPlot.LastModificationUTCDate > @LastExportTimeStamp
                                                        OR FarmGroupCollab.ConsentementUTCDate > @LastExportTimeStamp ";
                }
            }
            #endregion

            // For a customer kind other than AMA or AMO, only the plot-kind and domain joins
            // apply, so every selected CIP plot in the domain yields its main plot id.
            string query = declarePartQuery + selectFromPartQuery + joinsQuery + whereQuery + "; ";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, partialBr))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    // Input Parameters
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportTimeStamp));

                    // Execution
                    using (DataAccessReaderResult reader = dataAccessCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The MainPlotId column is read to match the SELECT list. Several CIP
                            // plots of one main plot yield a single entry.
                            resultList.Add(SqlQueryService.GetGuidFromDataReader(reader, "MainPlotId"));
                        }
                    }
                }

                if (partialBr.IsSuccess)
                {
                    session.Complete();   
                }
            }

            br.Merge(partialBr);
            return resultList;
        }

        #region IEDalService

        public static BusinessResult InjectImport(string query, ConnectBase connect = null)
        {
            BusinessResult br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, br))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    // Only @DomainId is supplied. Any other parameter named in the query text has
                    // no value bound here.
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataAccessCommand.ExecuteNonQuery();
                }

                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }

            return br;
        }

        public static BusinessResult<bool> CheckImportAlreadyExists(Guid importId, ConnectBase connect = null)
        {
            BusinessResult<bool> br = new BusinessResult<bool>();

            // IF EXISTS always yields a single row holding 1 or 0, so the command fits
            // ExecuteScalar.
            string query =
                                @"  IF EXISTS (
                                        SELECT IP.Task.Id 
                                        FROM IP.Task 
                                        WHERE IP.Task.Id = @importId 
                                      )
                                SELECT 1 
                            ELSE
                                SELECT 0  ";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, br))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.SetParam("@importId", importId);
                    // A missing value becomes 0 through GetValueOrDefault and reads as false. Only
                    // 1 means a task with that import id exists.
                    br.Value = dataAccessCommand.ExecuteScalar().CommandResultAsInt.GetValueOrDefault() == 1;
                }

                // The session completes unless br holds violations. A read-only check changes
                // nothing either way.
                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }

            return br;
        }

        public static BusinessResult DeleteSpecificConverter(Guid converterId, ConnectBase connect)
        {
            BusinessResult br = new BusinessResult();

            // PV.IEFormat rows tied to the converter are deleted first, then the converter row
            // itself. Both statements go in one batch on the same command, inside the same
            // session.
            string query = @"   DELETE  PV.IEFormat
                                                    WHERE   PV.IEFormat.IEConverterId = @converterId

                                                    DELETE  PV.IEConverter 
                                                    WHERE   PV.IEConverter.Id = @converterId ; ";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerImportParameters>(connect, br))
            {
                using (var dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@converterId", converterId));
                    // ExecuteReader is called only for the effect of the two deletes, and its
                    // result is not used.
                    dataAccessCommand.ExecuteReader();
                }

                if (!br.HasViolations())
                {
                    session.Complete();
                }
            }

            return br;
        }
        #endregion
    }
}
