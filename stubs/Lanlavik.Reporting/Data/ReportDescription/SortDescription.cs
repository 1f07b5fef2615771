// Stand-in for Lanlavik.Reporting.Data.ReportDescription.SortDescription: a sort the report asks for on an iteration field.
namespace Lanlavik.Reporting.Data.ReportDescription
{
    public class SortDescription
    {
        public string FieldName { get; set; }

        public SortDirection SortDirection { get; set; }
    }
}
