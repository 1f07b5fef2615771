using Lanlavik.PV.Core.Printing.Report;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Pairs the report entity with its view through the common module base, adding nothing.
    /// </summary>
    public class ReportModule : PVModule<Report, ReportView>
    {
        public ReportModule() : base()
        {

        }
    }
}
