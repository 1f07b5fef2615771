using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the sheets.</summary>
    public class SheetFilter : FilterBase
    {
        /// <summary>True when only what the user's rights let him see is loaded (the filter's own flag; FilterBase's is nullable).</summary>
        public new bool ApplyRights { get; set; }
    }
}
