using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class CompanyCollection : List<Company>
    {
    }
}
