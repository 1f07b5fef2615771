using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFertiCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
