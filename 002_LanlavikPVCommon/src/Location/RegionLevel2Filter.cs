using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Location
{
    /// <summary>Filter of the level 2 regions: by codes (IdsToLoad, the collection loading levels), by country
    /// (ByCountryCodeISO), by level 1 regions, or the regions of the farms of some companies.</summary>
    public class RegionLevel2Filter : LookupFilterBase<string>
    {
        public string CountryCodeISO { get; set; }

        public List<string> RegionsLevel1Codes { get; set; }

        public HashSet<Guid> CompanyIds { get; set; }
    }
}
