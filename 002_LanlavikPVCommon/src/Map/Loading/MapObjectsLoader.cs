using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Config;

namespace Lanlavik.PV.Common.Map.Loading
{
    /// <summary>
    /// Loads the map objects of one sheet of a map category (vector sheets from the streaming service, rasters from their
    /// data source), filtered by <see cref="Filter"/> and limited to <see cref="ZoneToLoad"/> when set; the objects loaded
    /// are in <see cref="MapObjectsResult"/>, the outcome of the call in <see cref="BusinessResult"/>.
    /// </summary>
    public abstract class MapObjectsLoader
    {
        protected MapObjectsLoader(MapCategorySheet sheet)
        {
            MapCategorySheet = sheet;
        }

        /// <summary>The sheet whose objects are loaded.</summary>
        public MapCategorySheet MapCategorySheet { get; }

        /// <summary>The business filter of the objects to load; null loads them all.</summary>
        public FilterBase Filter { get; set; }

        /// <summary>The area to load; null loads the whole sheet.</summary>
        public ZoneToLoad ZoneToLoad { get; set; }

        /// <summary>The objects loaded so far.</summary>
        public List<PVMapObject> MapObjectsResult { get; } = new List<PVMapObject>();

        /// <summary>The outcome of the last load.</summary>
        public BusinessResult BusinessResult { get; protected set; }

        /// <summary>Loads the sheet's objects into <see cref="MapObjectsResult"/>.</summary>
        public abstract void Load();

        /// <summary>Puts <see cref="MapObjectsResult"/> in the order the sheet draws them.</summary>
        public abstract void Sort();

        /// <summary>Forgets the objects and the outcome of the last load.</summary>
        public void Clear()
        {
            MapObjectsResult.Clear();
            BusinessResult = null;
        }
    }
}
