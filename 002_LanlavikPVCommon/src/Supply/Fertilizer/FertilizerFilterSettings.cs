using System;
using Lanlavik.PV.Common.Settings;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>What the user filters the fertilizers on: their kinds and their name.</summary>
    public class FertilizerFilterSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public List<int> FertilizerKinds { get; set; }

        public string NameFiltering { get; set; }
    }
}
