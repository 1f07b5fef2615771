using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>What the user filters the farms on (PV.FarmFilterSettings): the cities (PV.FarmFilterSettings_City).</summary>
    public class FarmFilterSettings : SettingsBase
    {
        public List<string> CityIds { get; set; }

        public Guid ThirdId { get; set; }
    }
}
