using System;
using System.Globalization;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Core;

namespace Lanlavik.PV.Core.Map
{
    public partial class PVMapEngine
    {
        /// <summary>
        /// Sends the usage metrics of a map a control showed, when the control closes: the control, how long it was open
        /// (seconds, invariant culture) and how many sheets its map held.
        /// </summary>
        /// <param name="controlName">The name of the control the map was shown in (the event is named after it).</param>
        /// <param name="content">What the control's map engine showed.</param>
        /// <param name="openedAt">When the control was opened (UTC).</param>
        /// <param name="closedAt">When it was closed (UTC).</param>
        public static void SendUsageMetrics(string controlName, MapEngineRef content, DateTime openedAt, DateTime closedAt)
        {
            var eventParameters = new TraceEventParameters();
            eventParameters.SetProperty("Duration", (closedAt - openedAt).TotalSeconds.ToString(CultureInfo.InvariantCulture));
            eventParameters.SetProperty("SheetsCount", FormattableString.Invariant($"{content?.Map.Sheets.Count ?? 0}"));
            Lanlavik.Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Map." + controlName, eventParameters);
        }
    }
}
