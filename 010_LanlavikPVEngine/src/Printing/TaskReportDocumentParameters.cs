using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of the documents printed from a task report.
    /// </summary>
    public class TaskReportDocumentParameters : DetailParameters
    {
    }
}
