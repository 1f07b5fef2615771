// Stand-in for Lanlavik.Reporting.Data.NativeReport.Description.IfmElement: an element of a report description, named as the application knows it.
namespace Lanlavik.Reporting.Data.NativeReport.Description
{
    public class IfmElement
    {
        /// <summary>Name the application gives the element (an iteration name, a data field name...).</summary>
        public string ApplicationName { get; set; }
    }
}
