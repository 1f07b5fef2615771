using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Default filter of the other supplies list (PV.OtherSupplyFilterSettings): the supply kinds shown
    /// (PV.OtherSupplyFilterSettings_SupplyKind) and the text their names hold.</summary>
    public class OtherSupplyFilterSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public List<int> OtherSupplyKinds { get; set; } = new List<int>();

        public string NameFiltering { get; set; }
    }
}
