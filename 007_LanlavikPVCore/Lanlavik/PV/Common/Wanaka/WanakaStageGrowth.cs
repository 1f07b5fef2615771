using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>A growth stage a Wanaka order can be made at (PV_System.WanakaStageGrowth).</summary>
    public class WanakaStageGrowth
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
