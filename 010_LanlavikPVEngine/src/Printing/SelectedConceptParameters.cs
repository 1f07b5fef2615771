using System;
using System.Collections.Generic;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// What the user selected of one concept for a print: the ids, in the order of the selection grid, and the
    /// columns that grid was sorted on.
    /// </summary>
    public class SelectedConceptParameters
    {
        /// <summary>
        /// Concept the ids belong to.
        /// </summary>
        public ReportConceptKinds ReportConceptKind { get; set; }

        /// <summary>
        /// Ids selected.
        /// </summary>
        public List<Guid> SelectedIds { get; set; }

        /// <summary>
        /// Columns the selection grid was sorted on; null when unsorted.
        /// </summary>
        public List<SortedColumn> SortedColumns { get; set; }
    }
}
