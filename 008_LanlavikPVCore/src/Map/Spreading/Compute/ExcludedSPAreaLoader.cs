/*
 * Loads the excluded spreading areas of the chosen farms page by page through the progress
 * pattern. Each MoveNext call fetches one page, attaches a map object to each area and appends
 * them to Areas. The first call also counts matches so that Position can report progress. Geometry
 * comes from Sheet when it is set and has the object, otherwise from one batched map-service
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.ServiceModel;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    public class ExcludedSPAreaLoader : Progressable
    {
        
        public List<ExcludedSPAreaMapObject> Areas { get; private set; }

        public List<Guid> FarmIds { get; set; }

        public SheetRef Sheet { get; set; }

        public ExcludedSPAreaLoader()
        {
            Areas = new List<ExcludedSPAreaMapObject>();
        }


        private ExcludedSPAreaFilter _filter;

        private int _expectedCount;
        public override bool MoveNext()
        {
            if (_filter == null)
            {
                _filter = MakeFilter();
                _filter.RespectThreshold = false;
                // The count runs with RespectThreshold off, and the flag is switched on for the
                // page loads below; a zero count ends at once with Position 1.
                var br = ServiceProviderHelper<IInputExcludedSPAreaService>.Instance.Count(_filter);
                _expectedCount = br.Value;

                if (_expectedCount == 0)
                {
                    Position = 1.0;
                    return false;
                }
            }
            _filter.RespectThreshold = true;
            var br1 = ServiceProviderHelper<IInputExcludedSPAreaService>.Instance.Load(_filter);
            // An empty page ends loading.
            if (br1.Value.Count == 0)
            {
                Position = 1.0;
                return false;
            }

            var list = new List<ExcludedSPAreaMapObject>(br1.Value.Count);
            foreach (var rur in br1.Value)
            {
                var geom = Sheet != null ? Sheet.Get(rur.MapObjectId) : null; //get geometry from sheetref directly
                list.Add(new ExcludedSPAreaMapObject(rur, geom != null ? MapToolHelper.MakePVMapObject(geom) : null));
            }

            // Areas not found in the sheet are gathered so that their map objects come from one
            // service call rather than one call per area.
            var mapObjectIds = list.Where(item => item.MapObject == null).Select(item => item.ExcludedSPArea.MapObjectId).ToList();

            if (mapObjectIds.Count != 0)
            {
                var gettingMapObjectsBr = ServiceProviderHelper<IMapService>.Instance.LoadDicMapObjects(mapObjectIds);

                foreach (var relevantItem in list.Where(item => item.MapObject == null))
                {
                    PVMapObject mapObject;
                    // TryGetValue leaves mapObject null when the id is missing, so such areas keep
                    // a null MapObject.
                    gettingMapObjectsBr.Value.TryGetValue(relevantItem.ExcludedSPArea.MapObjectId, out mapObject);
                    relevantItem.MapObject = mapObject;
                }
            }
            
            Areas.AddRange(list);

            //try to delegate paging to next loading :
            _filter.LastLoadedId = Areas[Areas.Count - 1].ExcludedSPArea.Id;
            // Clamped at 1 in case more rows arrive than were counted; for example, 100 of 250
            // loaded gives 0.4.
            Position = (double)Math.Min(1, (float)(Areas.Count) / (float)_expectedCount);
            return true;
        }

        private ExcludedSPAreaFilter MakeFilter()
        {
            ExcludedSPAreaFilter filter = new ExcludedSPAreaFilter();
            filter.DefaultFilterSettings = new DefaultFilterSettings();
            filter.DefaultFilterSettings.FarmGroupIds = null;
            filter.DefaultFilterSettings.FarmIds = FarmIds;
            filter.RespectThreshold = false;
            filter.LastLoadedId = (Guid.Empty);
            filter.UnitConversionMode = UnitConversionMode.ConvertVisibleCulture;
            return filter;
        }
    }
}
