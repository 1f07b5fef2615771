using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    /// <summary>
    /// A weather station (maker and device code) linked to Mileos plots, with the plots linked to it.
    /// </summary>
    public class WeatherStationPlots
    {
        public string Constructor { get; set; }

        public string DeviceCode { get; set; }

        public List<Guid> PlotIds { get; set; }
    }
}
