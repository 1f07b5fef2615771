using System;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>Filter of the Mileos technician lookup: the technicians asked for, and those already chosen (shown even when
    /// hidden).</summary>
    public class LookupMileosTechnicianFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
