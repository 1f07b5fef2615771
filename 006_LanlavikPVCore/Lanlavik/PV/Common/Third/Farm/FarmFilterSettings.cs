using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>What the user filters the farms on.</summary>
    public class FarmFilterSettings
    {
        public List<string> CityIds { get; set; }

        public Guid? SettingsId { get; set; }

        public Guid? ThirdId { get; set; }
    }
}
