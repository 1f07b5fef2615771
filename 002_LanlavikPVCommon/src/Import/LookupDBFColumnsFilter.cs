using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the DBF column lookup of the import: the columns the file holds, and those already given to an
    /// import option.</summary>
    public class LookupDBFColumnsFilter
    {
        public LoadingLevel LoadingLevel { get; set; }

        public List<string> DBFColumns { get; set; } = new List<string>();

        /// <summary>The columns already affected to an option of the import.</summary>
        public List<string> ElementsAffected { get; set; } = new List<string>();
    }
}
