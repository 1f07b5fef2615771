using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the sheet business kinds.</summary>
    public class SheetBusinessKindFilter : FilterBase
    {

        public SheetBusinessKindInfoLevels SheetBusinessKindInfoLevel { get; set; }
    }
}
