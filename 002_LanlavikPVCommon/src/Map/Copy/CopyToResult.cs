using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>Result of a "copy to": ids of the objects created and of their map objects.</summary>
    public class CopyToResult
    {
        public List<Guid> CopiedIds { get; set; } = new List<Guid>();

        public List<Guid> CopiedMapObjectIds { get; set; } = new List<Guid>();

        /// <summary>True when the copies were given generated names (the names of the sources were taken).</summary>
        public bool NameGenerated { get; set; }

        /// <summary>What the user is told of the copy (a concurrent change, the objects not copied); null when nothing.</summary>
        public string Message { get; set; }
    }
}
