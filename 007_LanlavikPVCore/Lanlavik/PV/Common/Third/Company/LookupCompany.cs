using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class LookupCompany
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public CompanyKind CompanyKind { get; set; }
    }
}
