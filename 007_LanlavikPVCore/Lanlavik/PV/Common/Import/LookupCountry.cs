using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Import
{
    public class LookupCountry
    {
        public string Name { get; set; }

        /// <summary>The country's id (the country lookup's key).</summary>
        [Key]
        public int ManagedCountryId { get; set; }

        public int DefaultSRSId { get; set; }
    }
}
