using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupSoilKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object SoilKindInfoLevel { get; set; }

        public string CityId { get; set; }

        public string RegionLevel2Code { get; set; }

        public object UnitKinds { get; set; }
    }
}
