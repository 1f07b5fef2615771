using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action.Generation
{
    /// <summary>
    /// What an action generation gives back: the ids of the reference actions that could not be generated (past the
    /// domain's thresholds) and whether a generated action was cut into several.
    /// </summary>
    public class ActionGenerationResult
    {
        public List<Guid> ErrorActionIds { get; set; }

        public bool HasCut { get; set; }
    }
}
