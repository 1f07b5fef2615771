using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>Filter of the sheet categories.</summary>
    public class SheetCategoryFilter : FilterBase
    {

    }
}
