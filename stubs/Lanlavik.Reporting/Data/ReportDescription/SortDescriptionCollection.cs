// Stand-in for Lanlavik.Reporting.Data.ReportDescription.SortDescriptionCollection: the sorts of an iteration, in order.
using System.Collections.ObjectModel;

namespace Lanlavik.Reporting.Data.ReportDescription
{
    public class SortDescriptionCollection : Collection<SortDescription>
    {
    }
}
