/*
 * Company lookup entry that adds a name and a CompanyKind to LookupEntity.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class LookupCompany : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        public CompanyKind CompanyKind { get; set; }
    }
}
