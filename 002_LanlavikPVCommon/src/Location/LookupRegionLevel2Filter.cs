using System.Collections.Generic;

namespace Lanlavik.PV.Common.Location
{
    /// <summary>The product's filter of a second-level region lookup (the CustomFilter of its LocationFilter): the regions of
    /// the farms of some companies (CompanyIds), less the regions already used by the screen's other rows.</summary>
    public class LookupRegionLevel2Filter : LocationPVFilter
    {
        /// <summary>The codes of the regions already used, which the lookup leaves out.</summary>
        public List<string> RegionLevel2CodesAlreadyUsed { get; set; } = new List<string>();

        /// <summary>The code of the region of the row being edited, which is used by it and stays offered.</summary>
        public List<string> CurrentRegionLevel2 { get; set; }
    }
}
