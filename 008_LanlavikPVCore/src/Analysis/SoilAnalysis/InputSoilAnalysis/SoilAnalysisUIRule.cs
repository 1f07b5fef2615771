/*
 * Picks the text brush for a soil analysis date by comparing its year with the current year minus
 * one of two ages read from the plot user settings. The public ForegroundColor reads both
 * thresholds on every call and passes them to a private overload. That overload tests the alert
 * age first, then the vigilance age, and falls back to black. A missing date, year or threshold
 * makes a test false, so any null input ends in the default colour.
 */
using System;
using System.Windows.Media;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis
{
    internal static class SoilAnalysisUIRule
    {
        private static readonly SolidColorBrush ALERT_COLOR = Brushes.Red;
        private static readonly SolidColorBrush VIGILANCE_COLOR = Brushes.Orange;
        private static readonly SolidColorBrush DEFAULT_COLOR = Brushes.Black;

        private static Int32? SoilAnalysisVigilanceThreshold
        {
            get
            {
                return SettingsManager.GetSettings<PlotSettings>().PlotUserSettings.SoilAnalysisVigilanceThreshold;
            }
        }

        private static Int32? SoilAnalysisAlertThreshold
        {
            get
            {
                return SettingsManager.GetSettings<PlotSettings>().PlotUserSettings.SoilAnalysisAlertThreshold;
            }
        }

        public static Brush ForegroundColor(DateTime? date, int? currentYear)
        {
            return ForegroundColor(date, currentYear, SoilAnalysisAlertThreshold, SoilAnalysisVigilanceThreshold);
        }

        private static Brush ForegroundColor(DateTime? date, int? currentYear, int? soilAnalysisAlertThreshold, int? soilAnalysisVigilanceThreshold)
        {
            // The alert age is tested before the vigilance age, so a date old enough for both gets
            // the alert colour.
            if (IsOlderThan(date, soilAnalysisAlertThreshold, currentYear))
            {
                return ALERT_COLOR;
            }
            else if (IsOlderThan(date, soilAnalysisVigilanceThreshold, currentYear))
            {
                return VIGILANCE_COLOR;       
            }
            else
            {
                return DEFAULT_COLOR;
            }
        }

        private static Boolean IsOlderThan(DateTime? eventDate, int? thresholdAge, int? currentYear)
        {
            if (!thresholdAge.HasValue || !currentYear.HasValue || !eventDate.HasValue)
            {
                return false;
            }

            int? eventAge = currentYear - thresholdAge;
            // Only the year part of the date is compared; month and day are ignored. Example: with
            // a current year Y and a threshold of 3, eventAge is Y-3, and any date whose year is
            // Y-3 or earlier counts as older.
            return eventDate.Value.Year <= eventAge.GetValueOrDefault() && eventAge.HasValue;
        }
    }
}
