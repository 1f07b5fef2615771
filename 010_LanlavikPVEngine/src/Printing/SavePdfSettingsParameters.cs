using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of ReportingService.SavePdfSettings: the folder a PDF was last saved to, kept at the given level.
    /// </summary>
    public class SavePdfSettingsParameters
    {
        public PVContextLevel Level { get; set; }

        public string LastPdfPath { get; set; }
    }
}
