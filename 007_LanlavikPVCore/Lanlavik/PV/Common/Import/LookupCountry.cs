using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    public class LookupCountry
    {
        public string Name { get; set; }

        public int ManagedCountryId { get; set; }

        public int DefaultSRSId { get; set; }
    }
}
