using System;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Context the reporting engine hands back when a step stops (timeout, size out) and gives again with the
    /// next step so the print resumes where it stood.
    /// </summary>
    public class ReportDataContextBase
    {
        /// <summary>
        /// Where the print stood.
        /// </summary>
        public PrintingContextData PrintingContextData { get; set; } = new PrintingContextData();
    }
}
