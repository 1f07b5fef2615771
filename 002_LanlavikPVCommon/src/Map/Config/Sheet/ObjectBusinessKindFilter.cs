using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the object business kinds.</summary>
    public class ObjectBusinessKindFilter : FilterBase
    {

    }
}
