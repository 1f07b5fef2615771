using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    public class WanakaStageGrowth
    {
    }
}
