using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Seed
{
    /// <summary>What the user filters the seeds on: their botanical species and their name.</summary>
    public class SeedFilterSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public string NameFiltering { get; set; }
    }
}
