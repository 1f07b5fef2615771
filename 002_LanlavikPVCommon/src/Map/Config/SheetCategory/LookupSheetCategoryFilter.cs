using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>Filter of the sheet category lookup.</summary>
    public class LookupSheetCategoryFilter : LookupFilterBase<Guid>
    {
        /// <summary>Categories not offered (those already chosen).</summary>
        public List<Guid> SheetCategorieIds { get; set; } = new List<Guid>();

    }
}
