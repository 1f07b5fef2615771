/*
 * Reads, from SQL, a quantity and a coefficient for each requested IAE kind of one farm and
 * harvest year, and separately a surface total for small plot groups that are not permanent
 * grassland. The public array method opens one session and calls five query builders in turn on
 * its connection. Each builder composes SQL text, narrowed further when onSTA is set, and passes
 * it to one of two private executors. The executors seed a dictionary with every requested kind
 * id, then add up the reader rows into it. Each session is completed only when the shared
 * BusinessResult still reports success.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.DataAccess;

/// <summary>
/// Holds no state of its own: every method receives the connection and the BusinessResult that
/// collects errors from the call chain.
/// </summary>
public static class FarmCalculatedPropertiesDalService
{   
    /// <summary>
    /// Runs a query that returns IAEKindId, QTE and Coefficient columns and adds QTE into the entry
    /// for each kind. The query text may refer to any of the five parameters added below.
    /// </summary>
    private static Dictionary<int, IaeCoefValue> GetIaeValues(string query, Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, ConnectBase conn, BusinessResult br)
    {
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
        {
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                // All five parameters are bound even when the query ignores some of them. For
                // example, @LanlavikDomainId is only referenced in the plot queries when onSTA
                // adds the PacCrop join.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IaeKindIds", iaeKindIds));

                // Every requested kind gets an entry before any row is read, so a kind that
                // matches no rows is still returned with only its IaeKindId set. The caller's
                // res[id] lookups depend on this. A duplicate id in iaeKindIds would make Add
                // throw.
                Dictionary<int,IaeCoefValue> res = new Dictionary<int, IaeCoefValue>();
                foreach (int iaeKindId in iaeKindIds)
                {
                    res.Add(iaeKindId, new IaeCoefValue { IaeKindId = iaeKindId });
                }

                using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        int iaeKindId = SqlQueryService.GetIntFromDataReader(rdr, "IAEKindId");
                        // The indexer throws if a row's kind was not requested; the IN (SELECT id
                        // FROM @IaeKindIds) filter in each query keeps rows within the requested
                        // set.
                        var iaeVal = res[iaeKindId];
                        // Uses += so that several rows for one kind add up. The coefficient is
                        // overwritten on each row, so the last row read sets it.
                        iaeVal.Value += SqlQueryService.GetDecimalFromDataReader(rdr, "QTE");
                        iaeVal.Coefficient = SqlQueryService.GetDecimalFromDataReader(rdr, "Coefficient");
                    }
                }

                // The result is returned whether or not the session was completed, so on failure
                // the entries may hold only their seeded state.
                if (br.IsSuccess)
                {
                    session.Complete();
                }

                return res;
            }
        }
    }

    /// <summary>
    /// Same contract as GetIaeValues, but the query returns one row per map object (BellatroWKB, SrsId,
    /// Coefficient) with no GROUP BY. The geometry lengths are summed here, because SQL does not
    /// compute them.
    /// </summary>
    private static Dictionary<int,IaeCoefValue> GetIaeMapValues(string query, Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, ConnectBase conn, BusinessResult br)
    {
        // Each row carries one geometry rather than a pre-aggregated QTE, so the rows for the same
        // kind are added into a single Value.
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
        {
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IaeKindIds", iaeKindIds));

                Dictionary<int,IaeCoefValue> res = new Dictionary<int, IaeCoefValue>();
                foreach (int iaeKindId in iaeKindIds)
                {
                    res.Add(iaeKindId, new IaeCoefValue { IaeKindId = iaeKindId });
                }
                
                using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        int iaeKindId = SqlQueryService.GetIntFromDataReader(rdr, "IAEKindId");
                        var iaeVal = res[iaeKindId];

                        // The WKB bytes and the SRS id from the same row are needed together to
                        // rebuild the geometry.
                        var wkb = SqlQueryService.GetSqlBytesFromDataReader(rdr, "BellatroWKB");
                        var srsId = SqlQueryService.GetStringFromDataReader(rdr, "SrsId");
                        var geometry = GeometryBase.FromWKB(wkb, srsId);

                        // Example: two map objects of one kind with lengths 120.5 and 79.5 give a
                        // Value of 200.0 for that kind.
                        iaeVal.Value += (decimal)geometry.Length();
                        // The coefficient comes from the IAEKind join, so every row of a given
                        // kind carries the same value.
                        iaeVal.Coefficient = SqlQueryService.GetDecimalFromDataReader(rdr, "Coefficient");
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }

                return res;
            }
        }
    }
    /// <summary>
    /// Get the different value used to calculate the properties of the Farm.
    /// </summary>
    /// <param name="harvestYearId">The id of the harvest year.</param>
    /// <param name="farmId">The id of the farm</param>
    /// <param name="onSTA">Whether only the elements on the agricultural surface are taken into account.</param>
    /// <param name="conn">The connection to the underlying database</param>
    /// <param name="br">The collection of business results</param>
    /// <returns>The values and coefficients, indexed by IAE kind id minus one.</returns>
    public static IaeCoefValue[] GetIaeValues(Guid harvestYearId, Guid farmId, bool onSTA, Connect conn, BusinessResult br)
    {
        // A single session wraps all five lookups, and each lookup receives session.Connection, so
        // they all run on this session's connection.
        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
        {
            // Slot id - 1 holds kind id, so kind 1 goes to index 0 and kind 25 to index 24. The
            // five id groups below together cover each id from 1 to 25 exactly once, so every slot
            // is assigned.
            IaeCoefValue[] res = new IaeCoefValue[25];

            // These kinds are measured as summed plot surfaces.
            int[] iaeKindIds = new[] { 4, 5, 7, 8, 12, 13, 14, 18, 19, 20 };
            var iaePlotSurfaceValues = GetIaePlotSurface(harvestYearId, farmId, iaeKindIds, onSTA, session.Connection, br);
            foreach (var id in iaeKindIds)
            {
                res[id - 1] = iaePlotSurfaceValues[id];
            }

            // Kind 1 is measured as the summed lengths of the plots' map geometries.
            iaeKindIds = new [] { 1 };
            var iaePlotMapValues = GetIaePlotMapLength(harvestYearId, farmId, iaeKindIds, onSTA, session.Connection, br);
            foreach (var id in iaeKindIds)
            {
                res[id - 1] = iaePlotMapValues[id];
            }

            // These kinds are measured as summed Sie lengths.
            iaeKindIds = new[] { 2, 6, 9, 11, 15, 17, 21, 22, 23, 24, 25 };
            var iaeSieLengthValues = GetIaeSieLength(harvestYearId, farmId, iaeKindIds, onSTA, session.Connection, br);
            foreach (var id in iaeKindIds)
            {
                res[id - 1] = iaeSieLengthValues[id];
            }

            // These kinds are measured as summed Sie surfaces.
            iaeKindIds = new[] { 10, 16 };
            var iaeSieSurfaceValues = GetIaeSieSurface(harvestYearId, farmId, iaeKindIds, onSTA, session.Connection, br);
            foreach (var id in iaeKindIds)
            {
                res[id - 1] = iaeSieSurfaceValues[id];
            }

            // Kind 3 is measured as the number of matching Sie rows.
            iaeKindIds = new[] { 3 };
            var iaeSieCountValues = GetIaeSieCount(harvestYearId, farmId, iaeKindIds, onSTA, session.Connection, br);
            foreach (var id in iaeKindIds)
            {
                res[id - 1] = iaeSieCountValues[id];
            }

            // The shared BusinessResult also reflects failures in the five inner sessions, so an
            // earlier error stops this one from being completed.
            if (br.IsSuccess)
            {
                session.Complete();
            }

            return res;
        }
    }

    /// <summary>
    /// Adds up plot surfaces per IAE kind in SQL; ISNULL counts a plot whose surface is null as
    /// zero.
    /// </summary>
    public static Dictionary<int,IaeCoefValue> GetIaePlotSurface(Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, bool onSTA, ConnectBase conn, BusinessResult br)
    {
        var query = @"
SELECT 
    PV.PlotPAC.IAEKindId,
	SUM(ISNULL(PV.Plot.Surface, 0)) AS QTE,
    PV_System.IAEKind.Coefficient
FROM PV.Plot
    INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
    INNER JOIN PV_System.IAEKind ON PV_System.IAEKind.Id = PV.PlotPAC.IAEKindId ";

        // With onSTA, plots are joined to their PAC crop, and those without a crop in the
        // @LanlavikDomainId domain are dropped before the category filter applies.
        if (onSTA)
        {
            query += @" INNER JOIN PV.PacCrop ON (PV.PacCrop.Id = PV.PlotPac.PacCropId AND PV.PacCrop.DomainId = @LanlavikDomainId) ";
        }

        query += @"
WHERE
	PV.Plot.DomainId = @DomainId
	AND PV.Plot.HarvestYearId = @HarvestYearId
	AND PV.Plot.FarmId = @FarmId
    AND PV.PlotPAC.IAEKindId IN (SELECT id FROM @IaeKindIds) ";

        if (onSTA)
        {
            // This filter refers to PacCrop, so it relies on the join added above under the same
            // flag.
            query += @" AND PV.PacCrop.AgriculturalSurfaceCategoryId = 1 ";
        }

        // Coefficient is selected without an aggregate, so it must appear in GROUP BY. With one
        // IAEKind row per kind, this yields one row per kind.
        query += @"
GROUP BY
    PV.PlotPAC.IAEKindId,
    PV_System.IAEKind.Coefficient";

        return GetIaeValues(query, harvestYearId, farmId, iaeKindIds, conn, br);
    }

    /// <summary>
    /// Returns one row per matching plot, with no GROUP BY, so that GetIaeMapValues can add up the
    /// geometry lengths. The inner join to MapObject drops plots that have no map object.
    /// </summary>
    public static Dictionary<int,IaeCoefValue> GetIaePlotMapLength(Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, bool onSTA, ConnectBase conn, BusinessResult br)
    {
        var query = @"
SELECT 
    PV.PlotPAC.IAEKindId,
	PV.MapObject.BellatroWKB,
    PV_System.SpatialReferenceSystem.SrsId,
    PV_System.IAEKind.Coefficient
FROM PV.Plot
    INNER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
        INNER JOIN PV_System.IAEKind ON PV_System.IAEKind.Id = PV.PlotPAC.IAEKindId
    INNER JOIN PV.MapObject ON (PV.MapObject.Id = PV.Plot.MapObjectId AND PV.MapObject.DomainId = PV.Plot.DomainId)
        INNER JOIN PV_System.SpatialReferenceSystem ON (PV_System.SpatialReferenceSystem.Id = PV.MapObject.SpatialReferenceSystemId) ";

        // The same onSTA join and category filter as in GetIaePlotSurface apply here, keyed on the
        // same flag.
        if (onSTA)
        {
            query += @" INNER JOIN PV.PacCrop ON (PV.PacCrop.Id = PV.PlotPac.PacCropId AND PV.PacCrop.DomainId = @LanlavikDomainId) ";
        }

        query += @"
WHERE
	PV.Plot.DomainId = @DomainId
	AND PV.Plot.HarvestYearId = @HarvestYearId
	AND PV.Plot.FarmId = @FarmId
    AND PV.PlotPAC.IAEKindId IN (SELECT id FROM @IaeKindIds) ";

        if (onSTA)
        {
            query += @" AND PV.PacCrop.AgriculturalSurfaceCategoryId = 1 ";
        }

        return GetIaeMapValues(query, harvestYearId, farmId, iaeKindIds, conn, br);
    }

    /// <summary>
    /// Adds up Sie lengths per kind in SQL, treating null lengths as zero.
    /// </summary>
    public static Dictionary<int,IaeCoefValue> GetIaeSieLength(Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, bool onSTA, ConnectBase conn, BusinessResult br)
    {
        var query = @"
SELECT
    PV.Sie.IAEKindId,
	SUM(ISNULL(PV.Sie.Length, 0)) AS QTE,
    PV_System.IAEKind.Coefficient
FROM PV.Sie
    INNER JOIN PV_System.IAEKind ON PV_System.IAEKind.Id = PV.Sie.IAEKindId
WHERE
	PV.Sie.DomainId = @DomainId
	AND PV.Sie.HarvestYearId = @HarvestYearId
	AND PV.Sie.FarmId = @FarmId
    AND PV.Sie.IAEKindId IN (SELECT id FROM @IaeKindIds) ";

        if (onSTA)
        {
            // Sie rows carry their own OnSTA flag, so no crop join is needed here, unlike the plot
            // queries.
            query += @" AND PV.Sie.OnSTA = 1 ";
        }

        query += @" GROUP BY
    PV.Sie.IAEKindId,
    PV_System.IAEKind.Coefficient";

        return GetIaeValues(query, harvestYearId, farmId, iaeKindIds, conn, br);
    }

    /// <summary>
    /// The same as GetIaeSieLength, but adds up the Surface column instead.
    /// </summary>
    public static Dictionary<int,IaeCoefValue> GetIaeSieSurface(Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, bool onSTA, ConnectBase conn, BusinessResult br)
    {
        var query = @"
SELECT 
    PV.Sie.IAEKindId,
	SUM(ISNULL(PV.Sie.Surface, 0)) AS QTE,
    PV_System.IAEKind.Coefficient
FROM PV.Sie
    INNER JOIN PV_System.IAEKind ON PV_System.IAEKind.Id = PV.Sie.IAEKindId
WHERE
	PV.Sie.DomainId = @DomainId
	AND PV.Sie.HarvestYearId = @HarvestYearId
	AND PV.Sie.FarmId = @FarmId
    AND PV.Sie.IAEKindId IN (SELECT id FROM @IaeKindIds) ";

        if (onSTA)
        {
            query += @" AND PV.Sie.OnSTA = 1 ";
        }

        query += @"
GROUP BY
    PV.Sie.IAEKindId,
    PV_System.IAEKind.Coefficient";

        return GetIaeValues(query, harvestYearId, farmId, iaeKindIds, conn, br);
    }

    /// <summary>
    /// The Sie counterpart of GetIaePlotMapLength: it returns one geometry row per Sie linked to a
    /// map object and leaves the length summing to GetIaeMapValues.
    /// </summary>
    public static Dictionary<int,IaeCoefValue> GetIaeSieMapLength(Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, bool onSTA, ConnectBase conn, BusinessResult br)
    {
        var query = @"
SELECT 
    PV.Sie.IAEKindId,
	PV.MapObject.BellatroWKB,
    PV_System.SpatialReferenceSystem.SrsId,
    PV_System.IAEKind.Coefficient
FROM PV.Sie
    INNER JOIN PV_System.IAEKind ON PV_System.IAEKind.Id = PV.Sie.IAEKindId
    INNER JOIN PV.MapObject ON (PV.MapObject.Id = PV.Sie.MapObjectId AND PV.MapObject.DomainId = PV.Sie.DomainId)
        INNER JOIN PV_System.SpatialReferenceSystem ON (PV_System.SpatialReferenceSystem.Id = PV.MapObject.SpatialReferenceSystemId)
WHERE
	PV.Sie.DomainId = @DomainId
	AND PV.Sie.HarvestYearId = @HarvestYearId
	AND PV.Sie.FarmId = @FarmId
    AND PV.Sie.IAEKindId IN (SELECT id FROM @IaeKindIds)";

        if (onSTA)
        {
            query += @" AND PV.Sie.OnSTA = 1";
        }

        return GetIaeMapValues(query, harvestYearId, farmId, iaeKindIds, conn, br);
    }

    public static Dictionary<int,IaeCoefValue> GetIaeSieCount(Guid harvestYearId, Guid farmId, IReadOnlyCollection<int> iaeKindIds, bool onSTA, ConnectBase conn, BusinessResult br)
    {
        // COUNT is cast to decimal so that the shared executor can read QTE as a decimal. Example:
        // three matching Sie rows give a QTE of 3.0000000.
        var query = @"
SELECT 
    PV.Sie.IAEKindId,
	CAST(COUNT(PV.Sie.Id) AS decimal(18, 7)) AS QTE,
    PV_System.IAEKind.Coefficient
FROM PV.Sie
    INNER JOIN PV_System.IAEKind ON PV_System.IAEKind.Id = PV.Sie.IAEKindId
WHERE
    PV.Sie.DomainId = @DomainId
    AND PV.Sie.HarvestYearId = @HarvestYearId
    AND PV.Sie.FarmId = @FarmId
    AND PV.Sie.IAEKindId IN (SELECT id FROM @IaeKindIds)";

        // There is no space between the IN clause and this AND, so the filter still follows the
        // closing parenthesis of the IN clause.
        if (onSTA)
        {
            query += @" AND PV.Sie.OnSTA = 1 ";
        }

        query += @"
            GROUP BY
    PV.Sie.IAEKindId,
    PV_System.IAEKind.Coefficient";

        return GetIaeValues(query, harvestYearId, farmId, iaeKindIds, conn, br);
    }

    /// <summary>
    /// Get the total surface of the plots, grouped by islet and crop, that are smaller than six hectares and are not permanent grassland.
    /// </summary>
    /// <param name="farmId">The id of the farm</param>
    /// <param name="harvestYearId">The id of the harvest year.</param>
    /// <param name="conn">The connection to the underlying database</param>
    /// <param name="br">The collection of business results</param>
    /// <returns>The total surface.</returns>
    public static decimal GetSurfacePlotLessSixHectarsAndNoPP(Guid farmId, Guid harvestYearId, Connect conn, BusinessResult br)
    {
        // The CTE adds up the surface of each islet and crop group of Plot-kind plots, excluding
        // permanent grassland and plots without an islet. The outer query then adds up only the
        // groups under 60000. Example: groups of 25000, 70000 and 10000 give 35000. With no
        // qualifying groups, ISNULL makes the result 0.
        var query = @"WITH CTE
                                    AS
                                    (
                                        SELECT ISNULL(SUM(PV.Plot.Surface), 0) as Surface
                                            FROM PV.Plot
                                                INNER JOIN PV.PlotPAC ON(PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                                INNER JOIN PV.PACCrop ON PV.PACCrop.Id = PV.PlotPAC.PACCropId
                                            WHERE
                                                PV.Plot.DomainId = @DomainId 
                                                AND PV.Plot.HarvestYearId = @HarvestYearId
                                                AND PV.PACCrop.AgriculturalSurfaceCategoryId <> @AgriculturalSurfaceCategoryId
                                                AND PV.Plot.FarmId = @FarmId
                                                AND PV.Plot.PVPlotKindId = @PVPlotKindId
                                                AND PV.Plot.IsletId IS NOT NULL
                                            GROUP BY PV.Plot.IsletId, PV.Plot.CropId
                                    )
                                    SELECT isnull(sum(c.surface),0) AS Surface FROM CTE c WHERE c.SURFACE < 60000;";

        using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
        {
            using (DataAccessCommand cmd = session.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // This enum value feeds the <> filter, which drops every crop in the permanent
                // grassland category.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AgriculturalSurfaceCategoryId", (int)Enums.AgriculturalSurfaceCategory.PRAIRIE_PERMANENTE));
                // Restricts the sum to plots of the Plot kind.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Enums.PVPlotKind.Plot));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                // Stays 0 if the reader yields no row, for example when the command fails.
                decimal surfaceSum = 0;

                using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                {

                    // The outer SELECT aggregates without GROUP BY, so it returns one row; the
                    // loop keeps the value of the last row read.
                    while (rdr.Read())
                    {
                        surfaceSum = SqlQueryService.GetDecimalFromDataReader(rdr, "Surface");
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }

                // The sum is returned even when the session was not completed; the caller checks
                // br to tell a real 0 from a failure.
                return surfaceSum;
            }
        }
    }
}
