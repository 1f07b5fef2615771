using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Filter of the document categories.</summary>
    public class DocumentCategoryFilter : FilterBase
    {
        /// <summary>True when only what the user's rights let him see is loaded (the filter's own flag; FilterBase's is nullable).</summary>
        public new bool ApplyRights { get; set; }
    }
}
