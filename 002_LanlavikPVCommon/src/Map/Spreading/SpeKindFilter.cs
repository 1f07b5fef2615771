using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A spreading-exclusion zone kind offered by the excluded-area filters, ticked when its zones are shown.</summary>
    public class SpeKindFilter
    {
        public Guid SpeKindId { get; set; }

        public bool IsChecked { get; set; }
    }
}
