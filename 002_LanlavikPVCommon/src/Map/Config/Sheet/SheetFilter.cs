using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Filter of the sheets.</summary>
    public class SheetFilter : FilterBase
    {
        /// <summary>The sheets the user has no right on are left out.</summary>
        public bool ApplyRights { get; set; }
    }
}
