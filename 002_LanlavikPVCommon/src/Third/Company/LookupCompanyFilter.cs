using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>Filter of the company lookups: the lookup filter's keys, loading level and text, and whether the carrier
    /// companies (organizations) are listed.</summary>
    public class LookupCompanyFilter : LookupFilterBase<Guid>
    {
        public bool ShowOrganization { get; set; }
    }
}
