using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of ReportingService.LoadPrintingConfig: the level the printing configuration is read at.
    /// </summary>
    public class PrintingConfigParametersBase
    {
        public PVContextLevel Level { get; set; }

        /// <summary>The printing configuration to save (the printer's settings, as a stream).</summary>
        public System.IO.Stream InStream { get; set; }

        /// <summary>The printing settings saved with the configuration.</summary>
        public PrintingSettings PrintingSettings { get; set; }
    }
}
