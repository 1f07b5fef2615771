/*
 * Declares the map object operations: adding, loading, updating, transforming and deleting map
 * objects on a sheet. It also covers computing bounding rectangles from object, farm or farm group
 * ids, reading labels and aspects, and managing raster objects. Most members are scoped by a
 * sheetId. The out BusinessResult style and the returned BusinessResult<T> style are both used, so
 * callers must check whichever the member offers.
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
    /// <summary>
    /// Contrat du service MapService
    /// </summary>
    public interface IMapService
    {
        void AddMapObjects(Guid sheetId, List<PVMapObject> mapObjectList, out BusinessResult businessResult);

        /// <summary>
        /// Loads a whole Map chosen by MapKind and PVContextLevel, and UpdateMap writes one back
        /// with a PVContextLevel as well.
        /// </summary>
        Lanlavik.PV.Common.Map.Map LoadMap(MapKind mapKind, PVContextLevel contextLevel, out BusinessResult businessResult);

        void UpdateMap(Lanlavik.PV.Common.Map.Map map, PVContextLevel contextLevel, out BusinessResult businessResult);

        void UpdateMapObject(PVMapObject mapObject, Guid sheetId, out BusinessResult businessResult);

        /// <summary>
        /// Applies the Matrix2Dd m to the objects listed in ids on the given sheet.
        /// </summary>
        BusinessResult Transform(List<Guid> ids, Guid sheetId, Matrix2Dd m);

        /// <summary>
        /// Bounding rectangles can be built from three kinds of ids, and each variant reports
        /// through its own out result.
        /// </summary>
        Rectangle2d GetBoundingFromMapObjectIds(List<Guid> mapObjectIds, out BusinessResult currentBusinessResult);

        Rectangle2d GetBoundingFromFarmIds(List<Guid> farmIds, out BusinessResult businessResult);

        Rectangle2d GetBoundingFromFarmGroupIds(List<Guid> farmGroupIds, out BusinessResult businessResult);

        BusinessResult<PVMapObject> LoadRasterMapObject(Guid sheetId);

        /// <summary>
        /// Loads objects by id within one sheet and needs the SheetBusinessKindKind, while
        /// LoadDicMapObjects takes only ids.
        /// </summary>
        BusinessResult<List<PVMapObject>> LoadMapObjects(List<Guid> mapObjectIds, Guid sheetId, SheetBusinessKindKind sheetKind);

        /// <summary>
        /// Returns the objects in a dictionary keyed by Guid instead of a list.
        /// </summary>
        BusinessResult<Dictionary<Guid, PVMapObject>> LoadDicMapObjects(List<Guid> mapObjectIds);

        void DeleteMapObjects(List<Guid> mapObjectIds, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// Needs the sheet, settings and theme ids together with the SheetBusinessKindKind, and
        /// returns label descriptions keyed by Guid.
        /// </summary>
        Dictionary<Guid, LabelMapDescription> LoadLabels(Guid sheetId, List<Guid> mapObjectIds, Guid mapSheetSettingsId, Guid themeId, SheetBusinessKindKind sheetBusinessKindKind, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// Label positions are written back for one sheet and business kind kind, matching the
        /// scope used by LoadLabels.
        /// </summary>
        BusinessResult UpdateLabelPositions(Guid sheetId, SheetBusinessKindKind sheetBusinessKindKind, List<LabelPosition> labelPositions);

        /// <summary>
        /// Returns a Guid-to-Guid map for the given objects under one theme variable and settings
        /// id.
        /// </summary>
        Dictionary<Guid, Guid> LoadAspects(Guid sheetId, List<Guid> mapObjectIds, SheetBusinessKindKind sheetBusinessKindKind, Guid mapSheetSettingsId, Guid themeVariableId, out Lanlavik.Data.BusinessResult businessResult);

        void CheckRasterMapObject(Guid mapObjectId, Guid sheetId, out BusinessResult businessResult);

        BusinessResult<int> CountRaster(Guid sheetId);

        /// <summary>
        /// The nbToDelete count tells how many rasters to remove from the sheet, a number
        /// CountRaster can report first.
        /// </summary>
        BusinessResult DeleteRaster(Guid sheetId, int nbToDelete);

        /// <summary>
        /// Resolves an object business kind id from the pair of an ObjectKind and a
        /// SheetBusinessKindKind.
        /// </summary>
        BusinessResult<Guid> GetOjectBusinessKindId(ObjectKind objectKind, SheetBusinessKindKind sheetBusinessKindKind);

        BusinessResult DeleteIntraPLotRasterWithTiles(Guid thirdId, Guid themeVariableId);
    }
}
