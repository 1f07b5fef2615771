using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the links of object business kinds to sheet business kinds.</summary>
    public class ObjectBusinessKindSheetBusKindFilter : FilterBase
    {

    }
}
