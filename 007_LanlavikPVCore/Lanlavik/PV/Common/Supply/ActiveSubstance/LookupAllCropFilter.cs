using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class LookupAllCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
