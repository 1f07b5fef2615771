using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Action settings of a domain (PV.ActionDomainSettings): how action inputs behave and the thresholds beyond which
    /// an action is cut in several (plots, production factors of one kind, plots times factors).
    /// </summary>
    public class ActionDomainSettings : SettingsBase
    {
        public Guid Id { get; set; }

        /// <summary>The ending date of an action is entered (and required).</summary>
        public bool EndingDateInput { get; set; }

        /// <summary>1: a supply's quantities per plot are kept when plots leave the action; 0: its total is spread again on the plots left.</summary>
        public short IsSupplyYieldKept { get; set; }

        /// <summary>1: a harvest's quantities per plot are kept when plots leave the action; 0: its total is spread again on the plots left.</summary>
        public short IsHarvestYieldKept { get; set; }

        /// <summary>1: quantities are entered plot by plot.</summary>
        public short IsInputByPlotActivated { get; set; }

        /// <summary>Most plots an action may have.</summary>
        public int PlotCountThreshold { get; set; }

        /// <summary>Most production factors of each kind an action may have.</summary>
        public int ProdFactorCountThreshold { get; set; }

        /// <summary>Most plots times (1 + production factors) an action may have.</summary>
        public int TotalSizeThreshold { get; set; }

        public bool IsNegativeStockAlertActivated { get; set; }

        /// <summary>A realized action completes the planned one it matches.</summary>
        public bool CompleteRealizedWithPlanned { get; set; }
    }
}
