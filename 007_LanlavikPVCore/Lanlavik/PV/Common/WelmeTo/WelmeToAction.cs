using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToAction
    {
        public List<Guid> ActionPlots { get; set; }

        public List<Guid> ActionPlotSupplies { get; set; }

        public List<Guid> ActionPlotThirds { get; set; }

        public List<Guid> ActionPlotHarvest { get; set; }

        public List<Guid> ActionPlotEquipments { get; set; }
    }
}
