using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A concept an import fills, with the variables read from the file's columns.</summary>
    public class ImportConcept
    {
        public bool IsMain { get; set; }

        public List<ImportVariable> ImportVariables { get; set; }
    }
}
