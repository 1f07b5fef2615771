/*
 * Request options for companies: an information level, a company kind and a flag that says whether
 * to load the aspect.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class RequestCompanyParameters
    {
        public CompanyInfoLevels InfoLevel { get; set; }

        public CompanyKind CompanyKind { get; set; }

        public bool LoadAspect { get; set; }
    }
}
