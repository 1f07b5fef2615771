using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class CompanyStreamParameters
    {
        public object Stream { get; set; }
    }
}
