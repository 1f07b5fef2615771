using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The properties a screen's load metric gives of the filter it loaded with: the default filter (harvest year,
    /// farms, farm groups, companies), and lists of ids by name.
    /// </summary>
    public static class DiagnosticsHelper
    {
        /// <summary>Records the default filter's harvest year and its farm, farm group and company ids.</summary>
        public static void SetFilter(TraceMetricParameters parameters, DefaultFilterSettings defaultFilterSettings)
        {
            if (defaultFilterSettings == null)
            {
                return;
            }
            parameters.SetProperty("Filter.HarvestYearId", defaultFilterSettings.HarvestYearId.ToString("D", CultureInfo.InvariantCulture));
            SetProperty(parameters, "Filter.FarmIds", defaultFilterSettings.FarmIds);
            SetProperty(parameters, "Filter.FarmGroupIds", defaultFilterSettings.FarmGroupIds);
            SetProperty(parameters, "Filter.CompanyIds", defaultFilterSettings.CompanyIds);
        }

        /// <summary>Records the ids under the name, separated by commas (empty when the filter gives none).</summary>
        public static void SetProperty(TraceMetricParameters parameters, string name, IEnumerable<Guid> ids)
        {
            parameters.SetProperty(name, ids == null ? string.Empty : string.Join(",", ids));
        }
    }
}
