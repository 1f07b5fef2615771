using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the sheets.</summary>
    public class SheetFilter : FilterBase
    {
    }
}
