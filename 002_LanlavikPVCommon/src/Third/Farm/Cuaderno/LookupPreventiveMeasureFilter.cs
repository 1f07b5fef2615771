using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>Filter of the preventive measures offered: those already given to the farm are not offered again.</summary>
    public class LookupPreventiveMeasureFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public IEnumerable<short> AlreadyAffectedIds { get; set; }
    }
}
