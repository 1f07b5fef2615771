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
    }
}
