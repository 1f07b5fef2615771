using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>Filter of the sheet category lookup.</summary>
    public class LookupSheetCategoryFilter : LookupFilterBase<Guid>
    {

    }
}
