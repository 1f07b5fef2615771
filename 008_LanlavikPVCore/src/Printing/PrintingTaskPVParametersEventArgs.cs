/*
 * Event data pairing a document renderer with the printing-task parameters for one print request.
 */
using Lanlavik.Reporting.Rendering;
using Lanlavik.PV.Engine.Printing;
using System;

namespace Lanlavik.PV.Core.Printing
{
    public class PrintingTaskPVParametersEventArgs : EventArgs
    {
        public DocumentRender DocumentRender { get; set; }

        public PrintingTaskPVParameters PrintingTaskPVParameters { get; set; }
    }
}
