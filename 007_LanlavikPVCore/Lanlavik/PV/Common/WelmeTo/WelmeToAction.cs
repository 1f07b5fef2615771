using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>An action as WelmeTo sends it: its plots (plot and support ids) and, on them, the supplies, thirds, harvests and equipments it used.</summary>
    public class WelmeToAction
    {
        public ActionPlotCollection ActionPlots { get; set; }

        public List<WelmeToActionPlotSupply> ActionPlotSupplies { get; set; }

        public List<WelmeToActionPlotThird> ActionPlotThirds { get; set; }

        public List<WelmeToActionPlotHarvest> ActionPlotHarvest { get; set; }

        public List<WelmeToActionPlotEquipment> ActionPlotEquipments { get; set; }
    }
}
