using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>Result of a "copy to": ids of the objects created and of their map objects.</summary>
    public class CopyToResult
    {
        public List<Guid> CopiedIds { get; set; } = new List<Guid>();

        public List<Guid> CopiedMapObjectIds { get; set; } = new List<Guid>();
    }
}
