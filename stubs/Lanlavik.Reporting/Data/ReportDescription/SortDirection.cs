// Stand-in for Lanlavik.Reporting.Data.ReportDescription.SortDirection.
namespace Lanlavik.Reporting.Data.ReportDescription
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
