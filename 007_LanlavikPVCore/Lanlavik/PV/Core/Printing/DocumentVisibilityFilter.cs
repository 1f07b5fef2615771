using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>Filter of the visibilities of documents.</summary>
    public class DocumentVisibilityFilter : FilterBase
    {

    }
}
