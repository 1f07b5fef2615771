using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class OperationKindFilter
    {
        public object FilterInfoLevels { get; set; }

        public object ExcludedSupportKinds { get; set; }

        public object SyncFilter { get; set; }
    }
}
