using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Filter of the document categories.</summary>
    public class DocumentCategoryFilter : FilterBase
    {
    }
}
