using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Rootstock
{
    public class LookupRootstockFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object GeometryType { get; set; }

        public int SheetBusinessKindId { get; set; }

        public object PlantedGrapeInfoLevels { get; set; }
    }
}
