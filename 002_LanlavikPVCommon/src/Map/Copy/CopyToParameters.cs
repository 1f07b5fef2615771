using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>What a copy of map objects to other sheets is asked with: the copy settings and the sheets copied to.</summary>
    public class CopyToParameters
    {
        public CopyToSettings CopyToSettings { get; set; }

        public List<Guid> DestinationSheetIds { get; set; } = new List<Guid>();
    }
}
