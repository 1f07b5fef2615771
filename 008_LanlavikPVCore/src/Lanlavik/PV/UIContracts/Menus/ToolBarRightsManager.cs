using Lanlavik.Rights;

namespace Lanlavik.PV.UIContracts.Menus
{
    /// <summary>
    /// The rights the tool bar's entries are shown and enabled by, set by the screens whose settings open them (the
    /// Wanaka exchange, the grazing pressure report) and read by the commands behind them. An entry no screen has granted
    /// stays without right (<see cref="RightType.None"/>).
    /// </summary>
    public sealed class ToolBarRightsManager
    {
        private static readonly ToolBarRightsManager _instance = new ToolBarRightsManager();

        private ToolBarRightsManager()
        {
        }

        /// <summary>The one manager of the application's tool bar.</summary>
        public static ToolBarRightsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>Right on the Spotifarm entries (sending plots, biomass maps).</summary>
        public RightType SpotifarmRightType { get; set; }

        /// <summary>Right on the Wanaka orders.</summary>
        public RightType WanakaRightType { get; set; }

        /// <summary>Right on the Wanaka offers' settings (an administrator's).</summary>
        public RightType WanakaOffersSettingsRightType { get; set; }

        /// <summary>Right on the report of the dairy cows' grazing pressure indicators.</summary>
        public RightType DairyCowsGrazingPressureIndicatorsReportRightType { get; set; }

        /// <summary>Right on the after-sales service entries.</summary>
        public RightType SAVRightType { get; set; }
    }
}
