using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.Map
{
    public partial class PVMapEngine
    {
        /// <summary>
        /// Adds a sheet of the map's layout (a category sheet) to the map. A virtual sheet gets the source it draws its
        /// objects from as the map moves: the features of a WFS service, or the parcels of a SIGPAC service (a connection
        /// string naming a SheetName), for an external source; else the product's map objects, loaded zone by zone with
        /// the sheet's filter (<paramref name="filters"/>, by sheet id, read each time the sheet opens). The object kinds of
        /// the sheet are those of its business kind, as <paramref name="sheets"/> gives it.
        /// </summary>
        public SheetRef AddSheet(MapCategorySheet sheet, IReadOnlyDictionary<Guid, FilterBase> filters, ILookupSheetProvider sheets, IAspectProvider aspects, IImageProvider images)
        {
            SheetRef sheetRef = AddSheet(sheet.SheetId);
            if (!sheet.IsVirtualSheet)
                return sheetRef;

            sheets.TryGetValue(sheet.SheetId, out LookupSheet lookupSheet);
            List<ObjectBusinessKind> objectBusinessKinds = lookupSheet?.SheetBusinessKind?.ObjectBusinessKinds?.ToList() ?? new List<ObjectBusinessKind>();

            if (sheet.DataSourceKind == DataSourceKind.ExternalRaster)
            {
                if (string.IsNullOrEmpty(sheet.ConnectionString))
                    return sheetRef;
                ConnectionString connectionString = new ConnectionString(sheet.ConnectionString);
                if (sheet.UserDataSourceFormat == DataSourceFormat.Wfs)
                    sheetRef.VirtualSource = new WfsSheetSource(this, aspects, images, objectBusinessKinds, connectionString);
                else if (connectionString.TryGetValue("SheetName") != null)
                    sheetRef.VirtualSource = new SigpacSheetSource(this, aspects, images, objectBusinessKinds, connectionString);
                return sheetRef;
            }

            Dictionary<Guid, ObjectBusinessKind> objectBusinessKindsById = new Dictionary<Guid, ObjectBusinessKind>();
            foreach (ObjectBusinessKind objectBusinessKind in objectBusinessKinds)
                objectBusinessKindsById[objectBusinessKind.Id] = objectBusinessKind;
            MapObjectsLoader loader = MapObjectsLoaderFactory.CreateMapObjectsLoader(sheet, objectBusinessKindsById);
            sheetRef.VirtualSource = new VirtualSheetSource(this, loader, filters, aspects, images);
            return sheetRef;
        }
    }
}
