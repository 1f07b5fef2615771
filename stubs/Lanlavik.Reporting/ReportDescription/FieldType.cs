// Stand-in for the maker's framework enum Lanlavik.Reporting.ReportDescription.FieldType: what a field of a report holds
// (the map printing fills the image fields and reads the scale's number field).
namespace Lanlavik.Reporting.ReportDescription
{
    public enum FieldType
    {
        Number,
        Image
    }
}
