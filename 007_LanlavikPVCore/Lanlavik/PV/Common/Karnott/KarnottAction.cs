using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Karnott
{
    public class KarnottAction
    {
        public List<Guid> ActionPlots { get; set; }

        public List<Guid> ActionEquipments { get; set; }
    }
}
