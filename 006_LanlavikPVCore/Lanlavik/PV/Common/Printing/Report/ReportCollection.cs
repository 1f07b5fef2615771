using System.Collections.Generic;

namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>A list of report layouts.</summary>
    public class ReportCollection : List<Report>
    {
    }
}
