// Stand-in for Lanlavik.Reporting.Data.NativeReport.ComponentIfmType: kinds of the elements of a report description.
namespace Lanlavik.Reporting.Data.NativeReport
{
    public enum ComponentIfmType
    {
        Report,
        Container,
        ImageMap,
        OBJECT_BST,
        OBJECT_DATA_VAR
    }
}
