using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>What the farm group display of a concept shows.</summary>
    public class FarmGroupDisplayInfo
    {
        public Lanlavik.Rights.RightType FarmGroupRightType { get; set; }

        public string FarmGroupHeaderLabel { get; set; }

        public FarmGroupResourceKind FarmGroupResourceKind { get; set; }
    }
}
