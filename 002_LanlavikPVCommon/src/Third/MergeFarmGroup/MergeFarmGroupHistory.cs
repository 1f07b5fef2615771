using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.MergeFarmGroup
{
    /// <summary>A line of the history of farm group merges (PV.MergeFarmGroupHistory): which merge moved a source farm group into a destination one.</summary>
    public class MergeFarmGroupHistory
    {
        public Guid Id { get; set; }

        public Guid MergeId { get; set; }

        public Guid SourceFarmGroupId { get; set; }

        public Guid DestinationFarmGroupId { get; set; }

        public int DomainId { get; set; }

        public Guid? TreatmentReportId { get; set; }
    }
}
