using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>Rules on the sheets placed in the categories of a map's configuration shared by the server and the client.</summary>
    public class MapCategorySheetRule
    {
        /// <summary>The values of a sheet newly placed in a category: a new id and the order given (after the category's last sheet).</summary>
        public void InitializeDefaultValues(MapCategorySheet mapCategorySheet, int order, BusinessResult businessResult)
        {
            if (mapCategorySheet == null)
                throw new ArgumentNullException(nameof(mapCategorySheet));

            mapCategorySheet.Id = Guid.NewGuid();
            mapCategorySheet.Order = order;
        }
    }
}
