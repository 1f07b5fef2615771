/*
 * Declares adding, loading, updating and deleting by id of sheet categories, all reporting through
 * an out BusinessResult. Loading takes no filter argument.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service InputSheetCategoryService
    /// </summary>
    public interface IInputSheetCategoryService
    {
        void AddSheetCategory(SheetCategory sheetCategory, out BusinessResult businessResult);

        SheetCategoryCollection LoadSheetCategories(out BusinessResult businessResult);

        void UpdateSheetCategory(SheetCategory sheetCategory, out BusinessResult businessResult);

        void DeleteSheetCategories(List<Guid> sheetCategoryIds, out BusinessResult businessResult);
    }
}
