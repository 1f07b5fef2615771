/*
 * Extends FilterBase with a code and a national city id to match, plus switches for loading from
 * the referential and for loading the aspect.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.City
{
    /// <summary>Filter of the cities.</summary>
    public class CityPVFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public bool LoadFromReferential { get; set; }

        public string Code { get; set; }

        public string NationalCityId { get; set; }

        public bool LoadAspect { get; set; }
    }
}
