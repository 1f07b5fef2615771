// Stand-in for Lanlavik.Reporting.Data.ReportDescription.BaseAttribute: the fields a report element (an iteration) reads.
using System.Collections.Generic;

namespace Lanlavik.Reporting.Data.ReportDescription
{
    public class BaseAttribute : List<Field>
    {
    }
}
