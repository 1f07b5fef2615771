using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Filter of the reference points.</summary>
    public class ReferencePointFilter : FilterBase
    {
    }
}
