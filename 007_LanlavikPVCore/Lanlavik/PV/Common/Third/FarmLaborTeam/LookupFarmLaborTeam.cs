using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    public class LookupFarmLaborTeam
    {
    }
}
