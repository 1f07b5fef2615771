/*
 * Serves lookup reads for agricultural actions and the plots they touch, each method running its
 * own parameterised SQL against the current domain and mapping reader rows into lookup objects.
 * Two access styles coexist: some methods open a raw connection, catch SqlException, record it in
 * an out BusinessResult and return null, while others run inside a DataAccessSession tied to a
 * BusinessResult that is completed only when no violations were recorded. LoadPlotSurfaceKinds
 * passes each row through ReadSpeSurfaceKind or ReadZntSurfaceKind, then scales the surfaces and
 * regroups them per plot. The Cuaderno lookups forward their filter to LoadActionCuadernoListDal.
 * LoadActionPlotsData chains four queries, and the first one yields the plot ids the other three
 * consume.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.ServiceModel;
using System.Globalization;
using Lanlavik.Data.SqlClient;
using System.Linq;
using Lanlavik.PV.Common.Harvest;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// ServiceBase implementation of ILoadActionService.
    /// </summary>
    public class LoadActionService : ServiceBase, ILoadActionService
    {
        /// <summary>
        /// Loads the actions whose ids are listed in the filter, restricted to the current domain,
        /// and returns them unordered because the query has no ORDER BY. Ids with no matching
        /// action, or whose operation row is missing (the join is INNER), produce no entry, so the
        /// result can be shorter than IdsToLoad. If no id matches, the result is an empty
        /// collection, not null. Null is returned only after a SqlException, and the out
        /// BusinessResult then holds the analysed error.
        /// </summary>
        public LookupActionCollection LoadActions(LookupActionFilter lookupActionFilter, out BusinessResult businessResult)
        {
            // The filter and its id list are checked before any connection is opened, because
            // IdsToLoad is passed straight into a table-valued parameter below.
            ParameterHelper.CheckNullParameter(lookupActionFilter, "lookupActionFilter");
            ParameterHelper.CheckNullParameter(lookupActionFilter.IdsToLoad, "lookupActionFilter.IdsToLoad");
            // The out result is assigned up front, so every path, including the exception path,
            // hands the caller a non-null BusinessResult.
            businessResult = new BusinessResult();

            LookupActionCollection resultCollection = null;

            // The operation name is joined on both DomainId and OperationId, so an operation
            // defined in another domain is never matched to the action.
            const string SQLText   = @"SELECT  PV.Action.Id AS 'ActionId',
                                                PV.Action.StartingDate,
                                                PV.Action.EndingDate,
                                                PV.Action.Duration,
                                                PV.Action.ActionStatusId,
                                                PV.Action.Comment,
                                                PV.Operation.Name AS 'OperationName',
                                                PV.Action.ActionOrder
                                        FROM
                                                PV.Action
                                                INNER JOIN PV.Operation ON PV.Action.DomainId = PV.Operation.DomainId AND PV.Action.OperationId = PV.Operation.Id
                                        WHERE
                                                PV.Action.DomainId = @DomainId
                                                AND
                                                PV.Action.Id IN (Select Id From @ActionIds);
                                    ";

            // The connection is created outside the try, so a failure in Open is not caught by the
            // SqlException handler below and reaches the caller directly.
            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                try
                {
                    using (var com = connect.CreateSqlCommand(SQLText))
                    {
                        com.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The ids travel as a single table-valued parameter read by the IN (Select
                        // Id From @ActionIds) clause, so the SQL text stays the same whatever the
                        // number of ids.
                        com.Parameters.Add(
                            SqlQueryService.CreateGuidTableParameter(
                                "@ActionIds",
                                lookupActionFilter.IdsToLoad
                            )
                        );

                        // The collection is created only once the reader is open, so an exception
                        // raised before this point leaves resultCollection null.
                        using (var r = com.ExecuteReader())
                        {
                            resultCollection = new LookupActionCollection();
                            while (r.Read())
                            {
                                var action = new LookupAction();
                                // Each column is read by its alias in the SELECT list, so renaming
                                // an alias in the SQL requires the same change here.
                                action.ActionId = r.GetGuidFromDataReader("ActionId");
                                action.ActionStatusId = r.GetIntFromDataReader("ActionStatusId");
                                action.Comment = r.GetStringFromDataReader("Comment");
                                action.Duration = r.GetIntFromDataReader("Duration");
                                action.EndingDate = r.GetDateFromDataReader("EndingDate");
                                action.OperationName = r.GetStringFromDataReader("OperationName");
                                action.StartingDate = r.GetDateFromDataReader("StartingDate");
                                action.ActionOrder = r.GetIntFromDataReader("ActionOrder");

                                resultCollection.Add(action);
                            }
                        }
                    }
                    // Close runs only when the whole read succeeded; on an exception the using
                    // block still disposes the connection.
                    connect.Close();
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    // The exception is converted into messages on businessResult instead of being
                    // rethrown, so callers must check the result whenever they get null back.
                    new SqlDataExceptionHandlerAction().Analyze(exception, businessResult);

                    return null;
                }
            }
            return resultCollection;
        }

        /// <summary>
        /// LoadActionStatuses
        /// </summary>
        public LookupActionStatusCollection LoadActionStatuses(out BusinessResult businessResult)
        {
            // Stays null until the reader opens, which is the value returned if the query fails
            // before any row is read.
            LookupActionStatusCollection resultCollection = null;
            businessResult = new BusinessResult();

            // The Name column comes from SqlQueryService.GetResourceString, which is given the
            // resource-id column and the alias "Name" read below. The inner join on PV.Image drops
            // any status whose image row is missing in the same domain.
            string SQLText   = @"SELECT
                                                    PV_System.ActionStatus.Id,
                                                    " + SqlQueryService.GetResourceString("PV_System.ActionStatus.NameResourceId", "Name") + @",
                                                    PV.Image.ResourceId as ImageResourceId
                                                FROM
                                                    PV_System.ActionStatus
                                                    INNER JOIN PV.Image ON (PV_System.ActionStatus.ImageResourceId = PV.Image.Id AND PV_System.ActionStatus.DomainId = PV.Image.DomainId)
                                                WHERE
                                                    PV_System.ActionStatus.DomainId = @DomainId;";

            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();
                try
                {
                    using (var com = connect.CreateSqlCommand(SQLText))
                    {
                        // Clearing is done before adding the single domain parameter, so the
                        // command carries exactly the parameters set here.
                        com.Parameters.Clear();
                        // The domain value comes from CreateLanlavikDomainIdParameter rather than
                        // CreateDomainIdParameter, so statuses are read for whichever domain that
                        // helper supplies, not for the caller's domain as in LoadActions.
                        com.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        using (var r = com.ExecuteReader())
                        {
                            resultCollection = new LookupActionStatusCollection();
                            while (r.Read())
                            {
                                // ResourceId takes the image's resource id, not the status's own
                                // id, because the query aliases PV.Image.ResourceId as
                                // ImageResourceId.
                                var actionStatus = new LookupActionStatus
                                {
                                    Id = r.GetIntFromDataReader("Id"),
                                    Name = r.GetStringFromDataReader("Name"),
                                    ResourceId = r.GetStringFromDataReader("ImageResourceId")
                                };

                                resultCollection.Add(actionStatus);
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    // Unlike LoadActions there is no explicit Close on success; the using block
                    // disposes the connection on both paths.
                    new SqlDataExceptionHandlerAction().Analyze(exception, businessResult);

                    return null;
                }
            }
            return resultCollection;
        }

        /// <summary>
        /// Returns, per plot, one surface entry for each spreading kind plus one for each visible
        /// ZNT kind, optionally converted to the current language's surface unit. The filter
        /// selects plots either through PlotIds or through the PlotId values in IdsToLoad, and
        /// IdsToLoad then further limits which kinds are kept. A non-SQL exception, such as an
        /// unknown SPE code in ReadSpeSurfaceKind, is not caught here and propagates to the caller.
        /// </summary>
        public LookupPlotSurfaceKindCollection LoadPlotSurfaceKinds(LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The coefficient stays 1 when no conversion is requested, so the multiplication in
            // the read loops leaves surfaces unchanged.
            var coef = Decimal.One;
            if (lookupPlotSurfaceKindFilter.UnitConversionMode == UnitConversionMode.ConvertToCurrentLanguageUnit)
            {
                BusinessResult br;
                // The unit lookup merges its own BusinessResult into this one but does not stop on
                // failure; the code goes on to read unit.Conversion.
                var unit = new LoadUnitService().LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.ConvertToDefaultCurrentLanguageDefaultUnit, out br);
                businessResult.Merge(br);
                // Surfaces are divided by the unit's Conversion through its reciprocal. Example:
                // Conversion 100 gives coef 0.01, so a stored surface of 250 is returned as 2.5.
                coef = Decimal.One / unit.Conversion;
            }

            using (var connect = new Progiciel.Data.Connect())
            {
                connect.Open();

                            // Two result sets are sent in one batch. The first is a cross join of
                            // every SPE kind with every requested plot, giving one row per (plot,
                            // kind), each row carrying the plot's spread surfaces and the
                            // Min1..Min3 remainders (plot surface minus each spread surface). The
                            // second gives one row per plot and visible ZNT kind, falling back to
                            // the whole plot surface when the plot has no Plot_ZNTKind row for
                            // that kind.
                            string sqlText = @"
SELECT
    PV.Plot.Id AS PlotId,
	PV_System.SPEKind.Id AS Id,
	" + SqlQueryService.GetResourceString() + @" , 
	PV_System.SPEKind.Code          AS Code,
	PV_System.SPEKind.SPEKindOrder	AS SurfaceOrder, 
	PV.Plot.SPEManureSurface		AS SPEManureSurface,
	PV.Plot.SPELiquidManureSurface	AS SPELiquidManureSurface,
	PV.Plot.SPEOtherSurface			AS SPEOtherSurface,
	PV.Plot.Surface					AS TotalSurface,
	PV.Plot.Surface - PV.Plot.SPEManureSurface          AS Min1,
	PV.Plot.Surface - PV.Plot.SPELiquidManureSurface    AS Min2,
	PV.Plot.Surface - PV.Plot.SPEOtherSurface           AS Min3
FROM
	PV_System.SPEKind,
	PV.Plot
WHERE
    PV.Plot.DomainId = @DomainId
	AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
ORDER BY PV.Plot.Id, PV_System.SPEKind.SPEKindOrder
;

SELECT 
    PV.Plot.Id AS PlotId,
    PV.ZNTKindVisibility.ZNTKindId      AS Id, 
    PV.ZNTKind.Name                     AS Name,
    PV.ZNTKind.Abbreviation             AS Code,
    PV.ZNTKindVisibility.ZNTKindOrder   AS SurfaceOrder,
    ISNULL(PV.Plot_ZNTKind.SpreadingSurface, PV.Plot.Surface)    AS ZNTSurface
FROM PV.ZNTKindVisibility
    INNER JOIN PV.ZNTKind ON (PV.ZNTKind.Id = PV.ZNTKindVisibility.ZNTKindId AND (PV.ZNTKind.DomainId = PV.ZNTKindVisibility.DomainId OR PV.ZNTKind.DomainId = @LanlavikDomainId))
    INNER JOIN PV.Plot ON PV.Plot.DomainId = @DomainId AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
        LEFT OUTER JOIN PV.Plot_ZNTKind ON (PV.ZNTKind.Id = PV.Plot_ZNTKind.ZNTKindId
                                        AND PV.Plot_ZNTKind.DomainId = PV.Plot.DomainId
                                        AND PV.Plot_ZNTKind.PlotId = PV.Plot.Id)
WHERE
    PV.ZNTKindVisibility.DomainId = @DomainId
    AND PV.ZNTKindVisibility.IsVisible = 1
ORDER BY PV.Plot.Id, PV.ZNTKindVisibility.ZNTKindOrder
;
";

                try
                {
                    // Rows are grouped by plot id so the IdsToLoad filtering below can work on one
                    // plot's list at a time.
                    var result = new Dictionary<Guid, List<LookupPlotSurfaceKind>>();

                    using (var command = connect.CreateSqlCommand(sqlText))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // @LanlavikDomainId is used only by the ZNT query, which accepts a ZNT
                        // kind defined either in the visibility row's domain or in that shared
                        // domain.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // When PlotIds is null, the plot set is taken from IdsToLoad by reading
                        // each item's "PlotId" and removing duplicates, so in that case IdsToLoad
                        // must not be null as well. Example: items (P1,K1), (P1,K2), (P2,K3) query
                        // plots P1 and P2.
                        if (lookupPlotSurfaceKindFilter.PlotIds != null)
                            command.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", lookupPlotSurfaceKindFilter.PlotIds));
                        else
                            command.Parameters.Add(SqlQueryService.CreateTableParameter("@PlotIds", lookupPlotSurfaceKindFilter.IdsToLoad.Select(item => (Guid)item["PlotId"]).Distinct()));
                        using (var resultReader = command.ExecuteReader())
                        {
                            while (resultReader.Read())
                            {
                                // Every first-set row is treated as a spreading kind, and the code
                                // column decides which surface column feeds it.
                                var surface = ReadSpeSurfaceKind(resultReader, lookupPlotSurfaceKindFilter);
                                surface.Surface *= coef;

                                List<LookupPlotSurfaceKind> list;
                                if (!result.TryGetValue(surface.PlotId, out list))
                                {
                                    list = new List<LookupPlotSurfaceKind>();
                                    result.Add(surface.PlotId, list);
                                }
                                list.Add(surface);
                            }
                            // NextResult moves to the ZNT rows. Within each plot's list the SPE
                            // entries therefore always come before the ZNT entries, each group in
                            // the order set by the SQL ORDER BY.
                            resultReader.NextResult();
                            while (resultReader.Read())
                            {
                                var surface = ReadZntSurfaceKind(resultReader);
                                // ZNT surfaces are scaled by the same coefficient, so all entries
                                // of a plot share one unit.
                                surface.Surface *= coef;
                                List<LookupPlotSurfaceKind> list;
                                if (!result.TryGetValue(surface.PlotId, out list))
                                {
                                    list = new List<LookupPlotSurfaceKind>();
                                    result.Add(surface.PlotId, list);
                                }
                                list.Add(surface);
                            }
                        }
                        // the idsToLoad system is not compatible with our queries, we have to filter manually
                        if (lookupPlotSurfaceKindFilter.IdsToLoad != null)
                        {
                            // Every IdsToLoad item must carry Guid values under "PlotId" and "Id";
                            // the direct casts fail on anything else. Items are grouped by plot,
                            // and each plot's list is cut down to the kind ids named for it.
                            // Example: (P1,K1), (P1,K2) keeps only K1 and K2 in P1's list. A plot
                            // that is in PlotIds but absent from IdsToLoad keeps all its kinds.
                            foreach (var grp in lookupPlotSurfaceKindFilter.IdsToLoad.Select(item => Tuple.Create((Guid)item["PlotId"], (Guid)item["Id"])).GroupBy(item => item.Item1))
                            {
                                List<LookupPlotSurfaceKind> list;
                                if (result.TryGetValue(grp.Key, out list))
                                {
                                    var set = new HashSet<Guid>(grp.Select(item => item.Item2));
                                    // The comparison uses the entry's Id, which is the SPE kind id
                                    // or the ZNT kind id depending on which reader built it.
                                    list.RemoveAll(item => !set.Contains(item.Id));
                                }
                            }
                        }
                    }

                    var coll = new LookupPlotSurfaceKindCollection();
                    // The per-plot lists are flattened into one collection. Entries stay grouped
                    // by plot, but the order of the plots follows the dictionary's enumeration and
                    // not the SQL ORDER BY.
                    coll.AddRange(result.Values.SelectMany(item => item));
                    return coll;
                }
                catch (Microsoft.Data.SqlClient.SqlException exception)
                {
                    // This path uses SqlDataExceptionHandlerActionSupport, unlike the other
                    // raw-connection methods, which use SqlDataExceptionHandlerAction.
                    new SqlDataExceptionHandlerActionSupport().Analyze(exception, businessResult);

                    return null;
                }
            }
        }

        /// <summary>
        /// Builds an entry from a ZNT row. Every ZNT kind is classed as SurfaceKinds.Others
        /// whatever its code, and the kind abbreviation becomes SurfaceKindCode. The display name
        /// is the kind name inserted into the format string from the
        /// "Core.Parcels.Plot.InputPlotForm.ZNTPrefix" resource, formatted with the invariant
        /// culture.
        /// </summary>
        private static LookupPlotSurfaceKind ReadZntSurfaceKind(System.Data.IDataReader r)
        {
            var res = new LookupPlotSurfaceKind
                {
                    SurfaceKind = Common.Parcels.Plot.SurfaceKinds.Others,
                    Id = r.GetGuidFromDataReader("Id"),
                    SurfaceKindCode = r.GetStringFromDataReader("Code"),
                    PlotId = r.GetGuidFromDataReader("PlotId"),
                    Name = string.Format(CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ZNTPrefix"), r.GetStringFromDataReader("Name")),
                    Surface = r.GetDecimalFromDataReader("ZNTSurface")
                };
            // The surface returned here has not been scaled yet; the caller applies the unit
            // coefficient.
            return res;
        }

        /// <summary>
        /// Builds an entry from an SPE row, choosing the surface column by the kind code. Only the
        /// five codes below are handled, and any other code throws NotImplementedException, which
        /// LoadPlotSurfaceKinds does not catch. The filter is used only for NOSPREAD, to decide
        /// which spreading kinds take part in the minimum.
        /// </summary>
        private static LookupPlotSurfaceKind ReadSpeSurfaceKind(System.Data.IDataReader r, LookupPlotSurfaceKindFilter filter)
        {
            const String st_MANURE = "MANURE";              // Epandage
            const String st_LIQMANURE = "LIQMANURE";        // Epandage fertilisant liquide
            const String st_OTHER = "OTHER";                // Epandage Autre
            const String st_TOTAREA = "TOTAREA";            // Surface totale
            const String st_NOSPREAD = "NOSPREAD";          // Surface non epandable


            LookupPlotSurfaceKind resultSurfaceKind = new LookupPlotSurfaceKind();
            resultSurfaceKind.Id = r.GetGuidFromDataReader("Id");
            resultSurfaceKind.PlotId = r.GetGuidFromDataReader("PlotId");
            resultSurfaceKind.Name = r.GetStringFromDataReader("Name");
            // Calcul de la surface en fonction du type de surface
            resultSurfaceKind.SurfaceKindCode = r.GetStringFromDataReader("Code");

            // The switch compares codes exactly, with case sensitivity, so the codes stored in
            // PV_System.SPEKind must match these constants character for character.
            switch (resultSurfaceKind.SurfaceKindCode)
            {
                case st_MANURE:
                    // MANURE, LIQMANURE, OTHER and NOSPREAD are all classed as SPE; only TOTAREA
                    // is classed as Total.
                    resultSurfaceKind.SurfaceKind = Common.Parcels.Plot.SurfaceKinds.SPE;
                    resultSurfaceKind.Surface = r.GetDecimalFromDataReader("SPEManureSurface");
                    break;

                case st_LIQMANURE:
                    resultSurfaceKind.SurfaceKind = Common.Parcels.Plot.SurfaceKinds.SPE;
                    resultSurfaceKind.Surface = r.GetDecimalFromDataReader("SPELiquidManureSurface");
                    break;

                case st_OTHER:
                    resultSurfaceKind.SurfaceKind = Common.Parcels.Plot.SurfaceKinds.SPE;
                    resultSurfaceKind.Surface = r.GetDecimalFromDataReader("SPEOtherSurface");
                    break;

                case st_TOTAREA:
                    resultSurfaceKind.SurfaceKind = Common.Parcels.Plot.SurfaceKinds.Total;
                    // TOTAREA reports the plot's whole surface, read from the same row as the
                    // other kinds.
                    resultSurfaceKind.Surface = r.GetDecimalFromDataReader("TotalSurface");
                    break;

                case st_NOSPREAD:
                    resultSurfaceKind.SurfaceKind = Common.Parcels.Plot.SurfaceKinds.SPE;
                    // NOSPREAD is the smallest non-spread area among the managed spreading kinds
                    // only; an unmanaged kind contributes Decimal.MaxValue to the Math.Min. Example: surface 10,
                    // manure 6, liquid 8, only manure and liquid managed gives Min(4, 2, MaxValue) = 2.
                    resultSurfaceKind.Surface = Math.Min(filter.IsSPEManureManaged ? r.GetDecimalFromDataReader("Min1") : Decimal.MaxValue,
                        filter.IsSPELiquidManureManaged ? r.GetDecimalFromDataReader("Min2") : Decimal.MaxValue,
                        filter.IsSPEOtherManaged ? r.GetDecimalFromDataReader("Min3") : Decimal.MaxValue);
                    // A result of Decimal.MaxValue is read as "no managed kind" and reported as zero surface;
                    // any real remainder never reaches it because the Min columns are plot surface
                    // minus a spread surface.
                    if (resultSurfaceKind.Surface == Decimal.MaxValue)
                        resultSurfaceKind.Surface = 0;
                    break;

                default:
                    // An unknown code aborts the whole load rather than skipping the row, so
                    // adding a kind to the table requires a new case here.
                    throw new NotImplementedException();
            }

            return resultSurfaceKind;
        }

        /// <summary>
        /// Loads the efficiency lookup ordered by its localised name. The session is bound to the
        /// returned result: errors handled by SqlDataExceptionHandler are recorded there, and the
        /// session is completed only when no violations were recorded.
        /// </summary>
        public BusinessResult<LookupEfficiencyCollection> LoadEfficiencies(LookupEfficiencyFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            var bs = new BusinessResult<LookupEfficiencyCollection>();
            string cmdstr = null;

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(bs))
            {
                #region cmdstr

                // ORDER BY Name refers to the alias produced by GetResourceString, so the sort
                // follows the localised text, not the resource id.
                cmdstr =
                    @" SELECT PV_System.Efficiency.Id, 
                                " + SqlQueryService.GetResourceString("PV_System.Efficiency.NameResourceId", "Name") + @"
                           FROM PV_System.Efficiency
                           WHERE PV_System.Efficiency.DomainId = @DomainId
                           ORDER BY Name;";

                #endregion cmdstr

                using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(cmdstr))
                {
                    // @DomainId is set to the value of SqlQueryService.GetLanlavikDomainId, not to
                    // the caller's domain, so the same efficiency list is returned in every
                    // domain.
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    using (var drResult = dataAccessCommand.ExecuteReader())
                    {
                        // The collection is created once the reader is open, so Value stays null
                        // if the command fails before that point.
                        bs.Value = new LookupEfficiencyCollection();
                        while (drResult.Read())
                        {
                            var item = new LookupEfficiency
                            {
                                Id = drResult.GetValue<int>("Id"),
                                Name = drResult.GetStringValue("Name"),
                            };
                            bs.Value.Add(item);
                        }
                    }
                }
                // Complete is called only on the clean path; leaving it out lets the session
                // handle its end without completing it.
                if (bs.HasViolations() == false)
                    dataAccessSession.Complete();
            }
            return bs;
        }

        /// <summary>
        /// Returns the subset of actionIds whose action belongs, in the current domain, to the farm
        /// group of the farm given by farmId. Ids that do not exist or belong to another farm group
        /// are simply left out, with no violation recorded, so callers compare the returned list
        /// with their input to find rejected ids. An empty input gives an empty list.
        /// </summary>
        public BusinessResult<List<Guid>> CheckActionIdsBelongToFarmId(List<Guid> actionIds, Guid farmId)
        {
            BusinessResult<List<Guid>> bs = new BusinessResult<List<Guid>>();
            // Value is set before the query runs, so callers receive an empty list instead of null
            // even when nothing matches.
            bs.Value = new List<Guid>();

            // Ownership is decided through FarmGroupId: an action matches when its group equals
            // the group stored on the PV.Farm row for @farmId, so every farm sharing that group is
            // treated as owning the action.
            const String cmdstr = @"
            SELECT a.Id AS ActionId
            FROM @actionIds ai
                INNER JOIN PV.Action a ON ai.id = a.Id
                INNER JOIN PV.Farm f ON a.DomainId = f.DomainId	AND a.FarmGroupId = f.FarmGroupId 
            WHERE a.DomainId = @DomainId
                AND f.FarmId = @farmId
            ";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(bs))
            {
                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(cmdstr))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.SetParam("@farmId", farmId);
                    // The ids are sent as a table-valued parameter and joined as the driving table
                    // ai, so each id matched by an action yields one returned row.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionIds", actionIds));

                    using (DataAccessReaderResult drResult = dataAccessCommand.ExecuteReader())
                    {
                        while (drResult.Read())
                        {
                            bs.Value.Add(drResult.GetGuidValue("ActionId"));
                        }
                    }
                }
                if (bs.HasViolations() == false)
                    dataAccessSession.Complete();
            }

            return bs;
        }

        /// <summary>
        /// Charge les bonnes pratitques.
        /// </summary>
        public BusinessResult<List<LookupGoodPractice>> LoadLookupGoodPractices(LookupGoodPracticeFilter filter)
        {
            // Delegates to the Cuaderno DAL and merges its BusinessResult into the returned one,
            // so DAL errors reach the caller together with whatever value the DAL produced.
            BusinessResult<List<LookupGoodPractice>> bs = new BusinessResult<List<LookupGoodPractice>>();
            LoadActionCuadernoListDal dal = new LoadActionCuadernoListDal();
            bs.Value = dal.LoadLookupGoodPractices(filter);
            bs.Merge(dal.BR);
            return bs;
        }


        /// <summary>
        /// Charge les méthodes d'applications d'engrais.  
        /// </summary>
        public BusinessResult<List<LookupFertilizerApplicationMethod>> LoadLookupFertilizerApplicationMethods(LookupFertilizerApplicationMethodFilter filter)
        {
            // Same delegation pattern as the good-practice lookup: the DAL builds the list and its
            // BR is merged in afterwards.
            BusinessResult<List<LookupFertilizerApplicationMethod>> bs = new BusinessResult<List<LookupFertilizerApplicationMethod>>();
            LoadActionCuadernoListDal dal = new LoadActionCuadernoListDal();
            bs.Value = dal.LoadLookupFertilizerApplicationMethods(filter);
            bs.Merge(dal.BR);
            return bs;

        }

        /// <summary>
        /// Charge les stades phénologiques.
        /// </summary>
        public BusinessResult<List<LookupPhenologicalStage>> LoadLookupPhenologicalStages(LookupPhenologicalStageFilter filter)
        {
            // Same delegation pattern: the list comes from the DAL and the DAL's BR is merged into
            // the returned result.
            BusinessResult<List<LookupPhenologicalStage>> bs = new BusinessResult<List<LookupPhenologicalStage>>();
            LoadActionCuadernoListDal dal = new LoadActionCuadernoListDal();
            bs.Value = dal.LoadLookupPhenologicalStages(filter);
            bs.Merge(dal.BR);
            return bs;

        }

        public BusinessResult<List<LookupTreatmentOrigin>> LoadLookupTreatmentOrigins(LookupTreatmentOriginFilter filter)
        {
            // Same delegation pattern for treatment origins: the DAL produces the list and its BR
            // is merged in.
            BusinessResult<List<LookupTreatmentOrigin>> bs = new BusinessResult<List<LookupTreatmentOrigin>>();
            LoadActionCuadernoListDal dal = new LoadActionCuadernoListDal();
            bs.Value = dal.LoadLookupTreatmentOrigins(filter);
            bs.Merge(dal.BR);
            return bs;

        }

        public BusinessResult<List<LookupHarvestFinality>> LoadHarvestFinalities(LookupHarvestFinalityFilter filter)
        {
            // Same delegation pattern for harvest finalities, using the DAL's
            // LoadLookupHarvestFinalities.
            BusinessResult<List<LookupHarvestFinality>> bs = new BusinessResult<List<LookupHarvestFinality>>();
            LoadActionCuadernoListDal dal = new LoadActionCuadernoListDal();
            bs.Value = dal.LoadLookupHarvestFinalities(filter);
            bs.Merge(dal.BR);
            return bs;
        }

        public BusinessResult<List<LookupEffluentTreatment>> LoadLookupEffluentTreatments(LookupEffluentTreatmentFilter filter)
        {
         
            // The DAL method already returns a BusinessResult, so it is passed back as is and no
            // merge step is needed.
            LoadActionCuadernoListDal dal = new LoadActionCuadernoListDal();
            return dal.LoadLookupEffluentTreatments(filter);

        }

        /// <summary>
        /// Returns one object array per plot touched by the given actions. The arrays hold, in
        /// order: farm name, plot id, surface, realized yield, realized-yield unit symbol, its
        /// conversion, vine-feet count, objective yield, realized-yield lock flag, crop yield unit
        /// symbol and conversion, objective yield unit symbol and conversion, and the total
        /// main-harvest quantity. Callers read these by position, so changing the order or the
        /// count breaks them.
        /// </summary>
        public BusinessResult<List<Object[]>> LoadActionPlotsData(List<Guid> actionIds)
        {
            BusinessResult<List<Object[]>> bs = new BusinessResult<List<Object[]>>();
            bs.Value = new List<Object[]>();
            List<Guid> lstPlotId = new List<Guid>();
            // Maps plot id to its summed real vine-feet count; it is filled by the second query
            // and read while the arrays are built.
            Dictionary<Guid, Int32> dicVineProductionNumber = new Dictionary<Guid, Int32>();

            // Finds the distinct plots linked to the actions through their supports. The GROUP BY
            // on the only selected column guarantees unique ids, which the dictionary built from
            // the next query also relies on.
            const String GetPlot_strSelect = @"   SELECT DISTINCT                                    
                                            PV.Plot.Id                                          
                                        FROM
                                            PV.ActionSupport
                                            INNER JOIN PV.Plot ON (PV.ActionSupport.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)                                            
                                        WHERE
                                            PV.ActionSupport.DomainId = @DomainId
                                            AND
                                            PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)
                                        GROUP BY 
                                            PV.Plot.Id ";

            // Sums RealVineFeetNumber over each plot's planted grapes. The LEFT JOIN with
            // ISNULL(...,0) gives 0 for a plot with no planted grape, so every plot id gets
            // exactly one row.
            const String GetVineProductionNumber_strSelect = @" SELECT DISTINCT                                                             
                                                    PV.Plot.Id,                                            
                                                    SUM(ISNULL(PV.PlantedGrape.RealVineFeetNumber,0)) as TotRealVineFeetNumber
                                                FROM
                                                    PV.Plot
                                                    LEFT OUTER JOIN PV.PlantedGrape ON (PV.PlantedGrape.PlotId = PV.Plot.Id AND PV.PlantedGrape.DomainId = PV.Plot.DomainId)                                    
                                                WHERE
                                                    PV.Plot.DomainId = @DomainId
                                                    AND
                                                    PV.Plot.Id IN (SELECT Id FROM @PlotIds)
                                        GROUP BY 
                                                PV.Plot.Id ";

            // The plot's Name column comes from PV.Third joined on Plot.FarmId, so it is the
            // farm's name, not the plot's. Each unit symbol uses the localised resource text and
            // falls back to the raw Symbol when that is null.
            String GetPlotInformation_strSelect = @"   SELECT
                                        PV.Third.Name,
                                        PV.Plot.Id,
                                        PV.Plot.Surface,
                                        PV.Plot.RealizedYield,
                                        ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS RealizedYieldUnit,
                                        PV.Unit.Conversion,                                   
                                        PV.Plot.ObjectiveYield,
                                        PV.Plot.IsRealizedYieldLocked,
                                        ISNULL(" + SqlQueryService.GetResourceString("Unit_2.SymbolResourceId") + @", Unit_2.Symbol )   AS CropYieldUnitSymbol,
                                        Unit_2.Conversion                                                                               AS CropYieldUnitConversion,
                                        ISNULL(" + SqlQueryService.GetResourceString("Unit_3.SymbolResourceId") + @", Unit_3.Symbol )   AS ObjectiveYieldUnitSymbol,
                                        Unit_3.Conversion                                                                               AS ObjectiveYieldUnitConversion
                                    FROM
                                        PV.Plot
                                        INNER JOIN PV.Third ON (PV.Third.Id = PV.Plot.FarmId AND PV.Third.DomainId = PV.Plot.DomainId)
                                        LEFT OUTER JOIN PV.Unit ON PV.Unit.Id = PV.Plot.RealizedYieldUnitId                                    
                                        LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                        LEFT OUTER JOIN PV.Unit AS Unit_2 ON (Unit_2.Id = PV.Crop.UnitId AND (Unit_2.DomainId = PV.Crop.DomainId OR Unit_2.DomainId = @LanlavikDomainId))
                                        LEFT OUTER JOIN PV.Unit AS Unit_3 ON (Unit_3.Id = PV.Plot.YieldUnitId AND (Unit_3.DomainId = PV.Plot.DomainId OR Unit_3.DomainId = @LanlavikDomainId))
                                    WHERE
                                        PV.Plot.DomainId = @DomainId
                                        AND
                                        PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";

            // Sums harvest movement quantities for the main harvest kind across all the plots
            // together, not per plot. The WHERE filter on PV.Harvest.HarvestKindId discards rows
            // where the outer joins found no harvest, so those joins end up acting as inner joins.
            const String GetHarvestQuantity_strSelect = @"   SELECT
                                                SUM(PV.ActionSupport_HarvestMovement.Quantity) AS Quantity
                                            FROM
                                                PV.Action
                                                INNER JOIN PV.ActionSupport ON PV.ActionSupport.ActionId = PV.Action.Id AND PV.ActionSupport.DomainId = PV.Action.DomainId
                                                INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
                                                LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport.SupportId)                                   
                                                LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Action.DomainId AND PV.Harvest.Id = PV.ActionSupport_HarvestMovement.HarvestId AND PV.Harvest.HarvestKindId = @MainHarvestKindId)
                                                LEFT OUTER JOIN PV_System.HarvestKind ON PV.Harvest.HarvestKindId = PV_System.HarvestKind.Id
                                            WHERE
                                                PV.Action.DomainId = @DomainId
                                                AND
                                                PV.Harvest.HarvestKindId = @MainHarvestKindId
                                                AND
                                                PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";

            // The four commands below share one session and must run in this order: the plot ids
            // gathered first are the @PlotIds input of the three later queries.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(bs))
            {
                using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(GetPlot_strSelect))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));

                    using (var drResult = dataAccessCommand.ExecuteReader())
                    {
                        while (drResult.Read())
                        {
                            // An action list with no linked plots leaves this list empty, and the
                            // later queries then return nothing, so the result is an empty list.
                            lstPlotId.Add(drResult.GetGuidValue("Id"));
                        }
                    }
                }

                using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(GetVineProductionNumber_strSelect))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", lstPlotId));

                    using (var drResult = dataAccessCommand.ExecuteReader())
                    {
                        while (drResult.Read())
                        {
                            // Add would throw on a repeated plot id; the GROUP BY in the query
                            // keeps one row per plot.
                            dicVineProductionNumber.Add(drResult.GetGuidValue("Id"), drResult.GetValue<Int32>("TotRealVineFeetNumber"));
                        }
                    }
                }
                // Récupération de la quantité de récolte totale. 
                Decimal? tmpTotalQuantity = 0;
                // The aggregate has no GROUP BY, so this reads a single row. Because the sum uses
                // lifted nullable addition, 0 + null gives null: when no main-harvest movement
                // matches, every array carries null in the last slot rather than 0.
                using (var ct = dataAccessSession.CreateSqlCommand(GetHarvestQuantity_strSelect))
                {
                    ct.Parameters.Clear();
                    ct.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    ct.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    ct.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", lstPlotId));
                    // The main harvest kind's numeric id is obtained by converting the string
                    // value that EnumHelperPV returns for HarvestKinds.Principal into an integer
                    // with the invariant culture.
                    ct.Parameters.Add(SqlQueryService.CreateIntParameter("@MainHarvestKindId", System.Convert.ToInt32(PV.Common.EnumHelperPV.StringValueOf(HarvestKinds.Principal), CultureInfo.InvariantCulture)));
                    using (var cs = ct.ExecuteReader())
                    {
                        while (cs.Read())
                        {
                            tmpTotalQuantity = tmpTotalQuantity + cs.GetNullableValue<decimal>("Quantity");
                        }
                    }
                }


                using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(GetPlotInformation_strSelect))
                {
                    dataAccessCommand.Parameters.Clear();
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", lstPlotId));

                    using (var drResult = dataAccessCommand.ExecuteReader())
                    {
                        Guid plotId;
                        while (drResult.Read())
                        {
                            plotId = drResult.GetGuidValue("Id");
                            Int32 vineProductionNumber = 0;
                            // TryGetValue leaves 0 in the out variable when the plot is missing,
                            // so such a plot reports zero vine feet.
                            dicVineProductionNumber.TryGetValue(plotId, out vineProductionNumber);
                            // The same tmpTotalQuantity, the total over all requested plots, is
                            // placed in every plot's array.
                            bs.Value.Add(new object[]
                            {
                                drResult.GetStringValue("Name"),
                                plotId,
                                drResult.GetValue<Decimal>("Surface"),
                                drResult.GetNullableValue<Decimal>("RealizedYield"),
                                drResult.GetStringValue("RealizedYieldUnit"),
                                drResult.GetNullableValue<Decimal>("Conversion"),
                                vineProductionNumber,
                                drResult.GetNullableValue<Decimal>("ObjectiveYield"),
                                drResult.GetNullableValue<Int16>("IsRealizedYieldLocked"),
                                drResult.GetStringValue("CropYieldUnitSymbol"),
                                drResult.GetNullableValue<Decimal>("CropYieldUnitConversion"),
                                drResult.GetStringValue("ObjectiveYieldUnitSymbol"),
                                drResult.GetNullableValue<Decimal>("ObjectiveYieldUnitConversion"),
                                tmpTotalQuantity
                            });
                        }
                    }
                }
                // Completion depends only on the recorded violations; rows already added to Value
                // stay in the result even when the session is not completed.
                if (bs.HasViolations() == false)
                    dataAccessSession.Complete();
            }

            return bs;
        }
    }
}
