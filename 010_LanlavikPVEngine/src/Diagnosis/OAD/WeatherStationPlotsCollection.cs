using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    /// <summary>
    /// The weather stations of the plots of a Mileos diagnosis, one entry per station.
    /// </summary>
    public class WeatherStationPlotsCollection : List<WeatherStationPlots>
    {
    }
}
