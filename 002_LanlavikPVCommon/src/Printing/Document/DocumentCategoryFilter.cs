using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Filter of the document categories.</summary>
    public class DocumentCategoryFilter : FilterBase
    {
        /// <summary>The categories the user has no right on are left out.</summary>
        public bool ApplyRights { get; set; }
    }
}
