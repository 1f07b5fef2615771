/*
 * Acts as a facade over the map data-access services for maps, map objects, labels, aspects and
 * raster tiles. Most methods create a fresh BusinessResult, often open a DataAccessSession bound
 * to it, and pass the session connection to a DAL call. They call session.Complete only when the
 * result reports success. Calls that target a sheet first resolve its MapObjectTables and pass it
 * into the later DAL call. Bounding-box requests for farms and farm groups go to their cities and
 * widen step by step: city map objects, level-2 regions, level-1 regions, countries, and finally
 * the countries lookup with an empty code list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map
{
    using Map = Lanlavik.PV.Common.Map.Map;

    /// <summary>
    /// Keeps no fields, so every call builds its own result and DAL objects and shares no state
    /// with other calls.
    /// </summary>
    public class MapService : ServiceBase, IMapService
    {

        #region MapObject
        /// <summary>
        /// add geometries
        /// </summary>
        /// <param name="sheetId"></param>
        /// <param name="mapObjectList"></param>
        /// <param name="businessResult"></param>
        public void AddMapObjects(Guid sheetId, List<PVMapObject> mapObjectList, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheetId, "sheetId");
            ParameterHelper.CheckNullParameter(mapObjectList, "mapObjectList");
            businessResult = new BusinessResult();
            // No DataAccessSession is opened here; the DAL call receives only the result object,
            // so any connection or transaction handling is up to MapObjectDalService.
            MapObjectDalService mapObjectDalService = new MapObjectDalService();
            mapObjectDalService.AddMapObjects(sheetId, mapObjectList, businessResult);
        }
        #endregion
        #region Map
        public Map LoadMap(MapKind mapKind, PVContextLevel contextLevel, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapKind, "mapKind");
            businessResult = new BusinessResult();
            // The session wraps businessResult, and session.Complete below runs only on success,
            // so a failed load is disposed without being completed.
            using (DataAccessSession<SqlDataExceptionHandler<Map>> session = new DataAccessSession<SqlDataExceptionHandler<Map>>(businessResult))
            {
                // Stays Guid.Empty for every context level other than Third, and that empty id is
                // what MapDalService.LoadMap receives in that case.
                Guid currentThirdId = Guid.Empty;
                if (contextLevel == PVContextLevel.Third)
                {
                    currentThirdId = PVContextService.GetCurrentThird(session.Connection as Lanlavik.Progiciel.Data.Connect, businessResult);
                    // At Third level, a violation or the lack of a current third returns an empty
                    // Map right away, and the session is disposed without Complete.
                    if (businessResult.HasViolations() || currentThirdId == Guid.Empty)
                        return new Map();
                }
                MapDalService mapDalService = new MapDalService();
                Map result = mapDalService.LoadMap(mapKind, currentThirdId, true, session.Connection, businessResult);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
                return result;
            }
        }
        public void UpdateMap(Map map, PVContextLevel contextLevel, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<Map>> session = new DataAccessSession<SqlDataExceptionHandler<Map>>(businessResult))
            {
                MapDalService mapDalService = new MapDalService();
                Lanlavik.Rights.FunctionManager functionManager = mapDalService.GetFunctionManager(session.Connection as Lanlavik.Progiciel.Data.Connect, businessResult);
                // Always true when the level is not Third; at Third level it is true only when
                // function "28" of the function manager has RightType.Writing, so a Reading right
                // there gives false.
                bool hasLevelRights = (contextLevel == PVContextLevel.Third && functionManager.GetFunction("28").RightType == Lanlavik.Rights.RightType.Writing) || contextLevel != PVContextLevel.Third;
                // Uses null rather than Guid.Empty for non-Third levels; this nullable id and the
                // rights flag are both handed to the DAL update.
                Guid? currentThirdId = contextLevel == PVContextLevel.Third ? PVContextService.GetCurrentThird(session.Connection as Lanlavik.Progiciel.Data.Connect, businessResult) : null;
                mapDalService.UpdateMap(map, currentThirdId, hasLevelRights, session.Connection, businessResult);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
        public void UpdateMapObject(PVMapObject mapObject, Guid sheetId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapObject, "mapObject");
            businessResult = new Lanlavik.Data.BusinessResult();
            MapObjectDalService MapObjectDalService = new MapObjectDalService();
            // Runs without a session; the DAL method gets only the object, the sheet id, a false
            // flag and the result.
            MapObjectDalService.UpdateMapObject(mapObject, sheetId, false, businessResult);
        }

        public BusinessResult Transform(List<Guid> ids, Guid sheetId, Matrix2Dd m)
        {
            BusinessResult resultL = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerMapObject> session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(resultL))
            {
                // Order matters: the sheet's business kind is read first because GetMapObjectTable
                // needs it to choose the table, and that table is then passed into Transform.
                var sheetBusinessKindKind = Config.Sheet.SheetDalService.GetSheetBusinessKindKind(sheetId, session.Connection as Lanlavik.Progiciel.Data.Connect, resultL);
                var mapObjectTable = MapObjectDalService.GetMapObjectTable(session.Connection, resultL, sheetId, sheetBusinessKindKind);
                MapObjectDalService _mapObjectDalService = new();
                // Applies matrix m to the listed ids on that sheet through the same session
                // connection, so the transform and the table lookup share one session.
                _mapObjectDalService.Transform(ids, sheetId, m, session.Connection as Lanlavik.Progiciel.Data.Connect, resultL, mapObjectTable);
                if (resultL.IsSuccess)
                {
                    session.Complete();
                }
            }
            return resultL;
        }

        public Rectangle2d GetBoundingFromMapObjectIds(List<Guid> mapObjectIds, out BusinessResult currentBusinessResult)
        {
            ParameterHelper.CheckNullParameter(mapObjectIds, "mapObjectIds");
            currentBusinessResult = new BusinessResult();
            // Goes straight to the static DAL helper with no session; an empty id list is passed
            // on unchanged.
            return MapObjectDalService.GetBoundingFromMapObjectIds(mapObjectIds, currentBusinessResult);
        }
        public Rectangle2d GetBoundingFromFarmIds(List<Guid> farmIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            businessResult = new BusinessResult();
            // An empty farm list skips the city lookup and falls through to the countries fallback
            // below.
            if (farmIds.Count > 0)
            {
                List<Guid> cityIds = new FarmDalService().LoadCityFarms(farmIds, businessResult);
                Rectangle2d res = GetBoundingFromCity(cityIds, businessResult);
                // GetBoundingFromCity returns new Rectangle2d() when it finds nothing, so a result
                // whose perimeter is not positive counts as not found and leads to the fallback.
                if (res.Perimeter() > 0)
                    return res;
            }

            // Fallback bounding: map object ids from LoadCountriesMapObjectId called with an empty
            // code list, sharing the same businessResult.
            return MapObjectDalService.GetBoundingFromMapObjectIds(
                new LoadLocationService().LoadCountriesMapObjectId(new List<string>(), businessResult), businessResult);

        }
        public Rectangle2d GetBoundingFromFarmGroupIds(List<Guid> farmGroupIds, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(farmGroupIds, "farmGroupIds");
            businessResult = new BusinessResult();
            // Same flow as GetBoundingFromFarmIds, except the cities come from the farm groups.
            if (farmGroupIds.Count > 0)
            {
                List<Guid> cityIds = new FarmDalService().LoadCityFarmGroups(farmGroupIds, businessResult);
                Rectangle2d res = GetBoundingFromCity(cityIds, businessResult);
                if (res.Perimeter() > 0)
                    return res;
            }
            return MapObjectDalService.GetBoundingFromMapObjectIds(
                new LoadLocationService().LoadCountriesMapObjectId(new List<string>(), businessResult), businessResult);
        }

        /// <summary>
        /// Tries progressively coarser areas for the given cities and returns the bounding of the
        /// first level that yields any map object ids: the cities' own map objects, then level-2
        /// regions, then level-1 regions, then countries. When every level is empty, or cityIds is
        /// null or empty, it returns a default Rectangle2d, which the callers treat as not found.
        /// </summary>
        private static Rectangle2d GetBoundingFromCity(List<Guid> cityIds, BusinessResult businessResult)
        {
            if (cityIds != null && cityIds.Count > 0)
            {
                // First choice: map objects attached directly to the cities; if any exist, the
                // region and country lookups are skipped.
                List<Guid> mapCities = new CityPVDalService().LoadCityMapObjectIds(cityIds, businessResult);
                if (mapCities != null && mapCities.Count > 0)
                    return MapObjectDalService.GetBoundingFromMapObjectIds(mapCities, businessResult);

                // recherche les pays des cities
                CityPVCollection cityCollection =
                    new CityPVCollection(CityPVDalService.LoadNoSync(
                        new CityPVFilter() { Ids = new HashSet<Guid>(cityIds), LoadFromReferential = false, RespectThreshold = false }, null, businessResult));
                // The cities are loaded by id with LoadFromReferential and RespectThreshold both
                // false, so that country and region codes can be read from each CityPV.
                if (cityCollection != null && cityCollection.Count > 0)
                {
                    // recherche les mapobject de type RegionLevel2
                    Dictionary<string, List<string>> dicRegions = new();
                    // Groups distinct RegionLevel2LocationCode values by CountryCode; for example
                    // cities (FR, A), (FR, B), (FR, A), (DE, C) give {FR: [A, B], DE: [C]}.
                    foreach (CityPV cityPV in cityCollection)
                    {
                        if (dicRegions.TryGetValue(cityPV.CountryCode, out List<string> codes))
                        {
                            if (!codes.Contains(cityPV.RegionLevel2LocationCode))
                            {
                                codes.Add(cityPV.RegionLevel2LocationCode);
                                // The list has already been changed in place, so removing and
                                // re-adding the key maps it again to the same list instance.
                                dicRegions.Remove(cityPV.CountryCode);
                                dicRegions.Add(cityPV.CountryCode, codes);
                            }
                        }
                        else
                        {
                            codes = new List<string>();
                            codes.Add(cityPV.RegionLevel2LocationCode);
                            dicRegions.Add(cityPV.CountryCode, codes);
                        }
                    }
                    mapCities = new List<Guid>();
                    if (dicRegions.Count > 0)
                    {
                        foreach (string countryCode in dicRegions.Keys)
                        {
                            // Always succeeds, since the key comes from the dictionary's own Keys.
                            if (dicRegions.TryGetValue(countryCode, out List<string> codes))
                            {
                                // Each country gets its own result, which is merged into
                                // businessResult afterwards, so violations from every country are
                                // kept and one failing country does not stop the loop.
                                BusinessResult br = new BusinessResult();
                                List<Guid> mapRegions = (new LoadLocationService()).LoadRegionsLevel2MapObjectIds(codes, countryCode, br);
                                if (mapRegions != null && mapRegions.Count > 0)
                                    mapCities.AddRange(mapRegions);
                                businessResult.Merge(br);
                            }
                        }
                    }

                    // Level-2 regions are only used if at least one map object id was found across
                    // all countries.
                    if (mapCities != null && mapCities.Count > 0)
                        return MapObjectDalService.GetBoundingFromMapObjectIds(mapCities, businessResult);

                    {  // recherche les mapobject de type RegionLevel1
                        // Same grouping as above, but on RegionLevel1LocationCode, reached only
                        // when no level-2 region map object was found.
                        Dictionary<string, List<string>> dicRegions1 = new();
                        foreach (CityPV cityPV in cityCollection)
                        {
                            if (dicRegions1.TryGetValue(cityPV.CountryCode, out List<string> codes))
                            {
                                if (!codes.Contains(cityPV.RegionLevel1LocationCode))
                                {
                                    codes.Add(cityPV.RegionLevel1LocationCode);
                                    dicRegions1.Remove(cityPV.CountryCode);
                                    dicRegions1.Add(cityPV.CountryCode, codes);
                                }
                            }
                            else
                            {
                                codes = new List<string>();
                                codes.Add(cityPV.RegionLevel1LocationCode);
                                dicRegions1.Add(cityPV.CountryCode, codes);
                            }
                        }
                        mapCities = new List<Guid>();
                        if (dicRegions1.Count > 0)
                        {
                            foreach (string countryCode in dicRegions1.Keys)
                            {
                                if (dicRegions1.TryGetValue(countryCode, out List<string> codes))
                                {
                                    BusinessResult br = new BusinessResult();
                                    // Per country, the level-1 codes are turned into map object
                                    // ids, and they add up across countries in mapCities.
                                    List<Guid> mapRegions = (new LoadLocationService()).LoadRegionsLevel1MapObjectIds(codes, countryCode, br);
                                    if (mapRegions != null && mapRegions.Count > 0)
                                        mapCities.AddRange(mapRegions);
                                    businessResult.Merge(br);
                                }
                            }
                        }
                        if (mapCities != null && mapCities.Count > 0)
                            return MapObjectDalService.GetBoundingFromMapObjectIds(mapCities, businessResult);

                        // pas de mapobject de type region
                        {
                            // Collects each distinct CountryCode once, in order of first
                            // appearance, for the final country-level lookup.
                            List<string> countryCodes = new List<string>();
                            foreach (CityPV cityPV in cityCollection)
                            {
                                if (!countryCodes.Contains(cityPV.CountryCode))
                                {
                                    countryCodes.Add(cityPV.CountryCode);
                                }
                            }
                            // Unlike the region steps, this call writes straight into
                            // businessResult, with no per-country result.
                            mapCities = (new LoadLocationService()).LoadCountriesMapObjectId(countryCodes, businessResult);
                            if (mapCities != null && mapCities.Count > 0)
                                return MapObjectDalService.GetBoundingFromMapObjectIds(mapCities, businessResult);
                        }
                    }
                }
            }

            // Reached when cityIds is null or empty, or when no level produced map object ids.
            return new Rectangle2d(); //return default
        }

        public BusinessResult<PVMapObject> LoadRasterMapObject(Guid sheetId)
        {
            BusinessResult<PVMapObject> businessResult = new BusinessResult<PVMapObject>();
            // The geo-database check is made with no business kind, and its Value is later passed
            // to the raster load.
            BusinessResult<bool> geoDbResult = RasterDalService.ExistGeoDataBase(null);  //no business kind specified on a rasterization sheet
            if (geoDbResult.IsSuccess)
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
                {
                    // The DAL returns a new result object, which replaces the one created above.
                    businessResult = MapObjectDalService.LoadRasterMapObject(sheetId, session.Connection, geoDbResult.Value);
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            // Merged in both branches, so when the geo-database check fails the caller still gets
            // its violations, with no raster object loaded.
            businessResult.Merge(geoDbResult);
            return businessResult;
        }

        public BusinessResult<List<PVMapObject>> LoadMapObjects(List<Guid> mapObjectIds, Guid sheetId, SheetBusinessKindKind sheetKind)
        {
            BusinessResult<List<PVMapObject>> businessResult = new();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The table is resolved within the session and with the given sheetKind before the
                // load, which reads from that table.
                MapObjectTables mapObjectTable = MapObjectDalService.GetMapObjectTable(session.Connection, businessResult, sheetId, sheetKind);
                businessResult.Value = MapObjectDalService.LoadMapObjects(mapObjectIds, sheetId, businessResult, mapObjectTable);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        public BusinessResult<Dictionary<Guid, PVMapObject>> LoadDicMapObjects(List<Guid> mapObjectIds)
        {
            BusinessResult<Dictionary<Guid, PVMapObject>> businessResult = new();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Called with Guid.Empty and no table argument; ToDictionary keys by Id and throws
                // if the returned list has two objects with the same Id.
                businessResult.Value = MapObjectDalService.LoadMapObjects(mapObjectIds, Guid.Empty, businessResult)
                    .ToDictionary(item => item.Id);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
        public void DeleteMapObjects(List<Guid> mapObjectIds, out Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapObjectIds, "mapObjectIds");
            businessResult = new Lanlavik.Data.BusinessResult();
            // The local variable has the same name as its type, so inside this method
            // MapObjectDalService refers to the instance.
            MapObjectDalService MapObjectDalService = new MapObjectDalService();
            MapObjectDalService.DeleteMapObjects(mapObjectIds, businessResult);
        }
        #endregion
        #region Representation
        public Dictionary<Guid, LabelMapDescription> LoadLabels(Guid sheetId, List<Guid> mapObjectIds, Guid mapSheetSettingsId,
                                                       Guid themeId, SheetBusinessKindKind sheetBusinessKindKind, out Lanlavik.Data.BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // A null connection is passed and no session is opened, so label loading is not
            // wrapped in a session here.
            MapObjectTables mapObjectTable = MapObjectDalService.GetMapObjectTable(null, businessResult, sheetId, sheetBusinessKindKind);
            // Returns labels keyed by map object id, read from the table resolved just above for
            // this sheet and kind.
            return LabelDalService.LoadLabels(mapObjectIds, mapSheetSettingsId, themeId, sheetBusinessKindKind, businessResult, mapObjectTable);
        }

        /// <summary>
        /// Save label positions in database.
        /// </summary>
        /// <param name="labelPositions">Label positions</param>
        /// <param name="sheetId"></param>
        /// <param name="sheetBusinessKindKind"></param>
        public BusinessResult UpdateLabelPositions(Guid sheetId, SheetBusinessKindKind sheetBusinessKindKind, List<LabelPosition> labelPositions)
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The table lookup and the position update share one session connection, and
                // Complete covers both only when the result is successful.
                MapObjectTables mapObjectTable = MapObjectDalService.GetMapObjectTable(session.Connection, businessResult, sheetId, sheetBusinessKindKind);
                LabelDalService.UpdateLabelsPosition(mapObjectTable, labelPositions, session.Connection, businessResult);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
        public Dictionary<Guid, Guid> LoadAspects(Guid sheetId, List<Guid> mapObjectIds, SheetBusinessKindKind sheetBusinessKindKind,
            Guid mapSheetSettingsId, Guid themeVariableId, out Lanlavik.Data.BusinessResult businessResult)
        {
            businessResult = new Lanlavik.Data.BusinessResult();
            // As in LoadLabels, the table is resolved with a null connection before the aspect
            // query.
            MapObjectTables mapObjectTable = MapObjectDalService.GetMapObjectTable(null, businessResult, sheetId, sheetBusinessKindKind);
            AspectDalService aspectDalService = new AspectDalService();
            // Returns a map from map object id to aspect id for the given sheet settings and theme
            // variable.
            return aspectDalService.GetAspectIds(mapObjectIds, sheetBusinessKindKind, mapSheetSettingsId,
                                                 themeVariableId, businessResult, mapObjectTable);
        }
        #endregion
        #region Raster
        public void CheckRasterMapObject(Guid mapObjectId, Guid sheetId, out BusinessResult businessResult)
        {
            businessResult = new Lanlavik.Data.BusinessResult();
            // Since the DAL method assigns the out parameter, the result created on the line above
            // is replaced and never used.
            RasterDalService.CheckRasterMapObject(mapObjectId, sheetId, out businessResult);
        }
        public BusinessResult<int> CountRaster(Guid sheetId)
        {
            BusinessResult<int> businessResult = new BusinessResult<int>();
            // Starts at 0, so when no geo database is found the caller receives 0 with an
            // otherwise empty result.
            businessResult.Value = 0;
            //no business kind specified here, we consider that rasterizaiton sheet is only ETCH or BGL

            if (RasterDalService.ExistGeoDataBase(null).Value)
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
                {
                    // The DAL's count result replaces the initial object, and its Value becomes
                    // the returned count.
                    businessResult = RasterDalService.Count(sheetId, session.Connection as Lanlavik.Progiciel.Data.Connect);
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return businessResult;
        }
        public BusinessResult DeleteRaster(Guid sheetId, int nbToDelete)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // The DAL result, which holds the outcome of deleting up to nbToDelete tiles for
                // the sheet, replaces the initial result.
                businessResult = RasterDalService.DeleteRasterTiles(sheetId, nbToDelete, session.Connection as Lanlavik.Progiciel.Data.Connect);
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
        public BusinessResult<Guid> GetOjectBusinessKindId(ObjectKind objectKind, SheetBusinessKindKind sheetBusinessKindKind)
        {
            BusinessResult<Guid> businessResultG = new BusinessResult<Guid>();
            BusinessResult businessResult = new BusinessResult();
            // The id lookup uses a null connection and a plain BusinessResult, whose violations
            // are then merged into the generic result that carries the id.
            businessResultG.Value = MapObjectDalService.GetObjectBusinessKindId(objectKind, sheetBusinessKindKind, null, businessResult);
            businessResultG.Merge(businessResult);
            return businessResultG;
        }
        public BusinessResult DeleteIntraPLotRasterWithTiles(Guid thirdId, Guid themeVariableId)
        {
            BusinessResult businessResult = new BusinessResult();
            // The DAL call fills businessResult directly, with a null final argument and no
            // session opened here.
            IntraPlotRasterDalService.DeleteRasterWithTilesFromThirdIdandThemeVariableId(thirdId, themeVariableId, businessResult, null);
            return businessResult;
        }
        #endregion
    }
}
