using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>What the juridical status lookup loads (the service returns them all; the import asks for some by id).</summary>
    public class LookupJuridicalStatusFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
