/*
 * Finds the land parcel polygon under a WGS84 position for a mobile client and returns its
 * geometry, area, interior point and region code. RunAsync loads the map settings, works out the
 * managed country, projection, region code and configured plot data sources, and stores them in
 * properties. Execute reads those properties and queries every source in parallel. Each source is
 * either a WFS server or a Sigpac tile service, and its features are reprojected and cleaned
 * before the polygon containing the position is picked. When no source yields a containing
 * polygon, a square centred on the position stands in as the geometry, and the result reports
 * whether a server error happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.List.City;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Operations;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Settings;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.IC.Core.Web;
using Lanlavik.IC.Core.Web.Sigpac;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.IC.Projections;
using static Lanlavik.PV.Common.List.City.CityPV;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Map;
using EnumerableExt = System.Linq.Enumerable;
using Lanlavik.PV.Common.Parcels.Plot;
#pragma warning disable 0162 // CS0162: Unreachable code detected

namespace Lanlavik.PV.Core.Mobility
{
    public class PlotMapWfsLoader
        : MobileServiceBase<LoadPlotMapParams, LoadPlotMapResult>
    {
        /// <summary>
        /// The properties must all be set before Execute runs, because Execute and its helpers read
        /// them rather than taking arguments.
        /// </summary>
        public override Task<LoadPlotMapResult> RunAsync(LoadPlotMapParams param)
        {
            this.AfterTokenAuthentication();

            var busRes = new BusinessResult();
            var managedCountry = FunctionManagerServerHelper.GetSolutionManagedCountryId(Functions, busRes);

            var settingsService = new SettingsService();
            MapSettings mapSettings = settingsService.LoadMap(PVContextLevel.BasicConceptSettings, out var mapSettingsBusinessresult);
            // Settings supply the projection, so nothing below can run without them.
            if (!mapSettingsBusinessresult.IsSuccess)
            {
                // Loading failed, so the request stops here instead of continuing with
                // incomplete mapSettings.
                throw InternalServerError(String.Empty);
            }

            var posWgs84 = new Point2d((double)param.Longitude, (double)param.Latitude);
            // The projection id from settings becomes the SRS string used for every later
            // transformation, area and point-in-polygon test.
            var srsId = EnumHelperPV.StringValueOf((PVProjection)mapSettings.MapDomainSettings.SpatialRefSystemId);
            var regionLevel2Code = GetRegionLevel2Code(srsId, posWgs84);
            var dataSources = GetSheetDataSources((ManagedCountry)managedCountry);

            // DefaultSquareSize is the side length, in units of SrsId, of the fallback square
            // built by the instance CreateDefaultWkb.
            DefaultSquareSize = param.DefaultSquareSize;
            PosWgs84 = posWgs84;
            DataSources = dataSources
                .Select(item => new ConnectionString(item.ConnectionString))
                .ToList();
            SrsId = srsId;
            RegionLevel2Code = regionLevel2Code;

            return this.Execute();
        }

        public List<ConnectionString> DataSources { get; set; }
        public Point2d PosWgs84 { get; set; }
        public double DefaultSquareSize { get; set; }
        public string SrsId { get; set; }
        public string RegionLevel2Code { get; set; }

        /// <summary>
        /// Runs one LoadPlotMap per data source concurrently and picks the outcome. A result with a
        /// found polygon always wins, even if other sources failed. Otherwise the fallback square
        /// is returned, flagged as a server error if any source reported one. An exception from any
        /// source, such as an unknown Type, propagates out of Task.WhenAll.
        /// </summary>
        public async Task<LoadPlotMapResult> Execute()
        {
            bool isWfsServerError = false;
            IntervalPlotMapResult[] results = null;

            // With no configured sources the fallback square is returned with both flags false.
            if (DataSources.Count != 0)
            {
                results = await Task.WhenAll(DataSources.Select(item => LoadPlotMap(item)));
            }
            else
            {
                //special case for help map
                return await Task.FromResult(ConvertWithTransform(new IntervalPlotMapResult
                {
                    Geometry = this.CreateDefaultWkb(),
                    IsRecoveryMap = false,
                    IsWfsServerError = false
                }));
            }

            if (results != null)
            {
                // When several sources find a polygon, the first in DataSources order is used.
                if (results.Any(item => item.IsRecoveryMap))
                {
                    var result = results.First(item => item.IsRecoveryMap);
                    return await Task.FromResult(ConvertWithTransform(result));
                }
                else if (results.Any(item => item.IsWfsServerError))
                {
                    isWfsServerError = true;
                }
            }
            else
            {
                isWfsServerError = true;
            }

            return await Task.FromResult(ConvertWithTransform(new IntervalPlotMapResult
            {
                Geometry = this.CreateDefaultWkb(),
                IsRecoveryMap = false,
                IsWfsServerError = isWfsServerError
            }));
        }

        /// <summary>
        /// Yields the data source ids configured for a country. France has four, Portugal, Italy,
        /// mainland Spain and Hungary one each, and any other country none.
        /// </summary>
        static IEnumerable<Guid> GetSheetDataSourceIds(ManagedCountry country)
        {
            switch (country)
            {
                case ManagedCountry.FR:
                    yield return new Guid("25582F60-3DB5-487A-A5B5-ABF2D91C4498"); //Sigpac dataAcces

                    //wfs dataAcces
                    yield return new Guid("DA410A2E-D509-4F82-86ED-F41AAFC8AC62");
                    yield return new Guid("73781373-D5A7-4E2D-995C-B10A5DA58EF1");
                    yield return new Guid("4D51E00C-BAF2-4185-A50E-E14D884F91D7");
                    break;

                case ManagedCountry.Portugal:
                    yield return new Guid("EC23F45A-F7A2-4207-82F6-98A3AA70412E"); //GeoSpatialStudio dataAcces
                    break;

                case ManagedCountry.Italia:
                    yield return new Guid("3A6DE9FF-5172-48AE-BABC-25AA90F7A17E"); //geoSupport dataAcces
                    break;

                case ManagedCountry.MainlandSpain:
                    yield return new Guid("6519F8E9-A6C6-4529-AED1-20FF99AC56B2"); //SigpacSpain dataAcces
                    break;

                case ManagedCountry.Hungary:
                    yield return new Guid("8C6E83F0-7158-4E71-8820-E4F07F6ED602"); //WFSHU dataAcces
                    break;
            }
        }

        /// <summary>
        /// Returns an empty list without calling the service when the country has no ids. Rights
        /// are not applied, so every listed source is loaded whatever the caller's rights.
        /// </summary>
        public static List<LookupSheetDataSource> GetSheetDataSources(ManagedCountry country)
        {
            var ids = GetSheetDataSourceIds(country).ToList();
            if (ids.Count == 0)
            {
                return new List<LookupSheetDataSource>(0);
            }

            var service = new LoadMapService();
            var filter = new LookupSheetDataSourceFilter
            {
                ApplyRights = false,
                IdsToLoad = new HashSet<Guid>(ids),
                LoadingLevel = LoadingLevel.Intermediate,
                Country = country
            };

            return service.LoadSheetDataSources(filter, out _);
        }

        /// <summary>
        /// Resolves the region code of the city under the position. A 2 by 2 square in SrsId units
        /// around the point is stored with an EPSG:3857 bounding box and passed to the city lookup.
        /// The result is an empty string when no city id is found or the city loads as null or
        /// empty.
        /// </summary>
        public static string GetRegionLevel2Code(
            string srsId,
            Point2d posWgs84)
        {
            string result = String.Empty;

            using (var transformations = new TransformationCache())
            {
                var geometry = CreateDefaultWkb(transformations, srsId, posWgs84);

                var br = new BusinessResult();

                var mapObject = new PVMapObject
                {
                    Wkb = geometry.ToWKB(),
                    SrsId = geometry.SrsId
                };

                var boundingComputer = new GeoBoundingSrsComputer(transformations, "EPSG:3857");
                mapObject.Bounding = boundingComputer.Compute(geometry);

                var cityId = CityPVDalService.GetCityId(mapObject, true, br);
                if (!GuidHelper.IsNullOrEmpty(cityId))
                {
                    var cityPvs = CityPVDalService.LoadNoSync(
                        new CityPVFilter
                        {
                            LoadingLevel = LoadingLevel.Intermediate,
                            RespectThreshold = false,
                            LoadFromReferential = true,
                            Ids = new HashSet<Guid> { cityId }
                        },
                        null,
                        br);

                    if (cityPvs != null &&
                        cityPvs.Any())
                    {
                        // Only the first loaded city is used, although the filter asks for a
                        // single id.
                        result = cityPvs.First().RegionLevel2LocationCode;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the fallback plot as the first contour of a Square whose top edge runs from (x−d,
        /// y+d) to (x+d, y+d) around the projected position, with d half of DefaultSquareSize. For
        /// example, size 20 at (1000, 5000) gives a top edge from (990, 5010) to (1010, 5010).
        /// </summary>
        private GeometryBase CreateDefaultWkb()
        {
            GeometryBase result = null;

            using (var transformations = new TransformationCache())
            {
                var geom = transformations.Get("EPSG:4326", this.SrsId).Forward(this.PosWgs84);
                var d = this.DefaultSquareSize / 2;
                var polygon = new Polygon(SrsId);
                polygon.Points.AddRange(
                    EnumerableExt.First((new Square(SrsId)
                    {
                        PointA = new Point2d(geom.X - d, geom.Y + d),
                        PointB = new Point2d(geom.X + d, geom.Y + d)
                    }).GetContours()));
                result = polygon;
            }
            return result;
        }

        /// <summary>
        /// Same square construction as the instance overload, but with a fixed half-size of 1 and
        /// explicit arguments, so it can be used from static code before the properties are set.
        /// </summary>
        static GeometryBase CreateDefaultWkb(
            TransformationCache transformations,
            string srcId,
            Point2d posWgs84)
        {
            var geom = transformations.Get("EPSG:4326", srcId).Forward(posWgs84);
            int d = 1;
            var polygon = new Polygon(srcId);
            polygon.Points.AddRange(
                EnumerableExt.First((new Square(srcId)
                {
                    PointA = new Point2d(geom.X - d, geom.Y + d),
                    PointB = new Point2d(geom.X + d, geom.Y + d)
                }).GetContours()));
            return polygon;
        }

        /// <summary>
        /// Builds the client result. The area and the interior point are computed while the
        /// geometry is still in SrsId. Only afterwards is the geometry transformed to EPSG:4326, in
        /// place, and its WKB encoded as Base64. Moving the Transform call earlier would make the
        /// area come out in degrees.
        /// </summary>
        LoadPlotMapResult ConvertWithTransform(IntervalPlotMapResult internalResult)
        {
            var result = new LoadPlotMapResult
            {
                IsRecoveryMap = internalResult.IsRecoveryMap,
                IsWfsServerError = internalResult.IsWfsServerError
            };

            using (var transformations = new TransformationCache())
            {
                result.RegionLevel2Code = this.RegionLevel2Code;
                result.Surface = (decimal)internalResult.Geometry.Area();

                var geoGeolocationPoint = ComputeGeolocationPoint(transformations, internalResult.Geometry);
                result.GeolocationLongitudePoint = geoGeolocationPoint.X;
                result.GeolocationLatitudePoint = geoGeolocationPoint.Y;

                internalResult.Geometry.Transform("EPSG:4326", transformations);
                result.Wkb = Convert.ToBase64String(internalResult.Geometry.ToWKB());
            }

            return result;
        }

        /// <summary>
        /// Dispatches on the connection string's Type key. Only Wfs and Sigpac are handled, and any
        /// other value throws.
        /// </summary>
        Task<IntervalPlotMapResult> LoadPlotMap(ConnectionString cs)
        {
            switch (cs["Type"])
            {
                case "Wfs":
                    return LoadPlotMapWfs(cs);

                case "Sigpac":
                    return LoadPlotMapSigpac(cs);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// A failed open or a download status other than None sets IsWfsServerError and returns
        /// without a geometry.
        /// </summary>
        async Task<IntervalPlotMapResult> LoadPlotMapWfs(ConnectionString cs)
        {
            var result = new IntervalPlotMapResult();

            var client = new WfsClient();
            client.Reset(cs);

            if (!await client.OpenAsync())
            {
                result.IsWfsServerError = true;
                return result;
            }

            using (var transformations = new TransformationCache())
            {
                // The query box extends 0.00001 degrees each side of the position. For example,
                // longitude 2.35 gives 2.34999 to 2.35001, and the box is then reprojected into
                // the server's own SRS.
                const double p = 0.00001;
                var posMin = new Vector2d(-p, -p) + this.PosWgs84;
                var posMax = new Vector2d(+p, +p) + this.PosWgs84;
                var recWgs84 = Rectangle2d.GetBounding(new[] { posMin, posMax });
                var recSrs = transformations.Get("EPSG:4326", client.SrsId).Forward(recWgs84);

                var response = await client.DownloadAsync(recSrs);

                if (response.Status != WebResponseErrors.None)
                {
                    result.IsWfsServerError = true;
                    return result;
                }

                this.SelectPlotMap(
                    result,
                    transformations,
                    response.FeatureCollection.Members);
            }

            return result;
        }

        /// <summary>
        /// Asks the Sigpac client for the first tile index covering a zero-size rectangle at the
        /// position, projected into the client's SRS, with argument 15. A failed download is
        /// reported through the same IsWfsServerError flag as WFS.
        /// </summary>
        async Task<IntervalPlotMapResult> LoadPlotMapSigpac(ConnectionString cs)
        {
            var result = new IntervalPlotMapResult();

            var client = new Client
            {
                SheetName = cs["SheetName"],
            };

            var tileSchema = Client.CreateTileSchema();

            using (var transformations = new TransformationCache())
            {
                var geoWgs84 = transformations.Get("EPSG:4326", client.SrsId).Forward(this.PosWgs84);
                var tileIndex = EnumerableExt.First(tileSchema.GetRange(new Rectangle2d(geoWgs84.X, geoWgs84.Y, 0, 0), 15).GetTileIndexes());
                var response = await client.DownloadAsync(tileIndex);

                if (response.Status != WebResponseErrors.None)
                {
                    result.IsWfsServerError = true;
                    return result;
                }

                SelectPlotMap(
                    result,
                    transformations,
                    response.FeatureCollection);
            }

            return result;
        }

        /// <summary>
        /// Mutates the downloaded features: every geometry is transformed into SrsId, then cleaned.
        /// After that, the first Surface containing the projected position becomes the result with
        /// IsRecoveryMap set. When nothing contains the point, result is left without a geometry.
        /// </summary>
        void SelectPlotMap(IntervalPlotMapResult result, TransformationCache transformations, List<Feature> features)
        {
            var op = new PointIsInsideGeo
            {
                PosGeoSrs = transformations.Get("EPSG:4326", this.SrsId).Forward(this.PosWgs84)
            };

            foreach (var geometry in EnumerableExt.SelectMany(features, item => item.Geometries))
            {
                geometry.Value.Transform(this.SrsId, transformations);
            }

            // Cleanup runs after reprojection, so its snapping tolerance is applied in SrsId
            // units.
            Cleanup(features);

            foreach (var geometry in EnumerableExt.SelectMany(features, item => item.Geometries).Select(item => item.Value))
            {
                if ((geometry is Surface))
                {
                    // The same PointIsInsideGeo instance is reused, and op.Result is read right
                    // after each Accept.
                    geometry.Accept(op);
                    if (op.Result)
                    {
                        result.Geometry = geometry;
                        result.IsRecoveryMap = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Finds a point inside the geometry with InteriorPointFinder and converts it from the
        /// geometry's own SRS to EPSG:4326. X is then longitude and Y is latitude, both as
        /// decimals.
        /// </summary>
        public static PlotGeolocationPoint ComputeGeolocationPoint(TransformationCache transformations, GeometryBase geometry)
        {
            var op = new InteriorPointFinder();
            geometry.Accept(op);
            var temp = transformations.Get(geometry.SrsId, "EPSG:4326").Forward(op.Result);

            var result = new PlotGeolocationPoint
            {
                X = (decimal)temp.X,
                Y = (decimal)temp.Y
            };
            return result;
        }

        /// <summary>
        /// Repairs each polygon or multipolygon independently: it snaps vertices within 0.001,
        /// nodes the edges, then rebuilds the polygon with a positive-negative winding sweep line.
        /// The rebuilt geometry replaces the entry in the feature's list under the same key, and
        /// other geometry types are left untouched.
        /// </summary>
        private static void Cleanup(List<Feature> features)
        {
            var noder = new Noder();
            var snapper = new Snapper()
            {
                Tolerance = 0.001
            };

            var sweepLine = new SweepLineCpg()
            {
                OgcConformant = true,
                WindingRule = WindingRules.PositiveNegative
            };

            var temp = new List<GeometryBase>();
            foreach (var geometries in EnumerableExt.Select(features, item => item.Geometries))
            {
                for (int index = 0, count = geometries.Count; index < count; index++)
                {
                    var geometry = geometries[index].Value;
                    if (geometry.GeometryType == GeometryType.Polygon ||
                        geometry.GeometryType == GeometryType.MultiPolygon)
                    {
                        // A single scratch list is reused, holding just the current geometry, so
                        // the three operators never see more than one geometry at a time.
                        temp.Clear();
                        temp.Add(geometry);

                        snapper.Geometries = temp;
                        snapper.Execute();

                        noder.Geometries = temp;
                        noder.Execute();

                        sweepLine.Geometries = temp;
                        sweepLine.Prepare();
                        // The predicate accepts every piece that the sweep line extracts.
                        geometry = sweepLine.Extract(ts => true);

                        geometries[index] = new KeyValuePair<string, GeometryBase>(geometries[index].Key, geometry);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Internal per-source outcome. Geometry is null when nothing was found or the source failed,
    /// except for the fallback squares built in Execute.
    /// </summary>
    internal class IntervalPlotMapResult
    {
        public GeometryBase Geometry { get; set; }
        public bool IsRecoveryMap { get; set; }
        public bool IsWfsServerError { get; set; }
    }

}
