using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>A concept an export writes (a row of PV.IE_Concept).</summary>
    public class ExportConcept
    {
        public Concept Concept { get; set; }

        /// <summary>The variables written, in the order of their columns.</summary>
        public List<ExportVariable> ExportVariables { get; set; }
    }
}
