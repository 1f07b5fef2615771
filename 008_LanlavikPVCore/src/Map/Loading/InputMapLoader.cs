using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Loading
{
    /// <summary>
    /// Loads the map layout for MapKind and brings the engine's sheets in line with it.
    /// </summary>
    public class InputMapLoader
    {
        /// <summary>
        /// The loaded map.
        /// </summary>
        public Common.Map.Map Map { get; private set; } 

        /// <summary>
        /// The map engine to deal with.
        /// </summary>
        public PVMapEngine MapEngine { get; private set; }

        /// <summary>
        /// The business result of the loading map request.
        /// </summary>
        public BusinessResult BusinessResult { get; private set; }

        public Dictionary<Guid, FilterBase> DicSheetFilter { get; private set; }

        /// <summary>
        /// The kind of the desired map
        /// </summary>
        public Common.Map.MapKind MapKind { get; set; }

        public IReadOnlyDictionary<Guid, ObjectBusinessKind> ObjectBusinessKinds { get; set; }

        /// <summary>
        /// Provider for lookups sheets
        /// </summary>
        public LookupSheetDataProvider LookupSheetDataProvider { get; set; }

        /// <summary>
        /// Provider for aspect
        /// </summary>
        public AspectDataProvider AspectDataProvider { get; set; }

        /// <summary>
        /// Provider for images
        /// </summary>
        public ImageDataProvider ImageDataProvider { get; set; }

        public InputMapLoader(PVMapEngine mapEngine)
        {
            MapEngine = mapEngine;
            DicSheetFilter = new Dictionary<Guid, FilterBase>();
        }

        /// <summary>
        /// Reset the loader to get ready for a new load.
        /// </summary>
        public void Reset()
        {
            BusinessResult br;
            // Map may come back null when the service reports violations, in which case Load would
            // fail; check BusinessResult first.
            Map = ServiceModel.ServiceProviderHelper<IMapService>.Instance.LoadMap(MapKind, PVContextManager.CurrentSettingMode, out br);
            BusinessResult = br;

            DicSheetFilter.Clear();
        }

        /// <summary>
        /// Add the sheet to map category
        /// Remove the previous sheet if exists
        /// </summary>
        public void Load()
        {
            // Cleanup sheet ids in engine
            var dico = Map.MapCategories.SelectMany(item => item.MapCategorySheets).ToDictionary(item => item.SheetId);

            // The ids are copied with ToList first, because RemoveSheet changes the collection
            // while it is being looped over.
            foreach (var id in MapEngine.Content.Map.Sheets.Select(item => item.Id).ToList())
            {
                MapCategorySheet sh;

                if (!dico.TryGetValue(id, out sh))
                {
                    MapEngine.RemoveSheet(id);
                }
                else
                {
                    var o = MapEngine.Content.Map.Sheets.Get(id);

                    // A virtual sheet is removed when the existing source was built from a
                    // different category sheet, so that it is rebuilt below with the current
                    // configuration.
                    if (sh.IsVirtualSheet && sh.DataSourceKind != DataSourceKind.ExternalRaster && ((o.VirtualSource as VirtualSheetSource).MapCategorySheet.Id != sh.Id))
                        MapEngine.RemoveSheet(id);
                }
            }

            int order = 0;
            foreach (var sheet in Map.MapCategories.SelectMany(item => item.MapCategorySheets))
            {
                var o = MapEngine.Content.Map.Sheets.Get(sheet.SheetId);

                if (o == null)
                {
                    MapEngine.AddSheet(sheet, DicSheetFilter, LookupSheetDataProvider, AspectDataProvider, ImageDataProvider);
                    MapEngine.UpdateSheetSettings(sheet);
                }

                // Every sheet is moved to its position in the category order, including sheets
                // that were already present, so the engine order follows the layout.
                MapEngine.ToolManager.Sheet.MoveSheet(sheet.SheetId, order);

                ++order;
            }
        }  
    }
}
