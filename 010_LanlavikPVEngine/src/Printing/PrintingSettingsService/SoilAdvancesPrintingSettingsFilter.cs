using System;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Key of the soil advances printing settings: the document, and the farm when the settings are those of one farm.
    /// </summary>
    public class SoilAdvancesPrintingSettingsFilter
    {
        public Guid DocumentId { get; set; }

        /// <summary>
        /// Farm the settings belong to; null for the settings of the document without a farm.
        /// </summary>
        public Guid? FarmId { get; set; }
    }
}
