using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>What the user filters the harvests on.</summary>
    public class HarvestFilterSettings : Settings.SettingsBase
    {
        public List<int> BotanicalSpeciesIds { get; set; }
    }
}
