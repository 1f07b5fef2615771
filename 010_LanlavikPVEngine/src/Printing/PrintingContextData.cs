using System;
using System.Collections.Generic;
using Lanlavik.Reporting.Data;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Where a print stands between two steps of the reporting engine: the documents, reports and grouping ids
    /// being printed and how far it went, the ids loaded block by block, and those to take again when the print
    /// resumes after a timeout.
    /// </summary>
    public class PrintingContextData
    {
        /// <summary>
        /// Documents of the print and the index of the one being printed.
        /// </summary>
        public List<Guid> DocumentIds { get; set; }

        public int DocumentIdx { get; set; }

        /// <summary>
        /// Reports of the current document and the index of the one being printed.
        /// </summary>
        public List<Guid> ReportIds { get; set; }

        public int ReportIdx { get; set; }

        /// <summary>
        /// Ids of the grouping concept (a print grouped by farm, plot...) and the index of the one being printed.
        /// </summary>
        public List<Guid> GroupingConceptIds { get; set; }

        public int GroupingConceptIdx { get; set; }

        /// <summary>
        /// Ids the print still has to take: on a resume, the selection starts from these.
        /// </summary>
        public List<Guid> NewSelectedIds { get; set; } = new List<Guid>();

        /// <summary>
        /// Ids of the data-context iteration whose blocks were completely loaded.
        /// </summary>
        public List<Guid> IdsEverLoaded { get; set; } = new List<Guid>();

        /// <summary>
        /// Ids handed to the engine in the current block, dropped by the engine when the step stops.
        /// </summary>
        public List<Guid> IdsToDelete { get; set; } = new List<Guid>();

        /// <summary>
        /// Distinct parent ids seen in the current block.
        /// </summary>
        public List<Guid> IdsFromLastParent { get; set; } = new List<Guid>();

        /// <summary>
        /// Number of ids the current block is to load, and of those already loaded.
        /// </summary>
        public int BlocElementToLoadNumber { get; set; }

        public int BlocElementLoadedNumber { get; set; }

        /// <summary>
        /// True once a block is complete and before the next one starts.
        /// </summary>
        public bool IsDataContextBetweenTwoBlocks { get; set; }

        /// <summary>
        /// Progress shown to the user: number of data-context ids handed to the engine.
        /// </summary>
        public int CurrentIfmJaugeCount { get; set; }

        /// <summary>
        /// Id of the repeated iteration being printed when the step stopped; a secondary iteration restarts on it.
        /// </summary>
        public Guid? RepeatedIterationId { get; set; }

        /// <summary>
        /// What the last timeout asked the engine to do.
        /// </summary>
        public DataTimeoutAction LastDataTimeoutAction { get; set; }

        /// <summary>
        /// Set to rebuild the selection from the ids ever loaded on the next InitSelection of the main iteration.
        /// </summary>
        public bool ReinitContext { get; set; }

        /// <summary>
        /// Id of the parent record the loading by blocks stands on; null at the start of a report.
        /// </summary>
        public Guid? CurrentParentId { get; set; }

        /// <summary>
        /// Ids of the parent records already loaded in this report.
        /// </summary>
        public List<Guid> ParentIdsEverLoaded { get; set; } = new List<Guid>();
    }
}
