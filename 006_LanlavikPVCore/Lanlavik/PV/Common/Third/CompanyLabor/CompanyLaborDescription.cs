using System;

namespace Lanlavik.PV.Common.Third.CompanyLabor
{
    /// <summary>Description of a company labor: the company it works for.</summary>
    public class CompanyLaborDescription
    {
        public Guid CompanyId { get; set; }

        public short IsVisible { get; set; }
    }
}
