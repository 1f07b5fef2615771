/*
 * Produces the single map object of a raster sheet. For external rasters the object is built
 * locally from the sheet's data source; otherwise it is fetched from the map service by sheet id.
 * Sort does nothing, so the result stays as loaded.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.UIMapForm;
using System;

namespace Lanlavik.PV.Core.Map.Loading
{
    public class RasterSheetMapObjectsLoader : Lanlavik.PV.Common.Map.Loading.MapObjectsLoader
    {
        public RasterSheetMapObjectsLoader(MapCategorySheet sheet)
            : base(sheet)
        {

        }

        public override void Load()
        {
            if (MapCategorySheet.DataSourceKind == DataSourceKind.ExternalRaster)
            {
                var raster = UIMapHelper.MakeRaster(MapCategorySheet.DataSourceId, MapCategorySheet.ConnectionString);
                var mo = new PVMapObject();
                mo.Wkb = raster.ToWKB();
                mo.Id = Guid.NewGuid();
                mo.IdAspect = Guid.Empty;
                mo.OwnerId = Guid.Empty;
                mo.GeometryType = GeometryType.Raster;
                mo.SrsId = raster.SrsId;

                // Color sheets get the SentinelDateAspectId aspect and every other raster kind
                // gets none, which overrides the Guid.Empty set above.
                if (MapCategorySheet.SheetBusinessKindKind == SheetBusinessKindKind.Color)
                    mo.IdAspect = UIMapHelper.SentinelDateAspectId;
                else
                    mo.IdAspect = Guid.Empty;

                MapObjectsResult.Add(mo);            
            }
            else
            {
                var br = ServiceModel.ServiceProviderHelper<IMapService>.Instance.LoadRasterMapObject(MapCategorySheet.SheetId);

                // A null Value adds nothing, but the service result is stored either way. The
                // external branch leaves BusinessResult unset.
                if (br.Value != null)
                    MapObjectsResult.Add(br.Value);

                BusinessResult = br;
            }
        }

        public override void Sort()
        {
            // Pas besoin de faire un sort
        }
    }
}
