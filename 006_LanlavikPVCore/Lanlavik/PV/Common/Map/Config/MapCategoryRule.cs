using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>Rules on the categories of a map's configuration shared by the server and the client.</summary>
    public class MapCategoryRule
    {
        /// <summary>
        /// The values of a new category of the map: a new id, the order given (after the map's last category) and no
        /// sheet yet.
        /// </summary>
        public void InitializeDefaultValues(MapCategory mapCategory, int order, BusinessResult businessResult)
        {
            if (mapCategory == null)
                throw new ArgumentNullException(nameof(mapCategory));

            mapCategory.Id = Guid.NewGuid();
            mapCategory.Order = order;
            if (mapCategory.MapCategorySheets == null)
                mapCategory.MapCategorySheets = new MapCategorySheetCollection();
        }
    }
}
