using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Filter of the visibilities of document categories.</summary>
    public class DocumentCategoryVisibilityFilter : FilterBase
    {

    }
}
