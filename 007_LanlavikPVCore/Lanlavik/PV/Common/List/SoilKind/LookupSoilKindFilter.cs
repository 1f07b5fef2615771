using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupSoilKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public SoilKindInfoLevel SoilKindInfoLevel { get; set; }

        public string CityId { get; set; }

        public string RegionLevel2Code { get; set; }
    

        /// <summary>The right on the EDI soil kinds (the overseas departments').</summary>
        public Lanlavik.Rights.RightType EDISoilKindRightType { get; set; }
    }
}
