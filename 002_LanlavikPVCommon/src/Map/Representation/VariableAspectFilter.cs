using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Filter of the variable aspects.</summary>
    public class VariableAspectFilter : FilterBase
    {
    }
}
