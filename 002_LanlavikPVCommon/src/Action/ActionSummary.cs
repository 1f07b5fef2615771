using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>The synthesis part of an action as the input screens show it: set on the action once its details are
    /// loaded (null until then, which makes the screens load them when the part is shown).</summary>
    public class ActionSummary
    {
        /// <summary>Whether the synthesis is being loaded; null when it is neither loading nor loaded.</summary>
        public bool? LoadingProperty { get; set; }
    }
}
