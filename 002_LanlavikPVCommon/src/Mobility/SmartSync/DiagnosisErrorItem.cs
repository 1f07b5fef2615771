using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>One fault a diagnosis found: the ids it is about and, by name, what the smartphone shows of it.</summary>
    public class DiagnosisErrorItem
    {
        public DiagnosisErrorItem(IEnumerable<Guid> ids)
        {
            Ids = ids?.ToList() ?? new List<Guid>();
        }

        public List<Guid> Ids { get; set; }

        /// <summary>The values shown with the fault; null when it has none.</summary>
        public Dictionary<string, object> Extra { get; set; }
    }
}
