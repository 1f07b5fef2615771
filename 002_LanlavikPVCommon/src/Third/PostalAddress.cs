using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A postal address of a third party.</summary>
    public class PostalAddress
    {
        public Guid Id { get; set; }

        /// <summary>ISO code of the country.</summary>
        public string CountryCodeISO { get; set; }
    }
}
