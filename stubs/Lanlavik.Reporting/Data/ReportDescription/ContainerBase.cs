// Stand-in for Lanlavik.Reporting.Data.ReportDescription.ContainerBase: a report element holding fields (an iteration is one).
namespace Lanlavik.Reporting.Data.ReportDescription
{
    public abstract class ContainerBase
    {
        /// <summary>Fields the report reads from the records of this element.</summary>
        public BaseAttribute Fields { get; } = new BaseAttribute();
    }
}
