using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>An action as Karnott sends it: its plots (plot and support ids) and the equipments it used.</summary>
    public class KarnottAction
    {
        public ActionPlotCollection ActionPlots { get; set; }

        public List<KarnottActionEquipment> ActionEquipments { get; set; }
    }
}
