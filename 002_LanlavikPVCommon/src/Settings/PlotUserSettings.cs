using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Plot settings of a user (PV.PlotUserSettings): the ages of the soil analyses that raise a vigilance and an alert.</summary>
    public class PlotUserSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public int? SoilAnalysisVigilanceThreshold { get; set; }

        public int? SoilAnalysisAlertThreshold { get; set; }
    }
}
