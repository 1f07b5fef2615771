using System;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Answer of ReportingService.LoadPrintingConfig: the printer settings (in Stream) and the paths and address last
    /// used to save or send a print.
    /// </summary>
    public class PrintingConfigResponseBase : ResponseBase
    {
        public string LastPdfPath { get; set; }

        public string LastMailAddress { get; set; }

        public string LastRptxPath { get; set; }
    }
}
