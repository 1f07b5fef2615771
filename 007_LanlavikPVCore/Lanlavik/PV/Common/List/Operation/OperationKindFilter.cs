using Lanlavik.PV.Common.Action.Support;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Filter of the operation kinds: the support kinds whose operation kinds are left out.</summary>
    public class OperationKindFilter : FilterBase
    {
        public SupportKinds ExcludedSupportKinds { get; set; }
    }
}
