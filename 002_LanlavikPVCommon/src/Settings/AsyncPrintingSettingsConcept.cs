using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>A concept a scheduled printing prints for, and its value (for example the harvest year).</summary>
    public class AsyncPrintingSettingsConcept
    {
        public Guid AsyncPrintingSettingsId { get; set; }

        public Concept Concept { get; set; }

        public Guid ValueId { get; set; }
    }
}
