/*
 * Answers lookup requests for islets, plots and the reference lists around them by building SQL
 * text from a filter, binding matching parameters and mapping each reader row into lookup objects.
 * Most methods run inside a DataAccessSession bound to a BusinessResult and call Complete once
 * that result is a success. The others wrap a raw Connect in try/catch and pass any SqlException
 * to SqlDataExceptionHandlerPlot, which turns it into violations. The plot load is the most
 * involved path: it counts the matches and checks them against a threshold, then reads plots in Id
 * order from a last-loaded Id, and finally adds fertilizing results and specifications on the same
 * connection. Query builders and parameter setters come in pairs, so every placeholder a builder
 * writes must be created by its setter under the same test. Each query is narrowed by the Lanlavik
 * domain id, the current domain id or both, and these ids are not interchangeable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Generation;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Core.Map.SIE;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Engine.DataAccess;
using ActionSummary = Lanlavik.PV.Common.Action.Generation.ActionSummary;

namespace Lanlavik.PV.Core.Parcels
{
    using Supply = Lanlavik.PV.Common.Action.Generation.Supply;

    /// <summary>
    /// Class of the service implementation for the IParcelService contract
    /// </summary>
    public class LoadParcelsService : ServiceBase, ILoadParcelsService
    {
        #region Islet

        /// <summary>
        /// Set the filter to the mirao query builder
        /// </summary>
        /// <param name="qb">The query builder</param>
        /// <param name="filter">The filter</param>
        static void SetFilter(IsletQueryBuilder qb, LookupIsletFilter filter)
        {
            // Copies the islet filter onto the query builder and always forces Kinds to PV islets.
            // GetIsletHarvestYearFarmIds and LoadIslets both call this, so their two queries start
            // from the same selection. Each criterion is applied only when it is set; unset ones
            // leave that dimension unrestricted.
            qb.Kinds = PVIsletKinds.PVIslet;

            // Guid.Empty means no harvest year restriction; any other value restricts to exactly
            // that one year.
            if (filter.HarvestYearId != Guid.Empty)
            {
                qb.HarvestYearIds = new Guid[] { filter.HarvestYearId };
            }

            // A null farm list leaves farms unrestricted; the list is passed through as given, so
            // an empty list is whatever the builder makes of it.
            if (filter.FarmIds != null)
            {
                qb.FarmIds = filter.FarmIds;
            }

            // ToList gives the builder its own list, so the query does not depend on later changes
            // to the caller's enumerable.
            if (filter.IdsToLoad != null)
            {
                qb.Ids = filter.IdsToLoad.ToList();
            }

            // Only the true case adds a geometry condition; false does not mean "without
            // geometry", it means no geometry test at all.
            if (filter.OnlyWithGeometry)
            {
                qb.GeometryFilter = GeometryFilter.WithGeometry;
            }
        }

        /// <summary>
        /// Runs a first, narrow query with the same filter to get the distinct (harvest year, farm)
        /// pairs of the matching islets. LoadIslets then uses these pairs to widen its main query
        /// to every islet of those farms and years. The query uses the caller's connection and
        /// reports into the caller's result, so its errors appear alongside those of the main
        /// query.
        /// </summary>
        static List<Tuple<Guid, Guid>> GetIsletHarvestYearFarmIds(LookupIsletFilter filter, ConnectBase conn, BusinessResult br)
        {
            var ids = new List<Tuple<Guid, Guid>>();

            var qb = new IsletQueryBuilder();
            // Exactly two columns are selected, in this order, because the loop below reads them
            // by position: index 0 is the harvest year and index 1 is the farm.
            qb.Fields.Set("PV.Islet.HarvestYearId", "PV.Islet.FarmId");

            SetFilter(qb, filter);

            // Distinct keeps one row per pair, so ten islets of the same farm and year give a
            // single tuple instead of ten identical ones.
            qb.Distinct = true;

            // Build must follow every property assignment, since Query and the parameters copied
            // below are produced from the builder's state at this moment.
            qb.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIslet>(conn, br))
            using (var cmd = session.CreateSqlCommand(qb.Query))
            {
                // CopyParams binds the values that Build referenced in the SQL text; without it
                // the command would carry unbound placeholders.
                qb.CopyParams(cmd.Parameters);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The tuple order is (HarvestYearId, FarmId), matching the field order set
                        // above.
                        ids.Add(Tuple.Create(reader.GetGuid(0), reader.GetGuid(1)));
                    }
                }
                // Complete is reached only when reading finished without an exception, and there
                // is no IsSuccess test here.
                session.Complete();
            }

            return ids;
        }


        /// <summary>
        /// Load the MirAo islets
        /// </summary>
        /// <param name="filter">Filter on islet</param>
        /// <returns>Returns the islets</returns>
        public BusinessResult<List<LookupIslet>> LoadIslets(LookupIsletFilter filter)
        {
            // The value list exists before anything runs, so even a failed load returns an empty
            // list rather than a null Value.
            var br = new BusinessResult<List<LookupIslet>>();
            br.Value = new List<LookupIslet>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerIslet>(br))
            {
                // The hectare unit supplies the divisor for the summed plot surface. Its own
                // result is merged so that any problem loading it reaches the caller.
                var unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Ha, session.Connection, out var lbr_);
                br.Merge(lbr_);

                var qb = new IsletQueryBuilder();
                // CalculateSurface sums only plots whose PVPlotKindId is 1, while PlotCount counts
                // every plot of the islet and SIECount its SIE rows. All three subqueries are
                // scoped by @DomainId and feed the client-side filters applied after reading.
                qb.Fields.Set("PV.Islet.Id",
                    "PV.Islet.Name AS IsletName",
                    "PV.Islet.Code",
                    "PV.Islet.ANCode",
                    "PV.Islet.HarvestYearId",
                    "PV.Islet.CityId",
                    "PV.Islet.MapObjectId",
                    "PV.City.Name AS CityName",
                    "PV.Islet.FarmId",
                    "(SELECT SUM(P.Surface) FROM PV.Plot P WHERE P.DomainId = @DomainId AND P.IsletId = PV.Islet.Id AND P.PVPlotKindId = 1) AS CalculateSurface", //Surface in m²
                    "PV.Islet.AspectId",
                    "(SELECT COUNT(*) FROM PV.Plot P WHERE P.DomainId = @DomainId AND P.IsletId = PV.Islet.Id) AS PlotCount",
                    "(SELECT COUNT(*) FROM PV.SIE S WHERE S.DomainId = @DomainId AND S.IsletId = PV.Islet.Id) AS SIECount");

                // Rows come back ordered by ANCode, then by Code within the same ANCode.
                qb.SortingFields.Set("PV.Islet.ANCode", "PV.Islet.Code");


                SetFilter(qb, filter);

                // Widening replaces the farm, year and id filters with the pairs from the first
                // query. Example: a filter naming islet A of farm F in year Y gives the pairs {(Y,
                // F)}, and the main query then returns every islet of F in Y. Kinds and the
                // geometry filter set by SetFilter still apply.
                if (filter.ExtendToAllIsletsSameFarms)
                {
                    // This runs on the same connection and result as the main query, so a failure
                    // here is reported together with the rest.
                    qb.HarvestYearFarmIds = GetIsletHarvestYearFarmIds(filter, session.Connection, br);

                    // we are not sure at this stage that qb.Ids, qb.FarmIds and qb.HarvestYearIds can't be used
                    qb.FarmIds = null;
                    qb.HarvestYearIds = null;
                    qb.Ids = null;
                }

                // Building after the optional widening ensures that the cleared farm, year and id
                // filters are not written into the SQL.
                qb.Build();

                using (var cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var data = new LookupIslet();
                            data.Id = reader.GetValue<Guid>("Id");
                            // The alias IsletName avoids a clash with CityName, which the same
                            // select list also reads.
                            data.Name = reader.GetValue<string>("IsletName", null);
                            data.Code = reader.GetNullableValue<int>("Code");
                            data.ANCode = reader.GetValue<string>("ANCode", null);
                            data.FarmId = reader.GetValue<Guid>("FarmId");
                            data.HarvestYearId = reader.GetValue<Guid>("HarvestYearId");
                            data.CityId = reader.GetValue<Guid>("CityId", Guid.Empty).ToString();
                            data.CityName = reader.GetValue<string>("CityName", null);
                            data.MapObjectId = reader.GetNullableValue<Guid>("MapObjectId");
                            // A null sum, meaning the islet has no plot of kind 1, reads as zero.
                            // The sum is then divided by the hectare unit's Conversion; for
                            // example, a sum of 25000 with a conversion of 10000 would give 2.5.
                            data.SurfaceValue = reader.GetValue<decimal>("CalculateSurface", decimal.Zero) / unit.Conversion;
                            data.AspectId = reader.GetValue<Guid>("AspectId");
                            data.PlotCount = reader.GetValue<int>("PlotCount");
                            data.SieCount = reader.GetValue<int>("SIECount");

                            // These tests run after reading, not in SQL, so rejected rows are
                            // still fetched. With UsedPlotOnly an islet with PlotCount 0 is
                            // dropped, with UsedSIEOnly one with SieCount 0, and with both flags
                            // an islet needs at least one plot and at least one SIE.
                            if (filter.UsedPlotOnly && data.PlotCount == 0)
                                continue;

                            if (filter.UsedSIEOnly && data.SieCount == 0)
                                continue;

                            br.Value.Add(data);
                        }
                    }
                }


                // The session is completed only on success; the list built so far is returned
                // either way.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }


        #endregion

        #region Plot

        /// <summary>
        /// Reads SPE kinds of the Lanlavik domain in SPEKindOrder, optionally narrowed by an id
        /// list and by kind flags. Each row becomes a LookupSurface, classified as Spe or Ie by its
        /// code. It opens a nested session on the caller's connection and reports into the caller's
        /// result.
        /// </summary>
        private static List<LookupSurface> LoadSpeSurfaces(IList<Guid> ids, SPEKinds? kinds, ConnectBase connect, BusinessResult br)
        {
            var parameters = new List<SqlParameter>();

            // The two resource-string expressions produce the Name and ShortName columns that the
            // reader below expects; the second reads ShortNameResourceId into a column named
            // ShortName.
            var sql = @"
SELECT 
    PV_System.SPEKind.Id as Id, 
    " + SqlQueryService.GetResourceString() + @" , 
    " + SqlQueryService.GetResourceString("ShortNameResourceId", "ShortName") + @" , 
    PV_System.SPEKind.Code as Code
FROM PV_System.SPEKind
WHERE 
    PV_System.SPEKind.DomainId = @LanlavikDomainId";
            // SPE kinds are looked up under the Lanlavik domain id; the ZNT query below uses the
            // current domain id instead.
            parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // A null id list means no id restriction. An empty list still adds the IN clause, and
            // an empty table matches no row.
            if (ids != null)
            {
                sql += @"
    AND PV_System.SPEKind.Id IN (SELECT id FROM @SurfaceIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@SurfaceIds", ids));
            }

            // The flags are expanded into their data-value strings and matched against Code. For
            // example, Spe together with IeSpe becomes a two-row table holding those two codes.
            if (kinds != null)
            {
                sql += @"
    AND PV_System.SPEKind.Code IN (SELECT code from @SpeKinds)";
                parameters.Add(SqlQueryService.CreateStringTableParameter("@SpeKinds", EnumHelper.GetFlagedDataValues(kinds.Value)));
            }

            // ORDER BY is appended last so that it follows whichever optional conditions were
            // added.
            sql += "\r\nORDER BY PV_System.SPEKind.SPEKindOrder";


            var result = new List<LookupSurface>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (SqlCommand cmd = connect.CreateSqlCommand(sql))
            {
                foreach (var parameter in parameters)
                {
                    cmd.Parameters.Add(parameter);
                }
                using (var reader = cmd.ExecuteReader())
                {
                    // The Spe code is computed once, outside the loop, and compared with each
                    // row's code.
                    var surfaceKindCode = EnumHelper.GetDataValue(SurfaceKinds.Spe);
                    while (reader.Read())
                    {
                        var data = new LookupSurface();
                        data.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        data.ShortName = SqlQueryService.GetStringFromDataReader(reader, "ShortName");
                        data.SurfaceKindCode = SqlQueryService.GetStringFromDataReader(reader, "Code");
                        data.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                        // Any code other than the Spe data value is classified as Ie, which covers
                        // the IeLine, IePonctual, IePlot and IeSpe rows as well as Ie itself.
                        data.SurfaceKind = data.SurfaceKindCode == surfaceKindCode ? SurfaceKinds.Spe : SurfaceKinds.Ie;
                        result.Add(data);
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the ZNT kinds made visible in the current domain, in their visibility order, and
        /// tags each one as Zht. Unless only names are to be displayed, each name is wrapped in a
        /// localized format string.
        /// </summary>
        private static List<LookupSurface> LoadZntSurfaces(IList<Guid> ids, bool isOnlyNameDisplayed, ConnectBase connect, BusinessResult br)
        {
            var parameters = new List<SqlParameter>();

            // Abbreviation fills both ShortName and Code, and ZntKindKindId is carried along for
            // the enum cast below.
            var sql = @"
SELECT 
    PV.ZNTKindVisibility.ZNTKindId as Id, 
    PV.ZNTKind.Name as Name,
    PV.ZNTKind.Abbreviation as ShortName,
    PV.ZNTKind.Abbreviation as Code,
    PV.ZNTKind.ZntKindKindId
FROM PV.ZNTKindVisibility
    INNER JOIN PV.ZNTKind ON (PV.ZNTKind.Id = PV.ZNTKindVisibility.ZNTKindId)
WHERE
    PV.ZNTKindVisibility.DomainId = @DomainId";

            // The visibility table is filtered by the current domain, unlike the SPE query, which
            // uses the Lanlavik domain.
            parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

            // As for SPE, a null list means no id restriction, while a non-null list restricts to
            // the ids it contains.
            if (ids != null)
            {
                sql += @"
    AND PV.ZNTKindVisibility.ZNTKindId IN (SELECT id FROM @SurfaceIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@SurfaceIds", ids));
            }

            // ZNTKindOrder is the order in which the visibility rows are returned.
            sql += "\r\nORDER BY PV.ZNTKindVisibility.ZNTKindOrder";

            var result = new List<LookupSurface>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            using (SqlCommand cmd = connect.CreateSqlCommand(sql))
            {
                foreach (var parameter in parameters)
                {
                    cmd.Parameters.Add(parameter);
                }
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var data = new LookupSurface();
                        data.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                        data.SurfaceKind = SurfaceKinds.Zht;
                        // The id is cast straight to ZntKindKind; a value outside the defined
                        // members is kept as a raw number rather than rejected.
                        data.ZntKindKind = (ZntKindKind)SqlQueryService.GetIntFromDataReader(reader, "ZntKindKindId");
                        data.ShortName = SqlQueryService.GetStringFromDataReader(reader, "ShortName");
                        data.SurfaceKindCode = SqlQueryService.GetStringFromDataReader(reader, "Code");
                        data.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                        // The resource string must contain a {0} slot, into which the ZNT name is
                        // substituted with the invariant culture; without such a slot the name
                        // would disappear from the text.
                        if (!isOnlyNameDisplayed)
                        {
                            data.Name = string.Format(CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ZNTPrefix"), data.Name);
                        }
                        result.Add(data);
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Load surface lookup data such as Spe or ZNT
        /// </summary>
        /// <param name="filter">Filter on the list loaded</param>
        /// <param name="br">BusinessResult report and error</param>
        /// <returns>Return a tree id, name</returns>
        public LookupSurfaceCollection LoadSurfaces(LookupSurfaceFilter filter, out BusinessResult br)
        {
            // A single session connection is shared by both helpers, so SPE rows and then ZNT rows
            // are read on it in turn, and all their errors land in br.
            br = new BusinessResult();
            LookupSurfaceCollection result = new LookupSurfaceCollection();
            // The connection passed is null, so the session provides its own connection, which the
            // helpers then reuse.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>((ConnectBase)null, br))
            {
                // At Entity level the same ids are sent to both queries, so each id is found in
                // whichever table holds it and the kind flags are not consulted.
                if (filter.LoadingLevel == LoadingLevel.Entity)
                {
                    result.AddRange(LoadSpeSurfaces(filter.IdsToLoad.ToList(), null, session.Connection, br));
                    result.AddRange(LoadZntSurfaces(filter.IdsToLoad.ToList(), filter.IsOnlyNameDisplayed, session.Connection, br));
                }
                else
                {
                    // Kind flags map to SPE codes: Ie brings the four Ie codes, Spe brings Spe,
                    // and asking for both adds IeSpe. For Ie|Spe|Zht the SPE query receives six
                    // codes and the ZNT query also runs; with Zht alone, speKinds stays None.
                    var speKinds = SPEKinds.None;
                    if (filter.SurfaceKinds.HasFlag(SurfaceKinds.Ie))
                    {
                        speKinds |= SPEKinds.Ie
                                    | SPEKinds.IeLine | SPEKinds.IePonctual | SPEKinds.IePlot;
                    }
                    if (filter.SurfaceKinds.HasFlag(SurfaceKinds.Spe))
                    {
                        speKinds |= SPEKinds.Spe;
                    }
                    if (filter.SurfaceKinds.HasFlag(SurfaceKinds.Ie) && filter.SurfaceKinds.HasFlag(SurfaceKinds.Spe))
                    {
                        speKinds |= SPEKinds.IeSpe;
                    }

                    // The SPE query is skipped when no SPE code was requested, so a Zht-only
                    // filter costs a single query.
                    if (speKinds != SPEKinds.None)
                    {
                        result.AddRange(LoadSpeSurfaces(null, speKinds, session.Connection, br));
                    }

                    // ZNT rows are appended after all SPE rows, so the collection lists SPE kinds
                    // first.
                    if (filter.SurfaceKinds.HasFlag(SurfaceKinds.Zht))
                    {
                        result.AddRange(LoadZntSurfaces(null, filter.IsOnlyNameDisplayed, session.Connection, br));
                    }
                }

                // The session is completed only when both helpers left br a success.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads destructions modes
        /// </summary>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Return LookupDestructionModeCollection or Null</returns>
        public LookupDestructionModeCollection LoadDestructionModes(out BusinessResult businessResult)
        {
            // The collection stays null until the reader opens, so the caller can tell a failed
            // load (null plus violations) from a load that found nothing (empty collection).
            LookupDestructionModeCollection destructionModeCollection = null;
            businessResult = new BusinessResult();

            // A plain Connect is used instead of a session. Only SqlException is caught below; any
            // other exception propagates to the caller.
            using (var connect = new Connect())
            {
                connect.Open();

                // The resource-string expression supplies the Name column, which both ORDER BY and
                // the reader rely on.
                var query = @" SELECT  PV_System.DestructionMode.Id," + SqlQueryService.GetResourceString() + @"
                                                    FROM PV_System.DestructionMode
                                                    WHERE PV_System.DestructionMode.DomainId = @DomainId
                                                    ORDER BY Name;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // This is the only parameter bound, so it fills @DomainId, and the modes
                        // are therefore read under the Lanlavik domain.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            destructionModeCollection = new LookupDestructionModeCollection();
                            while (reader.Read())
                            {
                                var data = new LookupDestructionMode();
                                // Destruction mode ids are integers, matching DestructionModeId as
                                // ReadPlot reads it for plots.
                                data.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                data.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                destructionModeCollection.Add(data);
                            }
                        }
                    }
                }
                catch (SqlException expP)
                {
                    // On a SQL error the handler records violations in businessResult and the
                    // method returns null instead of a partially filled collection.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                    sqlDataExceptionHandler.Analyze(expP, businessResult);

                    return null;
                }
            }

            return destructionModeCollection;
        }

        /// <summary>
        /// Loads residues problem descriptions
        /// </summary>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Return LookupResiduesCollection or Null</returns>
        public LookupResiduesCollection LoadResidues(out BusinessResult businessResult)
        {
            // As for destruction modes, null marks a failed load and an empty collection marks a
            // load that found nothing.
            LookupResiduesCollection residuesCollection = null;
            businessResult = new BusinessResult();

            using (var connect = new Connect())
            {
                connect.Open();

                // Code and the optional FunctionnalRightId are read alongside the localized Name,
                // which also drives the ordering.
                var query = @"
SELECT 
    R.Id,
    R.Code," + SqlQueryService.GetResourceString() + @" , R.FunctionnalRightId
FROM PV_System.Residues R
WHERE R.DomainId = @DomainId 
ORDER BY Name;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        // The domain id for @DomainId comes from
                        // PVContextService.GetLanlavikDomain.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            residuesCollection = new LookupResiduesCollection();
                            while (reader.Read())
                            {
                                var data = new LookupResidues();
                                data.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                data.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                                data.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                // FunctionnalRightId may be null, so a residue without a right
                                // keeps a null id instead of zero.
                                data.FunctionalRightId = SqlQueryService.GetNullableIntFromDataReader(reader, "FunctionnalRightId");
                                residuesCollection.Add(data);
                            }
                        }
                    }
                }
                catch (SqlException expP)
                {
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                    sqlDataExceptionHandler.Analyze(expP, businessResult);
                    return null;
                }
            }

            return residuesCollection;
        }

        /// <summary>
        /// Loads Pv plot kinds
        /// </summary>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Return LookupPVPlotKindCollection or Null</returns>
        public LookupPVPlotKindCollection LoadPVPlotKinds(out BusinessResult businessResult)
        {
            // Null until the reader opens, following the same convention as the other
            // Connect-based loaders.
            LookupPVPlotKindCollection pvPlotKindCollection = null;
            businessResult = new BusinessResult();

            using (var connect = new Connect())
            {
                connect.Open();

                // The inner joins list a plot kind only when it has an image link in its own
                // domain, an image row and a resource string. ImageResourceId is the image's
                // resource id, not the image data itself.
                var query = @"  SELECT 
                                                            PV_System.PVPlotKind.Id,
                                                            IW.ResourceString.Text AS Name,
                                                            PV.Image.ResourceId
                                                        FROM PV_System.PVPlotKind
                                                        INNER JOIN PV.PVPlotKind_Image ON (PV.PVPlotKind_Image.PVPlotKindId = PV_System.PVPlotKind.Id
                                                                                            AND PV.PVPlotKind_Image.DomainId = PV_System.PVPlotKind.DomainId)
                                                        INNER JOIN PV.Image ON (PV.Image.Id = PV.PVPlotKind_Image.ImageId)
                                                        INNER JOIN IW.ResourceString ON (IW.ResourceString.ResourceId = PV_System.PVPlotKind.NameResourceId)
                                                        WHERE PV_System.PVPlotKind.DomainId = @DomainId;";

                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        // The domain id bound to @DomainId is the Lanlavik one returned by
                        // PVContextService.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // The collection is created only once the command has opened its
                            // reader, so a failure before that point leaves it null.
                            pvPlotKindCollection = new LookupPVPlotKindCollection();
                            while (reader.Read())
                            {
                                var data = new LookupPVPlotKind();
                                data.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                data.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                data.ImageResourceId = SqlQueryService.GetStringFromDataReader(reader, "ResourceId");
                                pvPlotKindCollection.Add(data);
                            }
                        }
                    }
                }
                catch (SqlException expP)
                {
                    // A SQL error is turned into violations and the method returns null.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                    sqlDataExceptionHandler.Analyze(expP, businessResult);
                    return null;
                }
            }

            return pvPlotKindCollection;
        }

        /// <summary>
        /// Loads regrowths
        /// </summary>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Return LookupRegrowthCollection or Null</returns>
        public LookupRegrowthCollection LoadRegrowths(out BusinessResult businessResult)
        {
            // Null until the reader opens, so null together with violations means the regrowths
            // could not be read.
            LookupRegrowthCollection regrowthCollection = null;
            businessResult = new BusinessResult();

            using (var connect = new Connect())
            {
                connect.Open();

                // The localized Name from the resource expression is both selected and used for
                // ordering.
                var query = @"SELECT  PV_System.Regrowth.Id," + SqlQueryService.GetResourceString() + @"
                                            FROM PV_System.Regrowth
                                            WHERE PV_System.Regrowth.DomainId = @DomainId
                                            ORDER BY Name;";


                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // The collection is created only once the reader is open, which keeps
                            // the null-on-failure convention.
                            regrowthCollection = new LookupRegrowthCollection();
                            while (reader.Read())
                            {
                                var data = new LookupRegrowth();
                                data.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                data.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                regrowthCollection.Add(data);
                            }
                        }
                    }
                }

                catch (SqlException expP)
                {
                    // A SQL error is analysed into violations and the method returns null.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                    sqlDataExceptionHandler.Analyze(expP, businessResult);
                    return null;
                }
            }

            return regrowthCollection;
        }

        /// <summary>
        /// Loads sowing kinds
        /// </summary>
        /// <returns>Return LookupSowingKindCollection</returns>
        public BusinessResult<LookupSowingKindCollection> LoadSowingKinds()
        {
            // Sowing kinds are ordered by the localized Name produced by the resource-string
            // expression.
            var query = @"SELECT
                                PV_System.SowingKind.Id,
                                " + SqlQueryService.GetResourceString() + @"
                            FROM
                                PV_System.SowingKind
                            WHERE
                                PV_System.SowingKind.DomainId = @DomainId
                            ORDER
                                BY Name;";

            // The collection is attached to the result before reading, so the returned Value is
            // never null and holds whatever rows were read.
            var businessResult = new BusinessResult<LookupSowingKindCollection>();
            var sowingKindCollection = new LookupSowingKindCollection();
            businessResult.Value = sowingKindCollection;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupSowingKind>>(businessResult))
            using (var command = session.CreateSqlCommand(query))
            {
                // @DomainId receives the Lanlavik domain id, so sowing kinds are read under that
                // domain.
                command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var data = new LookupSowingKind();
                        // Ids are read as int and names through GetStringValue, with no
                        // conversion.
                        data.Id = reader.GetValue<int>("Id");
                        data.Name = reader.GetStringValue("Name");
                        sowingKindCollection.Add(data);
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Loads crop destinations
        /// </summary>
        /// <param name="filter">filter for crop destination</param>
        /// <param name="br">Load result</param>
        /// <returns>Return LookupCropDestinationCollection</returns>
        public LookupCropDestinationCollection LoadCropDestinations(LookupCropDestinationFilter filter, out BusinessResult br)
        {
            // The same resource expression over NameResourceId serves as the filter target and as
            // the selected Name, so filtering and display use the same text.
            var nameResourceValue = SqlQueryService.GetResourceString("NameResourceId");
            var query = new StringBuilder();
            // A table variable first collects the matching ids. The two SELECTs below, names and
            // species links, then work on exactly that set, so the species result can only refer
            // to destinations present in the first result.
            query.Append(@"
DECLARE @CropDestination TABLE (Id int);
INSERT INTO @CropDestination
SELECT 
   PV_System.CropDestination.Id
FROM PV_System.CropDestination 
WHERE PV_System.CropDestination.DomainId = @DomainId");

            // A null IdsToLoad means no id restriction; the @Ids parameter is added further down
            // under the same test.
            if (filter.IdsToLoad != null)
                query.Append(@"
    AND PV_System.CropDestination.Id IN (SELECT id FROM @Ids)");

            // A BotanicalSpeciesId of 0 means no species restriction. Otherwise only destinations
            // linked to that species are kept, although the second result set still returns every
            // species of each kept destination.
            if (filter.BotanicalSpeciesId != 0)
                query.Append(@"
    AND PV_System.CropDestination.Id IN (SELECT CropDestinationId FROM PV.BotanicalSpec_CropDest WHERE BotanicalSpeciesId = @BotanicalSpeciesId)");

            // At Filter level the name is matched with LIKE against a starts-with pattern, bound
            // further down through CreateStartsWithStringParameter.
            if (filter.LoadingLevel == LoadingLevel.Filter)
            {
                query.Append(string.Format(CultureInfo.InvariantCulture, @"
    AND {0} LIKE @FilterValue", nameResourceValue));
            }
            // This semicolon closes the INSERT before the two SELECTs that follow.
            query.Append(@"
;");

            // The first SELECT returns the destinations and the second returns their (destination
            // id, species id) links from the current domain, both joined to the same table
            // variable.
            query.Append(string.Format(CultureInfo.InvariantCulture, @"
SELECT 
   PV_System.CropDestination.Id,
   {0} AS Name,
   PV_System.CropDestination.FunctionnalRightId
FROM PV_System.CropDestination
   INNER JOIN @CropDestination CD on PV_System.CropDestination.Id = CD.Id
;

SELECT CD.Id, PV.BotanicalSpec_CropDest.BotanicalSpeciesId
FROM PV.BotanicalSpec_CropDest
   INNER JOIN @CropDestination CD on PV.BotanicalSpec_CropDest.CropDestinationId = CD.Id
WHERE PV.BotanicalSpec_CropDest.DomainId = @DomainId
;", nameResourceValue));

            br = new BusinessResult();
            // Keyed by id so that the second result set can attach species with one lookup per
            // row; Add throws if the first set returns an id twice.
            var cropDestinationListPerId = new Dictionary<int, LookupCropDestination>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(br))
            using (var command = session.CreateSqlCommand(query.ToString()))
            {
                // The Lanlavik domain lookup has its own result, which is merged into br so that
                // its violations are not lost.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out var domainBr)));
                br.Merge(domainBr);
                // The parameter tests mirror the text tests above exactly, because every
                // placeholder written into the SQL must be bound.
                if (filter.IdsToLoad != null)
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad));
                if (filter.BotanicalSpeciesId != 0)
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", filter.BotanicalSpeciesId));
                }
                if (filter.LoadingLevel == LoadingLevel.Filter)
                {
                    // A starts-with pattern, so for instance "gr" matches names beginning with
                    // "gr".
                    command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", filter.FilterValue));
                }

                // The reader serves both result sets: destinations first, then species links after
                // NextResult.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var cropDestination = new LookupCropDestination();
                        cropDestination.Id = SqlQueryService.GetInt32FromDataReader(reader, "Id");
                        cropDestination.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                        cropDestination.FunctionalRightId = SqlQueryService.GetInt32FromDataReader(reader, "FunctionnalRightId");
                        cropDestination.BotanicalSpeciesIds = new List<int>();
                        cropDestinationListPerId.Add(cropDestination.Id, cropDestination);
                    }
                    // NextResult moves to the (destination id, species id) rows, and each pair is
                    // appended to its destination. Example: rows (4, 10) and (4, 12) give
                    // destination 4 the species list [10, 12].
                    reader.NextResult();
                    while (reader.Read())
                    {
                        var cropDestinationId = SqlQueryService.GetInt32FromDataReader(reader, "Id");
                        var botanicalSpeciesId = SqlQueryService.GetInt32FromDataReader(reader, "BotanicalSpeciesId");
                        // Every id in this second set is one of the table-variable ids that the
                        // first set also returned, so the dictionary already holds it.
                        cropDestinationListPerId[cropDestinationId].BotanicalSpeciesIds.Add(botanicalSpeciesId);
                    }
                }
                if (br.IsSuccess)
                    session.Complete();
            }

            // The SQL has no ORDER BY, so the order comes from the dictionary's values rather than
            // from any sort key.
            return new LookupCropDestinationCollection(cropDestinationListPerId.Values);
        }

        /// <summary>
        /// Load plots
        /// </summary>
        /// <param name="parameters">Used to select plots</param>
        /// <returns>Return lookup list of plot</returns>
        public BusinessResult<List<LookupPlot>> LoadPlotsBr(LookupPlotFilter parameters)
        {
            // A null collection, as LoadPlotsByBlock returns when the threshold is exceeded,
            // becomes an empty list here, while its violations travel in brout.
            var plots = LoadPlots(parameters, out var br);
            var brout = new BusinessResult<List<LookupPlot>>();
            brout.Merge(br);
            // The null-conditional call keeps a missing collection from throwing, and the fallback
            // gives callers an empty list to iterate.
            brout.Value = plots?.ToList() ?? new List<LookupPlot>();
            return brout;
        }

        /// <summary>
        /// Load plots
        /// </summary>
        /// <param name="parameters">Used to select plots</param>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Return lookup collection of plot</returns>
        public LookupPlotCollection LoadPlots(LookupPlotFilter parameters, out BusinessResult businessResult)
        {
            // Passes no connection, so a new one is opened, and discards the block number.
            return LoadPlotsByBlock(parameters, null, out _, out businessResult);
        }

        /// <summary>
        /// Load Plots and return block number
        /// </summary>
        /// <param name="parameters">LookupPlotFilterParameters</param>
        /// <param name="blockNumber">Block number return to caller</param>
        /// <param name="businessResult">Business errors or warnings</param>
        /// <returns>List of plots or null if to many plots</returns>
        public LookupPlotCollection LoadPlotsByBlock(LookupPlotFilter parameters, out int blockNumber,
            out BusinessResult businessResult)
        {
            // Same load, but the block count found on the first call is handed back so that the
            // caller knows how many pages to request.
            return LoadPlotsByBlock(parameters, null, out blockNumber, out businessResult);
        }

        /// <summary>
        /// Load Plots and return block number
        /// </summary>
        /// <param name="parameters">LookupPlotFilterParameters</param>
        /// <param name="connect">Connection to use, or null to open a new one</param>
        /// <param name="blockNumber">Block number return to caller</param>
        /// <param name="businessResult">Business errors or warnings</param>
        /// <returns>List of plots or null if to many plots</returns>
        private static LookupPlotCollection LoadPlotsByBlock(LookupPlotFilter parameters, ConnectBase connect, out int blockNumber,
            out BusinessResult businessResult)
        {
            // The result stays null when the count exceeds the input threshold or when violations
            // stop the load before the second query; the violations in businessResult tell the two
            // cases apart.
            LookupPlotCollection result = null;
            // Defaults to 1, so SurfaceHa equals the raw surface when the hectare unit is not
            // found.
            decimal plotUnitHaConversionValue = 1;
            businessResult = new BusinessResult();
            // Stays 0 unless RespectThreshold is set; ManageThreshold ignores it in that case.
            var thresholdValue = 0;
            var thresholdRespected = true;
            // blockNumber stays 0 on follow-up calls that carry a LastLoadedId, since only the
            // first call counts plots.
            blockNumber = 0;

            // A null connection makes the session open its own; a given connection is reused.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                var numberPlotFounded = 0;

                #region First SQL Query : Get number of plots

                // Only the first call of a paged sequence, which has no last-loaded id, counts and
                // checks the threshold; later calls go straight to loading the next block.
                if (parameters.LastLoadedId == Guid.Empty)
                {
                    // The count command receives the same parameter set as the load command
                    // through SetParametersForLoadingQuery, even though it references only part of
                    // it.
                    using (var cmd = session.CreateSqlCommand(BuildCountQuery(parameters)))
                    {
                        SetParametersForLoadingQuery(parameters, cmd);

                        using (var dr = cmd.ExecuteReader())
                        {
                            // A count query returns exactly one row; if none is read,
                            // numberPlotFounded stays 0.
                            if (dr.Read())
                            {
                                numberPlotFounded = dr.GetValue<int>("Number");
                            }
                        }
                    }

                    // Check if there is not too many plots
                    if (parameters.RespectThreshold)
                    {
                        // The input threshold is the largest selection allowed at all. Example:
                        // with 12000 matches against a maximum of 10000, the result is null with a
                        // HasTooManyItems error and the second query never runs.
                        var thresholdMaxValue = ThresholdService.GetInputThresholdValue(ThresholdConcept.IlotSansParcellaire, session.Connection, businessResult);
                        if (numberPlotFounded > thresholdMaxValue)
                        {
                            result = null;
                            // The violation is recorded as an error, so businessResult is no
                            // longer a success and the session will not be completed.
                            businessResult.Violations.Add(BusinessErrorKinds.Lookup.HasTooManyItems, BusinessViolationLevel.Error, "Common.Message.HasTooManyItems");
                            thresholdRespected = false;
                        }
                        else
                        {
                            // Within the limit, ThresholdService derives the number of blocks the
                            // caller must request from the count.
                            blockNumber = ThresholdService.GetBlocksNumber(numberPlotFounded, ThresholdConcept.IlotSansParcellaire, session.Connection, businessResult);
                        }
                    }
                    else
                    {
                        // Without thresholds everything arrives in a single block.
                        blockNumber = 1;
                    }
                }

                #endregion
                // A threshold failure skips the whole load, so result stays null.
                if (thresholdRespected)
                {
                    #region Second SQL query : Get plots based on thresholds

                    // Surface unit conversions are read once and reused for every row passed to
                    // ReadPlot.
                    var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Surface, session.Connection, businessResult);
                    var lbr = new BusinessResult();

                    // The hectare unit, looked up by its code, provides the divisor for SurfaceHa.
                    var hectare = UnitHelperService.GetUnitByCode(EnumHelperPV.StringValueOf(UnitCodes.Ha), lbr);
                    businessResult.Merge(lbr);
                    // Any violation gathered so far, not only one from the unit lookup, ends the
                    // load here with null and without completing the session.
                    if (businessResult.HasViolations())
                    {
                        return null;
                    }

                    // A missing hectare unit keeps the default divisor of 1.
                    if (hectare != null)
                    {
                        plotUnitHaConversionValue = hectare.Conversion;
                    }

                    // The text built here still contains the @Threshold placeholder;
                    // ManageThreshold replaces it below, before execution.
                    using (var cmd = session.CreateSqlCommand(BuildLoadQuery(parameters)))
                    {
                        SetParametersForLoadingQuery(parameters, cmd);

                        // Get the list of units for a kind
                        var plotUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, session.Connection, out var plotUnitBr);
                        businessResult.Merge(plotUnitBr);

                        if (parameters.RespectThreshold)
                        {
                            // GetThresholdValue gives the number of rows per block, a separate
                            // setting from the input maximum checked above.
                            thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.IlotSansParcellaire, session.Connection, businessResult);
                        }
                        // This must run after the parameters are set and before ExecuteReader;
                        // without RespectThreshold the placeholder is replaced by nothing.
                        ManageThreshold(parameters, cmd, thresholdValue);

                        using (var dr = cmd.ExecuteReader())
                        {
                            // Created only once the reader opens, so a null result also means that
                            // the query never produced a reader.
                            result = new LookupPlotCollection();
                            while (dr.Read())
                            {
                                // Each row is mapped with the shared conversion data; the plot's
                                // info level decides which optional columns ReadPlot reads.
                                result.Add(ReadPlot(parameters, plotUnitHaConversionValue, unitConversions, plotUnit, dr));
                            }
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        // Ferti results and specifications are loaded after the reader is
                        // disposed, on the same connection cast to Connect, and each step runs
                        // only while the result is still a success.
                        businessResult.Merge(LoadPlotResults(parameters, result, (Connect)session.Connection));
                    }
                    if (businessResult.IsSuccess)
                    {
                        // Specifications come last, and only when the ferti step left no error.
                        LoadPlotSpecifications(businessResult, result, (Connect)session.Connection);
                    }
                    #endregion
                }
                // The session is completed only on success; a failed threshold check leaves it
                // uncompleted even though nothing was written.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Attaches per-element fertilizing results to plots loaded with the FertiDescription
        /// level. For other levels, or a null collection, it does nothing and returns an empty
        /// result.
        /// </summary>
        private static BusinessResult LoadPlotResults(LookupPlotFilter parameters, LookupPlotCollection plots, Connect connect)
        {
            var br = new BusinessResult();
            if ((parameters.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription && plots != null)
            {
                // One batch call loads the results for all plot ids; the map it returns is keyed
                // by plot id.
                var plotResiduResults = FertiService.LoadPlotResults(plots.Select(x => x.PlotId), true, connect, br);
                foreach (var plot in plots)
                {
                    // Relies on FertiDescription having been created by ReadPlot under the same
                    // flag. Every plot gets a dictionary, which stays empty when the batch holds
                    // nothing for it.
                    plot.FertiDescription.PlotResults = new Dictionary<FertiElements, PlotResult>();
                    if (plotResiduResults.TryGetValue(plot.PlotId, out var plotResidueResult))
                    {
                        // Elements are visited in the order of GetAllFertiElements; an element
                        // with no result is absent from the dictionary rather than present with
                        // null.
                        foreach (var fertiElement in FertilizingHelper.GetAllFertiElements())
                        {
                            // FirstOrDefault keeps the first result of an element when the list
                            // holds several.
                            var plotResult = plotResidueResult.FirstOrDefault(p => p.FertiElement == fertiElement);
                            if (plotResult != null)
                            {
                                plot.FertiDescription.PlotResults.Add(fertiElement, plotResult);
                            }
                        }
                    }
                }
            }
            return br;
        }

        /// <summary>
        /// Maps one row of the load query into a LookupPlot. The column names must match the
        /// aliases written by BuildBaseQuery and, when FertiDescription is requested, by
        /// BuildFertiInfoQuery.
        /// </summary>
        private static LookupPlot ReadPlot(LookupPlotFilter parameters, decimal plotUnitHaConversionValue,
            Dictionary<Guid, decimal> unitConversions, Unit plotUnit, DataAccessReaderResult dataReader)
        {
            var plot = new LookupPlot();

            // SupportId is the key that links a plot to its actions in LoadActionSummaries and
            // HasAction.
            plot.SupportId = SqlQueryService.GetGuidFromDataReader(dataReader, @"SupportId");

            plot.PlotId = SqlQueryService.GetGuidFromDataReader(dataReader, @"PlotId");
            plot.Name = SqlQueryService.GetStringFromDataReader(dataReader, @"Name");
            plot.Code = SqlQueryService.GetStringFromDataReader(dataReader, @"PlotCode");
            plot.IsletName = SqlQueryService.GetStringFromDataReader(dataReader, @"IsletName");
            // The islet code is nullable because the islet join is optional and a plot may have no
            // islet.
            plot.IsletCode = SqlQueryService.GetNullableIntFromDataReader(dataReader, @"IsletCode");
            plot.IsletANCode = SqlQueryService.GetStringFromDataReader(dataReader, @"IsletANCode");
            plot.BlockNumber = SqlQueryService.GetStringFromDataReader(dataReader, @"BlockNumber");
            plot.CropName = SqlQueryService.GetStringFromDataReader(dataReader, @"CropName");
            plot.VarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, @"VarietyId");
            plot.VarietyName = SqlQueryService.GetStringFromDataReader(dataReader, @"VarietyName");
            plot.FarmName = SqlQueryService.GetStringFromDataReader(dataReader, @"FarmName");
            plot.BotanicalSpeciesId = SqlQueryService.GetInt32FromDataReader(dataReader, @"BotanicalSpeciesId");
            plot.CityName = SqlQueryService.GetStringFromDataReader(dataReader, @"CityName");
            plot.MapObjectId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, @"MapObjectId");
            plot.YearId = SqlQueryService.GetInt32FromDataReader(dataReader, @"YearId");
            plot.Group = SqlQueryService.GetStringFromDataReader(dataReader, @"PlotsGroup");

            // The stored Surface is in the reference unit. ConvertFromReferenceUnit turns it into
            // the plot unit using the preloaded conversions; a null return means it could not
            // convert it.
            var surfaceConvertedValue = CommonUnitRuleDalService.ConvertFromReferenceUnit(plotUnit.Id, SqlQueryService.GetDecimalFromDataReader(dataReader, "Surface"), unitConversions);

            // SurfaceHa is the raw value divided by the hectare conversion: a stored 15000 with a
            // conversion of 10000 gives 1.5. When the plot-unit conversion gives null, both
            // surfaces are set to zero instead.
            if (surfaceConvertedValue != null)
            {
                plot.SurfaceHa = SqlQueryService.GetDecimalFromDataReader(dataReader, @"Surface") / plotUnitHaConversionValue;
                plot.Surface = surfaceConvertedValue.Value;
            }
            else
            {
                plot.Surface = decimal.Zero;
                plot.SurfaceHa = decimal.Zero;
            }

            plot.SurfaceUnitId = SqlQueryService.GetGuidFromDataReader(dataReader, @"SurfaceUnitId");

            // A plot without a main plot gets no MainPlot row from the left join; when the read
            // gives null, zero is stored.
            decimal? mainPlotSurface = SqlQueryService.GetDecimalFromDataReader(dataReader, @"MainPlotSurface");
            if (mainPlotSurface != null)
            {
                plot.MainPlotSurface = mainPlotSurface.Value;
            }
            else
            {
                plot.MainPlotSurface = decimal.Zero;
            }

            // AttachmentKindId is cast straight to the enum, so an undefined id is kept as a raw
            // number.
            plot.PVPlotKindId = dataReader.GetValue<int>("PVPlotKindId");
            plot.AttachmentKind = (AttachmentKind)dataReader.GetValue<int>("AttachmentKindId");
            plot.FarmId = SqlQueryService.GetGuidFromDataReader(dataReader, @"FarmId");
            plot.HarvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, @"HarvestYearId");
            plot.CropId = SqlQueryService.GetGuidFromDataReader(dataReader, @"CropId");
            // IsInSAU comes from the CASE in BuildBaseQuery.
            plot.IsInSAU = SqlQueryService.GetBoolFromDataReader(dataReader, @"IsInSAU");
            plot.FarmGroupId = SqlQueryService.GetGuidFromDataReader(dataReader, @"FarmGroupId");
            plot.PVPlotKindImageResourceId = SqlQueryService.GetStringFromDataReader(dataReader, @"PVPlotKindImageResourceId");

            // Dates are read with DateTimeKind.Unspecified, so no time-zone conversion is implied.
            plot.HarvestingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"HarvestingDate", DateTimeKind.Unspecified);
            plot.EstimatedHarvestDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"EstimatedHarvestDate", DateTimeKind.Unspecified);
            plot.SowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"SowingDate", DateTimeKind.Unspecified);
            plot.DestructionDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"DestructionDate", DateTimeKind.Unspecified);

            plot.DestructionModeId = SqlQueryService.GetNullableIntFromDataReader(dataReader, @"DestructionModeId");
            plot.MainPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, @"MainPlotId");

            plot.CorrectedRemains = SqlQueryService.GetNullableIntFromDataReader(dataReader, @"CorrectedRemains");

            plot.SoilKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, @"SoilKindId");

            // IsMileos is computed entirely in SQL by the CASE at the end of BuildBaseQuery.
            plot.IsMileos = SqlQueryService.GetBoolFromDataReader(dataReader, "IsMileos");

            // A null realized yield stays null and is not replaced by zero.
            plot.RealizedYield = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RealizedYield");

            // Same flag test as BuildLoadQuery: the ferti columns exist in the row only when it is
            // set, so reading them without it would fail.
            if ((parameters.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription)
            {
                plot.FertiDescription = new LookupPlotFertiDescription();
                plot.FertiDescription.FertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, @"FertiPlotId");
                plot.FertiDescription.FertiPlotCropId = SqlQueryService.GetGuidFromDataReader(dataReader, @"FertiPlotCropId");
                plot.FertiDescription.FertiPlotCropName = SqlQueryService.GetStringFromDataReader(dataReader, @"FertiPlotCropName");
                plot.FertiDescription.FertiPlotVarietyId = SqlQueryService.GetGuidFromDataReader(dataReader, @"FertiPlotVarietyId");
                plot.FertiDescription.FertiPlotVarietyName = SqlQueryService.GetStringFromDataReader(dataReader, @"FertiPlotVarietyName");
                // A null species id from the left join reads as 0 rather than throwing.
                plot.FertiDescription.FertiPlotBotanicalSpeciesId = dataReader.GetValue<int>("FertiPlotBotanicalSpeciesId", 0);
                // Filled per element below; the separate PlotResults dictionary is added later by
                // LoadPlotResults.
                plot.FertiDescription.FertiPlotResults = new Dictionary<FertiElements, FertiPlotResult>();


                // RemainsAfterWinter and UseApparentCoeff come from the N result alias, so they
                // are null when that result is missing.
                plot.FertiDescription.RemainsAfterWinter = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "RemainsAfterWinter");
                plot.FertiDescription.AppCoeffUse = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "UseApparentCoeff");


                plot.FertiDescription.HarvestingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"FertiPlotHarvestingDate", DateTimeKind.Unspecified);
                plot.FertiDescription.SowingDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, @"FertiPlotSowingDate", DateTimeKind.Unspecified);
                // One FertiPlotResult is added for every element, even when all its columns are
                // null, so the dictionary always holds every element.
                foreach (var fertiElement in FertilizingHelper.GetAllFertiElements())
                {
                    var fertiPlotResult = new FertiPlotResult();

                    // Column names are built from the element code, so each code must equal an
                    // alias suffix written in BuildFertiInfoQuery (N, P, K, MG, S, Ca). An unknown
                    // suffix would ask the reader for a column that does not exist.
                    var code = FertilizingHelper.GetFertiElementCode(fertiElement);

                    fertiPlotResult.DoseAfterIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, string.Format(CultureInfo.CurrentCulture, "DoseAfterIntake{0}", code));
                    fertiPlotResult.DoseBeforeIntake = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, string.Format(CultureInfo.CurrentCulture, "DoseBeforeIntake{0}", code));
                    fertiPlotResult.MainFormulaCode = SqlQueryService.GetStringFromDataReader(dataReader, string.Format(CultureInfo.CurrentCulture, "MainFormulaCode{0}", code));
                    // Only element N has a method code column, so the other elements keep a null
                    // MethodCode.
                    if (fertiElement == FertiElements.N)
                    {
                        fertiPlotResult.MethodCode = SqlQueryService.GetStringFromDataReader(dataReader, @"MethodCode");
                    }
                    plot.FertiDescription.FertiPlotResults.Add(fertiElement, fertiPlotResult);
                }
            }

            return plot;
        }

        /// <summary>
        /// Build the query to load plot information
        /// </summary>
        /// <param name="filter">Filter to apply to the query</param>
        /// <returns>The plot query</returns>
        private static string BuildLoadQuery(LookupPlotFilter filter)
        {
            // The pieces are concatenated in SQL order: select list, optional ferti columns, FROM
            // and joins, optional group join, WHERE, then the paging or sorting tail.
            var query = BuildBaseQuery();

            #region Conditions for fertiplot table

            // The ferti column list begins with a comma, so it extends the select list directly.
            if ((filter.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription)
            {
                query += BuildFertiInfoQuery();
            }
            #endregion

            // The joins depend on the same ferti flag, which declares the aliases the ferti
            // columns use.
            query += BuildJoins(filter);

            // Groups restrict plots to the listed (farm group, plot group) pairs through a table
            // parameter whose Value1 and Value2 columns are filled by AddGroupParameters.
            if (filter.Groups.IsNotNullOrEmpty())
            {
                query += "\r\nINNER JOIN @Groups Groups ON (PV.Farm.FarmGroupId = Groups.Value1 AND PV.Plot.PlotsGroup = Groups.Value2)";
            }
            query += BuildWhereClause(filter);

            // Paged loading orders by plot Id and starts after the last loaded Id, and the TOP n
            // set by ManageThreshold caps each block. Example: with a block size of 500, the first
            // call returns the first 500 Ids, and passing the 500th Id back as LastLoadedId
            // returns the next 500.
            if (filter.RespectThreshold)
            {
                query += "\r\n    AND PV.Plot.Id > @LastId\r\nORDER BY PV.Plot.Id;";
            }
            else
            {
                // Unpaged loading sorts for display instead; these names are the select aliases.
                query += "\r\nORDER BY FarmName, CropName, VarietyName, IsletName, Name; ";
            }

            return query;
        }

        /// <summary>
        /// Builds the base query to load main information about a plot
        /// </summary>
        /// <returns>The base query</returns>
        private static string BuildBaseQuery()
        {
            // @Threshold sits right after SELECT and is always replaced by ManageThreshold before
            // execution. IsInSAU is 0 only when the referential crop's CodeRN equals
            // @OtherUsesOutOfSAUCodeRN; a plot with no referential crop gets 1, because a
            // comparison with NULL is not true. IsMileos is 1 only when the crop species, the plot
            // kind and a linked OAD phyto row all match fixed ids.
            var query = @"
SELECT @Threshold
    PV.Plot.Id as PlotId,
    PV.Plot.Code as PlotCode,
    PV.Plot.Name as Name,
    PV.Third.Name as FarmName,
    PV.Islet.Name as IsletName,
    PV.Islet.Code as IsletCode,
    PV.Islet.ANCode as IsletANCode,
    PV.Plot.BlockNumber,
    PV.Plot.HarvestYearId,
    PV.HarvestYear.YearId,
    CropHarvest.Name as CropName,
    CAST((CASE 
        WHEN ReferentialCrop.CodeRN = @OtherUsesOutOfSAUCodeRN
            THEN 0 
            ELSE 1 END) as bit) AS IsInSAU,
    Variety_Harvest.Id as VarietyId,
    Variety_Harvest.Name as VarietyName,
    PV.Plot.SupportId,
    CropHarvest.BotanicalSpeciesId,
    PV.Plot.PVPlotKindId,
    PV.Plot.AttachmentKindId,
    PV.Plot.MainPlotId,
    PV.Plot.Surface,
    PV.Plot.SurfaceUnitId,
    PV.Farm.FarmId,
    PV.Farm.FarmGroupId,
    PV.Plot.CropId,
    PV.Image.ResourceId AS PVPlotKindImageResourceId,
    PV.Plot.HarvestingDate,
    PV.Plot.EstimatedHarvestDate AS EstimatedHarvestDate,
    PV.Plot.SowingDate,
    PV.Plot.DestructionDate,
    PV.Plot.DestructionModeId,
    PV.Plot.PlotsGroup,
    MainPlot.Surface AS MainPlotSurface,
    PV.City.Name AS CityName,
    PV.Plot.MapObjectId,
    PV.Plot.CorrectedRemains as CorrectedRemains,
    PV.Plot.SoilKindId,
    PV.Plot.RealizedYield,
    CAST ((CASE WHEN
		CropHarvest.BotanicalSpeciesId = 330 AND
		PV.Plot.PVPlotKindId IN (1, 2) AND 
		EXISTS(SELECT 1 FROM PV.OADPhytoKind_Plot WHERE OADPhytoKindId = 5 AND PlotId = PV.Plot.Id AND DomainId = PV.Plot.DomainId)
	THEN 1 ELSE 0 END) AS BIT) AS IsMileos ";

            return query;
        }

        /// <summary>
        /// Builds the query to load fertilizer information about a plot
        /// </summary>
        /// <returns>The query about fertilizer information</returns>
        private static string BuildFertiInfoQuery()
        {
            // Each element has its own pair of dose columns from a separate FertiPlotResult alias,
            // plus a main formula code from its method alias; element N also carries
            // RemainsAfterWinter, UseApparentCoeff and MethodCode. All these aliases are declared
            // only in the ferti block of BuildJoins, so the two must always be used together.
            var query = @" ,
    PV.Fertiplot.CropId as FertiPlotCropId,
    H.Name as FertiPlotCropName,
    PV.Fertiplot.VarietyId as FertiPlotVarietyId,
    Harvest_FertiPlotVariety.Name as FertiPlotVarietyName,
    Harvest_FertiPlotCrop.BotanicalSpeciesId as FertiPlotBotanicalSpeciesId,
    FN.Code as MethodCode,
    PV.FertiPlot.Id as FertiPlotId ,
    PV.FertiPlot.SowingDate as FertiPlotSowingDate,
    PV.FertiPlotResult.DoseAfterIntake as DoseAfterIntakeN,
    PV.FertiPlotResult.DoseBeforeIntake as DoseBeforeIntakeN,
    FN.MainFormulaCode as MainFormulaCodeN,
    PV.FertiPlotResult.RemainsAfterWinter as RemainsAfterWinter,
    PV.FertiPlotResult.UseApparentCoeff as UseApparentCoeff,
    PV.Fertiplot.HarvestingDate as FertiPlotHarvestingDate,
    FertiPlotResult_P.DoseAfterIntake as DoseAfterIntakeP,
    FertiPlotResult_P.DoseBeforeIntake as DoseBeforeIntakeP,
    FP.MainFormulaCode as MainFormulaCodeP,
    FertiPlotResult_K.DoseAfterIntake as DoseAfterIntakeK,
    FertiPlotResult_K.DoseBeforeIntake as DoseBeforeIntakeK,
    FK.MainFormulaCode as MainFormulaCodeK,
    FertiPlotResult_MG.DoseAfterIntake as DoseAfterIntakeMG,
    FertiPlotResult_MG.DoseBeforeIntake as DoseBeforeIntakeMG,
    FMG.MainFormulaCode as MainFormulaCodeMG,
    FertiPlotResult_S.DoseAfterIntake as DoseAfterIntakeS,
    FertiPlotResult_S.DoseBeforeIntake as DoseBeforeIntakeS,
    FS.MainFormulaCode as MainFormulaCodeS,
    FertiPlotResult_CaO.DoseAfterIntake as DoseAfterIntakeCa,
    FertiPlotResult_CaO.DoseBeforeIntake as DoseBeforeIntakeCa,
    FCA.MainFormulaCode as MainFormulaCodeCa ";

            return query;
        }

        /// <summary>
        /// Builds the SQL joins of the query for loading plot information
        /// </summary>
        /// <param name="filter">Filter to apply to the query</param>
        /// <returns>The SQL joins query</returns>
        private static string BuildJoins(LookupPlotFilter filter)
        {
            // Everything is joined onto PV.Plot, which is the row source.
            var query = @"
FROM PV.Plot ";

            // The ferti joins are all LEFT OUTER, so plots without a ferti plot, result or method
            // still appear with nulls. Each element's result and method get their own alias,
            // matched through the element id parameters added by AddFertiInfoParameters.
            if ((filter.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription)
            {
                query += @"
LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.PlotId = PV.Plot.Id AND PV.FertiPlot.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.FertiPlotResult ON (PV.FertiPlotResult.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlotResult.FertiElementId = @FertiElementNId AND PV.FertiPlotResult.DomainId = PV.FertiPlot.DomainId) 
LEFT OUTER JOIN PV.Harvest H ON (H.Id = PV.FertiPlot.CropId AND H.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.Crop C ON (C.CropId = PV.FertiPlot.CropId AND C.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.FertiCrop ON (PV.FertiCrop.Id = C.FertiCropId) 
LEFT OUTER JOIN PV.Harvest Harvest_FertiPlotVariety ON (Harvest_FertiPlotVariety.Id = PV.FertiPlot.VarietyId AND Harvest_FertiPlotVariety.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.Harvest Harvest_FertiPlotCrop ON (Harvest_FertiPlotCrop.Id = PV.FertiPlot.CropId AND Harvest_FertiPlotCrop.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.FertiPlotResult AS  FertiPlotResult_P ON (FertiPlotResult_P.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_P.FertiElementId = @FertiElementPId AND FertiPlotResult_P.DomainId = PV.FertiPlot.DomainId) 
LEFT OUTER JOIN PV.FertiPlotResult AS  FertiPlotResult_K ON (FertiPlotResult_K.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_K.FertiElementId = @FertiElementKId AND FertiPlotResult_K.DomainId = PV.FertiPlot.DomainId) 
LEFT OUTER JOIN PV.FertiPlotResult AS  FertiPlotResult_MG ON (FertiPlotResult_MG.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_MG.FertiElementId = @FertiElementMGId AND FertiPlotResult_MG.DomainId = PV.FertiPlot.DomainId) 
LEFT OUTER JOIN PV.FertiPlotResult AS  FertiPlotResult_S ON (FertiPlotResult_S.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_S.FertiElementId = @FertiElementSId AND FertiPlotResult_S.DomainId = PV.FertiPlot.DomainId) 
LEFT OUTER JOIN PV.FertiPlotResult AS  FertiPlotResult_CaO ON (FertiPlotResult_CaO.FertiPlotId = PV.FertiPlot.Id AND FertiPlotResult_CaO.FertiElementId = @FertiElementCaOId AND FertiPlotResult_CaO.DomainId = PV.FertiPlot.DomainId) 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMN ON FMN.FertiPlotId = PV.FertiPlot.Id AND FMN.DomainId = PV.FertiPlot.DomainId AND FMN.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementNId) 
LEFT OUTER JOIN PV.FertiMethod FN ON FN.Id = FMN.FertiMethodId 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMP ON FMP.FertiPlotId = PV.FertiPlot.Id AND FMP.DomainId = PV.FertiPlot.DomainId AND FMP.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementPId) 
LEFT OUTER JOIN PV.FertiMethod FP ON FP.Id = FMP.FertiMethodId 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMK ON FMK.FertiPlotId = PV.FertiPlot.Id AND FMK.DomainId = PV.FertiPlot.DomainId AND FMK.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementKId) 
LEFT OUTER JOIN PV.FertiMethod FK ON FK.Id = FMK.FertiMethodId 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMMG ON FMMG.FertiPlotId = PV.FertiPlot.Id AND FMMG.DomainId = PV.FertiPlot.DomainId AND FMMG.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementMGId) 
LEFT OUTER JOIN PV.FertiMethod FMG ON FMG.Id = FMMG.FertiMethodId 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMS ON FMS.FertiPlotId = PV.FertiPlot.Id AND FMS.DomainId = PV.FertiPlot.DomainId AND FMS.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementSId) 
LEFT OUTER JOIN PV.FertiMethod FS ON FS.Id = FMS.FertiMethodId 
LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMCA ON FMCA.FertiPlotId = PV.FertiPlot.Id AND FMCA.DomainId = PV.FertiPlot.DomainId AND FMCA.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementCaOId) 
LEFT OUTER JOIN PV.FertiMethod FCA ON FCA.Id = FMCA.FertiMethodId 
";
            }

            // Inner joins drop plots that have no farm, harvest year, plot kind with image, third
            // or city; islet, crop, variety and main plot are optional. ReferentialCrop is reached
            // through Crop.NationalCropId and feeds the IsInSAU test.
            query += @"
INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Plot.DomainId = PV.Farm.DomainId) 
INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id 
INNER JOIN PV_System.PVPlotKind ON PV_System.PVPlotKind.Id = PV.Plot.PVPlotKindId
INNER JOIN PV.PVPlotKind_Image ON (PV.PVPlotKind_Image.PVPlotKindId = PV_System.PVPlotKind.Id 
    AND PV.PVPlotKind_Image.DomainId = PV_System.PVPlotKind.DomainId) 
INNER JOIN PV.Image ON (PV.Image.Id = PV.PVPlotKind_Image.ImageId) 
INNER JOIN PV.Third ON (PV.Farm.FarmId = PV.Third.Id AND PV.Farm.DomainId = PV.Third.DomainId) 
LEFT OUTER JOIN PV.Plot AS MainPlot ON (MainPlot.Id = PV.Plot.MainPlotId AND MainPlot.DomainId = PV.Plot.DomainId) 
INNER JOIN PV.City ON (City.Id = PV.Plot.CityId AND City.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.Islet ON (PV.Plot.IsletId = PV.Islet.Id AND PV.Plot.DomainId = PV.Islet.DomainId) 
LEFT OUTER JOIN PV.Harvest AS CropHarvest ON (PV.Plot.CropId = CropHarvest.Id AND PV.Plot.DomainId = CropHarvest.DomainId) 
LEFT OUTER JOIN PV.Crop AS Crop ON (Crop.CropId = PV.Plot.CropId AND Crop.DomainId = PV.Plot.DomainId) 
LEFT OUTER JOIN PV.Crop AS ReferentialCrop ON (Crop.NationalCropId = ReferentialCrop.CropId) 
LEFT OUTER JOIN PV.Harvest AS Variety_Harvest ON (PV.Plot.VarietyId = Variety_Harvest.Id AND PV.Plot.DomainId = Variety_Harvest.DomainId) ";

            return query;
        }

        /// <summary>
        /// Builds the SQL Where Clause of the query for loading plot information
        /// </summary>
        /// <param name="filter">Filter to apply to the query</param>
        /// <returns>The SQL Where Clause</returns>
        private static string BuildWhereClause(LookupPlotFilter filter)
        {
            // The parenthesis opened after @Trace groups every optional condition into one block,
            // and it is closed after the selection OR. The kind passed as @Trace is excluded
            // inside that block, so a plot of that kind can come back only through the selection
            // OR.
            var query = @"
WHERE PV.Plot.DomainId = @DomainId
    AND PV.HarvestYear.DomainId = @DomainId
    AND (PV.Plot.PVPlotKindId <> @Trace ";

            // Entity level loads by explicit ids, so it skips the harvest year, farm and farm
            // group conditions.
            if (filter.LoadingLevel != LoadingLevel.Entity)
            {
                if (filter.HarvestYearIds.Count > 0)
                {
                    // A single empty guid in HarvestYearIds means no year restriction;
                    // AddFilterParameters tests the same case and does not create @HarvestYearIds
                    // then.
                    if (!(filter.HarvestYearIds.Count == 1 && filter.HarvestYearIds[0].IsNullOrEmpty()))
                    {
                        query += @" 
    AND PV.HarvestYear.Id IN (SELECT Id FROM @HarvestYearIds) ";
                    }
                }
            }

            if (filter.LoadingLevel != LoadingLevel.Entity)
            {
                // The farm condition is skipped for a null or empty list, matching the test in
                // AddFilterParameters.
                if (filter.FarmIds.IsNotNullOrEmpty())
                {
                    query += @"
    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds) ";
                }

            }

            if (filter.LoadingLevel != LoadingLevel.Entity)
            {
                if (filter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    query += @"
    AND PV.Plot.FarmGroupId IN (SELECT Id FROM @FarmGroupId)";
                }
            }

            // The crop and variety filters apply at every loading level, Entity included.
            if (filter.CropIds.IsNotNullOrEmpty())
            {
                query += @"
    AND PV.Plot.CropId IN (SELECT Id FROM @CropIds) ";
            }

            if (filter.VarietyIds.IsNotNullOrEmpty())
            {
                query += @"
    AND PV.Plot.VarietyId IN (SELECT Id FROM @VarietyIds) ";
            }

            // This refers to PV.FertiPlot, which BuildJoins adds only with FertiDescription, so
            // FertiVarietyIds requires that info level.
            if (filter.FertiVarietyIds.IsNotNullOrEmpty())
            {
                query += @"
    AND PV.FertiPlot.VarietyId IN (SELECT Id FROM @FertiVarietyIds) ";
            }

            // PVPlotKinds.None means no kind filter. Any other value is expanded into a table of
            // kind ids by AddFilterParameters.
            if (filter.PVPlotKinds != PVPlotKinds.None)
            {
                query += @"
    AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";
            }

            // The islet conditions rely on the optional islet join, so a plot without an islet
            // fails them.
            if (filter.IsletCode.HasValue)
            {
                query += @"
    AND PV.Islet.Code = @IsletCode ";
            }

            if (!string.IsNullOrEmpty(filter.IsletANCode))
            {
                query += @"
    AND PV.Islet.ANCode = @IsletANCode ";
            }

            if (!string.IsNullOrEmpty(filter.BlockNumber))
            {
                query += @"
    AND PV.Plot.BlockNumber = @BlockNumber ";
            }

            // PlotName is bound as a contains pattern, whatever the loading level.
            if (!StringHelper.IsNullOrEmpty(filter.PlotName))
            {
                query += @"
    AND PV.Plot.Name LIKE @PlotName ";
            }

            // Entity level restricts to @PlotIds, which AddOptionalParameters fills from
            // IdsToLoad.
            if (filter.LoadingLevel == LoadingLevel.Entity)
            {
                query += @"
    AND PV.Plot.Id IN (SELECT id FROM @PlotIds) ";
            }

            // Filter level uses the same contains-style parameter plus the collation clause that
            // SqlQueryService provides.
            if (filter.LoadingLevel == LoadingLevel.Filter && !StringHelper.IsNullOrEmpty(filter.FilterValue))
            {
                query += @"
    AND PV.Plot.Name LIKE @FilterValue ";
                query += SqlQueryService.GetCollate();
            }

            if (filter.FertiPlotCropIds.IsNotNullOrEmpty())
            {
                query += @"
    AND PV.FertiPlot.CropId IN (SELECT Id FROM @FertiPlotCropIds) ";
            }

            // A required ferti plot must exist, have a crop and carry a non-empty main formula
            // code on FN, the N method alias from BuildJoins.
            if ((filter.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription && filter.IsFertiPlotRequired)
            {
                query += @"
    AND PV.FertiPlot.Id IS NOT NULL 
    AND PV.FertiPlot.CropId IS NOT NULL 
    AND FN.MainFormulaCode <> '' 
    AND FN.MainFormulaCode IS NOT NULL ";
            }

            // Only plots linked to a map object pass when OnlyWithGeometry is set.
            if (filter.OnlyWithGeometry)
            {
                query += @"
    AND PV.Plot.MapObjectId IS NOT NULL ";
            }

            // This OR sits inside the parentheses opened after the domain conditions, so selected
            // plots bypass the other filters but not the domain filter; conditions added after it,
            // like the specification filter, apply to every row.
            if (filter.LoadingLevel == LoadingLevel.Selection && filter.SelectedKeys.IsNotNullOrEmpty())
            {
                query += @"
    OR (PV.Plot.Id IN (SELECT Id FROM @SelectedIds)) ";
            }
            query += ")";

            query += AppendSpecificationIdsCond(filter.SpecificationIds);

            return query;
        }

        /// <summary>
        /// Builds a COUNT over the same conditions as the load query, with only the joins those
        /// conditions need: the islet join for islet filters and the ferti joins through
        /// GetFertiCondsQuery. The harvest-year test reads PV.Plot.HarvestYearId directly, so no
        /// HarvestYear join is needed.
        /// </summary>
        internal static string BuildCountQuery(LookupPlotFilter filter)
        {
            // Counts plot ids only; no column from a joined table is needed for the number.
            var query = @"SELECT COUNT(PV.Plot.Id) AS Number FROM PV.Plot ";

            // Item1 holds extra joins placed right after FROM, and Item2 holds conditions placed
            // inside the WHERE group below.
            var fertiConds = GetFertiCondsQuery(filter);
            query += fertiConds.Item1;

            // The islet is joined only when an islet condition will refer to it, which keeps the
            // plain count cheaper.
            if (filter.IsletCode.HasValue || !string.IsNullOrEmpty(filter.IsletANCode))
            {
                query += @" 
    LEFT OUTER JOIN PV.Islet ON (PV.Plot.IsletId = PV.Islet.Id AND PV.Plot.DomainId = PV.Islet.DomainId)";
            }

            query += @"
WHERE PV.Plot.DomainId = @DomainId
    AND (PV.Plot.PVPlotKindId <> @Trace ";

            // The null-conditional test means a null HarvestYearIds simply adds no condition.
            if (filter.HarvestYearIds?.IsNotNullOrEmpty() == true && !(filter.HarvestYearIds.Count == 1 && filter.HarvestYearIds[0].IsNullOrEmpty()))
            {
                query += @" 
    AND PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) ";
            }

            if (filter.FarmIds.IsNotNullOrEmpty())
            {
                query += @" 
    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds) ";
            }

            if (filter.CropIds.IsNotNullOrEmpty())
            {
                query += @" 
    AND PV.Plot.CropId IN (SELECT Id FROM @CropIds) ";
            }

            if (filter.PVPlotKinds != PVPlotKinds.None)
            {
                query += @" 
    AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";
            }

            if (!string.IsNullOrEmpty(filter.BlockNumber))
            {
                query += @" 
    AND PV.Plot.BlockNumber = @BlockNumber ";
            }

            if (!StringHelper.IsNullOrEmpty(filter.PlotName))
            {
                query += @" 
    AND PV.Plot.Name LIKE @PlotName ";
            }

            // Entity level restricts the count to the same @PlotIds as the load query.
            if (filter.LoadingLevel == LoadingLevel.Entity)
            {
                query += @"
    AND PV.Plot.Id IN (SELECT id FROM @PlotIds) ";
            }

            if (filter.LoadingLevel == LoadingLevel.Filter && !StringHelper.IsNullOrEmpty(filter.FilterValue))
            {
                query += @" 
    AND PV.Plot.Name LIKE @FilterValue ";
                query += SqlQueryService.GetCollate();
            }

            if (filter.OnlyWithGeometry)
            {
                query += @" 
    AND PV.Plot.MapObjectId IS NOT NULL ";
            }

            if (filter.IsletCode.HasValue)
            {
                query += @" 
    AND PV.Islet.Code = @IsletCode ";
            }

            if (!string.IsNullOrEmpty(filter.IsletANCode))
            {
                query += @" 
    AND PV.Islet.ANCode = @IsletANCode ";
            }


            // The ferti and variety conditions go inside the parenthesis, before the selection OR,
            // as in the load query.
            query += fertiConds.Item2;

            // As in the load query, selected plots bypass the other filters but not the domain.
            if (filter.LoadingLevel == LoadingLevel.Selection && filter.SelectedKeys.IsNotNullOrEmpty())
            {
                query += @"
    OR PV.Plot.Id IN (SELECT Id FROM @SelectedIds)";
            }
            query += ")";

            query += AppendSpecificationIdsCond(filter.SpecificationIds);

            return query;
        }

        /// <summary>
        /// Returns (joins, conditions) for the count query. Ferti joins are added only with
        /// FertiDescription and only when a ferti condition will refer to them; the N method join
        /// is added only when a ferti plot is required.
        /// </summary>
        static Tuple<string, string> GetFertiCondsQuery(LookupPlotFilter filter)
        {
            string fertiFrom = string.Empty;
            // Without the FertiDescription level no ferti join is produced, whatever the ferti
            // filters hold.
            if ((filter.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription)
            {
                // The FertiPlot join is needed by each of these three conditions, so any one of
                // them triggers it.
                if (filter.FertiVarietyIds.IsNotNullOrEmpty() || filter.FertiPlotCropIds.IsNotNullOrEmpty() || filter.IsFertiPlotRequired)
                {
                    fertiFrom += @"
    LEFT OUTER JOIN PV.FertiPlot ON (PV.FertiPlot.PlotId = PV.Plot.Id AND PV.FertiPlot.DomainId = PV.Plot.DomainId) ";
                    if (filter.IsFertiPlotRequired)
                    {
                        fertiFrom += @"
    LEFT OUTER JOIN PV.FertiPlot_FertiMethod FMN ON FMN.FertiPlotId = PV.FertiPlot.Id AND FMN.DomainId = PV.Plot.DomainId AND FMN.FertiMethodId IN (Select PV.FertiMethod.Id FROM PV.FertiMethod WHERE PV.FertiMethod.FertiElementId = @FertiElementNId) 
    LEFT OUTER JOIN PV.FertiMethod FN ON FN.Id = FMN.FertiMethodId AND FN.DomainId = @LanlavikDomainId ";
                    }
                }
            }

            string fertiWhere = string.Empty;
            // The plot variety condition is gathered here too, although it uses no ferti join.
            if (filter.VarietyIds.IsNotNullOrEmpty())
            {
                fertiWhere += @" 
    AND PV.Plot.VarietyId IN (SELECT Id FROM @VarietyIds) ";
            }

            // This refers to PV.FertiPlot, so it requires FertiDescription in PlotInfoLevels for
            // the join above to exist.
            if (filter.FertiVarietyIds.IsNotNullOrEmpty())
            {
                fertiWhere += @" 
    AND PV.FertiPlot.VarietyId IN (SELECT Id FROM @FertiVarietyIds)";
            }

            if (filter.FertiPlotCropIds.IsNotNullOrEmpty())
            {
                fertiWhere += @" 
    AND PV.FertiPlot.CropId IN (SELECT Id FROM @FertiPlotCropIds)";
            }

            // The FN join here also tests FN.DomainId against @LanlavikDomainId, which the FN join
            // of the load query does not.
            if ((filter.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription
                && filter.IsFertiPlotRequired)
            {
                fertiWhere += @"  
    AND PV.FertiPlot.Id IS NOT NULL
    AND PV.FertiPlot.CropId IS NOT NULL 
    AND FN.MainFormulaCode <> ''
    AND FN.MainFormulaCode IS NOT NULL ";
            }
            // The tuple order is (joins, conditions), matching its use in BuildCountQuery.
            return Tuple.Create(fertiFrom, fertiWhere);
        }

        /// <summary>
        /// Loads the Plot Specifications for the specified PLot collection
        /// </summary>
        /// <param name="br">Result of load</param>
        /// <param name="plots">Plots for loading</param>
        /// <param name="connectLocal">local connection</param>
        private static void LoadPlotSpecifications(BusinessResult br, LookupPlotCollection plots, Connect connectLocal)
        {
            // Skipped for a failed result, a null collection or an empty collection.
            if (br.IsSuccess && plots != null && plots.Any())
            {
                // The ids go through a HashSet, so each plot is queried once even if it appears
                // twice in the collection.
                var plotSpecifications = PlotDalService.LoadSpecifications(new HashSet<Guid>(plots.Select(item => item.PlotId)), connectLocal, br);
                if (br.IsSuccess)
                {
                    foreach (var plot in plots)
                    {
                        // Each plot takes its own entry from the returned lookup, keyed by PlotId.
                        plot.PlotSpecifications = plotSpecifications[plot.PlotId];
                    }
                }
            }
        }

        /// <summary>
        /// Append the condition to filter on specification ids if there are any
        /// </summary>
        /// <param name="specificationIds">List of specification ids</param>
        /// <returns>The part of the query about specification ids condition</returns>
        private static string AppendSpecificationIdsCond(List<Guid> specificationIds)
        {
            var query = new StringBuilder();
            // A plot passes when it carries any one of the listed specifications (EXISTS with IN),
            // not all of them; a null or empty list adds nothing.
            if (specificationIds != null && specificationIds.Count > 0)
            {
                query.AppendLine(@" 
    AND EXISTS (SELECT 1
    FROM PV.Specification_Plot SP
    WHERE SP.DomainId = PV.Plot.DomainId
    AND SP.PlotId = PV.Plot.Id
    AND SP.SpecificationId IN (SELECT Id FROM @SpecificationIds)) ");
            }

            return query.ToString();
        }

        /// <summary>
        /// Apply threshold to the specified command
        /// </summary>
        /// <param name="parameters">Filter Parameters</param>
        /// <param name="command">Command on witch we have to apply thresholding</param>
        /// <param name="thresholdValue">Threshold maximum value</param>
        private static void ManageThreshold(LookupPlotFilter parameters, DataAccessCommand command, int thresholdValue)
        {
            // The block size is written into the SQL text rather than bound as a parameter.
            var thresholdParameters = String.Empty;
            if (parameters.RespectThreshold)
            {
                thresholdParameters = @"TOP " + thresholdValue.ToString();

            }
            // Every occurrence of @Threshold in the text is replaced. With RespectThreshold and
            // 500 the statement starts "SELECT TOP 500"; without it, the placeholder is simply
            // removed.
            command.CommandText = command.CommandText.Replace(@"@Threshold", thresholdParameters);
        }

        /// <summary>
        /// Shared by the count and load commands. Each Add helper mirrors a condition in the query
        /// builders, so a new placeholder there needs its parameter added here under the same test.
        /// </summary>
        private static void SetParametersForLoadingQuery(LookupPlotFilter parameters, DataAccessCommand plotCommand)
        {
            // Clearing first guarantees that the command carries only the parameters added below.
            plotCommand.Parameters.Clear();
            AddBasicParameters(plotCommand);
            AddFilterParameters(parameters, plotCommand);
            AddFertiInfoParameters(parameters, plotCommand);
            AddOptionalParameters(parameters, plotCommand);
            AddGroupParameters(parameters, plotCommand);
            AddSpecificationIdsParameter(parameters.SpecificationIds, plotCommand.Parameters);
        }
        private static void AddBasicParameters(DataAccessCommand plotCommand)
        {
            plotCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            plotCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // PVPlotKinds.Other is the kind the WHERE group excludes through @Trace.
            plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", (int)PVPlotKinds.Other));
            // The fixed string is compared with the referential crop's CodeRN in the IsInSAU CASE.
            plotCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@OtherUsesOutOfSAUCodeRN", "001", false));
        }
        private static void AddFilterParameters(LookupPlotFilter parameters, DataAccessCommand plotCommand)
        {
            // Mirrors the harvest-year test in the builders, including the case of a single empty
            // guid, so the parameter exists exactly when the condition does.
            if (parameters.HarvestYearIds != null && parameters.HarvestYearIds.Count > 0)
            {
                if (!(parameters.HarvestYearIds.Count == 1 && parameters.HarvestYearIds[0].IsNullOrEmpty()))
                {
                    plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@HarvestYearIds", parameters.HarvestYearIds));
                }
            }

            if (parameters.FarmIds.IsNotNullOrEmpty())
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@FarmIds", parameters.FarmIds));
            }

            if (parameters.FarmGroupIds.IsNotNullOrEmpty())
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@FarmGroupId", parameters.FarmGroupIds));
            }

            if (parameters.CropIds.IsNotNullOrEmpty())
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@CropIds", parameters.CropIds));
            }

            if (parameters.VarietyIds.IsNotNullOrEmpty())
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@VarietyIds", parameters.VarietyIds));
            }

            if (parameters.FertiVarietyIds.IsNotNullOrEmpty())
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@FertiVarietyIds", parameters.FertiVarietyIds));
            }

            // The flags become a list of ints: Main|Secondary gives [(int)Main, (int)Secondary].
            // Only these four flags are tested; any other bit adds nothing.
            if (parameters.PVPlotKinds != PVPlotKinds.None)
            {
                var pvPlotKinds = new List<int>();
                if (parameters.PVPlotKinds.HasFlag(PVPlotKinds.Main))
                {
                    pvPlotKinds.Add((int)PVPlotKinds.Main);
                }
                if (parameters.PVPlotKinds.HasFlag(PVPlotKinds.Secondary))
                {
                    pvPlotKinds.Add((int)PVPlotKinds.Secondary);
                }
                if (parameters.PVPlotKinds.HasFlag(PVPlotKinds.Labourless))
                {
                    pvPlotKinds.Add((int)PVPlotKinds.Labourless);
                }
                if (parameters.PVPlotKinds.HasFlag(PVPlotKinds.Other))
                {
                    pvPlotKinds.Add((int)PVPlotKinds.Other);
                }

                // The table parameter feeds the PVPlotKindId IN condition of both queries.
                plotCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKinds));
            }
        }

        /// <summary>
        /// Each element id is the FertiElements member's string value parsed as an int, so a
        /// non-numeric value would throw FormatException. The ids feed the per-element joins in
        /// BuildJoins and the N method join in GetFertiCondsQuery.
        /// </summary>
        private static void AddFertiInfoParameters(LookupPlotFilter parameters, DataAccessCommand plotCommand)
        {
            if ((parameters.PlotInfoLevels & PlotInfoLevels.FertiDescription) == PlotInfoLevels.FertiDescription)
            {
                // The invariant culture keeps the parse independent of the thread's number
                // formatting.
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementNId",
                    int.Parse(EnumHelperPV.StringValueOf(FertiElements.N), CultureInfo.InvariantCulture)));
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementPId",
                    int.Parse(EnumHelperPV.StringValueOf(FertiElements.P), CultureInfo.InvariantCulture)));
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementKId",
                    int.Parse(EnumHelperPV.StringValueOf(FertiElements.K), CultureInfo.InvariantCulture)));
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementMGId",
                    int.Parse(EnumHelperPV.StringValueOf(FertiElements.Mg), CultureInfo.InvariantCulture)));
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementSId",
                    int.Parse(EnumHelperPV.StringValueOf(FertiElements.S), CultureInfo.InvariantCulture)));
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementCaOId",
                    int.Parse(EnumHelperPV.StringValueOf(FertiElements.Ca), CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Binds the values of the optional conditions, each under the same test the builders use
        /// to write that condition.
        /// </summary>
        private static void AddOptionalParameters(LookupPlotFilter parameters, DataAccessCommand plotCommand)
        {
            if (parameters.IsletCode.HasValue)
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsletCode", parameters.IsletCode.Value));
            }
            if (!string.IsNullOrEmpty(parameters.IsletANCode))
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@IsletANCode", parameters.IsletANCode, false));
            }

            if (!string.IsNullOrEmpty(parameters.BlockNumber))
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@BlockNumber", parameters.BlockNumber, false));
            }

            if (!StringHelper.IsNullOrEmpty(parameters.PlotName))
            {
                // A contains pattern, so "nor" would match a plot named "North field".
                plotCommand.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@PlotName", parameters.PlotName));
            }

            if (parameters.LoadingLevel == LoadingLevel.Entity)
            {
                // At Entity level IdsToLoad fills @PlotIds.
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", parameters.IdsToLoad));
            }

            if (parameters.LoadingLevel == LoadingLevel.Filter && !StringHelper.IsNullOrEmpty(parameters.FilterValue))
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", parameters.FilterValue));
            }

            if (parameters.LoadingLevel == LoadingLevel.Selection && parameters.SelectedKeys.IsNotNullOrEmpty())
            {
                // The selection table is bound only when keys exist, matching the OR added by both
                // builders.
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedIds", parameters.SelectedKeys));
            }

            if (parameters.FertiPlotCropIds.IsNotNullOrEmpty())
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotCropIds", parameters.FertiPlotCropIds));
            }

            // @LastId exists only with RespectThreshold, matching the Id > @LastId condition of
            // the paged load query; the count query does not use it.
            if (parameters.RespectThreshold)
            {
                plotCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@LastId", parameters.LastLoadedId));
            }
        }

        private static void AddGroupParameters(LookupPlotFilter parameters, DataAccessCommand plotCommand)
        {
            // Same emptiness test as BuildLoadQuery, so the Groups join and its parameter always
            // come together.
            if (parameters.Groups != null && parameters.Groups.IsNotNullOrEmpty())
            {
                // Each item is read by the keys FarmGroupId and Group, and the casts fail if a
                // value has another type.
                var groupParameter = parameters.Groups.Select(item => new Tuple<Guid, string>((Guid)item["FarmGroupId"], (string)item["Group"])).ToList();

                // The pairs become an N-list table whose Value1 and Value2 columns are joined in
                // the Groups clause.
                plotCommand.Parameters.Add(SqlQueryService.CreateNListParameter(@"@Groups", groupParameter));
            }
        }

        private static void AddSpecificationIdsParameter(List<Guid> specificationIds, IDataParameterCollection parameters)
        {
            // Same test as AppendSpecificationIdsCond, so the parameter exists exactly when the
            // EXISTS clause does.
            if (specificationIds != null && specificationIds.Count > 0)
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@SpecificationIds", specificationIds));
            }
        }

        /// <summary>
        /// Loads plots kinds
        /// </summary>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Returns LookupPlotKindCollection</returns>
        public LookupPlotKindCollection LoadPlotKinds(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Returned even after a SQL error, so this loader never returns null; rows read before
            // an error stay in it.
            LookupPlotKindCollection result = new LookupPlotKindCollection();

            using (var connect = new Connect())
            {
                try
                {
                    connect.Open();

                    // There is no domain condition, so every UnitPlotKind row is listed.
                    var query = @" SELECT   PV_System.UnitPlotKind.Id,"
                        + SqlQueryService.GetResourceString(@"NameResourceId", @"Name") + @"
                                    FROM PV_System.UnitPlotKind;";

                    using (var rd = connect.CreateSqlCommand(query).ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            var data = new LookupPlotKind();
                            data.Id = SqlQueryService.GetIntFromDataReader(rd, @"Id");
                            data.Name = SqlQueryService.GetStringFromDataReader(rd, @"Name");
                            result.Add(data);
                        }
                    }
                }
                catch (SqlException expP)
                {
                    // The error becomes violations, and the connection is closed here before the
                    // using disposes it.
                    var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                    sqlDataExceptionHandler.Analyze(expP, businessResult);
                    connect.Close();
                }
            }//fin using connexion
            return result;
        }

        /// <summary>
        /// Returns a collection of main plots
        /// </summary>
        /// <param name="parameters">Filter of import</param>
        /// <param name="businessResult">Used to report business error</param>
        /// <returns>Returns the main plots</returns>
        public LookupMainPlotCollection LoadMainPlots(LookupPlotFilter parameters, out BusinessResult businessResult)
        {
            // The required inputs depend on the loading level: Entity needs ids, Filter needs a
            // filter value, and the filter itself must not be null.
            ParameterHelper.CheckNullParameter(parameters, @"parameters");
            if (parameters.LoadingLevel == LoadingLevel.Entity)
            {
                ParameterHelper.CheckNullParameter(parameters.IdsToLoad, @"plotIds");
            }
            if (parameters.LoadingLevel == LoadingLevel.Filter)
            {
                ParameterHelper.CheckNullParameter(parameters.FilterValue, @"FilterValue");
            }

            LookupMainPlotCollection result = null;
            businessResult = new BusinessResult();

            using (var connect = new Connect())
            {
                connect.Open();

                // Only PV.Plot is restricted to @DomainId. The parenthesis opened after WHERE is
                // closed by one of the two branches at the selection step below.
                var query = @"SELECT
                                        PV.Plot.Id as PlotId,
                                        PV.Plot.Code as PlotCode,
                                        PV.Plot.Name as Name,
                                        PV.Third.Name as FarmName,
                                        CropHarvest.Name as CropName,
                                        PV.Plot.MainPlotId,
                                        PV.Plot.Surface,
                                        PV.Farm.FarmId,
                                        PV.Farm.FarmGroupId,
                                        PV.Plot.CropId,
                                        PV.Islet.Code as IsletCode,
										PV.Plot.PVPlotKindId as PlotKindId,
										PV.PlotPAC.PACNumber as PACNumber,
										PV.PACCrop.Name as PACCropName
                                 FROM PV.Plot 
                                          INNER JOIN PV.Support ON PV.Plot.SupportId = PV.Support.Id
                                          INNER JOIN PV.Farm ON PV.Plot.FarmId = PV.Farm.FarmId
                                          INNER JOIN PV.HarvestYear ON PV.Plot.HarvestYearId = PV.HarvestYear.Id                                        
                                          INNER JOIN PV_System.PVPlotKind ON PV_System.PVPlotKind.Id = PV.Plot.PVPlotKindId
                                          INNER JOIN PV.Third ON PV.Farm.FarmId = PV.Third.Id
                                          LEFT OUTER JOIN PV.PlotPAC ON PV.Plot.Id = PV.PlotPAC.PlotPACId
                                          LEFT OUTER JOIN PV.Islet ON PV.Plot.IsletId = PV.Islet.Id
                                          LEFT OUTER JOIN PV.Harvest AS CropHarvest ON (PV.Plot.CropId = CropHarvest.Id)                                        
                                          LEFT OUTER JOIN PV.Crop ON PV.Plot.CropId = PV.Crop.CropId
                                          LEFT OUTER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.Crop.PACCropId
                                 WHERE (PV.Plot.DomainId = @DomainId                                      
                                 AND PV.Plot.PVPlotKindId <> @Trace ";

                // Years are matched through YearId: the scalar subquery turns the given
                // harvest-year ids into a year number, and every plot of the domain with that year
                // number matches. The subquery must return exactly one row; none leaves a
                // comparison with NULL that matches nothing, and more than one makes SQL Server
                // raise an error.
                if (parameters.LoadingLevel != LoadingLevel.Entity &&
                    parameters.HarvestYearIds.Count > 0)
                {
                    if (!(parameters.HarvestYearIds.Count == 1 && parameters.HarvestYearIds[0].IsNullOrEmpty()))
                    {
                        query += @" AND PV.HarvestYear.YearId = ((  SELECT PV.HarvestYear.YearId 
                                                                        FROM PV.HarvestYear 
                                                                        WHERE PV.HarvestYear.DomainId = @DomainId 
                                                                        AND PV.HarvestYear.Id IN (SELECT Id FROM @YearIds))) ";
                    }
                }

                // The farm filter is skipped at Entity level and for an empty list, the same as
                // the year filter.
                if (parameters.LoadingLevel != LoadingLevel.Entity &&
                    parameters.FarmIds.IsNotNullOrEmpty())
                {
                    query += @" AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds) ";
                }

                // Only main and secondary plots are offered, and their enum data values are
                // written into the SQL as literals.
                query += @" AND (PV.Plot.PVPlotKindId = " + EnumHelper.GetDataValue(PVPlotKinds.Main) +
                         @" OR   PV.Plot.PVPlotKindId = " + EnumHelper.GetDataValue(PVPlotKinds.Secondary) + @") ";

                // At Entity level the explicit ids restrict the list, on top of the kind test.
                if (parameters.LoadingLevel == LoadingLevel.Entity)
                {
                    query += @" AND PV.Plot.Id IN (SELECT id FROM @PlotIds) ";
                }

                // With a selection, the parenthesis closes before the OR, so selected ids match as
                // an alternative to the whole group of conditions.
                if (parameters.LoadingLevel == LoadingLevel.Selection &&
                    parameters.SelectedKeys != null &&
                    parameters.SelectedKeys.Any())
                {
                    query += @" ) OR (PV.Plot.Id IN (SELECT Id FROM @SelectedIds)) ";
                }
                else
                {
                    query += @" ) ";
                }

                // Ordered by plot kind, then islet code, then PAC number.
                query += @" ORDER BY PlotKindId, IsletCode, PACNumber; ";

                // This variable holds the surface unit conversions that ConvertFromReferenceUnit
                // uses for each row.
                var plotUnitHaConversionValue = CommonUnitRuleDalService.GetUnitConversions(
                    UnitUsageKinds.Surface, connect, businessResult);

                // A violation while reading the conversions skips the query, and result then stays
                // null.
                if (!businessResult.HasViolations())
                {
                    try
                    {
                        using (var cmd = connect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Clear();

                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            if (parameters.LoadingLevel != LoadingLevel.Entity)
                            {
                                if (parameters.HarvestYearIds.Count > 0)
                                {
                                    if (!(parameters.HarvestYearIds.Count == 1 && parameters.HarvestYearIds[0].IsNullOrEmpty()))
                                    {
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@YearIds", parameters.HarvestYearIds));
                                    }
                                }

                                if (parameters.FarmIds.IsNotNullOrEmpty())
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@FarmIds", parameters.FarmIds));
                                }
                            }

                            if (parameters.LoadingLevel == LoadingLevel.Entity)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@PlotIds", parameters.IdsToLoad));
                            }

                            if (parameters.LoadingLevel == LoadingLevel.Filter && !StringHelper.IsNullOrEmpty(parameters.FilterValue))
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter(@"@FilterValue", parameters.FilterValue));
                            }

                            if (parameters.LoadingLevel == LoadingLevel.Selection &&
                               parameters.SelectedKeys != null &&
                               parameters.SelectedKeys.Any())
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@SelectedIds", parameters.SelectedKeys));
                            }

                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter(@"@Trace", (int)PVPlotKinds.Other));


                            // Get the list of units for a kind
                            var plotUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Plot, connect, out businessResult);
                            // The reader is opened only after the plot unit is known, since every
                            // label's surface is converted into it.
                            using (var dr = cmd.ExecuteReader())
                            {
                                result = new LookupMainPlotCollection();

                                // The surface format for the plot unit comes from the unit
                                // settings and decides the digits of the surface text.
                                var unitFormat = UnitSettingsDalService.Load(null, businessResult).SurfaceFormat(PlotKindSurfaceUnitType.Plot, true);

                                while (dr.Read())
                                {
                                    var data = new LookupMainPlot();

                                    // The surface is converted from the reference unit into the
                                    // plot unit; when the conversion gives null, the surface part
                                    // is left out of the label.
                                    var surfaceConvertedValue = CommonUnitRuleDalService.ConvertFromReferenceUnit(plotUnit.Id, SqlQueryService.GetDecimalFromDataReader(dr, @"Surface"), plotUnitHaConversionValue);

                                    var surface = string.Empty;
                                    if (surfaceConvertedValue != null)
                                    {
                                        surface = surfaceConvertedValue.Value.ToString(unitFormat, CultureInfo.CurrentCulture) + plotUnit.Symbol + @" - ";
                                    }

                                    // Each part below starts empty and is filled only when its
                                    // column has a value, so missing data shortens the label
                                    // instead of leaving an empty " - " slot.
                                    var islet = string.Empty;
                                    var isletCode = SqlQueryService.GetNullableIntFromDataReader(dr, @"IsletCode");
                                    if (isletCode != null)
                                    {
                                        islet = SqlQueryService.GetIntFromDataReader(dr, @"IsletCode").ToString() + @" - ";
                                    }

                                    var cropPac = string.Empty;
                                    var datastring = SqlQueryService.GetStringFromDataReader(dr, @"PACCropName");
                                    if (!(string.IsNullOrEmpty(datastring)))
                                    {
                                        cropPac = SqlQueryService.GetStringFromDataReader(dr, @"PACCropName") + @" - ";
                                    }

                                    var plotKindName = string.Empty;
                                    // An int always formats to a non-empty string, so the kind
                                    // name from the enum resource is always appended.
                                    datastring = SqlQueryService.GetIntFromDataReader(dr, @"PlotKindId").ToString(CultureInfo.CurrentCulture);
                                    if (!(string.IsNullOrEmpty(datastring)))
                                    {
                                        plotKindName = EnumHelper.GetResourceString((PVPlotKinds)SqlQueryService.GetIntFromDataReader(dr, @"PlotKindId"));
                                    }


                                    var pac = string.Empty;
                                    // The PAC number is optional because PlotPAC is left-joined.
                                    if (SqlQueryService.GetNullableIntFromDataReader(dr, @"PACNumber") != null)
                                    {
                                        pac = SqlQueryService.GetIntFromDataReader(dr, @"PACNumber").ToString(CultureInfo.CurrentCulture) + @" - ";
                                    }

                                    var cropName = string.Empty;
                                    datastring = SqlQueryService.GetStringFromDataReader(dr, @"CropName");
                                    if (!(string.IsNullOrEmpty(datastring)))
                                    {
                                        cropName = SqlQueryService.GetStringFromDataReader(dr, @"CropName") + @" - ";
                                    }

                                    var plotCode = string.Empty;
                                    datastring = SqlQueryService.GetStringFromDataReader(dr, @"PlotCode");
                                    if (!(string.IsNullOrEmpty(datastring)))
                                    {
                                        plotCode = SqlQueryService.GetStringFromDataReader(dr, @"PlotCode") + @" - ";
                                    }

                                    var plotName = string.Empty;
                                    datastring = SqlQueryService.GetStringFromDataReader(dr, @"Name");
                                    if (!(string.IsNullOrEmpty(datastring)))
                                    {
                                        plotName = SqlQueryService.GetStringFromDataReader(dr, @"Name") + @" - ";
                                    }

                                    var farmName = string.Empty;
                                    datastring = SqlQueryService.GetStringFromDataReader(dr, @"FarmName");
                                    if (!(string.IsNullOrEmpty(datastring)))
                                    {
                                        farmName = SqlQueryService.GetStringFromDataReader(dr, @"FarmName") + @" - ";
                                    }

                                    data.PlotId = SqlQueryService.GetGuidFromDataReader(dr, @"PlotId");
                                    data.FarmId = SqlQueryService.GetGuidFromDataReader(dr, @"FarmId");
                                    // The label parts keep a fixed order, and every non-empty part
                                    // except the kind name ends with " - ". Example: islet 3, PAC
                                    // 12, surface 1.50 in unit ha, code P1, name North and farm F,
                                    // with no crop data, give "3 - 12 - 1.50ha - P1 - North - F -
                                    // " followed by the kind text.
                                    data.Name = islet + pac + surface + cropPac + cropName + plotCode + plotName + farmName + plotKindName;

                                    result.Add(data);
                                }
                            }
                        }
                    }
                    catch (SqlException expP)
                    {
                        var sqlDataExceptionHandler = new SqlDataExceptionHandlerPlot();
                        sqlDataExceptionHandler.Analyze(expP, businessResult);
                        return null;
                    }
                }
            }//fin using connexion

            return result;
        }

        /// <summary>
        /// Returns a collection of OAD fertilizings
        /// </summary>
        /// <param name="filter">LookupPlotFilter</param>
        /// <returns>Returns a collection of OAD</returns>
        public BusinessResult<LookupOADFertilizingCollection> LoadOADFertilizings(LookupOADFertilizingFilter filter)
        {
            // Both the filter and its loading level are required before any query is built.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");

            var br = new BusinessResult<LookupOADFertilizingCollection>();
            LookupOADFertilizingCollection result = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(br))
            {
                // Tools come from the Lanlavik domain and their aspect links from the current
                // domain. A tool with several aspect links in the current domain appears once per
                // link.
                var query = @"   SELECT  PV.OADFertilizing.Id, 
                                            PV.OADFertilizing.Name, 
                                            PV.OADFertilizing_Aspect.AspectId                                           
                                    FROM PV.OADFertilizing
                                    INNER JOIN PV.OADFertilizing_Aspect ON (PV.OADFertilizing_Aspect.OADFertilizingId = PV.OADFertilizing.Id)
                                    WHERE PV.OADFertilizing.DomainId = @LanlavikDomainId
                                    AND PV.OADFertilizing_Aspect.DomainId = @DomainId";
                // Keeps only the tools used by at least one plot of the given harvest year. With
                // no farm ids, the test requires FarmId IS NULL rather than ignoring the farm.
                if (filter.IsUsedInPlotOnly)
                {
                    query += @" AND EXISTS
	                            (
	                                SELECT 1
	                                FROM PV.Plot
	                                WHERE PV.Plot.OADFertilizingId = PV.OADFertilizing.Id
                                    AND PV.Plot.DomainId = @DomainId
                                    AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    // Count is read directly, so FarmIds must not be null when IsUsedInPlotOnly is
                    // set.
                    if (filter.FarmIds.Count > 0)
                    {
                        query += @" AND PV.Plot.FarmId IN (SELECT id FROM @FarmIds)";
                    }
                    else
                    {
                        query += @" AND PV.Plot.FarmId IS NULL";
                    }
                    query += @")";
                }

                // Same usage test, made through the ferti plots and their OAD link.
                if (filter.IsUsedInFertiPlotOnly)
                {
                    query += @" AND EXISTS
	                            (
	                                SELECT 1
	                                FROM PV.FertiPlot
                                    INNER JOIN PV.FertiPlotOAD
                                        ON PV.FertiPlotOAD.Id = PV.FertiPlot.FertiPlotOADId
                                        AND PV.FertiPlotOAD.DomainId = PV.FertiPlot.DomainId
                                    WHERE PV.FertiPlotOAD.OADFertilizingId = PV.OADFertilizing.Id
                                    AND PV.FertiPlot.DomainId = @DomainId
                                    AND PV.FertiPlot.HarvestYearId = @HarvestYearId ";
                    if (filter.FarmIds.Count > 0)
                    {
                        query += @" AND PV.FertiPlot.FarmId IN (SELECT id FROM @FarmIds)";
                    }
                    else
                    {
                        query += @" AND PV.FertiPlot.FarmId IS NULL";
                    }
                    query += @")";
                }

                query += @" ORDER BY PV.OADFertilizing.Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The farm table and harvest year are bound only when one of the usage tests
                    // was written; an empty FarmIds needs no table, because the IS NULL branch was
                    // used.
                    if (filter.IsUsedInPlotOnly || filter.IsUsedInFertiPlotOnly)
                    {
                        if (filter.FarmIds.Any())
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.FarmIds));
                        }
                        // One harvest year value serves both EXISTS clauses when both flags are
                        // set.
                        cmd.SetParam("@HarvestYearId", filter.HarvestYearId);

                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        result = new LookupOADFertilizingCollection();
                        while (reader.Read())
                        {
                            var data = new LookupOADFertilizing
                            {
                                Id = reader.GetGuidValue("Id"),
                                Name = reader.GetStringValue("Name"),
                                Aspect = new Aspect() { Id = reader.GetGuidValue("AspectId") }
                            };
                            result.Add(data);
                        }
                    }
                }

                if (br.IsSuccess)
                    session.Complete();
            }

            // Value stays null if the reader never opened; otherwise it holds the rows read, even
            // when empty.
            br.Value = result;
            return br;
        }

        /// <summary>
        /// Returns the PAC specifications (of the Lanlavik domain, the referential ones the PAC crops join), with the
        /// category and kind of PAC crop they go with and the harvest years they are valid; the lookup narrows them by
        /// the filter's category, kind and harvest year.
        /// </summary>
        /// <param name="filter">LookupPACSpecificationFilter</param>
        /// <returns>Returns a collection of PAC specifications</returns>
        public BusinessResult<LookupPACSpecificationCollection> LoadPACSpecifications(LookupPACSpecificationFilter filter)
        {
            // The collection is attached before reading, so Value is never null.
            var br = new BusinessResult<LookupPACSpecificationCollection>();
            var result = new LookupPACSpecificationCollection();
            br.Value = result;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupPACSpecification>>(br))
            {
                // Every specification of the Lanlavik domain is read. The category is cast to its
                // enum, while the kind and the years may be null.
                var query = @"SELECT PV.PACSpecification.Id,
                                    PV.PACSpecification.Name,
                                    PV.PACSpecification.ShortName,
                                    PV.PACSpecification.PACSpecificationCategoryId,
                                    PV.PACSpecification.PACSpecificationKindId,
                                    PV.PACSpecification.StartingYear,
                                    PV.PACSpecification.EndingYear
                            FROM PV.PACSpecification
                            WHERE PV.PACSpecification.DomainId = @LanlavikDomainId";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(new LookupPACSpecification
                            {
                                Id = reader.GetValue<Guid>("Id"),
                                Name = reader.GetStringValue("Name"),
                                ShortName = reader.GetStringValue("ShortName"),
                                PACSpecificationCategory = (PACSpecificationCategory)reader.GetValue<int>("PACSpecificationCategoryId"),
                                PACSpecificationKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PACSpecificationKindId"),
                                StartingYear = SqlQueryService.GetNullableIntFromDataReader(reader, "StartingYear"),
                                EndingYear = SqlQueryService.GetNullableIntFromDataReader(reader, "EndingYear"),
                            });
                        }
                    }
                }
                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Returns a collection of OAD phyto
        /// </summary>
        /// <param name="filter">LookupOADPhytoFilter</param>
        /// <returns>Returns a collection of OAD</returns>
        public BusinessResult<LookupOADPhytoCollection> LoadOADPhyto(LookupOADPhytoFilter filter)
        {
            var br = new BusinessResult<LookupOADPhytoCollection>();
            var result = new LookupOADPhytoCollection();
            br.Value = result;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupOADPhyto>>(br))
            {
                var query = @"SELECT  PV_System.OADPhytoKind.Id, 
                                    PV_System.OADPhytoKind.Name,
                                    PV_System.OADPhytokind.OADPhytoCategoryId                                       
                            FROM PV_System.OADPhytoKind
                            INNER JOIN PV.OADPhytoSettings ON PV_System.OADPhytoKind.Id = PV.OADPhytoSettings.OADPhytoKindId 
                            WHERE PV.OADPhytoSettings.DomainId = @DomainId";

                // The visibility test is optional; without OnlyVisible, hidden settings are listed
                // too.
                if (filter.OnlyVisible)
                {
                    query += @" AND PV.OADPhytoSettings.IsVisible <> 0";
                }

                // OADPhytoCategory.None means no category restriction.
                if (filter.OADPhytoCategory != OADPhytoCategory.None)
                {
                    query += @" AND PV_System.OADPhytokind.OADPhytoCategoryId = @OADPhytoCategoryId";
                }

                if (filter.IdsToLoad.IsNotNullOrEmpty())
                {
                    // The @OADPhytoKindIds placeholder is replaced in the text by
                    // CreateIntListParameter below rather than bound as a parameter.
                    query += @" AND PV.OADPhytoSettings.OADPhytoKindId IN (@OADPhytoKindIds); ";
                }

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    if (filter.OADPhytoCategory != OADPhytoCategory.None)
                    {
                        cmd.SetParam("@OADPhytoCategoryId", (int)filter.OADPhytoCategory);
                    }

                    if (filter.IdsToLoad.IsNotNullOrEmpty())
                    {
                        // The text is rebuilt from query, which already carries the placeholder,
                        // and assigned back to the command after @DomainId was set.
                        cmd.CommandText = SqlQueryService.CreateIntListParameter(query, "@OADPhytoKindIds", new List<int>(filter.IdsToLoad));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var data = new LookupOADPhyto
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                                OADPhytoCategory = (OADPhytoCategory)reader.GetValue<int>("OADPhytoCategoryId"),
                            };
                            result.Add(data);
                        }
                    }
                }
                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }

        /// <summary>
        /// Groups the given plot ids by the HarvestYearId and FarmId columns of PV.Plot, keyed by
        /// the pair of those two values; CommonRuleService does the work on the caller's connection
        /// and result.
        /// </summary>
        public Dictionary<KeyValuePair<Guid, Guid>, List<Guid>> GetPlotIdsSortedByHarvestYearFarm(List<Guid> plotIds, Connect connect, BusinessResult businessResult)
        {
            return new CommonRuleService().GetIdsSortedBy2Elements(plotIds, "PV.Plot", "Id", "HarvestYearId", "FarmId", "Id", connect, businessResult);
        }

        /// <summary>
        /// Expands a column template for every ferti element. In mainRequest, {0} is the column,
        /// {1} the element's string value and {2} the column name suffixed with the element code.
        /// With two columns and n elements it yields 2n fragments, grouped by element and joined by
        /// commas.
        /// </summary>
        public static string FertiPlotInfoRequest(List<string> fertiColumns, string mainRequest)
        {
            // Fragments are collected in element-major order, with all columns of one element
            // before the next element.
            var request = new List<string>();

            foreach (var fertiElement in FertilizingHelper.GetAllFertiElements())
            {
                foreach (var fertiCol in fertiColumns)
                {
                    // CurrentCulture affects only how the placeholders are formatted; the
                    // arguments are already strings.
                    request.Add(string.Format(CultureInfo.CurrentCulture, mainRequest, fertiCol,
                        EnumHelperPV.StringValueOf(fertiElement),
                        fertiCol + FertilizingHelper.GetFertiElementCode(fertiElement)));
                }
            }

            // No trailing comma is produced, so the result can be dropped into a select list
            // between other columns.
            return string.Join(@",", request);
        }

        /// <summary>
        /// Load cadastral plots based on lookup cadastral plot filter
        /// </summary>
        /// <param name="lookupCadastralPlotFilter">Lookup cadastral plot filter</param>
        /// <returns>Return business result contains list of lookupPlot</returns>
        public BusinessResult<LookupCadastralPlotCollection> LoadCadastralPlots(LookupCadastralPlotFilter lookupCadastralPlotFilter)
        {
            // Delegates entirely to LoadLookupCadastralPlotUtility, which builds its own result.
            return LoadLookupCadastralPlotUtility.LoadCadastralPlots(lookupCadastralPlotFilter);
        }

        /// <summary>
        /// Load the list of ProtectionKinds to display them in the PlotForm
        /// </summary>
        /// <param name="filter">LookupProtectionKindParameters</param>
        /// <returns>Return a Business result with the list of Protection Kinds found in the application settings for the domain</returns>
        public BusinessResult<LookupProtectionKindCollection> LoadProtectionKinds(LookupProtectionKindFilter filter)
        {
            // A null filter is rejected before the session opens, although the query does not read
            // it.
            ParameterHelper.CheckNullParameter(filter, "filter");

            var businessResult = new BusinessResult<LookupProtectionKindCollection>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupProtectionKind>>(businessResult))
            {
                // Protection kinds are ordered by the localized Name from the resource expression.
                var query = @"   SELECT  PV_System.ProtectionKind.Id, 
                                " + SqlQueryService.GetResourceString(@"PV_System.ProtectionKind.NameResourceId", @"Name") + @"                                     
                                    FROM PV_System.ProtectionKind
                                    WHERE PV_System.ProtectionKind.DomainId = @DomainId
                                    ORDER BY Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    // This is the only parameter bound, so it fills @DomainId, and the kinds are
                    // read under the Lanlavik domain.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Value is created only once the reader opens, so it is null if the
                        // command fails before that.
                        businessResult.Value = new LookupProtectionKindCollection();
                        while (reader.Read())
                        {
                            var data = new LookupProtectionKind
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                            };
                            businessResult.Value.Add(data);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Loads the irrigation kinds.
        /// </summary>
        /// <param name="filter">The lookup irrigation kind filter.</param>
        public BusinessResult<LookupIrrigationKindCollection> LoadIrrigationKinds(LookupIrrigationKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            var businessResult = new BusinessResult<LookupIrrigationKindCollection>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupIrrigationKind>>(businessResult))
            {
                var query = @"   SELECT  IK.Id, 
                                " + SqlQueryService.GetResourceString(@"IK.NameResourceId", @"Name") + @", IK.FunctionnalRightId                                   
                                    FROM PV_System.IrrigationKind IK
                                    WHERE IK.DomainId = @DomainId
                                    ORDER BY Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    // As for protection kinds, the Lanlavik domain parameter fills @DomainId.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    using (var reader = cmd.ExecuteReader())
                    {
                        businessResult.Value = new LookupIrrigationKindCollection();
                        while (reader.Read())
                        {
                            // FunctionnalRightId is nullable, so a kind without a right keeps a
                            // null id.
                            var data = new LookupIrrigationKind
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                                FunctionnalRightId = reader.GetNullableValue<int>("FunctionnalRightId")
                            };
                            businessResult.Value.Add(data);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Load the list of AdviceMode to display them in the PlotForm
        /// </summary>
        /// <param name="filter">LookupAdviceModeParameters</param>
        /// <returns>Return a Business result with the list of Advice modes found in the DataBase for the domain</returns>
        public BusinessResult<LookupAdviceModeCollection> LoadAdviceModes(LookupAdviceModeFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            var businessResult = new BusinessResult<LookupAdviceModeCollection>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupAdviceMode>>(businessResult))
            {
                // There is no WHERE clause, so every advice mode row is read.
                var query = @"   SELECT  PV_System.AdviceMode.Id,
                                " + SqlQueryService.GetResourceString(@"PV_System.AdviceMode.NameResourceId", @"Name") + @"                                       
                                    FROM PV_System.AdviceMode
                                        
                                    ORDER BY Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (var reader = cmd.ExecuteReader())
                    {
                        businessResult.Value = new LookupAdviceModeCollection();
                        while (reader.Read())
                        {
                            var data = new LookupAdviceMode
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                            };
                            businessResult.Value.Add(data);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Loads the specific area kinds.
        /// </summary>
        /// <param name="filter">The parameters.</param>
        /// <returns>Returns a Business Result with the Specific Area Kinds found in the Database for the specified domain.</returns>
        public BusinessResult<LookupSpecificAreaKindCollection> LoadSpecificAreaKinds(LookupSpecificAreaKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            var businessResult = new BusinessResult<LookupSpecificAreaKindCollection>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupSpecificAreaKind>>(businessResult))
            {
                // There is no WHERE clause here either, so every specific area kind is read.
                var query = @"   SELECT  PV_System.SpecificAreaKind.Id, 
                                " + SqlQueryService.GetResourceString(@"PV_System.SpecificAreaKind.NameResourceId", @"Name") + @"                                       
                                    FROM PV_System.SpecificAreaKind
                                     
                                    ORDER BY Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        businessResult.Value = new LookupSpecificAreaKindCollection();
                        while (reader.Read())
                        {
                            var data = new LookupSpecificAreaKind
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                            };
                            businessResult.Value.Add(data);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Loads the Sensitive Area Kinds.
        /// </summary>
        /// <param name="filter">The parameters.</param>
        /// <returns>Returns a Business Result with the Specific Area Kinds found in the Database for the specified domain.</returns>
        public BusinessResult<LookupSensitiveAreaCollection> LoadSensitiveAreaKinds(LookupSensitiveAreaKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            var businessResult = new BusinessResult<LookupSensitiveAreaCollection>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupSensitiveArea>>(businessResult))
            {
                // The inner join with the current domain's aspect links lists an area once per
                // link of that domain, and not at all when it has none.
                var query = @"   SELECT  PV_System.SensitiveArea.Id, 
                                " + SqlQueryService.GetResourceString(@"PV_System.SensitiveArea.NameResourceId", @"Name") + @",
                                            PV.SensitiveArea_Aspect.AspectId                                           
                                    FROM PV_System.SensitiveArea
                                      INNER JOIN PV.SensitiveArea_Aspect 
                                        ON PV.SensitiveArea_Aspect.SensitiveAreaId = PV_System.SensitiveArea.Id
                                    WHERE PV.SensitiveArea_Aspect.DomainId = @DomainId
                                    ORDER BY Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        businessResult.Value = new LookupSensitiveAreaCollection();
                        while (reader.Read())
                        {
                            var data = new LookupSensitiveArea
                            {
                                Id = reader.GetValue<int>("Id"),
                                Name = reader.GetStringValue("Name"),
                                Aspect = new Aspect() { Id = reader.GetGuidValue("AspectId") }
                            };
                            businessResult.Value.Add(data);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;
        }

        /// <summary>
        /// Load a list of Microid SIE Crop
        /// </summary>
        /// <param name="filter">LookupSIECropFilter</param>
        /// <returns>Returns A collection of Id and Name</returns>
        public BusinessResult<LookupSIECropCollection> LoadSIECrops(LookupSIECropFilter filter)
        {
            // The filter and its loading level are required, and the level decides whether ids
            // restrict the list.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");

            var br = new BusinessResult<LookupSIECropCollection>();
            LookupSIECropCollection result = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(br))
            {
                // Reads the SIE crops bound to @DomainId, which receives the Lanlavik domain id,
                // ordered by name.
                var query = @"   SELECT 
                                        PV.SIECrop.Id,
                                        PV.SIECrop.Name,
                                        PV.SIECrop.Code,
                                        PV.SIECrop.StartingYear,
                                        PV.SIECrop.EndingYear,
                                        PV.SIECrop.CanBeMixed
                                    FROM PV.SIECrop
                                    WHERE PV.SIECrop.DomainId = @DomainId";

                // At Entity level the list is restricted to the given ids; other levels return
                // every crop.
                if (filter.LoadingLevel == LoadingLevel.Entity)
                {
                    query += @" AND PV.SIECrop.Id IN (SELECT Id FROM @IdsToLoad)";
                }

                query += @" ORDER BY PV.SIECrop.Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    if (filter.LoadingLevel == LoadingLevel.Entity)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.IdsToLoad));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        result = new LookupSIECropCollection();
                        while (reader.Read())
                        {
                            // A null EndingYear reads as 0, and 0 is turned back into null, so a
                            // stored 0 also comes out as null.
                            var endingYear = reader.GetValue("EndingYear", 0);
                            var data = new LookupSIECrop
                            {
                                Id = reader.GetValue<Guid>("Id"),
                                Name = reader.GetStringValue("Name"),
                                Code = reader.GetStringValue("Code"),
                                StartingYear = reader.GetValue<int>("StartingYear"),
                                EndingYear = endingYear == 0 ? null : endingYear,
                                CanBeMixed = reader.GetValue<short>("CanBeMixed")
                            };
                            result.Add(data);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            br.Value = result;
            return br;
        }

        /// <summary>
        /// Load a list of Microid SIE Kind
        /// </summary>
        public BusinessResult<List<LookupSIEKind>> LoadSIEKinds(LookupSIEKindFilter filter)
        {
            var br = new BusinessResult<List<LookupSIEKind>>();
            // The DAL reports into the same result object through its Br property, so its
            // violations need no merge.
            br.Value = new SIEDalService { Br = br }.LoadSIEKinds(filter);
            return br;
        }

        /// <summary>
        /// Load a list of Microid IAE Kind
        /// </summary>
        public BusinessResult<List<LookupIAEKind>> LoadIAEKinds(LookupIAEKindFilter filter)
        {
            var br = new BusinessResult<List<LookupIAEKind>>();
            // Same pattern as the SIE kinds: the DAL writes into br, and its list becomes the
            // Value.
            br.Value = new SIEDalService { Br = br }.LoadIAEKinds(filter);
            return br;
        }

        /// <summary>
        /// Returns a Lookup collection of PACAssociatedPlot
        /// </summary>
        /// <param name="filter">Filter used for loading</param>
        /// <returns>Returns A collection of PACAssociatedPlot</returns>
        public BusinessResult<LookupPACAssociatedPlotSpecificationCollection> LoadPACAssociatedPlotSpecifications(LookupPACAssociatedPlotSpecificationFilter filter)
        {
            // At Entity level IdsToLoad is required; the other levels rely on IsletId and
            // ExcludedPlotIds instead.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");
            if (filter.LoadingLevel == LoadingLevel.Entity)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "IdsToLoad");
            }

            var br = new BusinessResult<LookupPACAssociatedPlotSpecificationCollection>();
            LookupPACAssociatedPlotSpecificationCollection result = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(br))
            {
                // Only plots attached to an islet and of kind id 1 are candidates. PAC data comes
                // from optional joins, so a plot without it still appears, with a null number and
                // crop name.
                var query = @"   SELECT 
                                        PV.Plot.Id,
                                        PV.Plot.Name,
                                        PV.PACCrop.Name AS PACCropName,
                                        PV.Plot.Surface,
                                        PV.Plot.IsletId,
                                        PV.PlotPAC.PACNumber
                                    FROM
                                        PV.Plot
                                        LEFT OUTER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                        LEFT OUTER JOIN PV.PACCrop ON (PV.PACCrop.Id = PV.PlotPAC.PACCropId)
                                    WHERE PV.Plot.DomainId = @DomainId
                                    AND PV.Plot.IsletId IS NOT NULL
                                    AND PV.Plot.PVPlotKindId = @PVPlotKindId ";

                // At Entity level only the given ids are loaded, without the islet and category
                // tests.
                if (filter.LoadingLevel == LoadingLevel.Entity)
                {
                    query += @" AND PV.Plot.Id IN (SELECT Id FROM @IdsToLoad)";
                }
                else
                {
                    // Otherwise the candidates are the islet's plots minus the excluded ids and
                    // minus plots whose PAC crop is already in the associated-plot category; a
                    // plot with no category still qualifies.
                    query += @" AND PV.Plot.IsletId = @IsletId 
                                AND PV.Plot.Id NOT IN (SELECT Id FROM @ExcludedPlotIds)
                                AND (PV.PACCrop.PACSpecificationCategoryId IS NULL OR PV.PACCrop.PACSpecificationCategoryId <> @AssociatedPlot) ";
                }

                query += @" ORDER BY PV.PlotPAC.PACNumber, PV.Plot.Name";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The kind id is bound as the literal 1, the same value the query text
                    // expects.
                    cmd.SetParam("@PVPlotKindId", 1);

                    if (filter.LoadingLevel == LoadingLevel.Entity)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.IdsToLoad));
                    }
                    else
                    {
                        cmd.SetParam("@IsletId", filter.IsletId);
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ExcludedPlotIds", filter.ExcludedPlotIds));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AssociatedPlot", (int)PACSpecificationCategory.AssociatedPlot));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        result = new LookupPACAssociatedPlotSpecificationCollection();
                        while (reader.Read())
                        {
                            var data = new LookupPACAssociatedPlotSpecification();
                            data.Id = reader.GetValue<Guid>("Id");
                            data.Name = reader.GetStringValue("Name");
                            data.PACCropName = reader.GetStringValue("PACCropName");
                            // The stored surface is divided by 10000 after a null reads as zero.
                            var surfaceHa = reader.GetValue<decimal>("Surface", decimal.Zero) / 10000;
                            // Rounded to four decimals and formatted with a literal " ha": 12345
                            // gives 1.2345, shown as "1.2345 ha" with the current culture's
                            // decimal separator.
                            data.Surface = string.Format(CultureInfo.CurrentCulture, "{0:#0.0000 ha}", Math.Round(Math.RoundKind.Natural, surfaceHa, 4));
                            data.IsletId = reader.GetValue<Guid>("IsletId");
                            data.PACNumber = reader.GetNullableValue<int>("PACNumber");
                            result.Add(data);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            br.Value = result;
            return br;
        }

        /// <summary>
        /// Load the ZDH Density
        /// </summary>
        /// <param name="filter">Filter On Id</param>
        /// <returns>A LookupZDHDensity list</returns>
        public BusinessResult<List<LookupZDHDensity>> LoadZDHDensities(LookupZDHDensityFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");

            var br = new BusinessResult<List<LookupZDHDensity>>();
            List<LookupZDHDensity> result = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(br))
            {
                // Densities of the Lanlavik domain are joined with their aspect links in the
                // current domain and ordered by Id, one row per aspect link.
                var query = @"   SELECT
                                        PV_System.ZDHDensity.Id," +
                                        SqlQueryService.GetResourceString(@"NameResourceId", @"Name") + @",
                                        PV.ZDHDensity_Aspect.AspectId
                                    FROM PV_System.ZDHDensity
                                    INNER JOIN PV.ZDHDensity_Aspect ON (PV.ZDHDensity_Aspect.ZDHDensityId = PV_System.ZDHDensity.Id)
                                    WHERE PV_System.ZDHDensity.DomainId = @LanlavikDomainId
                                    AND PV.ZDHDensity_Aspect.DomainId = @DomainId
                                    ORDER BY Id";

                // Two different domain ids are bound: one for the density rows and one for the
                // aspect links.
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam(@"@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    cmd.SetParam(@"@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (var reader = cmd.ExecuteReader())
                    {
                        result = new List<LookupZDHDensity>();
                        while (reader.Read())
                        {
                            var data = new LookupZDHDensity();
                            data.Id = reader.GetValue<int>(@"Id");
                            data.Name = reader.GetStringValue(@"Name");
                            data.AspectId = reader.GetValue<Guid>(@"AspectId");

                            result.Add(data);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            br.Value = result;
            return br;
        }

        /// <summary>
        /// Load the Naming
        /// </summary>
        /// <param name="filter">Filter On Id</param>
        /// <returns>Naming table</returns>
        public BusinessResult<List<LookupNaming>> LoadNamings(LookupNamingFilter filter)
        {
            // The result starts with an empty list, which is replaced by namingCollection at the
            // end.
            var businessResult = new BusinessResult<List<LookupNaming>> { Value = new List<LookupNaming>() };
            var namingCollection = new List<LookupNaming>();
            var query = @" 
SELECT
    PV.Naming.Id, 
	PV.Naming.NationalId,	
	PV.Naming.DomainId, 
	PV.Naming.Name,
	PV.Naming.IsVisible,
    PV.Naming.EDICode,
    PV.Naming.DomainId,
    PV.Naming.AspectId  
FROM PV.Naming";
            // Entity level chooses the domain or domains from DataKinds and restricts to the given
            // ids, with no visibility test.
            if (filter.LoadingLevel == LoadingLevel.Entity)
            {
                switch (filter.DataKinds)
                {
                    case DataKinds.Lanlavik:
                        query += @"
WHERE PV.Naming.DomainId = @LanlavikDomainId ";
                        break;
                    case DataKinds.Custom:
                        query += @"
WHERE PV.Naming.DomainId = @DomainId ";
                        break;
                    case DataKinds.All:
                        query += @"
WHERE (PV.Naming.DomainId = @DomainId OR PV.Naming.DomainId = @LanlavikDomainId) ";
                        break;
                }
                // The id condition follows whichever WHERE the switch wrote.
                query += @"
AND PV.Naming.Id in (SELECT Id FROM @Ids)";
            }
            else
            {
                // Other levels use a single domain, Lanlavik for DataKinds.Lanlavik and the
                // current domain otherwise, and keep only visible rows.
                if (filter.DataKinds == DataKinds.Lanlavik)
                {
                    query += @"
WHERE (PV.Naming.DomainId = @LanlavikDomainId ";
                }
                else
                {
                    query += @"
WHERE (PV.Naming.DomainId = @DomainId ";
                }
                // This closes the parenthesis opened with the domain test.
                query += @"
AND PV.Naming.IsVisible = 1) ";
                if (filter.LoadingLevel == LoadingLevel.Filter)
                {
                    ParameterHelper.CheckNullParameter(filter.FilterValue, "FilterValue");
                    // With DataKinds.All, the name test gains an OR branch for Lanlavik rows whose
                    // id is not the NationalId of any row in the current domain.
                    if (filter.DataKinds == DataKinds.All)
                    {
                        query += @" AND PV.Naming.Name LIKE @FilterValue" + SqlQueryService.GetCollate();
                        query += @" OR (PV.Naming.DomainId = @LanlavikDomainId 
										AND PV.Naming.Id NOT IN (
											SELECT PV.Naming.NationalId 
											FROM PV.Naming 
											WHERE PV.Naming.DomainId = @DomainId AND PV.Naming.NationalId IS NOT NULL)
										) ";
                    }
                    query += @" AND PV.Naming.Name LIKE @FilterValue";
                    query += SqlQueryService.GetCollate();
                }
            }
            query += @"
ORDER BY PV.Naming.Name;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // Parameters are bound per DataKinds, to match the domains the text refers to.
                    switch (filter.DataKinds)
                    {
                        case DataKinds.All:
                            cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            break;
                        case DataKinds.Lanlavik:
                            cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                            break;
                        case DataKinds.Custom:
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            break;
                        default:
                            break;
                    }
                    if (filter.LoadingLevel == LoadingLevel.Filter)
                    {
                        // Appending % makes the LIKE a prefix match, so "Wh" matches names
                        // starting with "Wh".
                        cmd.SetParam("@FilterValue", filter.FilterValue + "%");
                    }
                    if (filter.LoadingLevel == LoadingLevel.Entity)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@Ids", filter.IdsToLoad));
                    }
                    
                    // Read once before the loop and compared with each row's DomainId.
                    var domainId = SqlQueryService.GetLanlavikDomainId();
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var data = new LookupNaming();
                            data.Id = DataReaderHelper.GetGuidValue(reader, @"Id");
                            data.NationalId = DataReaderHelper.GetNullableValue<Guid>(reader, @"NationalId");
                            data.Name = DataReaderHelper.GetStringValue(reader, @"Name");
                            data.IsVisible = DataReaderHelper.GetValue<short>(reader, @"IsVisible");
                            data.CodeEDI = DataReaderHelper.GetStringValue(reader, @"EDICode");
                            data.Aspect = new Aspect();
                            data.Aspect.Id = DataReaderHelper.GetGuidValue(reader, @"AspectId");
                            // A row is flagged referential when its DomainId equals the Lanlavik
                            // domain id; other rows keep the default value.
                            if (DataReaderHelper.GetValue<int>(reader, @"DomainId") == domainId)
                            {
                                data.IsReferential = 1;
                            }
                            namingCollection.Add(data);
                        }
                    }

                    if (businessResult.IsSuccess)
                        session.Complete();
                }
            }

            businessResult.Value = namingCollection;
            return businessResult;
        }

        /// <summary>
        /// Loads the list of cuts.
        /// </summary>
        /// <returns>The list of cuts.</returns>
        public LookupCutKindCollection LoadCutKinds(out BusinessResult businessResult)
        {
            return PlantedGrapeDalService.LoadCutKinds(out businessResult);
        }

        /// <summary>
        /// Loads the grassings.
        /// </summary>
        public BusinessResult<LookupGrassingKindCollection> LoadGrassingKinds()
        {
            return PlantedGrapeDalService.LoadGrassingKinds();
        }

        /// <summary>
        /// Loads the list of trellisings.
        /// </summary>
        /// <returns>The list of trellisings.</returns>
        public LookupTrellisingKindCollection LoadTrellisingKinds(out BusinessResult businessResult)
        {
            return PlantedGrapeDalService.LoadTrellisingKinds(out businessResult);
        }

        /// <summary>
        /// Loads the PAC selection motivations.
        /// </summary>
        public BusinessResult<IEnumerable<LookupIsletPACMotivation>> LoadIsletPACMotivations(LookupIsletPACMotivationFilter lookupIsletPACMotivationFilter)
        {
            var br = new BusinessResult<IEnumerable<LookupIsletPACMotivation>>();
            var result = new List<LookupIsletPACMotivation>();

            // GetResourceStringJoin returns the join text appended after the table alias and
            // reports whether a per-language join was built.
            var nameResource = SqlQueryService.GetResourceStringJoin(
                "PACMotivation",
                "MotivationName",
                out var isDefinedForEachLanguage);

            var query = @"  SELECT    
                            PACMotivation.Id,
                            PACMotivation.Justification,
                            PACMotivation.TelePACCode,
                            PACMotivation.MotivationType, ";

            // With per-language joins, the name falls back to the MotivationName_fr text when the
            // first join yields null.
            query += isDefinedForEachLanguage ? "ISNULL(MotivationName.Text, MotivationName_fr.Text) " : "MotivationName.Text ";
            query += @" AS Name
                        FROM PV_System.IsletPACMotivation PACMotivation" + nameResource + @"
                        WHERE PACMotivation.DomainId = @LanlavikDomainId";
            query += @" ORDER BY PACMotivation.TelePACCode ASC; ";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var motivation = new LookupIsletPACMotivation();
                            motivation.Id = reader.GetValue<int>("Id");
                            motivation.Name = reader.GetStringValue("Name");
                            motivation.MotivationType = reader.GetStringValue("MotivationType");
                            // A Justification of 1 means a justification is needed; any other
                            // value means it is not.
                            motivation.NeedJustication = (reader.GetValue<short>("Justification") == 1);
                            motivation.TelePACCode = reader.GetStringValue("TelePACCode");
                            result.Add(motivation);
                        }
                    }
                }

                // Value is set only on success, so a failed load returns a null Value.
                if (br.IsSuccess)
                {
                    br.Value = result;
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// load Action Summaries concerning plots and harvest year 
        /// </summary>
        /// <param name="plotId">Plot whose confirmed actions are loaded</param>
        /// <param name="harvestYearId">Harvest year of the actions</param>
        /// <param name="farmlaborId">Optional farm labor the actions must involve</param>
        /// <returns>The action summaries</returns>
        public BusinessResult<IEnumerable<ActionSummary>> LoadActionSummaries(Guid plotId, Guid harvestYearId, Guid? farmlaborId)
        {
            var actionSummaries = new Dictionary<Guid, ActionSummary>();
            var br = new BusinessResult<IEnumerable<ActionSummary>>();
            // There is one row per combination of action, supply and third: the left joins
            // multiply rows, so an action with two supplies and three thirds yields six rows. Only
            // confirmed actions on the plot's support in the given harvest year are read.
            var query = @"
SELECT 
   a.Id,
   a.StartingDate,
   a.Duration,
   a.OperationId,
   ast.WorkedSurface,
   asy.SupplyId,
   asy.Quantity,
   s.UnitId,
   p.SurfaceUnitId,
   astt.ThirdId
FROM PV.Plot p
INNER JOIN PV.ActionSupport ast ON ast.SupportId = p.SupportId AND ast.DomainId = p.DomainId
INNER JOIN PV.Action a on a.Id = ast.actionId AND a.DomainId = ast.DomainId
LEFT OUTER JOIN PV.ActionSupport_Supply asy ON asy.actionId = a.Id AND asy.supportId = ast.SupportId AND asy.DomainId = ast.DomainId
LEFT OUTER JOIN PV.Supply s on s.Id = asy.SupplyId AND s.DomainId = asy.DomainId
LEFT OUTER JOIN PV.ActionSupport_Third astt ON astt.actionId = a.Id AND astt.supportId = ast.SupportId AND astt.DomainId = ast.DomainId
WHERE a.DomainId = @DomainId AND p.Id = @PlotId AND a.ActionStatusId = @ActionStatusId AND a.HarvestYearId = @HarvestYearId
ORDER BY a.StartingDate 
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    // Only actions in the Confirmed state are summarized; other states never reach
                    // the grouping.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)ActionStates.Confirmed));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Null columns from the left joins read as defaults, which the
                            // IsNullOrEmpty tests below skip.
                            var actionId = reader.GetValue<Guid>("Id");
                            var supplyId = reader.GetValue<Guid>("SupplyId", Guid.Empty);
                            var quantity = reader.GetValue<decimal>("Quantity", 0);
                            var unitId = reader.GetValue<Guid>("UnitId", Guid.Empty);
                            var thirdId = reader.GetValue<Guid>("ThirdId", Guid.Empty);
                            // Later rows of an action already seen only add their supply and
                            // third. FarmlaborIds is a set, so a third repeated on every supply
                            // row is kept once.
                            if (actionSummaries.ContainsKey(actionId))
                            {
                                if (!supplyId.IsNullOrEmpty())
                                {
                                    actionSummaries[actionId].Supplies.Add(new Supply(supplyId,
                                        quantity, unitId));
                                }

                                if (!thirdId.IsNullOrEmpty())
                                {
                                    actionSummaries[actionId].FarmlaborIds.Add(thirdId);
                                }
                            }
                            else
                            {
                                // The first row of an action fills the scalar fields; Supplies is
                                // created only when that row carries a supply.
                                var actionSummary = new ActionSummary();
                                actionSummary.Id = actionId;
                                actionSummary.StartingDate = reader.GetValue<DateTime>("StartingDate");
                                actionSummary.Duration = reader.GetValue<int>("Duration");
                                actionSummary.OperationId = reader.GetValue<Guid>("OperationId");
                                actionSummary.WorkedSurface = reader.GetValue<decimal>("WorkedSurface");
                                actionSummary.SurfaceUnitId = reader.GetValue<Guid>("SurfaceUnitId");
                                // The labour set always exists, so the filter below can call
                                // Contains on every summary.
                                actionSummary.FarmlaborIds = new HashSet<Guid>();
                                if (!supplyId.IsNullOrEmpty())
                                {
                                    actionSummary.Supplies = new List<Supply>();
                                    actionSummary.Supplies.Add(new Supply(supplyId, quantity, unitId));
                                }

                                if (!thirdId.IsNullOrEmpty())
                                {
                                    actionSummary.FarmlaborIds.Add(thirdId);
                                }
                                actionSummaries.Add(actionId, actionSummary);
                            }
                        }
                    }

                    if (br.IsSuccess)
                    {
                        // The farm labor filter runs after grouping, so a summary keeps all of its
                        // labourers as long as one of them matches.
                        if (farmlaborId.HasValue)
                        {
                            br.Value = actionSummaries.Values.Where(item => item.FarmlaborIds.Contains(farmlaborId.Value)).ToList();
                        }
                        else
                        {
                            br.Value = actionSummaries.Values.ToList();
                        }
                        session.Complete();
                    }
                }
            }
            return br;
        }

        /// <summary>
        /// Loads action plot categories.
        /// </summary>
        /// <returns>The list of action plot categories.</returns>
        public BusinessResult<LookupAgriculturalActivityDetailCollection> LoadAgriculturalActivityDetails()
        {
            var br = new BusinessResult<LookupAgriculturalActivityDetailCollection>();
            var result = new LookupAgriculturalActivityDetailCollection();

            var query = @"SELECT AAD.Id
                                , AAD.Name
                            FROM PV_System.AgriculturalActivityDetail AAD
                            WHERE AAD.DomainId = @LanlavikDomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Ids are read as short values.
                            var data = new LookupAgriculturalActivityDetail { Id = reader.GetValue<short>("Id"), Name = reader.GetStringValue("Name") };
                            result.Add(data);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    br.Value = result;
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>Loads the list of cover kinds.</summary>
        public BusinessResult<List<LookupCoverKind>> LoadCoverKinds()
        {
            var br = new BusinessResult<List<LookupCoverKind>>();
            var result = new List<LookupCoverKind>();

            var query = @"SELECT CK.Id
                                , CK.Name
                            FROM PV_System.CoverKind CK
                            WHERE CK.DomainId = @LanlavikDomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Ids are read as short values, like the activity details above, and
                            // Value is set only on success.
                            var data = new LookupCoverKind { Id = reader.GetValue<short>("Id"), Name = reader.GetStringValue("Name") };
                            result.Add(data);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    br.Value = result;
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Loads the grass cover activities.
        /// </summary>
        /// <param name="filter">The grass cover activity filter.</param>
        public BusinessResult<List<LookupGrassCoverActivity>> LoadGrassCoverActivities(LookupGrassCoverActivityFilter filter)
        {
            var br = new BusinessResult<List<LookupGrassCoverActivity>>();
            // The DAL gets no connection and writes its violations into br.
            var dal = new CuadernoPlantedGrapeListDal(null, br);
            br.Value = dal.LoadLookupGrassCoverActivities(filter);
            return br;
        }

        /// <summary>
        /// Verify if plot have action
        /// </summary>
        /// <param name="plotIds">Plots to check</param>
        /// <returns>True when at least one of the plots has an action</returns>
        public BusinessResult<bool> HasAction(IEnumerable<Guid> plotIds)
        {
            var br = new BusinessResult<bool>();

            // Counts the support links between the plots and any action, whatever the action's
            // status or year.
            var query = @"
SELECT COUNT(1)
FROM PV.Plot p
INNER JOIN PV.ActionSupport ast ON ast.SupportId = p.SupportId AND ast.DomainId = p.DomainId
WHERE p.DomainId = @DomainId AND p.Id IN (SELECT Id FROM @PlotIds)
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter(@"@PlotIds", plotIds));

                    // ExecuteScalar returns a single count, read below as an int.
                    using (var reader = cmd.ExecuteScalar())
                    {
                        // True as soon as one link exists; an empty id table gives 0 and therefore
                        // false.
                        br.Value = reader.CommandResultAsInt.Value > 0;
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
    }
}
