/*
 * Loads the objects of a vector sheet by streaming them from the map streaming service, filtered
 * by the loader's Filter and optional ZoneToLoad, then orders them with the comparer chosen by
 * MapObjectsLoaderFactory. Load must run before Sort, since Sort only reorders MapObjectsResult.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Loading;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Loading
{
    public class VectorSheetMapObjectsLoader : MapObjectsLoader
    {
        /// <summary>
        /// A null comparer makes Sort keep the streamed order.
        /// </summary>
        private readonly IComparer<PVMapObject> _comparer;

        public VectorSheetMapObjectsLoader(MapCategorySheet sheet, IComparer<PVMapObject> comparer)
            : base(sheet)
        {
            _comparer = comparer;
        }

        public override void Load()
        {
            var parameters = new RequestDataMapParameters
            {
                Filter = Filter,
                SheetId = MapCategorySheet.SheetId,
                ZoneToLoad = ZoneToLoad,
                MapSheetSettingsId = MapCategorySheet.MapSheetSettings.Id,
                ThemeId = MapCategorySheet.MapSheetSettings.ThemeVariableId,
                SheetBusinessKindKind = MapCategorySheet.SheetBusinessKindKind
            };

            // The configuration change happens only when a zone is given, and before the service
            // call.
            if (ZoneToLoad != null)
                ServiceModel.ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();

            // Deserialization reads rdm.Stream, so it has to finish inside this using block,
            // before the response is disposed.
            using (var rdm = ServiceModel.ServiceProviderHelper<IMapStreamingService>.Instance.LoadMapObjects(parameters))
            {
                DeserializeStreamData(rdm);
            }
        }

        public override void Sort()
        {
            if (_comparer == null)
                return;

            MapObjectsResult.Sort(_comparer);
        }

        /// <summary>
        /// A null response leaves BusinessResult as it was. A result with violations or no data is
        /// recorded but adds no objects. Otherwise objects are read one by one until the serializer
        /// returns null.
        /// </summary>
        private void DeserializeStreamData(ResponseDataMap rdm)
        {
            if (rdm == null)
                return;

            BusinessResult = rdm.Br;

            if (BusinessResult.HasViolations())
                return;

            if (!rdm.HasData)
                return;

            var serializer = new PVMapObjectSerializer();

            PVMapObject pvmo;
            while ((pvmo = serializer.Deserialize(rdm.Stream)) != null)
            {
                MapObjectsResult.Add(pvmo);
            }
        }
    }
}
