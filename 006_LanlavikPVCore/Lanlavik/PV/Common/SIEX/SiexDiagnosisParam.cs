using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>Parameters of a SIEX diagnosis: the farms and the period.</summary>
    public class SiexDiagnosisParam
    {
        public List<Guid> FarmIds { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        public int PeriodKindId { get; set; }
    }
}
