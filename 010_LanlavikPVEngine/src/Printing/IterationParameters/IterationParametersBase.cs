using System;
using System.Collections.Generic;
using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of one iteration of a print, set by the reporting request (keyed by the iteration's name in
    /// IterationParametersDic) and read by the iteration request when the engine asks for its data.
    /// </summary>
    public class IterationParametersBase
    {
        /// <summary>
        /// Ids selected for the iteration; when set and not empty, InitCycle keeps only the cycle ids found here
        /// or already loaded.
        /// </summary>
        public List<Guid> SelectedIds { get; set; }

        /// <summary>
        /// Columns the user sorted the selection grid on; turned into the ORDER BY of the iteration's query.
        /// </summary>
        public List<SortedColumn> SortedColumns { get; set; }
    }
}
