/*
 * Declares read-only loaders for the lookup lists tied to maps, from sheets and their categories
 * to themes and cultural practices. Two result styles sit side by side. Some members return a
 * lookup collection and report through an out BusinessResult. Others wrap the collection in a
 * BusinessResult<T>, so callers must check whichever form the member offers.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.Config.SheetCategory;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Core.Map.Config.SheetDataSource;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Contrat du service LoadMapService
    /// </summary>
    public interface ILoadMapService
    {
        /// <summary>
        /// Takes no filter argument and returns the collection with an out result.
        /// </summary>
        LookupSheetBusinessKindCollection LoadSheetBusinessKinds(out BusinessResult businessResult);

        /// <summary>
        /// Returns a plain List wrapped in the result instead of a dedicated lookup collection
        /// type.
        /// </summary>
        BusinessResult<List<LookupSpreadingUnit>> LoadSpreadingUnits(LookupSpreadingUnitFilter filter);

        LookupSheetCategoryCollection LoadSheetCategories(LookupSheetCategoryFilter lookupSheetCategoryFilter, out BusinessResult businessResult);

        LookupSheetCollection LoadSheets(LookupSheetFilter lookupSheetFilter, out BusinessResult businessResult);

        /// <summary>
        /// Its out result is named br but plays the same role as businessResult in the sibling
        /// loaders.
        /// </summary>
        LookupSheetDataSourceCollection LoadSheetDataSources(LookupSheetDataSourceFilter filter, out BusinessResult br);

        LookupSrsCollection LoadSrs(LookupSrsFilter lookupSrsFilter, out BusinessResult businessResult);

        /// <summary>
        /// Like LoadSheetBusinessKinds, takes no filter argument.
        /// </summary>
        LookupThemeCollection LoadThemes(out BusinessResult businessResult);

        /// <summary>
        /// This loader and the two after it take their own lookup filter and return the collection
        /// inside a BusinessResult&lt;T&gt;.
        /// </summary>
        BusinessResult<LookupObjectBusinessKindCollection> LoadObjectBusinessKinds(LookupObjectBusinessKindFilter filter);

        BusinessResult<LookupSheetRightLinkLevelCollection> LoadSheetRightLinkLevel(LookupSheetRightLinkLevelFilter filter);

        BusinessResult<LookupCulturalPracticeCollection> LoadCulturalPractices(LookupCulturalPracticeFilter filter);
    }
}
