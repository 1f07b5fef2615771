using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupJuridicalStatusCollection : List<LookupJuridicalStatus>
    {
    }
}
